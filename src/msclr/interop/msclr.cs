/*
 * Holds helpers that pass managed strings and buffers to native code and release them afterward.
 * marshal_context keeps a list of helper objects and disposes each one when the context itself is
 * disposed. NativeUnicodeString copies a string into unmanaged memory and hands the caller a
 * pointer into that copy, which stays usable until the helper is disposed. NativeByteBuffer
 * releases its native pointer on either dispose path.
 */
namespace msclr.interop
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;

    internal class context_node_base
    {
        public static bool _Needs_Context = true;
    }

    internal class marshal_context : IDisposable
    {
        public marshal_context()
        {
        }

        private void CleanUp()
        {
            // Items are handled in list order; entries that do not implement IDisposable are
            // skipped rather than causing an error.
            foreach (object item in this._clean_up_list)
            {
                IDisposable disposable = item as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.CleanUp();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Readonly, so the list object never changes, though its contents can; it starts empty,
        /// and disposing an empty context does nothing.
        /// </summary>
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();
    }

    internal class NativeByteBuffer : context_node_base, IDisposable
    {
        public unsafe NativeByteBuffer(sbyte** _to_object, string _from_object)
        {
            // StringToHGlobalAnsi allocates a null-terminated ANSI copy, which
            // Module1.FreeNativeBuffer frees.
            this._ptr = (sbyte*)Marshal.StringToHGlobalAnsi(_from_object).ToPointer();
            *_to_object = this._ptr;
        }

        private void Destroy()
        {
            this.FreeBuffer();
        }

        private unsafe void FreeBuffer()
        {
            // A null pointer is skipped, so a buffer that was never set is not passed to
            // Module1.FreeNativeBuffer.
            if (this._ptr != null)
            {
                Module1.FreeNativeBuffer(this._ptr);
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.Destroy();
            }
            else
            {
                this.FreeBuffer();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private unsafe sbyte* _ptr;

    }

    internal class NativeUnicodeString : context_node_base, IDisposable
    {
        public unsafe NativeUnicodeString(char** _to_object, string _from_object)
        {
            // StringToHGlobalUni allocates a null-terminated UTF-16 copy; for a null string it
            // returns IntPtr.Zero, so the caller gets a null pointer and FreeString later frees
            // nothing.
            this._ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)this._ip.ToPointer();
        }

        private void Destroy()
        {
            this.FreeString();
        }

        private void FreeString()
        {
            if (this._ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._ip);
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.Destroy();
            }
            else
            {
                this.FreeString();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private IntPtr _ip;
    }
}
