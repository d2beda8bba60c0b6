/*
 * Stand-in for the native service library FPServiceLib that talks to the franking meter and the
 * scale. Neither device is here: the stand-in keeps its objects on the unmanaged heap, providers
 * keep what their setters receive, Run checks those inputs and records an ErrorInfo, and the
 * simulated meter and scale answer from what was set and from the clock. The weighing provider
 * calls the callbacks it was given from a scale thread that reads once per keep-alive period.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using ZENLEVIO.ServiceLibManaged;

public static unsafe class FPServiceLib
{
    public const uint NoError = 0, NoInstance = 1, InvalidInput = 2, ScaleFault = 3, WrongSequence = 4;
    private const int MaxCarriers = 16, MaxItems = 64;

    public struct ErrorInfo { public uint Code; public fixed sbyte Text[128]; }
    public struct StdString { public sbyte* Text; }
    public struct ServiceProvider { public int Kind; public ErrorInfo Error; }
    public struct SdeServiceProvider { public ServiceProvider Base; }
    public struct ConnectionInfo { public int Kind; }
    public struct TcpConnectionInfo { public ConnectionInfo Base; public StdString Host; public int Port; }
    public struct SdeRelease { public byte Main, Sub; }
    public struct SdeDate { public byte Century, Year, Month, Day; }
    public struct SdeTime { public byte Hour, Minute, Second; }
    public struct SdeCarrier { public ushort CarrierId, CurrentServiceId; }
    public struct SdeFrankingValue { public int Value; }
    public struct SdeMailParameters { public int Value; }
    public struct SdeProductIdentifier { public int Value; }
    public struct ImprintData { }
    public static class KaratMsg { public struct KaratMsgPayload { } }
    public static class std { public static class queue { public static class Byte { public struct Interface { } } } }

    public struct SdeInitializationData
    {
        public SdeDate MeterDate; public SdeTime MeterTime; public byte Endorsements;
        public int EndorsementCount; public fixed ushort EndorsementIds[MaxItems];
        public int CarrierCount; public fixed ushort CarrierIds[MaxCarriers]; public fixed ushort ServiceIds[MaxCarriers];
    }
    public struct SdeOpeningData { public SdeRelease ControllerVersion, MeterControllerVersion, SherlockVersion; public byte ReinitRequested; }
    public struct SdeWeighingData
    {
        public SdeCarrier Carrier; public SdeFrankingValue FrankingValue; public SdeMailParameters MailParameters;
        public SdeProductIdentifier ProductCode; public ushort Weight; public byte WeightClass, WeightFormat;
        public SdeRelease SdeReleaseVersion, RateTableVersion;
    }

    public struct CuPerformAccountingProvider { public ServiceProvider Base; public ulong Postage; public byte WeightLb, WeightOz; }
    public struct CuSetMeterProvider { public ServiceProvider Base; public ulong Postage; public ushort EndorsementId; }
    public struct CuSetMeterProviderExtended { public ServiceProvider Base; }
    public struct PsdGetStatusProvider { public ServiceProvider Base; public int Count; public fixed ushort Items[MaxItems]; public fixed byte Status[3 * MaxItems]; }
    public struct SdeRunInitializeProvider { public ServiceProvider Base; public SdeInitializationData Data; }
    public struct SdeRunOpeningProvider { public ServiceProvider Base; public SdeOpeningData Data; }
    public struct SdeRunWeighingDataProvider { public ServiceProvider Base; }
    public struct SdeGetWeighingDataProvider { public ServiceProvider Base; public TcpConnectionInfo* Connection; public uint KeepAliveTimeout; public IntPtr OnData, OnError, OnConnection; public SdeWeighingData Reading; }

    private enum Kind { Accounting = 1, SetMeter, SetMeterExtended, Status, Initialize, Opening, RunWeighing, GetWeighing }

    // The simulated meter: its releases, what the last runs left in it, and the library instance.
    public static SdeRelease MeterRelease = new SdeRelease { Main = 1, Sub = 0 };
    public static SdeRelease ScaleRelease = new SdeRelease { Main = 1, Sub = 0 };
    public static SdeRelease RateTableRelease = new SdeRelease { Main = 1, Sub = 0 };
    private static string s_RegistryRoot;
    private static ulong s_MeterPostage;
    private static bool s_MeterSet, s_HasWeighing;
    private static SdeCarrier s_Carrier;
    private static readonly Dictionary<IntPtr, KeyValuePair<Thread, ManualResetEvent>> s_Scales = new Dictionary<IntPtr, KeyValuePair<Thread, ManualResetEvent>>();

    private static T* New<T>(Kind kind) where T : unmanaged
    {
        T* p = (T*)Marshal.AllocHGlobal(sizeof(T));
        *p = default(T);
        ((ServiceProvider*)p)->Kind = (int)kind;
        return p;
    }

    public static void ManagedFPServiceLib_Instance(sbyte* registryRoot)
    {
        s_RegistryRoot = registryRoot == null ? null : new string(registryRoot);
    }

    public static CuPerformAccountingProvider* CuPerformAccountingProvider_New() { return New<CuPerformAccountingProvider>(Kind.Accounting); }
    public static CuSetMeterProvider* CuSetMeterProvider_New() { return New<CuSetMeterProvider>(Kind.SetMeter); }
    public static CuSetMeterProviderExtended* CuSetMeterProviderExtended_New() { return New<CuSetMeterProviderExtended>(Kind.SetMeterExtended); }
    public static PsdGetStatusProvider* PsdGetStatusProvider_New() { return New<PsdGetStatusProvider>(Kind.Status); }
    public static SdeRunInitializeProvider* SdeRunInitializeProvider_New() { return New<SdeRunInitializeProvider>(Kind.Initialize); }
    public static SdeRunOpeningProvider* SdeRunOpeningProvider_New() { return New<SdeRunOpeningProvider>(Kind.Opening); }
    public static SdeRunWeighingDataProvider* SdeRunWeighingDataProvider_New() { return New<SdeRunWeighingDataProvider>(Kind.RunWeighing); }

    public static SdeGetWeighingDataProvider* SdeGetWeighingDataProvider_New(ConnectionInfo* connectionInfo)
    {
        SdeGetWeighingDataProvider* p = New<SdeGetWeighingDataProvider>(Kind.GetWeighing);
        p->Connection = (TcpConnectionInfo*)connectionInfo;
        return p;
    }

    public static void ServiceProvider_Delete(ServiceProvider* p)
    {
        if (p == null) return;
        if (p->Kind == (int)Kind.GetWeighing) SdeGetWeighingDataProvider_Stop((SdeGetWeighingDataProvider*)p);
        Marshal.FreeHGlobal((IntPtr)p);
    }

    public static ErrorInfo* ServiceProvider_GetErrorInfo(ServiceProvider* p) { return &p->Error; }
    public static uint* ErrorInfo_GetCode_uint(ErrorInfo* e) { return &e->Code; }
    public static sbyte* ErrorInfo_GetText(ErrorInfo* e) { return e->Text; }

    private static bool Fail(ServiceProvider* p, uint code, string text)
    {
        p->Error.Code = code;
        int n = Math.Min(text.Length, 127);
        for (int i = 0; i < n; i++) p->Error.Text[i] = (sbyte)text[i];
        p->Error.Text[n] = 0;
        return code == NoError;
    }

    public static void CuPerformAccountingProvider_SetPostage(CuPerformAccountingProvider* p, ulong postage) { p->Postage = postage; }
    public static void CuPerformAccountingProvider_SetWeightLb(CuPerformAccountingProvider* p, byte weightLb) { p->WeightLb = weightLb; }
    public static void CuPerformAccountingProvider_SetWeightOz(CuPerformAccountingProvider* p, byte weightOz) { p->WeightOz = weightOz; }
    public static void CuSetMeterProvider_SetPostage(CuSetMeterProvider* p, ulong postage) { p->Postage = postage; }
    public static void CuSetMeterProvider_SetEndorsementId(CuSetMeterProvider* p, ushort endorsementId) { p->EndorsementId = endorsementId; }

    public static bool SdeServiceProvider_Run(SdeServiceProvider* p) { return ServiceProvider_Run(&p->Base); }

    public static bool ServiceProvider_Run(ServiceProvider* p)
    {
        if (string.IsNullOrEmpty(s_RegistryRoot)) return Fail(p, NoInstance, "the library instance is not set up");
        switch ((Kind)p->Kind)
        {
            case Kind.Accounting:
                CuPerformAccountingProvider* a = (CuPerformAccountingProvider*)p;
                if (a->Postage == 0) return Fail(p, InvalidInput, "postage is not set");
                if (a->WeightOz > 15) return Fail(p, InvalidInput, "ounces must be below 16");
                return Fail(p, NoError, "");
            case Kind.SetMeter:
                CuSetMeterProvider* m = (CuSetMeterProvider*)p;
                if (m->Postage == 0) return Fail(p, InvalidInput, "postage is not set");
                if (m->EndorsementId == 0) return Fail(p, InvalidInput, "endorsement is not set");
                s_MeterPostage = m->Postage;
                s_MeterSet = true;
                return Fail(p, NoError, "");
            case Kind.SetMeterExtended:
                return s_MeterSet ? Fail(p, NoError, "") : Fail(p, WrongSequence, "the meter is not set");
            case Kind.Status:
                PsdGetStatusProvider* s = (PsdGetStatusProvider*)p;
                if (s->Count == 0) return Fail(p, InvalidInput, "no status items requested");
                for (int i = 0; i < s->Count; i++)
                {
                    s->Status[3 * i] = (byte)(s->Items[i] >> 8);
                    s->Status[3 * i + 1] = (byte)s->Items[i];
                    s->Status[3 * i + 2] = (byte)(s_MeterSet ? 1 : 0);
                }
                return Fail(p, NoError, "");
            case Kind.Initialize:
                SdeInitializationData* d = &((SdeRunInitializeProvider*)p)->Data;
                DateTime now = DateTime.Now;
                SdeDate_Set_ubyte(&d->MeterDate, (byte)(now.Year / 100), (byte)(now.Year % 100), (byte)now.Month, (byte)now.Day);
                SdeTime_Set_ubyte(&d->MeterTime, (byte)now.Hour, (byte)now.Minute, (byte)now.Second);
                d->Endorsements = (byte)d->EndorsementCount;
                if (d->CarrierCount > 0) s_Carrier = new SdeCarrier { CarrierId = d->CarrierIds[0], CurrentServiceId = d->ServiceIds[0] };
                return Fail(p, NoError, "");
            case Kind.Opening:
                SdeOpeningData* o = &((SdeRunOpeningProvider*)p)->Data;
                o->ControllerVersion = ScaleRelease;
                o->MeterControllerVersion = MeterRelease;
                bool scaleOlder = ScaleRelease.Main * 256 + ScaleRelease.Sub < MeterRelease.Main * 256 + MeterRelease.Sub;
                o->SherlockVersion = scaleOlder ? ScaleRelease : MeterRelease;
                o->ReinitRequested = (byte)(ScaleRelease.Main != MeterRelease.Main ? 1 : 0);
                return Fail(p, NoError, "");
            case Kind.RunWeighing:
                return s_HasWeighing ? Fail(p, NoError, "") : Fail(p, WrongSequence, "no weighing data from the scale");
            case Kind.GetWeighing:
                return SdeGetWeighingDataProvider_Run((SdeGetWeighingDataProvider*)p);
        }
        return Fail(p, InvalidInput, "unknown provider");
    }

    public static void PsdGetStatusProvider_SetStatusItemRequestList(PsdGetStatusProvider* p, ushort* items, int count)
    {
        p->Count = Math.Min(count, MaxItems);
        for (int i = 0; i < p->Count; i++) p->Items[i] = items[i];
    }

    public static byte* PsdGetStatusProvider_GetStatusItems(PsdGetStatusProvider* p, int* length)
    {
        *length = p->Base.Error.Code == NoError ? 3 * p->Count : 0;
        return p->Status;
    }

    public static SdeInitializationData* SdeRunInitializeProvider_GetInitData(SdeRunInitializeProvider* p) { return &p->Data; }
    public static SdeOpeningData* SdeRunOpeningProvider_GetOpeningData(SdeRunOpeningProvider* p) { return &p->Data; }

    public static ushort* SdeCarrier_GetCarrierId_ushort(SdeCarrier* c) { return &c->CarrierId; }
    public static ushort* SdeCarrier_GetCurrentServiceId_ushort(SdeCarrier* c) { return &c->CurrentServiceId; }
    public static byte* SdeRelease_GetMainRelease_ubyte(SdeRelease* r) { return &r->Main; }
    public static byte* SdeRelease_GetSubRelease_ubyte(SdeRelease* r) { return &r->Sub; }
    public static void SdeRelease_Set_ubyte(SdeRelease* r, byte main, byte sub) { r->Main = main; r->Sub = sub; }
    public static byte* SdeDate_GetDay_ubyte(SdeDate* d) { return &d->Day; }
    public static byte* SdeDate_GetMonth_ubyte(SdeDate* d) { return &d->Month; }
    public static byte* SdeDate_GetCentury_ubyte(SdeDate* d) { return &d->Century; }
    public static byte* SdeDate_GetYear_ubyte(SdeDate* d) { return &d->Year; }
    public static void SdeDate_Set_ubyte(SdeDate* d, byte century, byte year, byte month, byte day) { d->Century = century; d->Year = year; d->Month = month; d->Day = day; }
    public static byte* SdeTime_GetHour_ubyte(SdeTime* t) { return &t->Hour; }
    public static byte* SdeTime_GetMinute_ubyte(SdeTime* t) { return &t->Minute; }
    public static byte* SdeTime_GetSecond_ubyte(SdeTime* t) { return &t->Second; }
    public static void SdeTime_Set_ubyte(SdeTime* t, byte hour, byte minute, byte second) { t->Hour = hour; t->Minute = minute; t->Second = second; }

    public static SdeDate* SdeInitializationData_GetMeterDate_SdeDate(SdeInitializationData* d) { return &d->MeterDate; }
    public static SdeTime* SdeInitializationData_GetMeterTime_SdeTime(SdeInitializationData* d) { return &d->MeterTime; }
    public static byte* SdeInitializationData_GetEndorsements_ubyte(SdeInitializationData* d) { return &d->Endorsements; }

    public static void SdeInitializationData_SetEndorsements(SdeInitializationData* d, ushort* ids, int count)
    {
        d->EndorsementCount = Math.Min(count, MaxItems);
        for (int i = 0; i < d->EndorsementCount; i++) d->EndorsementIds[i] = ids[i];
    }

    public static void SdeInitializationData_SetCarriers(SdeInitializationData* d, SdeCarrier** carriers, int count)
    {
        d->CarrierCount = Math.Min(count, MaxCarriers);
        for (int i = 0; i < d->CarrierCount; i++)
        {
            d->CarrierIds[i] = carriers[i]->CarrierId;
            d->ServiceIds[i] = carriers[i]->CurrentServiceId;
        }
    }

    public static SdeRelease* SdeOpeningData_GetControllerVersion_SdeRelease(SdeOpeningData* o) { return &o->ControllerVersion; }
    public static SdeRelease* SdeOpeningData_GetMeterControllerVersion_SdeRelease(SdeOpeningData* o) { return &o->MeterControllerVersion; }
    public static SdeRelease* SdeOpeningData_GetSherlockVersion_SdeRelease(SdeOpeningData* o) { return &o->SherlockVersion; }
    public static byte SdeOpeningData_IsReinitRequested(SdeOpeningData* o) { return o->ReinitRequested; }
    public static void SdeOpeningData_SetReinitRequested(SdeOpeningData* o, byte value) { o->ReinitRequested = value; }

    public static SdeCarrier* SdeWeighingData_GetCarrier_SdeCarrier(SdeWeighingData* w) { return &w->Carrier; }
    public static void SdeWeighingData_SetCarrier_SdeCarrier(SdeWeighingData* w, SdeCarrier* c) { w->Carrier = *c; }
    public static SdeFrankingValue* SdeWeighingData_GetFrankingValue_SdeFrankingValue(SdeWeighingData* w) { return &w->FrankingValue; }
    public static SdeMailParameters* SdeWeighingData_GetMailParameters_SdeMailParameters(SdeWeighingData* w) { return &w->MailParameters; }
    public static SdeProductIdentifier* SdeWeighingData_GetProductCode_SdeProductIdentifier(SdeWeighingData* w) { return &w->ProductCode; }
    public static ushort* SdeWeighingData_GetWeight_ushort(SdeWeighingData* w) { return &w->Weight; }
    public static byte* SdeWeighingData_GetWeightClass_ubyte(SdeWeighingData* w) { return &w->WeightClass; }
    public static byte* SdeWeighingData_GetWeightFormat_ubyte(SdeWeighingData* w) { return &w->WeightFormat; }
    public static SdeRelease* SdeWeighingData_GetSdeReleaseVersion_SdeRelease(SdeWeighingData* w) { return &w->SdeReleaseVersion; }
    public static SdeRelease* SdeWeighingData_GetRateTableVersion_SdeRelease(SdeWeighingData* w) { return &w->RateTableVersion; }

    public static void SdeGetWeighingDataProvider_SetCallbacks(SdeGetWeighingDataProvider* p, IntPtr onData, IntPtr onError, IntPtr onConnection)
    {
        p->OnData = onData; p->OnError = onError; p->OnConnection = onConnection;
    }

    public static void SdeGetWeighingDataProvider_SetKeepAliveTimeout(SdeGetWeighingDataProvider* p, uint keepAliveTimeout) { p->KeepAliveTimeout = keepAliveTimeout; }

    /// <summary>
    /// The scale is reached through the TCP settings: a missing host or a port outside 1 to 65535
    /// is a scale fault, reported through the error callback.
    /// </summary>
    private static bool ScaleReachable(SdeGetWeighingDataProvider* p)
    {
        TcpConnectionInfo* c = p->Connection;
        if (string.IsNullOrEmpty(s_RegistryRoot)) return Fail(&p->Base, NoInstance, "the library instance is not set up");
        if (c != null && c->Host.Text != null && c->Host.Text[0] != 0 && c->Port > 0 && c->Port < 65536) return Fail(&p->Base, NoError, "");
        Fail(&p->Base, ScaleFault, "the scale cannot be reached");
        if (p->OnError != IntPtr.Zero) Marshal.GetDelegateForFunctionPointer<HandleOnWeighingErrorDelegate>(p->OnError)(&p->Base.Error);
        return false;
    }

    /// <summary>
    /// One reading of the simulated scale: the weight follows the clock, the rest comes from the
    /// meter's releases, setting and carrier.
    /// </summary>
    private static void Read(SdeGetWeighingDataProvider* p)
    {
        SdeWeighingData* w = &p->Reading;
        w->Weight = (ushort)(Environment.TickCount & 0x3FFF);
        w->WeightClass = (byte)(w->Weight / 1000 + 1);
        w->WeightFormat = 1;
        w->Carrier = s_Carrier;
        w->FrankingValue.Value = (int)s_MeterPostage;
        w->MailParameters.Value = w->WeightClass;
        w->ProductCode.Value = s_Carrier.CurrentServiceId;
        w->SdeReleaseVersion = MeterRelease;
        w->RateTableVersion = RateTableRelease;
        s_HasWeighing = true;
        if (p->OnData != IntPtr.Zero) Marshal.GetDelegateForFunctionPointer<HandleOnWeighingDataDelegate>(p->OnData)(w);
    }

    private static void Connected(SdeGetWeighingDataProvider* p, bool isConnected)
    {
        if (p->OnConnection != IntPtr.Zero) Marshal.GetDelegateForFunctionPointer<HandleOnScaleConnectionChangedDelegate>(p->OnConnection)(isConnected);
    }

    public static bool SdeGetWeighingDataProvider_Run(SdeGetWeighingDataProvider* p)
    {
        if (!ScaleReachable(p)) return false;
        Read(p);
        return true;
    }

    public static bool SdeGetWeighingDataProvider_Start(SdeGetWeighingDataProvider* p)
    {
        if (s_Scales.ContainsKey((IntPtr)p) || !ScaleReachable(p)) return false;
        ManualResetEvent stop = new ManualResetEvent(false);
        IntPtr provider = (IntPtr)p;
        int period = p->KeepAliveTimeout > 0 ? (int)Math.Min(p->KeepAliveTimeout, int.MaxValue) : 1000;
        Thread scale = new Thread(() =>
        {
            SdeGetWeighingDataProvider* q = (SdeGetWeighingDataProvider*)provider;
            Connected(q, true);
            do { Read(q); } while (!stop.WaitOne(period));
            Connected(q, false);
        });
        scale.IsBackground = true;
        s_Scales[provider] = new KeyValuePair<Thread, ManualResetEvent>(scale, stop);
        scale.Start();
        return true;
    }

    public static void SdeGetWeighingDataProvider_Stop(SdeGetWeighingDataProvider* p)
    {
        KeyValuePair<Thread, ManualResetEvent> scale;
        if (!s_Scales.TryGetValue((IntPtr)p, out scale)) return;
        s_Scales.Remove((IntPtr)p);
        scale.Value.Set();
        scale.Key.Join();
    }

    public static TcpConnectionInfo* TcpConnectionInfo_New()
    {
        TcpConnectionInfo* c = (TcpConnectionInfo*)Marshal.AllocHGlobal(sizeof(TcpConnectionInfo));
        *c = default(TcpConnectionInfo);
        return c;
    }

    public static void TcpConnectionInfo_DeleteHost(TcpConnectionInfo* c)
    {
        Marshal.FreeHGlobal((IntPtr)c->Host.Text);
        c->Host.Text = null;
    }

    public static void ConnectionInfo_Delete(ConnectionInfo* c) { Marshal.FreeHGlobal((IntPtr)c); }
    public static StdString* TcpConnectionInfo_GetHost(TcpConnectionInfo* c) { return &c->Host; }

    public static void TcpConnectionInfo_SetHost(TcpConnectionInfo* c, sbyte* host)
    {
        TcpConnectionInfo_DeleteHost(c);
        c->Host.Text = (sbyte*)Marshal.StringToHGlobalAnsi(host == null ? "" : new string(host));
    }

    public static sbyte* StdString_c_str(StdString* s) { return s->Text != null ? s->Text : (sbyte*)Empty; }
    private static readonly IntPtr Empty = Marshal.StringToHGlobalAnsi("");

    public static int TcpConnectionInfo_GetPortNum(TcpConnectionInfo* c) { return c->Port; }
    public static void TcpConnectionInfo_SetPortNum(TcpConnectionInfo* c, int port) { c->Port = port; }
}
