/*
 * The part of Module1 that the FpComm wrappers, the msclr helpers and the std assigners call: the
 * serial/X.25 link entry points of the fpcomm library, the release of a NativeByteBuffer, and the
 * copy, move and swap of the native value types behind the std assigners.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using static System.Runtime.CompilerServices.MethodImplOptions;

internal partial class Module1
{
  [DllImport(FpCommLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe fpcomm.SerialLink* CreateSerialLink(sbyte* port, int flowControl);

  [DllImport(FpCommLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe void DestroySerialLink(fpcomm.SerialLink* thisptr);

  [DllImport(FpCommLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe fpcomm.x25.X25* CreateX25(fpcomm.SerialLink* link);

  [DllImport(FpCommLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe void DestroyX25(fpcomm.x25.X25* thisptr);

  /// <summary>
  /// Each X25 operation returns null when it is allowed, else an fpcomm.Exception that the caller
  /// reads and destroys.
  /// </summary>
  [DllImport(FpCommLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe fpcomm.Exception* X25Connect(fpcomm.x25.X25* thisptr, int channel);

  [DllImport(FpCommLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe fpcomm.Exception* X25Accept(fpcomm.x25.X25* thisptr, int channel);

  [DllImport(FpCommLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe fpcomm.Exception* X25Disconnect(fpcomm.x25.X25* thisptr, int channel);

  /// <summary>
  /// Frees a buffer that NativeByteBuffer allocated on the unmanaged heap.
  /// </summary>
  internal static unsafe void FreeNativeBuffer(void* ptr)
  {
    Marshal.FreeHGlobal(new IntPtr(ptr));
  }

  internal static unsafe void CopyAssign(std.NativeCopyAssigner* target, std.NativeCopyAssigner* source)
  {
    *target = *source;
  }

  /// <summary>
  /// Moves the source into the target and leaves the source in its default state.
  /// </summary>
  internal static unsafe void MoveAssign(std.NativeMoveAssigner* target, std.NativeMoveAssigner* source)
  {
    *target = *source;
    *source = default(std.NativeMoveAssigner);
  }

  internal static unsafe void Swap(std.NativeSwapper* left, std.NativeSwapper* right)
  {
    std.NativeSwapper temp = *left;
    *left = *right;
    *right = temp;
  }
}
