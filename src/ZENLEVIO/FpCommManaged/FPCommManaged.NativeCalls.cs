/*
 * The rest of the SerialLink and X25 wrappers: the constructors that create their native objects,
 * the X25 operations that take a channel, and DestroyUnmanaged. A native fpcomm exception is read,
 * destroyed and thrown again as an FPCommException.
 */
namespace ZENLEVIO.FpCommManaged
{
    using System.Runtime.InteropServices;
    using msclr.interop;

    public partial class SerialLink
    {
        public unsafe SerialLink(string portName, FlowControl flowControl)
        {
            // Disposing the context at the end of the using releases the NativeByteBuffer on its
            // clean-up list, so port stays valid through CreateSerialLink and no longer.
            using (marshal_context context = new marshal_context())
            {
                sbyte* port;
                // The buffer's constructor writes its native address into port, which is why
                // port's address is passed.
                context._clean_up_list.AddLast(new NativeByteBuffer(&port, portName));
                this.m_UnmanagedCore = Module1.CreateSerialLink(port, (int)flowControl);
            }
        }

        private unsafe void DestroyUnmanaged()
        {
            Module1.DestroySerialLink(this.m_UnmanagedCore);
            this.m_UnmanagedCore = null;
        }
    }

    public partial class X25
    {
        public unsafe X25(SerialLink link)
        {
            // Only the link's native pointer is kept, so the SerialLink must stay undisposed while
            // this X25 is used.
            this.m_UnmanagedCore = Module1.CreateX25(link.GetUnmanaged());
        }

        public unsafe void Connect(int channel)
        {
            Check(Module1.X25Connect(this.m_UnmanagedCore, channel));
        }

        public unsafe void Accept(int channel)
        {
            Check(Module1.X25Accept(this.m_UnmanagedCore, channel));
        }

        public unsafe void Disconnect(int channel)
        {
            Check(Module1.X25Disconnect(this.m_UnmanagedCore, channel));
        }

        private unsafe void DestroyUnmanaged()
        {
            Module1.DestroyX25(this.m_UnmanagedCore);
            this.m_UnmanagedCore = null;
        }

        /// <summary>
        /// Text and code are copied out before DestroyCommException, because the native object
        /// holding them is gone afterwards.
        /// </summary>
        private static unsafe void Check(fpcomm.Exception* exception)
        {
            if (exception == null)
            {
                return;
            }
            string what = Marshal.PtrToStringAnsi(new System.IntPtr(Module1.CommExceptionWhat(exception)));
            uint code = Module1.CommExceptionCode(exception);
            Module1.DestroyCommException(exception);
            throw new FPCommException(code, what);
        }
    }
}
