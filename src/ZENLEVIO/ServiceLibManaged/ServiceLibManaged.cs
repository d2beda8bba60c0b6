/*
 * Wraps native FPServiceLib objects in managed classes. Each class holds a raw pointer to its
 * native counterpart in m_UnmanagedCore and forwards setters, getters and Run calls to flat
 * FPServiceLib functions that take that pointer. Provider classes expose Run through
 * IServiceProvider and return the native boolean outcome. Data classes such as SdeWeighingData,
 * SdeOpeningData and SdeInitializationData turn native bytes, release pairs and date/time parts
 * into .NET values through the static helpers in SdeLiterals. Weighing results, errors and scale
 * connection changes reach managed code as static events on SdeGetWeighingDataProvider, raised by
 * static handler methods that take native pointers. Every wrapper shares one Dispose(bool)
 * pattern, in which the public Dispose takes the disposing branch and suppresses finalization.
 */
namespace ZENLEVIO.ServiceLibManaged {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    #region Class CuPerformAccountingProvider

    public partial class CuPerformAccountingProvider : IServiceProvider {
        /// <summary>
        /// Native object that every member forwards to. Members dereference it without a null
        /// check, so it must point at a live native object for as long as the wrapper is used.
        /// </summary>
        private unsafe FPServiceLib.CuPerformAccountingProvider* m_UnmanagedCore;
        /// <summary>
        /// The amount passes through unchanged as an unsigned 64-bit value; the managed side does
        /// no range check or unit conversion.
        /// </summary>
        public virtual unsafe void SetPostage(ulong postage) {
            FPServiceLib.CuPerformAccountingProvider_SetPostage(this.m_UnmanagedCore, postage);
        }
        
        /// <summary>
        /// The byte parameter limits the value to 0–255 before it reaches native code.
        /// </summary>
        public virtual unsafe void SetWeightLb(byte weightLb) {
            FPServiceLib.CuPerformAccountingProvider_SetWeightLb(this.m_UnmanagedCore, weightLb);
        }
        
        public virtual unsafe void SetWeightOz(byte weightOz) {
            FPServiceLib.CuPerformAccountingProvider_SetWeightOz(this.m_UnmanagedCore, weightOz);
        }
        
        /// <summary>
        /// Casts the provider-specific pointer to the common ServiceProvider type, so a single
        /// native Run entry point serves every provider of this kind. The U1 marshalling keeps the
        /// result a one-byte boolean at the interop boundary.
        /// </summary>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool Run() {
            bool retVal = FPServiceLib.ServiceProvider_Run(((FPServiceLib.ServiceProvider*)(this.m_UnmanagedCore)));
            return retVal;
        }

        /// <summary>
        /// With disposing true, the Dispose_ routine runs and the early return skips the Finalize_
        /// routine. With false, only the Finalize_ routine runs, so one call never runs both.
        /// </summary>
        protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.Dispose_FPServiceLib_CuPerformAccountingProvider();
                return;
            }
            this.Finalize_FPServiceLib_CuPerformAccountingProvider();
        }
    }

    public partial class CuPerformAccountingProvider : IDisposable {
        /// <summary>
        /// Takes the disposing branch and then calls GC.SuppressFinalize, so the finalizer does not
        /// repeat the cleanup later.
        /// </summary>
        public  void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Class CuSetMeterProvider

    public partial class CuSetMeterProvider : IServiceProvider {
        private unsafe FPServiceLib.CuSetMeterProvider* m_UnmanagedCore;
        /// <summary>
        /// The postage is forwarded unchanged as an unsigned 64-bit amount, the same way
        /// CuPerformAccountingProvider.SetPostage does it.
        /// </summary>
        public unsafe void SetPostage(ulong postage) {
            FPServiceLib.CuSetMeterProvider_SetPostage(this.m_UnmanagedCore, postage);
        }
        
        /// <summary>
        /// The endorsement identifier is a 16-bit value passed straight through, so values 0–65535
        /// reach native code unchecked.
        /// </summary>
        public unsafe void SetEndorsementId(ushort endorsementId) {
            FPServiceLib.CuSetMeterProvider_SetEndorsementId(this.m_UnmanagedCore, endorsementId);
        }
        
        /// <summary>
        /// Uses the same ServiceProvider cast as the accounting provider, so both share the native
        /// Run path.
        /// </summary>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool Run() {
            bool retVal = FPServiceLib.ServiceProvider_Run(((FPServiceLib.ServiceProvider*)(this.m_UnmanagedCore)));
            return retVal;
        }

        protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.Dispose_FPServiceLib_CuSetMeterProvider();
                return;
            }
            this.Finalize_FPServiceLib_CuSetMeterProvider();
        }
    }

    public partial class CuSetMeterProvider : IDisposable {
        public  void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Class CuSetMeterProviderExtended

    public partial class CuSetMeterProviderExtended : IServiceProvider {
        /// <summary>
        /// This provider exposes no setters here; Run, forwarded through the common ServiceProvider
        /// cast, is its only operation.
        /// </summary>
        private unsafe FPServiceLib.CuSetMeterProviderExtended* m_UnmanagedCore;
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual unsafe bool Run() {
            bool retVal = FPServiceLib.ServiceProvider_Run(((FPServiceLib.ServiceProvider*)(this.m_UnmanagedCore)));
            return retVal;
        }

        protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.Dispose_FPServiceLib_CuSetMeterProviderExtended();
                return;
            }
            this.Finalize_FPServiceLib_CuSetMeterProviderExtended();
        }
    }

    public partial class CuSetMeterProviderExtended : IDisposable {
        public  void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Class ManagedFPServiceLib

    /// <summary>
    /// Static gateway that hands a registry root string to the native library's instance setup.
    /// </summary>
    internal class ManagedFPServiceLib {
        public unsafe static void Instance(string registryRoot) {
            // Copies the string into a null-terminated ANSI buffer on the unmanaged heap. The
            // buffer is freed right after the native call, so the native side cannot keep the
            // pointer beyond that call.
            sbyte* tmp = (sbyte*)Marshal.StringToHGlobalAnsi(registryRoot).ToPointer();
            FPServiceLib.ManagedFPServiceLib_Instance(tmp);
            Marshal.FreeHGlobal(((System.IntPtr)(tmp)));
        }
    }

    #endregion

    #region Class SdeCarrier

    public partial class SdeCarrier {
        /// <summary>
        /// Native carrier record that the properties below read. GetUnmanaged hands it to other
        /// wrappers.
        /// </summary>
        private unsafe FPServiceLib.SdeCarrier* m_UnmanagedCore;
        public unsafe ushort CarrierId {
            get {
                // The native getter returns a pointer to the field. Dereferencing it copies the
                // value at read time, so an earlier read does not follow later native changes.
                ushort retVal = (*FPServiceLib.SdeCarrier_GetCarrierId_ushort(this.m_UnmanagedCore));
                return retVal;
            }
        }
        
        public unsafe ushort CurrentServiceId {
            get {
                ushort retVal = (*FPServiceLib.SdeCarrier_GetCurrentServiceId_ushort(this.m_UnmanagedCore));
                return retVal;
            }
        }
        
        /// <summary>
        /// Exposes the raw pointer so other wrappers, such as the SdeWeighingData.Carrier setter,
        /// can pass this carrier into native calls.
        /// </summary>
        public virtual unsafe FPServiceLib.SdeCarrier* GetUnmanaged() {
            FPServiceLib.SdeCarrier* retVal = this.m_UnmanagedCore;
            return retVal;
        }

        /// <summary>
        /// Only the disposing path does any work. Unlike the provider classes, there is no
        /// finalizer-side routine here.
        /// </summary>
        protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.Dispose_FPServiceLib_SdeCarrier();
            }
        }
    }

    public partial class SdeCarrier : IDisposable {
        public  void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Class SdeLiterals

    internal class SdeLiterals {
        /// <summary>
        /// Formats the main and sub release bytes as "main.sub" with no padding; for example, main
        /// 3 and sub 12 give "3.12", and sub 2 gives "3.2".
        /// </summary>
        public unsafe static string GetSDEReleaseString(FPServiceLib.SdeRelease* rel) {
            return string.Format("{0}.{1}", (*FPServiceLib.SdeRelease_GetMainRelease_ubyte(rel)), (*FPServiceLib.SdeRelease_GetSubRelease_ubyte(rel)));
        }
        
        /// <summary>
        /// Reverse of GetSDEReleaseString. It writes the parsed pair into p and returns that same
        /// pointer, so the call can be nested in another native call.
        /// </summary>
        public unsafe static FPServiceLib.SdeRelease* GetSDERelease(FPServiceLib.SdeRelease* p, string info) {
            // A null info throws a NullReferenceException here, before anything is written to p.
            string[] input = info.Split('.');
            int main;
            int sub;
            main = 0;
            sub = 0;
            // Only an input with exactly two dot-separated parts is parsed; for example, "4.7"
            // gives main 4 and sub 7. "4" or "4.7.1" leaves both at zero and stores 0.0. A
            // non-numeric part makes int.Parse throw a FormatException.
            if ((input.Length == 2)) {
                main = int.Parse(input[0]);
                sub = int.Parse(input[1]);
            }
            // The byte casts keep only the low eight bits; for example, "4.300" stores sub 44,
            // because 300 − 256 = 44.
            FPServiceLib.SdeRelease_Set_ubyte(p, ((byte)(main)), ((byte)(sub)));
            return p;
        }
        
        /// <summary>
        /// Builds a DateTime of unspecified kind from the native date and time parts. Invalid
        /// combinations, such as month 0 or day 31 in April, make the DateTime constructor throw an
        /// ArgumentOutOfRangeException.
        /// </summary>
        public unsafe static System.DateTime ConvertFromMeterDateTime(FPServiceLib.SdeDate* date, FPServiceLib.SdeTime* time) {
            ushort year;
            int day;
            int month;
            int hour;
            int minute;
            int second;
            day = (*FPServiceLib.SdeDate_GetDay_ubyte(date));
            month = (*FPServiceLib.SdeDate_GetMonth_ubyte(date));
            // The full year is century × 100 plus the two-digit year; for example, century 20 and
            // year 5 give 2005. Any century above 99 yields a year past 9999, which DateTime
            // rejects.
            year = ((ushort)(((*FPServiceLib.SdeDate_GetCentury_ubyte(date)) 
                        * 100)));
            year = ((ushort)((year 
                        + (*FPServiceLib.SdeDate_GetYear_ubyte(date)))));
            hour = (*FPServiceLib.SdeTime_GetHour_ubyte(time));
            minute = (*FPServiceLib.SdeTime_GetMinute_ubyte(time));
            second = (*FPServiceLib.SdeTime_GetSecond_ubyte(time));
            return new System.DateTime(year, month, day, hour, minute, second);
        }
    }

    #endregion

    #region Class SdeInitializationData

    public partial class SdeInitializationData {
        private unsafe FPServiceLib.SdeInitializationData* m_UnmanagedCore;
        /// <summary>
        /// The getter converts the native meter date and time pointers through SdeLiterals. The
        /// setter forwards to SetMeterDateTime.
        /// </summary>
        public unsafe System.DateTime MeterDateTime {
            get {
                System.DateTime retVal = SdeLiterals.ConvertFromMeterDateTime(FPServiceLib.SdeInitializationData_GetMeterDate_SdeDate(this.m_UnmanagedCore), FPServiceLib.SdeInitializationData_GetMeterTime_SdeTime(this.m_UnmanagedCore));
                return retVal;
            }
            set {
                this.SetMeterDateTime(value);
            }
        }
        
        /// <summary>
        /// Masking with 127 keeps the low seven bits and drops the top bit of the native byte; for
        /// example, a raw 133 (0x85) reads as 5.
        /// </summary>
        public unsafe byte ConcurrentEndorsements {
            get {
                byte retVal = ((byte)(((*FPServiceLib.SdeInitializationData_GetEndorsements_ubyte(this.m_UnmanagedCore)) 
                            & 127)));
                return retVal;
            }
        }
        
        /// <summary>
        /// Write-only: the value goes to SetEndorsements, and there is no getter to read it back
        /// through this property.
        /// </summary>
        public ushort[] Endorsements {
            set {
                this.SetEndorsements(value);
            }
        }
        
        /// <summary>
        /// Write-only like Endorsements; the carriers are handed to SetCarriers.
        /// </summary>
        public SdeCarrier[] Carriers {
            set {
                this.SetCarriers(value);
            }
        }
        
        public virtual unsafe FPServiceLib.SdeInitializationData* GetUnmanaged() {
            FPServiceLib.SdeInitializationData* retVal = this.m_UnmanagedCore;
            return retVal;
        }

        protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.Dispose_FPServiceLib_SdeInitializationData();
            }
        }
    }

    public partial class SdeInitializationData : IDisposable {
        public  void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Class SdeOpeningData

    public partial class SdeOpeningData {
        private unsafe FPServiceLib.SdeOpeningData* m_UnmanagedCore;
        /// <summary>
        /// Each version property reads a native release pair and formats it as "main.sub". This one
        /// uses the controller version, MeterProtocolVersion uses the meter controller version, and
        /// RunningProtocolVersion uses the third native release field.
        /// </summary>
        public unsafe string ScaleProtocolVersion {
            get {
                string retVal = SdeLiterals.GetSDEReleaseString(FPServiceLib.SdeOpeningData_GetControllerVersion_SdeRelease(this.m_UnmanagedCore));
                return retVal;
            }
        }
        
        public unsafe string MeterProtocolVersion {
            get {
                string retVal = SdeLiterals.GetSDEReleaseString(FPServiceLib.SdeOpeningData_GetMeterControllerVersion_SdeRelease(this.m_UnmanagedCore));
                return retVal;
            }
        }
        
        public unsafe string RunningProtocolVersion {
            get {
                string retVal = SdeLiterals.GetSDEReleaseString(FPServiceLib.SdeOpeningData_GetSherlockVersion_SdeRelease(this.m_UnmanagedCore));
                return retVal;
            }
        }
        
        /// <summary>
        /// The getter treats any nonzero native flag as true. The setter always writes exactly 1 or
        /// 0.
        /// </summary>
        public unsafe bool ReinitRequested {
            [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get {
                return FPServiceLib.SdeOpeningData_IsReinitRequested(this.m_UnmanagedCore) != 0;
            }
            [param: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set {
                FPServiceLib.SdeOpeningData_SetReinitRequested(this.m_UnmanagedCore, (value ? ((byte)(1)) : ((byte)(0))));
            }
        }
        
        public virtual unsafe FPServiceLib.SdeOpeningData* GetUnmanaged() {
            FPServiceLib.SdeOpeningData* retVal = this.m_UnmanagedCore;
            return retVal;
        }

        protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.Dispose_FPServiceLib_SdeOpeningData();
            }
        }
    }

    public partial class SdeOpeningData : IDisposable {
        public  void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Class SdeWeighingData

    public partial class SdeWeighingData {
        private unsafe FPServiceLib.SdeWeighingData* m_UnmanagedCore;
        /// <summary>
        /// Each read wraps the native carrier pointer in a new SdeCarrier, so repeated reads give
        /// distinct managed objects over the same native carrier. The setter passes the given
        /// carrier's pointer, and a null value throws a NullReferenceException before any native
        /// call.
        /// </summary>
        public unsafe SdeCarrier Carrier {
            get {
                SdeCarrier retVal = new SdeCarrier(FPServiceLib.SdeWeighingData_GetCarrier_SdeCarrier(this.m_UnmanagedCore));
                return retVal;
            }
            set {
                FPServiceLib.SdeWeighingData_SetCarrier_SdeCarrier(this.m_UnmanagedCore, value.GetUnmanaged());
            }
        }
        
        /// <summary>
        /// Reads the first four bytes of the native franking value structure as a single 32-bit
        /// integer. MailParameters and ProductCode below read their native structures the same way.
        /// </summary>
        public unsafe int FrankingValue {
            get {
                int retVal = (*((int*)(FPServiceLib.SdeWeighingData_GetFrankingValue_SdeFrankingValue(this.m_UnmanagedCore))));
                return retVal;
            }
        }
        
        public unsafe int MailParameters {
            get {
                int retVal = (*((int*)(FPServiceLib.SdeWeighingData_GetMailParameters_SdeMailParameters(this.m_UnmanagedCore))));
                return retVal;
            }
        }
        
        public unsafe int ProductCode {
            get {
                int retVal = (*((int*)(FPServiceLib.SdeWeighingData_GetProductCode_SdeProductIdentifier(this.m_UnmanagedCore))));
                return retVal;
            }
        }
        
        /// <summary>
        /// Raw unsigned 16-bit weight; WeightFormat reports which unit it is in.
        /// </summary>
        public unsafe ushort Weight {
            get {
                ushort retVal = (*FPServiceLib.SdeWeighingData_GetWeight_ushort(this.m_UnmanagedCore));
                return retVal;
            }
        }
        
        public unsafe byte WeightClass {
            get {
                byte retVal = (*FPServiceLib.SdeWeighingData_GetWeightClass_ubyte(this.m_UnmanagedCore));
                return retVal;
            }
        }
        
        public unsafe string SdeReleaseVersion {
            get {
                string retVal = SdeLiterals.GetSDEReleaseString(FPServiceLib.SdeWeighingData_GetSdeReleaseVersion_SdeRelease(this.m_UnmanagedCore));
                return retVal;
            }
        }
        
        public unsafe string RateTableVersion {
            get {
                string retVal = SdeLiterals.GetSDEReleaseString(FPServiceLib.SdeWeighingData_GetRateTableVersion_SdeRelease(this.m_UnmanagedCore));
                return retVal;
            }
        }
        
        /// <summary>
        /// A native format byte of 1 maps to Gram, and every other value, including 0, maps to
        /// Ounce. The result is returned as a boxed System.Enum, so callers cast it to
        /// EWeightFormats.
        /// </summary>
        public unsafe System.Enum WeightFormat {
            get {
                if (((*FPServiceLib.SdeWeighingData_GetWeightFormat_ubyte(this.m_UnmanagedCore)) 
                            == 1)) {
                    return EWeightFormats.Gram;
                }
                else {
                    return EWeightFormats.Ounce;
                }
            }
        }
        
        public virtual unsafe FPServiceLib.SdeWeighingData* GetUnmanaged() {
            FPServiceLib.SdeWeighingData* retVal = this.m_UnmanagedCore;
            return retVal;
        }

        protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.Dispose_FPServiceLib_SdeWeighingData();
            }
        }
    }

    public partial class SdeWeighingData : IDisposable {
        public  void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Class SdeGetWeighingDataProvider

    public partial class SdeGetWeighingDataProvider : IServiceProvider {
        private unsafe FPServiceLib.SdeGetWeighingDataProvider* m_UnmanagedCore;
        private ConnectionInfo m_ConnectionInfo;
        /// <summary>
        /// Static, so one subscriber list serves every provider instance. Handlers receive data
        /// from any instance, and subscriptions outlive the disposal of a provider.
        /// </summary>
        private static OnWeighingDataDelegate OnWeighingDataCallbacks;
        
        /// <summary>
        /// For a static member, Synchronized locks on the type, so concurrent add and remove calls
        /// cannot lose a handler while combining delegates.
        /// </summary>
        public static event OnWeighingDataDelegate OnWeighingData {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                OnWeighingDataCallbacks = ((OnWeighingDataDelegate)(System.Delegate.Combine(OnWeighingDataCallbacks, value)));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                OnWeighingDataCallbacks = ((OnWeighingDataDelegate)(System.Delegate.Remove(OnWeighingDataCallbacks, value)));
            }
        }
        
       /// <summary>
       /// Copies the field to a local before the null check, so an unsubscribe between the check
       /// and the call cannot cause a NullReferenceException. With several subscribers, all run in
       /// order and only the last one's return value is passed back. With none, the method returns
       /// 0.
       /// </summary>
       [SpecialNameAttribute]
       protected static uint
          raise_OnWeighingData(SdeWeighingData value0) {
          OnWeighingDataDelegate handler = null;

          handler = OnWeighingDataCallbacks;
          if (handler != null) {
             return handler(value0);
          }
          return 0;
       }

        /// <summary>
        /// Error subscribers are static and shared across instances in the same way as the
        /// weighing-data list.
        /// </summary>
        private static OnWeighingErrorDelegate OnWeighingErrorCallbacks;
        
        public static event OnWeighingErrorDelegate OnWeighingError {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                OnWeighingErrorCallbacks = ((OnWeighingErrorDelegate)(System.Delegate.Combine(OnWeighingErrorCallbacks, value)));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                OnWeighingErrorCallbacks = ((OnWeighingErrorDelegate)(System.Delegate.Remove(OnWeighingErrorCallbacks, value)));
            }
        }
        
       /// <summary>
       /// Same snapshot-and-invoke pattern as raise_OnWeighingData: it returns the last handler's
       /// result, or 0 when there are no subscribers.
       /// </summary>
       [SpecialNameAttribute]
       protected static uint
          raise_OnWeighingError(ErrorInfo value0) {
          OnWeighingErrorDelegate handler = null;

          handler = OnWeighingErrorCallbacks;
          if (handler != null) {
             return handler(value0);
          }
          return 0;
       }

        /// <summary>
        /// Static list of scale connection subscribers, guarded by the same type-level lock on add
        /// and remove.
        /// </summary>
        private static OnScaleConnectionChangedDelegate OnScaleConnectionChangedCallbacks;
        
        public static event OnScaleConnectionChangedDelegate OnScaleConnectionChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                OnScaleConnectionChangedCallbacks = ((OnScaleConnectionChangedDelegate)(System.Delegate.Combine(OnScaleConnectionChangedCallbacks, value)));
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                OnScaleConnectionChangedCallbacks = ((OnScaleConnectionChangedDelegate)(System.Delegate.Remove(OnScaleConnectionChangedCallbacks, value)));
            }
        }
        
        /// <summary>
        /// Passes the connection flag through unchanged and returns 0 when nobody is subscribed.
        /// </summary>
        [SpecialNameAttribute]
        protected static uint raise_OnScaleConnectionChanged([MarshalAs(UnmanagedType.U1)] bool value0) {
            OnScaleConnectionChangedDelegate handler = null;
            handler = OnScaleConnectionChangedCallbacks;
            if ((handler != null)) {
                return handler(value0);
            }
            return 0;
        }
        
        /// <summary>
        /// Entry point for native weighing data. It wraps the pointer in a new SdeWeighingData and
        /// raises the event, returning the handler's uint to the caller. The wrapper holds only the
        /// pointer, so handlers read native memory each time they access a property.
        /// </summary>
        public static unsafe uint HandleOnWeighingData(FPServiceLib.SdeWeighingData* rWeighingData) {
            uint retVal = SdeGetWeighingDataProvider.raise_OnWeighingData(new SdeWeighingData(rWeighingData));
            return retVal;
        }
        
        /// <summary>
        /// Converts nothing: it forwards the native connection flag to the static event and returns
        /// the handler's result.
        /// </summary>
        public static uint HandleOnScaleConnectionChanged([MarshalAs(UnmanagedType.U1)] bool isConnected) {
            uint retVal = SdeGetWeighingDataProvider.raise_OnScaleConnectionChanged(isConnected);
            return retVal;
        }
        
        /// <summary>
        /// Unlike the other providers, this one calls its own native Run function directly instead
        /// of a base-type Run through a cast.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool Run() {
            bool retVal = FPServiceLib.SdeGetWeighingDataProvider_Run(this.m_UnmanagedCore);
            return retVal;
        }
        
        private GCHandle m_HandleWeighingData;
        private GCHandle m_HandleWeighingError;
        private GCHandle m_HandleScaleConnectionChanged;
        /// <summary>
        /// Zero means the timeout is not sent: Start forwards it to native code only when it is
        /// greater than zero.
        /// </summary>
        private uint m_KeepAliveTimeout;
        private bool m_Started;
        /// <summary>
        /// Only stores the value, which is applied on the next Start. A change after Start has no
        /// effect until Start runs again.
        /// </summary>
        public void SetKeepAliveTimeout(uint keepAliveTimeout) {
            this.m_KeepAliveTimeout = keepAliveTimeout;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Start() {
            if ((m_KeepAliveTimeout > 0)) {
                FPServiceLib.SdeGetWeighingDataProvider_SetKeepAliveTimeout(this.m_UnmanagedCore, m_KeepAliveTimeout);
            }

            // Records the native start result. Stop acts only if this was true.
            m_Started = FPServiceLib.SdeGetWeighingDataProvider_Start(this.m_UnmanagedCore);
            bool retVal = m_Started;
            return retVal;
        }
        /// <summary>
        /// Calls the native Stop only after a successful Start, then clears the flag. A second
        /// Stop, or a Stop after a failed Start, therefore makes no native call.
        /// </summary>
        public unsafe void Stop() {
            if (m_Started) {
                FPServiceLib.SdeGetWeighingDataProvider_Stop(this.m_UnmanagedCore);
                m_Started = false;
            }
        }

        /// <summary>
        /// Follows the shared pattern: managed disposal runs the Dispose_ routine and returns, and
        /// only the finalizer path runs the Finalize_ routine.
        /// </summary>
        protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.Dispose_FPServiceLib_SdeGetWeighingDataProvider();
                return;
            }
            this.Finalize_FPServiceLib_SdeGetWeighingDataProvider();
        }
    }

    public partial class SdeGetWeighingDataProvider : IDisposable {
        public  void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Class SdeRunInitializeProvider

    public partial class SdeRunInitializeProvider : IServiceProvider {
        private unsafe FPServiceLib.SdeRunInitializeProvider* m_UnmanagedCore;
        /// <summary>
        /// GetInitData returns this same instance on every call, so all callers share one
        /// SdeInitializationData.
        /// </summary>
        private SdeInitializationData m_InitData;
        public SdeInitializationData GetInitData() {
            SdeInitializationData retVal = this.m_InitData;
            return retVal;
        }
        
        /// <summary>
        /// The Sde providers cast to SdeServiceProvider rather than to the ServiceProvider type
        /// used by the accounting and meter providers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool Run() {
            bool retVal = FPServiceLib.SdeServiceProvider_Run(((FPServiceLib.SdeServiceProvider*)(this.m_UnmanagedCore)));
            return retVal;
        }

        protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.Dispose_FPServiceLib_SdeRunInitializeProvider();
                return;
            }
            this.Finalize_FPServiceLib_SdeRunInitializeProvider();
        }
    }

    public partial class SdeRunInitializeProvider : IDisposable {
        public  void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Class SdeRunOpeningProvider

    public partial class SdeRunOpeningProvider : IServiceProvider {
        private unsafe FPServiceLib.SdeRunOpeningProvider* m_UnmanagedCore;
        /// <summary>
        /// Shares the SdeServiceProvider Run path with the initialize and weighing-data run
        /// providers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool Run() {
            bool retVal = FPServiceLib.SdeServiceProvider_Run(((FPServiceLib.SdeServiceProvider*)(this.m_UnmanagedCore)));
            return retVal;
        }

        protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.Dispose_FPServiceLib_SdeRunOpeningProvider();
                return;
            }
            this.Finalize_FPServiceLib_SdeRunOpeningProvider();
        }
    }

    public partial class SdeRunOpeningProvider : IDisposable {
        public  void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Class SdeRunWeighingDataProvider

    public partial class SdeRunWeighingDataProvider : IServiceProvider {
        private unsafe FPServiceLib.SdeRunWeighingDataProvider* m_UnmanagedCore;
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool Run() {
            bool retVal = FPServiceLib.SdeServiceProvider_Run(((FPServiceLib.SdeServiceProvider*)(this.m_UnmanagedCore)));
            return retVal;
        }

        protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.Dispose_FPServiceLib_SdeRunWeighingDataProvider();
                return;
            }
            this.Finalize_FPServiceLib_SdeRunWeighingDataProvider();
        }
    }

    public partial class SdeRunWeighingDataProvider : IDisposable {
        public  void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Class SdGetStatusProvider

    public partial class SdGetStatusProvider : IGetStatusProvider {
        private unsafe FPServiceLib.PsdGetStatusProvider* m_UnmanagedCore;
        /// <summary>
        /// Runs through the general ServiceProvider entry point, like the accounting and meter
        /// providers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool Run() {
            bool retVal = FPServiceLib.ServiceProvider_Run(((FPServiceLib.ServiceProvider*)(this.m_UnmanagedCore)));
            return retVal;
        }

        protected virtual void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.Dispose_FPServiceLib_SdGetStatusProvider();
                return;
            }
            this.Finalize_FPServiceLib_SdGetStatusProvider();
        }
    }

    public partial class SdGetStatusProvider : IDisposable {
        public  void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region Class TcpConnectionInfo

    public partial class TcpConnectionInfo : ConnectionInfo {
        /// <summary>
        /// The m_UnmanagedCore field comes from the ConnectionInfo base and is cast to the TCP type
        /// for each call. The native string's c_str characters are copied into a new managed string
        /// up to the terminating null, decoded with the default ANSI code page.
        /// </summary>
        public unsafe string GetHost() {
            string retVal = new string(FPServiceLib.StdString_c_str(FPServiceLib.TcpConnectionInfo_GetHost(((FPServiceLib.TcpConnectionInfo*)(this.m_UnmanagedCore)))));
            return retVal;
        }
        
        public unsafe void SetHost(string host) {
            // A non-empty host is copied into a temporary ANSI buffer that is freed right after
            // the call. A null or empty host sends a null pointer to native code instead.
            if (!string.IsNullOrEmpty(host)) {
                sbyte* tmp = (sbyte*)Marshal.StringToHGlobalAnsi(host).ToPointer();
                FPServiceLib.TcpConnectionInfo_SetHost(((FPServiceLib.TcpConnectionInfo*)(this.m_UnmanagedCore)), tmp);
                Marshal.FreeHGlobal(((System.IntPtr)(tmp)));
            }
            else {
                FPServiceLib.TcpConnectionInfo_SetHost(((FPServiceLib.TcpConnectionInfo*)(this.m_UnmanagedCore)), null);
            }
        }
        
        public unsafe int GetPortNum() {
            int retVal = FPServiceLib.TcpConnectionInfo_GetPortNum(((FPServiceLib.TcpConnectionInfo*)(this.m_UnmanagedCore)));
            return retVal;
        }
        
        /// <summary>
        /// The port is passed as a plain int with no range check, so values outside 0–65535 reach
        /// native code unchanged.
        /// </summary>
        public unsafe void SetPortNum(int port) {
            FPServiceLib.TcpConnectionInfo_SetPortNum(((FPServiceLib.TcpConnectionInfo*)(this.m_UnmanagedCore)), port);
        }
        
        /// <summary>
        /// Returns the base-typed pointer without a cast, because the stored field already has the
        /// ConnectionInfo type.
        /// </summary>
        public override unsafe FPServiceLib.ConnectionInfo* GetUnmanaged() {
            FPServiceLib.ConnectionInfo* retVal = this.m_UnmanagedCore;
            return retVal;
        }

        /// <summary>
        /// The finally block makes base disposal run even if the TCP-specific routine throws. On
        /// the finalizer path, only the base routine runs, with false.
        /// </summary>
        protected override void Dispose([MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                try {
                    this.Dispose_FPServiceLib_TcpConnectionInfo();
                }
                finally {
                    base.Dispose(true);
                }
                return;
            }
            base.Dispose(false);
        }
    }

    #endregion

    #region Enum EWeightFormats

    /// <summary>
    /// Gram matches the native format byte 1 that WeightFormat tests. Ounce is 2, but WeightFormat
    /// returns it for every byte other than 1.
    /// </summary>
    public enum EWeightFormats : int {
        Ounce = 2,
        Gram = 1,
    }

    #endregion

    #region Enum FlowControl

    public enum FlowControl : int {
        USE_AUTO_FLOW_CONTROL = 3,
        USE_RTS_CTS_AS_DTE = 2,
        USE_RTS_CTS_AS_DCE = 1,
        NONE = 0,
    }

    #endregion

    #region Delegate HandleOnDataDelegate

    /// <summary>
    /// The internal Handle delegates take raw native pointers, while the public On delegates take
    /// managed wrappers or strings. Static handlers such as HandleOnWeighingData convert from one
    /// to the other before raising events.
    /// </summary>
    unsafe delegate uint HandleOnDataDelegate(FPServiceLib.KaratMsg.KaratMsgPayload* rKaratPayload, FPServiceLib.std.queue.Byte.Interface* port);

    #endregion

    #region Delegate HandleOnDataDelegateEx

    unsafe delegate uint HandleOnDataDelegateEx(FPServiceLib.KaratMsg.KaratMsgPayload* rKaratPayload, FPServiceLib.std.queue.Byte.Interface* port);

    #endregion

    #region Interface IGetStatusProvider

    /// <summary>
    /// Status providers combine the common Run and GetErrorInfo contract with disposal. They add a
    /// ushort item request list and a byte array of returned status items.
    /// </summary>
    public interface IGetStatusProvider : IServiceProvider, IDisposable {
        byte[] GetStatusItems();
        void SetStatusItemRequestList(ushort[] itemList);
    }

    #endregion

    #region Interface IServiceProvider

    /// <summary>
    /// Common contract of every provider: Run performs the native operation and returns its outcome
    /// as a one-byte boolean, and GetErrorInfo returns the error details as an ErrorInfo.
    /// </summary>
    public interface IServiceProvider {
        [return: MarshalAs(UnmanagedType.U1)]
        bool Run();
        ErrorInfo GetErrorInfo();
    }

    #endregion

    #region Delegate OnDataDelegate

    public delegate uint OnDataDelegate(KaratMsgPayload karatMsgPayload, string port);

    #endregion

    #region Delegate OnDataDelegateEx

    public delegate uint OnDataDelegateEx(KaratMsgPayload karatMsgPayload, string port);

    #endregion

    #region Delegate OnErrorDelegate

    public delegate uint OnErrorDelegate(ErrorInfo errorInfo);

    #endregion

    #region Delegate OnErrorDelegateEx

    /// <summary>
    /// The Ex variants add a port string alongside the payload or error, matching the extra native
    /// queue argument of their Handle counterparts.
    /// </summary>
    public delegate uint OnErrorDelegateEx(ErrorInfo errorInfo, string port);

    #endregion

    #region Delegate OnImprintDataDelegate

    public delegate uint OnImprintDataDelegate(ImprintData imprintData);

    #endregion

    #region Delegate OnImprintErrorDelegate

    public delegate uint OnImprintErrorDelegate(ErrorInfo errorInfo);

    #endregion

    #region Delegate OnScaleConnectionChangedDelegate

    /// <summary>
    /// The uint a subscriber returns is passed back through raise_OnScaleConnectionChanged and
    /// HandleOnScaleConnectionChanged to the native caller.
    /// </summary>
    public delegate uint OnScaleConnectionChangedDelegate([MarshalAs(UnmanagedType.U1)] bool isConnected);

    #endregion

    #region Delegate OnWeighingDataDelegate

    /// <summary>
    /// The SdeWeighingData given to subscribers is a new wrapper over the native pointer, created
    /// for each callback by HandleOnWeighingData.
    /// </summary>
    public delegate uint OnWeighingDataDelegate(SdeWeighingData weighingData);

    #endregion

    #region Delegate OnWeighingErrorDelegate

    public delegate uint OnWeighingErrorDelegate(ErrorInfo errorInfo);

    #endregion

    #region Delegate HandleOnErrorDelegate

    unsafe delegate uint HandleOnErrorDelegate(FPServiceLib.ErrorInfo* rErrorInfo);

    #endregion

    #region Delegate HandleOnErrorDelegateEx

    unsafe delegate uint HandleOnErrorDelegateEx(FPServiceLib.ErrorInfo* rErrorInfo, FPServiceLib.std.queue.Byte.Interface* port);

    #endregion

    #region Delegate HandleOnImprintDataDelegate

    unsafe delegate uint HandleOnImprintDataDelegate(FPServiceLib.ImprintData* rImprintData);

    #endregion

    #region Delegate HandleOnImprintErrorDelegate

    unsafe delegate uint HandleOnImprintErrorDelegate(FPServiceLib.ErrorInfo* rErrorInfo);

    #endregion

    #region Delegate HandleOnScaleConnectionChangedDelegate

    delegate uint HandleOnScaleConnectionChangedDelegate([MarshalAs(UnmanagedType.U1)] bool isConnected);

    #endregion

    #region Delegate HandleOnWeighingDataDelegate

    /// <summary>
    /// HandleOnWeighingData matches this signature, taking the native pointer and returning the
    /// managed handler's uint result.
    /// </summary>
    unsafe delegate uint HandleOnWeighingDataDelegate(FPServiceLib.SdeWeighingData* rWeighingData);

    #endregion

    #region Delegate HandleOnWeighingErrorDelegate

    unsafe delegate uint HandleOnWeighingErrorDelegate(FPServiceLib.ErrorInfo* rErrorInfo);

    #endregion
}
