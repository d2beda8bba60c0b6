/*
 * The rest of Module1: the names of the native libraries its entry points live in, the handle
 * slot and MixedString layouts, and UpdateNative, which writes managed text into a MixedString's
 * native side.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A handle slot: the 32-bit GCHandle value in the first 4 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HandleSlot { }

/// <summary>
/// A 4-byte handle slot followed by the native std.basic_string at offset 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct MixedString { }

internal partial class Module1
{
  internal const string FMAuxLibrary = "FMAux";
  internal const string FpCommLibrary = "fpcomm";

  /// <summary>
  /// Copies rhs into a temporary ANSI buffer and assigns it to the native side; a null rhs
  /// stores an empty native string.
  /// </summary>
  internal static unsafe void UpdateNative(MixedString* _This, string rhs)
  {
    IntPtr tmp = Marshal.StringToHGlobalAnsi(rhs);
    AssignString(Native(_This), (sbyte*)tmp.ToPointer());
    Marshal.FreeHGlobal(tmp);
  }
}
