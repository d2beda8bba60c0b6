/*
 * Connects managed code to native franking-machine command objects in two ways: it declares native
 * entry points, and it reads and writes native object fields at fixed byte offsets. Integer and
 * enum fields of ConnectionInfo and MachineInfo are read and written as 4-byte ints. String-like
 * fields are returned as pointers into the object and written through AssignString. A MixedString
 * keeps a 32-bit GCHandle value at offset 0 that refers to a managed string, next to a native
 * std.basic_string at offset 4, and the Assign overloads update both sides so they stay in step. A
 * handle slot must be filled by AllocateInstanceHandle before the target accessors run, and
 * FreeInstanceHandle zeroes it.
 */
using FMAux.FMCommandLib;
using FMAux.FMProxyLib;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using static System.Runtime.CompilerServices.MethodImplOptions;
using static System.Runtime.InteropServices.CallingConvention;

internal partial class Module1
{
  // Methods
  [DllImport(FMAuxLibrary, EntryPoint = "AssignStringFromString", SetLastError = true, CallingConvention = ThisCall), MethodImpl(Unmanaged), SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_string* AssignString(std.basic_string* thisptr, std.basic_string* other);

  /// <summary>
  /// Thiscall passes the target object as the first argument; this overload assigns from an sbyte
  /// pointer instead of from another std.basic_string.
  /// </summary>
  [DllImport(FMAuxLibrary, EntryPoint = "AssignStringFromChars", SetLastError = true, CallingConvention = ThisCall), MethodImpl(Unmanaged), SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.basic_string* AssignString(std.basic_string* thisptr, sbyte* ptr);

  /// <summary>
  /// UpdateManaged reads this result as a null-terminated ANSI string, so it must stay valid until
  /// Marshal.PtrToStringAnsi has copied it.
  /// </summary>
  [DllImport(FMAuxLibrary, EntryPoint = "CStr", SetLastError = true, CallingConvention = ThisCall), MethodImpl(Unmanaged), SuppressUnmanagedCodeSecurity]
  public static extern unsafe sbyte* CStr(std.basic_string* thisptr);

  /// <summary>
  /// The result is marshalled as a one-byte bool; UpdateManaged uses it to choose between
  /// marshalling the text and storing an empty string.
  /// </summary>
  [DllImport(FMAuxLibrary, EntryPoint = "IsEmpty", SetLastError = true, CallingConvention = ThisCall), MethodImpl(Unmanaged), SuppressUnmanagedCodeSecurity]
  [return: MarshalAs(UnmanagedType.U1)]
  public static extern unsafe bool IsEmpty(std.basic_string* thisptr);

  /// <summary>
  /// Each Construct method takes the memory to build into as thisptr, followed by its settings;
  /// this one takes nothing else.
  /// </summary>
  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe ConnectionInfo* ConstructConnectionInfo(ConnectionInfo* thisptr);

  /// <summary>
  /// Runs a constructed command against a proxy of the same boost.FMProxyPtr type that CreateProxy
  /// builds into, and reports the outcome as an EFmProxyError.
  /// </summary>
  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe EFmProxyError ExecuteCommand(FMCommand* thisptr, boost.FMProxyPtr* fmProxyPtr);

  /// <summary>
  /// The delay time is passed through as a raw uint with no range check here.
  /// </summary>
  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe DelayCommand* ConstructDelayCommand(DelayCommand* thisptr, std.ao* fmProxy, uint time);

  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe LoadClicheCommand* ConstructLoadClicheCommand(LoadClicheCommand* thisptr, std.ao* fmProxy, std.al* filePath);

  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe BackupCommand* ConstructBackupCommand(BackupCommand* thisptr, std.ao* fmProxy, std.ao* binLogFilePath);

  /// <summary>
  /// The timeout and mode are plain uints handed on unchecked.
  /// </summary>
  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe WaitForAccessCardCommand* ConstructWaitForAccessCardCommand(WaitForAccessCardCommand* thisptr, std.ao* fmProxy, uint timeout, uint mode);

  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe InvalidateSoftwareCommand* ConstructInvalidateSoftwareCommand(InvalidateSoftwareCommand* thisptr, std.ao* fmProxy);

  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe RebootCommand* ConstructRebootCommand(RebootCommand* thisptr, std.ao* fmProxy);

  /// <summary>
  /// Takes the connection settings as a boost.ConnectionInfoPtr, not as the ConnectionInfo pointer
  /// itself.
  /// </summary>
  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe ConnectCommand* ConstructConnectCommand(ConnectCommand* thisptr, std.ao* fmProxy, boost.ConnectionInfoPtr* connectionInfo);

  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe LoadRateTableCommand* ConstructLoadRateTableCommand(LoadRateTableCommand* thisptr, std.ao* fmProxy, std.al* tariffFile);

  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe LoadSoftwareCommand* ConstructLoadSoftwareCommand(LoadSoftwareCommand* thisptr, std.ao* fmProxy, std.al* binaryFilePath);

  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe ReconnectCommand* ConstructReconnectCommand(ReconnectCommand* thisptr, std.ao* fmProxy, uint time);

  /// <summary>
  /// The proxy setters take an FMProxy pointer rather than the std.ao used by the command
  /// constructors.
  /// </summary>
  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe void ProxySetTime(FMProxy* fmProxy, uint time);

  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe void ProxySetBinaryInfo(FMProxy* fmProxy, uint binSize, uint binTime);

  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe MachineInfo* ConstructMachineInfo(MachineInfo* thisptr);

  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  [return: MarshalAs(UnmanagedType.U1)]
  public static extern unsafe bool IsMachineInfoValid(MachineInfo* thisptr);

  /// <summary>
  /// Read the text and the code through the accessors below before destroying the same exception
  /// object.
  /// </summary>
  [DllImport(FpCommLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe void DestroyCommException(fpcomm.Exception* thisptr);

  [DllImport(FpCommLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe sbyte* CommExceptionWhat(fpcomm.Exception* thisptr);

  [DllImport(FpCommLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe uint CommExceptionCode(fpcomm.Exception* thisptr);

  [DllImport(FpCommLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe void DestroyMemoryException(fpcomm.MemoryException* thisptr);

  /// <summary>
  /// Takes the filled ConnectionInfo plus a separate port name.
  /// </summary>
  [DllImport(FMAuxLibrary), MethodImpl(Unmanaged | PreserveSig), SuppressUnmanagedCodeSecurity]
  public static extern unsafe boost.FMProxyPtr* CreateProxy(boost.FMProxyPtr* thisptr, ConnectionInfo* cInfo, std.ao* comPortName);

  /// <summary>
  /// Allocates a handle with no target and stores its value as a 32-bit int in the first 4 bytes of
  /// instance; SetHandleTarget or Assign attaches a target later, and until then GetHandleTarget
  /// returns null.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe HandleSlot* AllocateInstanceHandle(HandleSlot* instance)
  {
    IntPtr handle = (IntPtr)GCHandle.Alloc(null);
    *(int*)instance = (int)handle;
    return instance;
  }

  /// <summary>
  /// Rebuilds the handle from the stored int, frees it, then zeroes the slot; turning a zero slot
  /// back into a GCHandle throws InvalidOperationException, so the target accessors and a second
  /// free fail afterwards.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe void FreeInstanceHandle(HandleSlot* instance)
  {
    IntPtr handle = new IntPtr(*(int*)instance);
    GCHandle gcHandle = (GCHandle)handle;
    gcHandle.Free();
    *(int*)instance = 0;
  }

  /// <summary>
  /// Only the target changes; the handle value stays the same, so the slot in instance is not
  /// rewritten.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe HandleSlot* SetHandleTarget(HandleSlot* instance, string message)
  {
    IntPtr handle = new IntPtr(*(int*)instance);
    GCHandle gcHandle = (GCHandle)handle;
    gcHandle.Target = message;
    return instance;
  }

  /// <summary>
  /// Throws InvalidCastException if the target is not a string.
  /// </summary>
  internal static unsafe string GetHandleTarget(HandleSlot* instance)
  {
    IntPtr handle = new IntPtr(*(int*)instance);
    GCHandle gcHandle = (GCHandle)handle;
    return (string)gcHandle.Target;
  }

  /// <summary>
  /// Allocates the handle with its target already set, which does in one step what the no-target
  /// overload plus SetHandleTarget do in two.
  /// </summary>
  internal static unsafe HandleSlot* AllocateInstanceHandle(HandleSlot* instance, string message)
  {
    IntPtr handle = (IntPtr)GCHandle.Alloc(message);
    *(int*)instance = (int)handle;
    return instance;
  }

  /// <summary>
  /// The stored int is cast to the enum without a check, so a value outside the named members comes
  /// back as is.
  /// </summary>
  internal static unsafe ConnectionInfo.ESerialProtocol serialProtocol(ConnectionInfo* thisptr)
  {
    ConnectionInfo.ESerialProtocol serialProtocol = (ConnectionInfo.ESerialProtocol)(*(int*)((byte*)thisptr + 4));
    return serialProtocol;
  }

  internal static unsafe void serialProtocol(ConnectionInfo* thisptr, ConnectionInfo.ESerialProtocol serialProtocol)
  {
    *(int*)((byte*)thisptr + 4) = (int)serialProtocol;
  }

  internal static unsafe ConnectionInfo.ETransportLayer transportLayer(ConnectionInfo* thisptr)
  {
    ConnectionInfo.ETransportLayer transportLayer = (ConnectionInfo.ETransportLayer)(*(int*)((byte*)thisptr + 8));
    return transportLayer;
  }

  internal static unsafe void transportLayer(ConnectionInfo* thisptr, ConnectionInfo.ETransportLayer transportLayer)
  {
    *(int*)((byte*)thisptr + 8) = (int)transportLayer;
  }

  internal static unsafe ConnectionInfo.EFrankingMachine frankingMachine(ConnectionInfo* thisptr)
  {
    ConnectionInfo.EFrankingMachine frankingMachine = (ConnectionInfo.EFrankingMachine)(*(int*)((byte*)thisptr + 12));
    return frankingMachine;
  }

  internal static unsafe void frankingMachine(ConnectionInfo* thisptr, ConnectionInfo.EFrankingMachine frankingMachine)
  {
    *(int*)((byte*)thisptr + 12) = (int)frankingMachine;
  }

  /// <summary>
  /// Returns a pointer into the object, not a copy: writes through it change the ConnectionInfo,
  /// and the pointer is valid only as long as the object is.
  /// </summary>
  internal static unsafe std.basic_string* comPort(ConnectionInfo* thisptr)
  {
    std.basic_string* comPort = (std.basic_string*)((byte*)thisptr + 16);
    return comPort;
  }

  /// <summary>
  /// Writes through AssignString rather than copying bytes over the field.
  /// </summary>
  internal static unsafe void comPort(ConnectionInfo* thisptr, std.basic_string* comPort)
  {
    AssignString((std.basic_string*)((byte*)thisptr + 16), comPort);
  }

  /// <summary>
  /// String fields sit 28 bytes apart: comPort at 16, ipPort at 44, ipAddress at 72, and 72 + 28
  /// gives the timeout at 100.
  /// </summary>
  internal static unsafe std.basic_string* ipPort(ConnectionInfo* thisptr)
  {
    std.basic_string* ipPort = (std.basic_string*)((byte*)thisptr + 44);
    return ipPort;
  }

  internal static unsafe void ipPort(ConnectionInfo* thisptr, std.basic_string* ipPort)
  {
    AssignString((std.basic_string*)((byte*)thisptr + 44), ipPort);
  }

  internal static unsafe std.basic_string* ipAddress(ConnectionInfo* thisptr)
  {
    std.basic_string* ipAddress = (std.basic_string*)((byte*)thisptr + 72);
    return ipAddress;
  }

  internal static unsafe void ipAddress(ConnectionInfo* thisptr, std.basic_string* ipAddress)
  {
    AssignString((std.basic_string*)((byte*)thisptr + 72), ipAddress);
  }

  internal static unsafe uint x25ConnectTimeout(ConnectionInfo* thisptr)
  {
    // Read as int and then cast, so a stored 0xFFFFFFFF becomes -1 and then 4294967295 in the
    // default unchecked context.
    uint x25ConnectTimeout = (uint)*(int*)((byte*)thisptr + 100);
    return x25ConnectTimeout;
  }

  internal static unsafe void x25ConnectTimeout(ConnectionInfo* thisptr, uint x25ConnectTimeout)
  {
    *(int*)((byte*)thisptr + 100) = (int)x25ConnectTimeout;
  }

  internal static unsafe uint x25SendTimeout(ConnectionInfo* thisptr)
  {
    uint x25SendTimeout = (uint)*(int*)((byte*)thisptr + 104);
    return x25SendTimeout;
  }

  internal static unsafe void x25SendTimeout(ConnectionInfo* thisptr, uint x25SendTimeout)
  {
    *(int*)((byte*)thisptr + 104) = (int)x25SendTimeout;
  }

  internal static unsafe uint appReceiveTimeout(ConnectionInfo* thisptr)
  {
    uint appReceiveTimeout = (uint)*(int*)((byte*)thisptr + 108);
    return appReceiveTimeout;
  }

  internal static unsafe void appReceiveTimeout(ConnectionInfo* thisptr, uint appReceiveTimeout)
  {
    *(int*)((byte*)thisptr + 108) = (int)appReceiveTimeout;
  }

  /// <summary>
  /// The handle slot is read through the same HandleSlot* layout, so a MixedString's first 4 bytes
  /// must hold a handle from AllocateInstanceHandle.
  /// </summary>
  internal static unsafe string Managed(MixedString* _This)
  {
    string managed = GetHandleTarget((HandleSlot*)_This);
    return managed;
  }

  internal static unsafe std.basic_string* Native(MixedString* _This)
  {
    // The native value starts right after the 4-byte handle.
    std.basic_string* unmanaged = (std.basic_string*)((byte*)_This + 4);
    return unmanaged;
  }

  internal static unsafe std.basic_string* ToNative(MixedString* _This)
  {
    std.basic_string* ptr = Native(_This);
    return ptr;
  }

  internal static unsafe string ToManaged(MixedString* _This)
  {
    string text = Managed(_This);
    return text;
  }

  /// <summary>
  /// MachineInfo strings also take 28 bytes each: sdid at 4 and psn at 32, with the int countryCode
  /// at 60 right after psn ends.
  /// </summary>
  internal static unsafe std.basic_string* sdid(MachineInfo* thisptr)
  {
    std.basic_string* sdid = (std.basic_string*)((byte*)thisptr + 4);
    return sdid;
  }

  internal static unsafe void sdid(MachineInfo* thisptr, std.basic_string* sdid)
  {
    AssignString((std.basic_string*)((byte*)thisptr + 4), sdid);
  }

  internal static unsafe std.basic_string* psn(MachineInfo* thisptr)
  {
    std.basic_string* psn = (std.basic_string*)((byte*)thisptr + 32);
    return psn;
  }

  internal static unsafe void psn(MachineInfo* thisptr, std.basic_string* psn)
  {
    AssignString((std.basic_string*)((byte*)thisptr + 32), psn);
  }

  internal static unsafe int countryCode(MachineInfo* thisptr)
  {
    // countryCode is kept signed, unlike swVersion at 120, which is read as uint.
    int countryCode = *(int*)((byte*)thisptr + 60);
    return countryCode;
  }

  internal static unsafe void countryCode(MachineInfo* thisptr, int countryCode)
  {
    *(int*)((byte*)thisptr + 60) = countryCode;
  }

  internal static unsafe std.basic_string* country(MachineInfo* thisptr)
  {
    std.basic_string* country = (std.basic_string*)((byte*)thisptr + 64);
    return country;
  }

  internal static unsafe void country(MachineInfo* thisptr, std.basic_string* country)
  {
    AssignString((std.basic_string*)((byte*)thisptr + 64), country);
  }

  internal static unsafe std.basic_string* fmid(MachineInfo* thisptr)
  {
    std.basic_string* fmid = (std.basic_string*)((byte*)thisptr + 92);
    return fmid;
  }

  internal static unsafe void fmid(MachineInfo* thisptr, std.basic_string* fmid)
  {
    AssignString((std.basic_string*)((byte*)thisptr + 92), fmid);
  }

  internal static unsafe uint swVersion(MachineInfo* thisptr)
  {
    uint swVersion = (uint)*(int*)((byte*)thisptr + 120);
    return swVersion;
  }

  internal static unsafe void swVersion(MachineInfo* thisptr, uint swversion)
  {
    *(int*)((byte*)thisptr + 120) = (int)swversion;
  }

  /// <summary>
  /// sdSwStatus at 124 and sdHwStatus at 152 are followed by machineType at 180, which is 152 + 28.
  /// </summary>
  internal static unsafe std.basic_string* sdSwStatus(MachineInfo* thisptr)
  {
    std.basic_string* sdSwStatus = (std.basic_string*)((byte*)thisptr + 124);
    return sdSwStatus;
  }

  internal static unsafe void sdSwStatus(MachineInfo* thisptr, std.basic_string* sdswstatus)
  {
    AssignString((std.basic_string*)((byte*)thisptr + 124), sdswstatus);
  }

  internal static unsafe std.basic_string* sdHwStatus(MachineInfo* thisptr)
  {
    std.basic_string* sdHwStatus = (std.basic_string*)((byte*)thisptr + 152);
    return sdHwStatus;
  }

  internal static unsafe void sdHwStatus(MachineInfo* thisptr, std.basic_string* sdhwstatus)
  {
    AssignString((std.basic_string*)((byte*)thisptr + 152), sdhwstatus);
  }

  internal static unsafe MachineInfo.EMachineType machineType(MachineInfo* thisptr)
  {
    MachineInfo.EMachineType machineType = (MachineInfo.EMachineType)(*(int*)((byte*)thisptr + 180));
    return machineType;
  }

  internal static unsafe void machineType(MachineInfo* thisptr, MachineInfo.EMachineType machineType)
  {
    *(int*)((byte*)thisptr + 180) = (int)machineType;
  }

  internal static unsafe bool fmSwActive(MachineInfo* thisptr)
  {
    // Reads a single byte, and any nonzero value counts as true; for example, a stored 2 reads as
    // true.
    bool fmSwActive = *(byte*)((byte*)thisptr + 184) != 0;
    return fmSwActive;
  }

  internal static unsafe void fmSwActive(MachineInfo* thisptr, bool fmSwActive)
  {
    *(bool*)((byte*)thisptr + 184) = fmSwActive;
  }

  /// <summary>
  /// Writes the native side first, then refreshes the managed copy, and returns _This so calls can
  /// be chained.
  /// </summary>
  internal static unsafe MixedString* Assign(MixedString* _This, std.basic_string* rhs)
  {
    AssignString((std.basic_string*)((byte*)_This + 4), rhs);
    // The managed text is taken from rhs, not from the stored native copy.
    UpdateManaged(_This, rhs);
    return _This;
  }

  /// <summary>
  /// Sets the managed target first, then passes rhs to UpdateNative.
  /// </summary>
  internal static unsafe MixedString* Assign(MixedString* _This, string rhs)
  {
    IntPtr handle = new IntPtr(*(int*)_This);
    GCHandle gcHandle = (GCHandle)handle;
    gcHandle.Target = rhs;
    UpdateNative(_This, rhs);
    return _This;
  }

  /// <summary>
  /// An empty source stores "" rather than null, so ToManaged returns a string after an assignment
  /// made through this path.
  /// </summary>
  internal static unsafe void UpdateManaged(MixedString* _This, std.basic_string* rString)
  {
    if (!IsEmpty(rString))
    {
      // PtrToStringAnsi copies bytes up to the first zero byte, so text after an embedded zero is
      // not carried over.
      IntPtr ptr = new IntPtr(CStr(rString));
      string value = Marshal.PtrToStringAnsi(ptr);
      IntPtr handle = new IntPtr(*(int*)_This);
      GCHandle gcHandle = (GCHandle)handle;
      gcHandle.Target = value;
    }
    else
    {
      string value = "";
      IntPtr handle = new IntPtr(*(int*)_This);
      GCHandle gcHandle = (GCHandle)handle;
      gcHandle.Target = value;
    }
  }
}
