/*
 * The rest of the FPServiceLib wrappers: the constructors that create or take their native
 * objects, the Dispose_ and Finalize_ routines that the Dispose(bool) bodies call, GetErrorInfo,
 * the status request list, the initialization data setters, and the native callbacks of the
 * weighing provider. A provider owns its native object and deletes it; a data wrapper over a
 * pointer that another object owns only lets go of the pointer.
 */
namespace ZENLEVIO.ServiceLibManaged {
    using System;
    using System.Runtime.InteropServices;

    #region Class ConnectionInfo

    public partial class ConnectionInfo : IDisposable {
        /// <summary>
        /// Protected so the TcpConnectionInfo constructor can store its record here under the base
        /// pointer type.
        /// </summary>
        protected unsafe FPServiceLib.ConnectionInfo* m_UnmanagedCore;

        public virtual unsafe FPServiceLib.ConnectionInfo* GetUnmanaged() {
            return this.m_UnmanagedCore;
        }

        /// <summary>
        /// Deletes the native record whether or not disposing is true, then nulls the field so
        /// GetUnmanaged returns null afterwards.
        /// </summary>
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            FPServiceLib.ConnectionInfo_Delete(this.m_UnmanagedCore);
            this.m_UnmanagedCore = null;
        }

        public void Dispose() {
            this.Dispose(true);
            // Tells the runtime not to run a finalizer for an object that is already disposed.
            GC.SuppressFinalize(this);
        }
    }

    public partial class TcpConnectionInfo {
        public unsafe TcpConnectionInfo() {
            // The TCP record is stored as the base ConnectionInfo pointer and cast back to
            // TcpConnectionInfo wherever a TCP-only call needs it.
            this.m_UnmanagedCore = (FPServiceLib.ConnectionInfo*)FPServiceLib.TcpConnectionInfo_New();
        }

        private unsafe void Dispose_FPServiceLib_TcpConnectionInfo() {
            // Only DeleteHost is called on the record here; the record itself is deleted in
            // ConnectionInfo.Dispose(bool).
            FPServiceLib.TcpConnectionInfo_DeleteHost((FPServiceLib.TcpConnectionInfo*)this.m_UnmanagedCore);
        }
    }

    #endregion

    #region Classes ErrorInfo, KaratMsgPayload, ImprintData

    /// <summary>
    /// Reads the native error record each time a property is read.
    /// </summary>
    public partial class ErrorInfo {
        /// <summary>
        /// Not owned: ErrorInfo has no Dispose and never frees this record, which stays with
        /// whatever handed out the pointer.
        /// </summary>
        private unsafe FPServiceLib.ErrorInfo* m_UnmanagedCore;

        public unsafe ErrorInfo(FPServiceLib.ErrorInfo* errorInfo) {
            this.m_UnmanagedCore = errorInfo;
        }

        public unsafe uint ErrorCode {
            get { return (*FPServiceLib.ErrorInfo_GetCode_uint(this.m_UnmanagedCore)); }
        }

        public unsafe string ErrorText {
            // new string(sbyte*) copies up to the first zero byte into a fresh managed string; a
            // null pointer gives an empty string.
            get { return new string(FPServiceLib.ErrorInfo_GetText(this.m_UnmanagedCore)); }
        }
    }

    public partial class KaratMsgPayload {
    }

    public partial class ImprintData {
    }

    #endregion

    #region Providers

    public partial class CuPerformAccountingProvider {
        /// <summary>
        /// The provider allocates and owns its native object from here until Finalize_ deletes it;
        /// the other providers below follow the same pattern.
        /// </summary>
        public unsafe CuPerformAccountingProvider() {
            this.m_UnmanagedCore = FPServiceLib.CuPerformAccountingProvider_New();
        }

        public virtual unsafe ErrorInfo GetErrorInfo() {
            // Each call wraps the provider's error record in a new ErrorInfo, casting to the base
            // ServiceProvider type that ServiceProvider_GetErrorInfo takes.
            return new ErrorInfo(FPServiceLib.ServiceProvider_GetErrorInfo((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore));
        }

        private void Dispose_FPServiceLib_CuPerformAccountingProvider() {
            // Dispose_ only delegates to Finalize_, so both routines end in the same delete.
            this.Finalize_FPServiceLib_CuPerformAccountingProvider();
        }

        private unsafe void Finalize_FPServiceLib_CuPerformAccountingProvider() {
            // Deleted through the base ServiceProvider pointer, then nulled so the wrapper keeps
            // no pointer to freed memory.
            FPServiceLib.ServiceProvider_Delete((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore);
            this.m_UnmanagedCore = null;
        }
    }

    public partial class CuSetMeterProvider {
        public unsafe CuSetMeterProvider() {
            // Same ownership as CuPerformAccountingProvider: created here, deleted in Finalize_.
            this.m_UnmanagedCore = FPServiceLib.CuSetMeterProvider_New();
        }

        public virtual unsafe ErrorInfo GetErrorInfo() {
            return new ErrorInfo(FPServiceLib.ServiceProvider_GetErrorInfo((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore));
        }

        private void Dispose_FPServiceLib_CuSetMeterProvider() {
            this.Finalize_FPServiceLib_CuSetMeterProvider();
        }

        private unsafe void Finalize_FPServiceLib_CuSetMeterProvider() {
            FPServiceLib.ServiceProvider_Delete((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore);
            this.m_UnmanagedCore = null;
        }
    }

    public partial class CuSetMeterProviderExtended {
        public unsafe CuSetMeterProviderExtended() {
            this.m_UnmanagedCore = FPServiceLib.CuSetMeterProviderExtended_New();
        }

        public virtual unsafe ErrorInfo GetErrorInfo() {
            return new ErrorInfo(FPServiceLib.ServiceProvider_GetErrorInfo((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore));
        }

        private void Dispose_FPServiceLib_CuSetMeterProviderExtended() {
            this.Finalize_FPServiceLib_CuSetMeterProviderExtended();
        }

        private unsafe void Finalize_FPServiceLib_CuSetMeterProviderExtended() {
            FPServiceLib.ServiceProvider_Delete((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore);
            this.m_UnmanagedCore = null;
        }
    }

    public partial class SdGetStatusProvider {
        public unsafe SdGetStatusProvider() {
            // Backed by the native PsdGetStatusProvider, owned and deleted like the other
            // providers.
            this.m_UnmanagedCore = FPServiceLib.PsdGetStatusProvider_New();
        }

        public virtual unsafe ErrorInfo GetErrorInfo() {
            return new ErrorInfo(FPServiceLib.ServiceProvider_GetErrorInfo((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore));
        }

        public unsafe void SetStatusItemRequestList(ushort[] itemList) {
            fixed (ushort* items = itemList) {
                // fixed yields a null pointer for an empty array, so an empty list is sent as null
                // with count 0; a null list throws NullReferenceException when Length is read.
                FPServiceLib.PsdGetStatusProvider_SetStatusItemRequestList(this.m_UnmanagedCore, items, itemList.Length);
            }
        }

        /// <summary>
        /// Copies the status bytes of the last Run; empty when that Run failed or none ran.
        /// </summary>
        public unsafe byte[] GetStatusItems() {
            int length;
            // The native call reports the byte count through length and returns the buffer
            // address.
            byte* items = FPServiceLib.PsdGetStatusProvider_GetStatusItems(this.m_UnmanagedCore, &length);
            byte[] retVal = new byte[length];
            // The bytes are copied into a managed array so the result no longer depends on the
            // native buffer after this call; a length of 0 copies nothing and returns an empty
            // array.
            Marshal.Copy((IntPtr)items, retVal, 0, length);
            return retVal;
        }

        private void Dispose_FPServiceLib_SdGetStatusProvider() {
            this.Finalize_FPServiceLib_SdGetStatusProvider();
        }

        private unsafe void Finalize_FPServiceLib_SdGetStatusProvider() {
            FPServiceLib.ServiceProvider_Delete((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore);
            this.m_UnmanagedCore = null;
        }
    }

    public partial class SdeRunInitializeProvider {
        /// <summary>
        /// The init data wraps the provider's own native record, which Run fills.
        /// </summary>
        public unsafe SdeRunInitializeProvider() {
            this.m_UnmanagedCore = FPServiceLib.SdeRunInitializeProvider_New();
            // Order matters here: the record pointer can only be asked of a provider that already
            // exists.
            this.m_InitData = new SdeInitializationData(FPServiceLib.SdeRunInitializeProvider_GetInitData(this.m_UnmanagedCore));
        }

        public virtual unsafe ErrorInfo GetErrorInfo() {
            return new ErrorInfo(FPServiceLib.ServiceProvider_GetErrorInfo((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore));
        }

        private void Dispose_FPServiceLib_SdeRunInitializeProvider() {
            this.Finalize_FPServiceLib_SdeRunInitializeProvider();
        }

        private unsafe void Finalize_FPServiceLib_SdeRunInitializeProvider() {
            FPServiceLib.ServiceProvider_Delete((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore);
            this.m_UnmanagedCore = null;
        }
    }

    public partial class SdeRunOpeningProvider {
        private SdeOpeningData m_OpeningData;

        public unsafe SdeRunOpeningProvider() {
            this.m_UnmanagedCore = FPServiceLib.SdeRunOpeningProvider_New();
            // As in SdeRunInitializeProvider, the provider is created before its opening data
            // record is taken from it, and that one wrapper is kept for the provider's life.
            this.m_OpeningData = new SdeOpeningData(FPServiceLib.SdeRunOpeningProvider_GetOpeningData(this.m_UnmanagedCore));
        }

        /// <summary>
        /// Like GetInitData, returns the one SdeOpeningData over the provider's record, which Run
        /// fills.
        /// </summary>
        public SdeOpeningData GetOpeningData() {
            return this.m_OpeningData;
        }

        public virtual unsafe ErrorInfo GetErrorInfo() {
            return new ErrorInfo(FPServiceLib.ServiceProvider_GetErrorInfo((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore));
        }

        private void Dispose_FPServiceLib_SdeRunOpeningProvider() {
            this.Finalize_FPServiceLib_SdeRunOpeningProvider();
        }

        private unsafe void Finalize_FPServiceLib_SdeRunOpeningProvider() {
            FPServiceLib.ServiceProvider_Delete((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore);
            this.m_UnmanagedCore = null;
        }
    }

    public partial class SdeRunWeighingDataProvider {
        public unsafe SdeRunWeighingDataProvider() {
            // Owned like the other providers; no data wrapper is made for this one.
            this.m_UnmanagedCore = FPServiceLib.SdeRunWeighingDataProvider_New();
        }

        public virtual unsafe ErrorInfo GetErrorInfo() {
            return new ErrorInfo(FPServiceLib.ServiceProvider_GetErrorInfo((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore));
        }

        private void Dispose_FPServiceLib_SdeRunWeighingDataProvider() {
            this.Finalize_FPServiceLib_SdeRunWeighingDataProvider();
        }

        private unsafe void Finalize_FPServiceLib_SdeRunWeighingDataProvider() {
            FPServiceLib.ServiceProvider_Delete((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore);
            this.m_UnmanagedCore = null;
        }
    }

    public partial class SdeGetWeighingDataProvider {
        /// <summary>
        /// Keeps the three handler delegates alive through GCHandles and hands their function
        /// pointers to the native provider, which calls them while it runs.
        /// </summary>
        public unsafe SdeGetWeighingDataProvider(ConnectionInfo connectionInfo) {
            // Keeping the managed ConnectionInfo referenced ties its reachability to this
            // provider, whose native object was built over its pointer.
            this.m_ConnectionInfo = connectionInfo;
            this.m_UnmanagedCore = FPServiceLib.SdeGetWeighingDataProvider_New(connectionInfo.GetUnmanaged());
            // Delegates over static handlers: the events they raise are static, so every
            // SdeGetWeighingDataProvider feeds the same subscribers.
            HandleOnWeighingDataDelegate onData = new HandleOnWeighingDataDelegate(SdeGetWeighingDataProvider.HandleOnWeighingData);
            HandleOnWeighingErrorDelegate onError = new HandleOnWeighingErrorDelegate(SdeGetWeighingDataProvider.HandleOnWeighingError);
            HandleOnScaleConnectionChangedDelegate onConnection = new HandleOnScaleConnectionChangedDelegate(SdeGetWeighingDataProvider.HandleOnScaleConnectionChanged);
            // Without these handles the delegates could be collected once the constructor returns,
            // leaving the native side with function pointers whose delegates are gone.
            this.m_HandleWeighingData = GCHandle.Alloc(onData);
            this.m_HandleWeighingError = GCHandle.Alloc(onError);
            this.m_HandleScaleConnectionChanged = GCHandle.Alloc(onConnection);
            // The function pointers come from the same delegates the handles hold, so they stay
            // callable until the handles are freed.
            FPServiceLib.SdeGetWeighingDataProvider_SetCallbacks(this.m_UnmanagedCore, Marshal.GetFunctionPointerForDelegate(onData), Marshal.GetFunctionPointerForDelegate(onError), Marshal.GetFunctionPointerForDelegate(onConnection));
        }

        public static unsafe uint HandleOnWeighingError(FPServiceLib.ErrorInfo* rErrorInfo) {
            // Wraps the native record without copying it and passes the subscriber's return value
            // back to the native caller.
            uint retVal = SdeGetWeighingDataProvider.raise_OnWeighingError(new ErrorInfo(rErrorInfo));
            return retVal;
        }

        public virtual unsafe ErrorInfo GetErrorInfo() {
            return new ErrorInfo(FPServiceLib.ServiceProvider_GetErrorInfo((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore));
        }

        private void Dispose_FPServiceLib_SdeGetWeighingDataProvider() {
            this.Finalize_FPServiceLib_SdeGetWeighingDataProvider();
        }

        /// <summary>
        /// Deleting the native provider stops its scale first, so the handles are freed only when
        /// no callback can come any more.
        /// </summary>
        private unsafe void Finalize_FPServiceLib_SdeGetWeighingDataProvider() {
            FPServiceLib.ServiceProvider_Delete((FPServiceLib.ServiceProvider*)this.m_UnmanagedCore);
            this.m_UnmanagedCore = null;
            // One IsAllocated check covers all three handles because the constructor allocates
            // them together; Free clears the handle field, so a second call skips this block.
            if (this.m_HandleWeighingData.IsAllocated) {
                this.m_HandleWeighingData.Free();
                this.m_HandleWeighingError.Free();
                this.m_HandleScaleConnectionChanged.Free();
            }
        }
    }

    #endregion

    #region Data wrappers

    public partial class SdeCarrier {
        public unsafe SdeCarrier(FPServiceLib.SdeCarrier* carrier) {
            // Stores a pointer it does not own; the wrapper never deletes it.
            this.m_UnmanagedCore = carrier;
        }

        private unsafe void Dispose_FPServiceLib_SdeCarrier() {
            // Only forgets the pointer; the native carrier is left to its owner.
            this.m_UnmanagedCore = null;
        }
    }

    public partial class SdeInitializationData {
        public unsafe SdeInitializationData(FPServiceLib.SdeInitializationData* initData) {
            // Holds the record pointer without owning it.
            this.m_UnmanagedCore = initData;
        }

        /// <summary>
        /// Splits the year into century and two-digit year, the reverse of ConvertFromMeterDateTime.
        /// </summary>
        public unsafe void SetMeterDateTime(System.DateTime value) {
            // Year / 100 and Year % 100 both fit a byte, so a Year of 2105 is sent as century 21
            // and year 5; hour, minute and second go to the separate time record.
            FPServiceLib.SdeDate_Set_ubyte(FPServiceLib.SdeInitializationData_GetMeterDate_SdeDate(this.m_UnmanagedCore), (byte)(value.Year / 100), (byte)(value.Year % 100), (byte)value.Month, (byte)value.Day);
            FPServiceLib.SdeTime_Set_ubyte(FPServiceLib.SdeInitializationData_GetMeterTime_SdeTime(this.m_UnmanagedCore), (byte)value.Hour, (byte)value.Minute, (byte)value.Second);
        }

        public unsafe void SetEndorsements(ushort[] endorsements) {
            fixed (ushort* ids = endorsements) {
                // As with the status list, an empty array pins to a null pointer sent with count
                // 0.
                FPServiceLib.SdeInitializationData_SetEndorsements(this.m_UnmanagedCore, ids, endorsements.Length);
            }
        }

        public unsafe void SetCarriers(SdeCarrier[] carriers) {
            // The native pointers are gathered in a stack array that exists only until this method
            // returns; a null element throws when GetUnmanaged is called on it.
            FPServiceLib.SdeCarrier** natives = stackalloc FPServiceLib.SdeCarrier*[carriers.Length];
            for (int i = 0; i < carriers.Length; i++) {
                natives[i] = carriers[i].GetUnmanaged();
            }
            FPServiceLib.SdeInitializationData_SetCarriers(this.m_UnmanagedCore, natives, carriers.Length);
        }

        private unsafe void Dispose_FPServiceLib_SdeInitializationData() {
            // Clears the pointer only; the record stays with the provider it came from.
            this.m_UnmanagedCore = null;
        }
    }

    public partial class SdeOpeningData {
        public unsafe SdeOpeningData(FPServiceLib.SdeOpeningData* openingData) {
            // Holds a pointer it does not own, as the other data wrappers do.
            this.m_UnmanagedCore = openingData;
        }

        private unsafe void Dispose_FPServiceLib_SdeOpeningData() {
            this.m_UnmanagedCore = null;
        }
    }

    public partial class SdeWeighingData {
        public unsafe SdeWeighingData(FPServiceLib.SdeWeighingData* weighingData) {
            this.m_UnmanagedCore = weighingData;
        }

        private unsafe void Dispose_FPServiceLib_SdeWeighingData() {
            // Only forgets the pointer, as for the other data wrappers.
            this.m_UnmanagedCore = null;
        }
    }

    #endregion
}
