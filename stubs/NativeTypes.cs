/*
 * Stand-in for the native types of the franking-machine proxy/command library (FMAux), of the
 * serial/X.25 link library (fpcomm) and of the native std/boost types, as managed code sees them:
 * fixed-size blocks of memory that the native stand-ins in stubs/native build and read. The sizes
 * follow the byte offsets that Module1 uses; the fields live on the native side.
 */
using System.Runtime.InteropServices;

namespace std
{
    /// <summary>A 28-byte native narrow string; all-zero memory is an empty string.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)] public struct basic_string { }
    /// <summary>A file path, laid out as std.basic_string.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)] public struct al { }
    /// <summary>A name or path, laid out as std.basic_string.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)] public struct ao { }
}

namespace boost
{
    /// <summary>A shared pointer whose first 8 bytes hold the FMProxy pointer.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)] public struct FMProxyPtr { }
    /// <summary>A shared pointer whose first 8 bytes hold the ConnectionInfo pointer.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)] public struct ConnectionInfoPtr { }
}

namespace FMAux.FMProxyLib
{
    [StructLayout(LayoutKind.Sequential, Size = 112)]
    public struct ConnectionInfo
    {
        public enum ESerialProtocol { eNone = 0, eX25 = 1, eAsync = 2 }
        public enum ETransportLayer { eSerial = 0, eTcp = 1 }
        public enum EFrankingMachine { eUnknown = 0, eSmall = 1, eMedium = 2, eLarge = 3 }
    }

    [StructLayout(LayoutKind.Sequential, Size = 188)]
    public struct MachineInfo
    {
        public enum EMachineType { eUnknown = 0, eMeter = 1, eMeterWithScale = 2 }
    }

    [StructLayout(LayoutKind.Sequential, Size = 160)] public struct FMProxy { }

    public enum EFmProxyError
    {
        eNoError = 0, eNotConnected, eInvalidParameter, eFileNotFound, eTimeout, eWrongProxy, eBinaryMismatch, eIoError
    }
}

namespace FMAux.FMCommandLib
{
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct FMCommand { }
    [StructLayout(LayoutKind.Sequential, Size = 40)] public struct DelayCommand { }
    [StructLayout(LayoutKind.Sequential, Size = 60)] public struct LoadClicheCommand { }
    [StructLayout(LayoutKind.Sequential, Size = 60)] public struct BackupCommand { }
    [StructLayout(LayoutKind.Sequential, Size = 40)] public struct WaitForAccessCardCommand { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct InvalidateSoftwareCommand { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] public struct RebootCommand { }
    [StructLayout(LayoutKind.Sequential, Size = 40)] public struct ConnectCommand { }
    [StructLayout(LayoutKind.Sequential, Size = 60)] public struct LoadRateTableCommand { }
    [StructLayout(LayoutKind.Sequential, Size = 60)] public struct LoadSoftwareCommand { }
    [StructLayout(LayoutKind.Sequential, Size = 40)] public struct ReconnectCommand { }
}

namespace fpcomm
{
    public struct Exception { }
    public struct MemoryException { }
    public struct SerialLink { }

    namespace x25
    {
        public struct X25 { }
    }
}
