/*
 * Declares the flow-control and X.25 state enumerations, an error type holding a numeric code and
 * a text, and the disposal code of the SerialLink and X25 wrappers. Each wrapper keeps a raw
 * pointer to its native object. An explicit Dispose runs DestroyUnmanaged and suppresses
 * finalization, while a non-disposing call reaches only FinalizeUnmanaged.
 */
namespace ZENLEVIO.FpCommManaged
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Flow Control enumeration, used for serial port communication
    /// </summary>
    public enum FlowControl
    {
        /// <summary>
        /// Values are fixed at 0 to 3, so NONE is also the value of an unset FlowControl field.
        /// </summary>
        NONE = 0,
        USE_RTS_CTS_AS_DCE = 1,
        USE_RTS_CTS_AS_DTE = 2,
        USE_AUTO_FLOW_CONTROL = 3
    }

    /// <summary>
    /// Members take implicit values 0 to 3 in declaration order, so eDisconnected is the default
    /// state and reordering them changes every stored number.
    /// </summary>
    public enum X25_STATE
    {
        eDisconnected,
        eSending,
        eReceiving,
        eConnected
    }

    /// <summary>
    /// This class represents a managed exception class
    /// </summary>
    public class FPCommException : Exception
    {
        /// <summary>
        /// The text is kept in m_what and never passed to the Exception base, so Message shows the
        /// default text and callers read the message through What.
        /// </summary>
        public FPCommException(uint errnum, string what)
        {
            this.m_what = what;
            this.m_errnum = errnum;
        }

        /// <summary>
        /// Get the exception string
        /// </summary>
        // @cmember Returns a string representing an exception
        public string What()
        {
            return this.m_what;
        }
        /// <summary>
        /// Get the exception number
        /// </summary>
        /// <returns>return the error number</returns>
        // @cmember Returns the error number
        public uint GetErrorNumber()
        {
            return this.m_errnum;
        }

        private string m_what;
        private uint m_errnum;

    }

    public partial class SerialLink : IDisposable
    {
        /// <summary>
        /// Returns the stored native pointer as it is, without a copy or a check, so the caller
        /// shares it with this wrapper.
        /// </summary>
        public virtual unsafe fpcomm.SerialLink* GetUnmanaged()
        {
            return this.m_UnmanagedCore;
        }

        private void FinalizeUnmanaged()
        {

        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DestroyUnmanaged();
            }
            else
            {
                this.FinalizeUnmanaged();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Suppressing finalization after the managed clean-up keeps the runtime from running a
            // second clean-up on the same object.
            GC.SuppressFinalize(this);
        }
        unsafe private fpcomm.SerialLink* m_UnmanagedCore;
    }

    public partial class X25 : IDisposable
    {
        /// <summary>
        /// Initiate a connection on a connection oriented serial int_t
        /// </summary>
        // @cmember Connect a Dailing on the serial port
        public void Connect()
        {
            // Passes zero to the Connect overload that takes an argument; Accept and Disconnect
            // below do the same with their own overloads.
            this.Connect(0);
        }
        /// <summary>
        /// Accept a connection on a listen oriented serial int_t
        /// </summary>
        // @cmember Accept a connect from remote on the serial port
        public void Accept()
        {
            this.Accept(0);
        }

        /// <summary>
        /// Disconnect an existing client connection on a
        /// connection oriented sered int_t and
        /// close all links that was not closed to far
        /// </summary>
        // @cmember Disconnect a connection on the serial port
        public void Disconnect()
        {
            this.Disconnect(0);
        }

        private void FinalizeUnmanaged()
        {
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DestroyUnmanaged();
            }
            else
            {
                this.FinalizeUnmanaged();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        unsafe private fpcomm.x25.X25* m_UnmanagedCore;
    }

}
