// Module1: native strings, handle slots, ConnectionInfo and MachineInfo fields, and
// the FM proxy and its commands, run against the FMAux stand-in.
using System;
using System.IO;
using System.Runtime.InteropServices;
using FMAux.FMCommandLib;
using FMAux.FMProxyLib;
using Xunit;
using static FMAux.FMProxyLib.EFmProxyError;

/// <summary>
/// Tests of Module1 that build native structs on the stack or in unmanaged memory and pass raw
/// pointers, so the class is unsafe; each test builds its own proxy, command and info structs.
/// </summary>
public unsafe class FmProxyTests
{
    /// <summary>
    /// Created once for the class; Proxy() uses it as the COM port and Name reuses it as the
    /// command name, so commands built with Name match the proxy, while a command named "COM2" gets
    /// eWrongProxy.
    /// </summary>
    private static readonly MixedString* Port = Text("COM1");

    private static std.ao* Name
    {
        // Every call reads the native side of the same MixedString, so all commands in the class
        // carry the one name "COM1".
        get { return (std.ao*)Module1.ToNative(Port); }
    }

    // A MixedString on the unmanaged heap with its handle slot filled before it is assigned.
    private static MixedString* Text(string value)
    {
        // AllocHGlobal does not zero its memory, so the struct is cleared before the handle slot
        // is allocated in it.
        MixedString* text = (MixedString*)Marshal.AllocHGlobal(sizeof(MixedString));
        *text = default(MixedString);
        // The MixedString pointer is cast to HandleSlot* so Assign finds a live handle; the
        // MixedString test shows that a freed handle makes ToManaged throw
        // InvalidOperationException.
        Module1.AllocateInstanceHandle((HandleSlot*)text);
        // Assign returns the same pointer, so Text hands back the filled string; Text(null) yields
        // a string that ToManaged reads as "".
        return Module1.Assign(text, value);
    }

    private static std.al* Path(string path)
    {
        // Same MixedString route as Name, cast to the file-path type that the load and backup
        // commands take.
        return (std.al*)Module1.ToNative(Text(path));
    }

    // A proxy for COM1 over a serial link, connected by a ConnectCommand.
    private static boost.FMProxyPtr Proxy()
    {
        ConnectionInfo info;
        Module1.ConstructConnectionInfo(&info);
        Module1.comPort(&info, Module1.ToNative(Port));
        boost.FMProxyPtr proxy;
        // The proxy is built from the ConnectionInfo with only comPort set, under the same name
        // the commands use.
        Module1.CreateProxy(&proxy, &info, Name);
        boost.ConnectionInfoPtr settings;
        *(ConnectionInfo**)&settings = &info;
        ConnectCommand command;
        Module1.ConstructConnectCommand(&command, Name, &settings);
        // Asserting here means every test that calls Proxy() starts with a connected proxy or
        // fails at once.
        Assert.Equal(eNoError, Module1.ExecuteCommand((FMCommand*)&command, &proxy));
        return proxy;
    }

    [Fact]
    public void ConnectionInfoFieldsReachTheProxy()
    {
        ConnectionInfo info;
        Module1.ConstructConnectionInfo(&info);
        Module1.serialProtocol(&info, ConnectionInfo.ESerialProtocol.eX25);
        Module1.transportLayer(&info, ConnectionInfo.ETransportLayer.eTcp);
        Module1.frankingMachine(&info, ConnectionInfo.EFrankingMachine.eMedium);
        Module1.ipAddress(&info, Module1.ToNative(Text("127.0.0.1")));
        Module1.ipPort(&info, Module1.ToNative(Text("4001")));
        // 0xFFFFFFFF is stored and read back as 4294967295u, so the full 32-bit range survives
        // without truncation.
        Module1.x25ConnectTimeout(&info, 0xFFFFFFFF);
        Module1.appReceiveTimeout(&info, 30);
        Assert.Equal(ConnectionInfo.ESerialProtocol.eX25, Module1.serialProtocol(&info));
        Assert.Equal(ConnectionInfo.ETransportLayer.eTcp, Module1.transportLayer(&info));
        Assert.Equal(ConnectionInfo.EFrankingMachine.eMedium, Module1.frankingMachine(&info));
        Assert.Equal("127.0.0.1", Marshal.PtrToStringAnsi((IntPtr)Module1.CStr(Module1.ipAddress(&info))));
        Assert.Equal(4294967295u, Module1.x25ConnectTimeout(&info));
        // x25SendTimeout is never set, and after ConstructConnectionInfo it reads 0.
        Assert.Equal(0u, Module1.x25SendTimeout(&info));
        Assert.Equal(30u, Module1.appReceiveTimeout(&info));
        // comPort is never set in this test, and it reads as empty after construction.
        Assert.True(Module1.IsEmpty(Module1.comPort(&info)));

        boost.FMProxyPtr proxy;
        Module1.CreateProxy(&proxy, &info, Name);
        ReconnectCommand reconnect;
        // The proxy is created but never connected, yet ReconnectCommand with 0 as its last
        // argument still returns eNoError.
        Module1.ConstructReconnectCommand(&reconnect, Name, 0);
        Assert.Equal(eNoError, Module1.ExecuteCommand((FMCommand*)&reconnect, &proxy));
    }

    [Fact]
    public void ProxyTimeAndBinaryInfoGoIntoTheBackup()
    {
        boost.FMProxyPtr proxy = Proxy();
        // Time and binary info are set through the FMProxy pointer held in the first 8 bytes of
        // the shared pointer.
        Module1.ProxySetTime(*(FMProxy**)&proxy, 1234);
        Module1.ProxySetBinaryInfo(*(FMProxy**)&proxy, 56, 78);
        string file = System.IO.Path.GetTempFileName();
        BackupCommand backup;
        Module1.ConstructBackupCommand(&backup, Name, (std.ao*)Path(file));
        Assert.Equal(eNoError, Module1.ExecuteCommand((FMCommand*)&backup, &proxy));
        // The backup writes one key=value line per field in a fixed order: the port from Proxy(),
        // the time 1234, binSize 56, binTime 78 and swValid=0.
        Assert.Equal("port=COM1\ntime=1234\nbinSize=56\nbinTime=78\nswValid=0\n", File.ReadAllText(file));
        File.Delete(file);
    }

    [Fact]
    public void EachCommandRunsOnAConnectedProxy()
    {
        boost.FMProxyPtr proxy = Proxy();
        string file = System.IO.Path.GetTempFileName();
        File.WriteAllText(file, "12345");
        // The file holds 5 bytes and binSize is set to 5, so LoadSoftware passes its size check;
        // the mismatch test uses 3 bytes against 4.
        Module1.ProxySetBinaryInfo(*(FMProxy**)&proxy, 5, 0);
        DelayCommand delay;
        Module1.ConstructDelayCommand(&delay, Name, 1);
        LoadClicheCommand cliche;
        Module1.ConstructLoadClicheCommand(&cliche, Name, Path(file));
        LoadRateTableCommand rates;
        Module1.ConstructLoadRateTableCommand(&rates, Name, Path(file));
        LoadSoftwareCommand software;
        Module1.ConstructLoadSoftwareCommand(&software, Name, Path(file));
        InvalidateSoftwareCommand invalidate;
        Module1.ConstructInvalidateSoftwareCommand(&invalidate, Name);
        WaitForAccessCardCommand card;
        // With the arguments 10 and 1 this command ends in eTimeout, whereas 0 and 2 are rejected
        // as eInvalidParameter.
        Module1.ConstructWaitForAccessCardCommand(&card, Name, 10, 1);
        RebootCommand reboot;
        Module1.ConstructRebootCommand(&reboot, Name);
        Assert.Equal(eNoError, Module1.ExecuteCommand((FMCommand*)&delay, &proxy));
        Assert.Equal(eNoError, Module1.ExecuteCommand((FMCommand*)&cliche, &proxy));
        Assert.Equal(eNoError, Module1.ExecuteCommand((FMCommand*)&rates, &proxy));
        Assert.Equal(eNoError, Module1.ExecuteCommand((FMCommand*)&software, &proxy));
        Assert.Equal(eNoError, Module1.ExecuteCommand((FMCommand*)&invalidate, &proxy));
        Assert.Equal(eTimeout, Module1.ExecuteCommand((FMCommand*)&card, &proxy));
        // Order matters: after the reboot the proxy is no longer connected, so rerunning the
        // cliche command gives eNotConnected.
        Assert.Equal(eNoError, Module1.ExecuteCommand((FMCommand*)&reboot, &proxy));
        Assert.Equal(eNotConnected, Module1.ExecuteCommand((FMCommand*)&cliche, &proxy));
        File.Delete(file);
    }

    [Fact]
    public void CommandsReportWrongProxyMissingFilesBadModesAndBinaryMismatch()
    {
        boost.FMProxyPtr proxy = Proxy();
        // A fresh GUID under the temp path names a file that does not exist, for eFileNotFound.
        string missing = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
        LoadClicheCommand other;
        Module1.ConstructLoadClicheCommand(&other, (std.ao*)Path("COM2"), Path(missing));
        LoadClicheCommand absent;
        Module1.ConstructLoadClicheCommand(&absent, Name, Path(missing));
        LoadRateTableCommand unnamed;
        // An empty path is reported as eInvalidParameter, not eFileNotFound.
        Module1.ConstructLoadRateTableCommand(&unnamed, Name, Path(""));
        WaitForAccessCardCommand card;
        Module1.ConstructWaitForAccessCardCommand(&card, Name, 0, 2);
        string file = System.IO.Path.GetTempFileName();
        File.WriteAllText(file, "123");
        LoadSoftwareCommand software;
        Module1.ConstructLoadSoftwareCommand(&software, Name, Path(file));
        Module1.ProxySetBinaryInfo(*(FMProxy**)&proxy, 4, 0);
        // This runs before the file is deleted, so the 3-byte file against binSize 4 gives
        // eBinaryMismatch rather than eFileNotFound.
        Assert.Equal(eBinaryMismatch, Module1.ExecuteCommand((FMCommand*)&software, &proxy));
        File.Delete(file);
        Assert.Equal(eWrongProxy, Module1.ExecuteCommand((FMCommand*)&other, &proxy));
        Assert.Equal(eFileNotFound, Module1.ExecuteCommand((FMCommand*)&absent, &proxy));
        Assert.Equal(eInvalidParameter, Module1.ExecuteCommand((FMCommand*)&unnamed, &proxy));
        Assert.Equal(eInvalidParameter, Module1.ExecuteCommand((FMCommand*)&card, &proxy));
    }

    [Fact]
    public void MachineInfoIsValidWithIdsAndACountryCode()
    {
        MachineInfo info;
        Module1.ConstructMachineInfo(&info);
        Module1.sdid(&info, Module1.ToNative(Text("SD-1")));
        Module1.psn(&info, Module1.ToNative(Text("PSN-2")));
        Module1.machineType(&info, MachineInfo.EMachineType.eMeterWithScale);
        Module1.swVersion(&info, 0x80000001);
        // Ids, type and version alone leave the info invalid; setting countryCode on the next
        // lines makes it valid.
        Assert.False(Module1.IsMachineInfoValid(&info));
        Module1.countryCode(&info, 49);
        Assert.True(Module1.IsMachineInfoValid(&info));
        Assert.Equal(MachineInfo.EMachineType.eMeterWithScale, Module1.machineType(&info));
        Assert.Equal(0x80000001u, Module1.swVersion(&info));
        Assert.Equal("PSN-2", Marshal.PtrToStringAnsi((IntPtr)Module1.CStr(Module1.psn(&info))));
        *((byte*)&info + 184) = 2;
        Assert.True(Module1.fmSwActive(&info));
    }

    [Fact]
    public void MixedStringKeepsBothSidesInStepUntilItsHandleIsFreed()
    {
        MixedString* text = Text("COM7");
        Assert.Equal("COM7", Marshal.PtrToStringAnsi((IntPtr)Module1.CStr(Module1.ToNative(text))));
        // Assigning from another string's native side copies "COM1" into this string, and
        // ToManaged then returns it.
        Module1.Assign(text, Module1.ToNative(Port));
        Assert.Equal("COM1", Module1.ToManaged(text));
        Module1.Assign(text, Module1.ToNative(Text(null)));
        Assert.Equal("", Module1.ToManaged(text));
        Module1.FreeInstanceHandle((HandleSlot*)text);
        // Once the handle is freed, both reading the string and freeing it a second time throw
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => Module1.ToManaged(text));
        Assert.Throws<InvalidOperationException>(() => Module1.FreeInstanceHandle((HandleSlot*)text));
    }

    [Fact]
    public void HandleSlotsHoldATargetOnlyOnceOneIsSet()
    {
        HandleSlot slot;
        HandleSlot* handle = Module1.AllocateInstanceHandle(&slot);
        // A newly allocated slot has a null target until SetHandleTarget fills it.
        Assert.Null(Module1.GetHandleTarget(handle));
        Module1.SetHandleTarget(handle, "message");
        Assert.Equal("message", Module1.GetHandleTarget(handle));
        Module1.FreeInstanceHandle(handle);
        // The slot can be reused after it is freed, and this overload sets the target in the same
        // call.
        Module1.AllocateInstanceHandle(handle, "direct");
        Assert.Equal("direct", Module1.GetHandleTarget(handle));
        Module1.FreeInstanceHandle(handle);
    }
}
