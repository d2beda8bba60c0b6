// The FpComm serial/X.25 wrappers over the fpcomm stand-in, the msclr marshalling helpers
// and the std assigners.
using System;
using System.Runtime.InteropServices;
using msclr.interop;
using Xunit;
using ZENLEVIO.FpCommManaged;

public unsafe class StdTests
{
    [Fact]
    public void X25ConnectsAcceptsAndDisconnectsOverASerialLink()
    {
        // The link is created outside a using block so the test can dispose it after the X25
        // wrapper and then check that its unmanaged pointer is null.
        SerialLink link = new SerialLink("/dev/ttyS0", FlowControl.USE_RTS_CTS_AS_DTE);
        using (X25 x25 = new X25(link))
        {
            // Each Disconnect follows a Connect or Accept, so both ways of opening a connection
            // are closed without an error.
            x25.Connect();
            x25.Disconnect();
            x25.Accept();
            x25.Disconnect();
        }
        link.Dispose();
        Assert.True(link.GetUnmanaged() == null);
    }

    [Fact]
    public void X25RaisesFPCommExceptionOnAWrongStateOrChannel()
    {
        using (SerialLink link = new SerialLink("/dev/ttyS1", FlowControl.NONE))
        using (X25 x25 = new X25(link))
        {
            // Disconnecting with no open connection raises error number 1, and the message names
            // the port "/dev/ttyS1".
            FPCommException state = Assert.Throws<FPCommException>(() => x25.Disconnect());
            Assert.Equal(1u, state.GetErrorNumber());
            Assert.Contains("/dev/ttyS1", state.What());
            x25.Connect(3);
            // Channel 3 is open, so disconnecting channel 4 raises error number 2, and the later
            // Disconnect(3) succeeds.
            Assert.Equal(2u, Assert.Throws<FPCommException>(() => x25.Disconnect(4)).GetErrorNumber());
            x25.Disconnect(3);
        }
    }

    /// <summary>
    /// Records whether Dispose ran, so the test can see that the context reached the last entry in
    /// its list.
    /// </summary>
    private sealed class Disposed : IDisposable
    {
        public bool Done;

        public void Dispose()
        {
            Done = true;
        }
    }

    [Fact]
    public void MarshalContextDisposesWhatItHoldsAndSkipsTheRest()
    {
        Disposed last = new Disposed();
        sbyte* bytes;
        char* unicode;
        char* none;
        using (marshal_context context = new marshal_context())
        {
            context._clean_up_list.AddLast(new NativeByteBuffer(&bytes, "COM1"));
            context._clean_up_list.AddLast(new NativeUnicodeString(&unicode, "Zähler"));
            context._clean_up_list.AddLast(new NativeUnicodeString(&none, null));
            // A non-disposable entry sits before the last one, so a passing test shows disposal
            // carries past it to reach `last`.
            context._clean_up_list.AddLast("not disposable");
            context._clean_up_list.AddLast(last);
            // The pointers are read inside the using block, while the context still holds the
            // buffers.
            Assert.Equal("COM1", new string(bytes));
            Assert.Equal("Zähler", new string(unicode));
            // A null string gives a null pointer.
            Assert.True(none == null);
        }
        Assert.True(last.Done);
    }

    [Fact]
    public void StdAssignersCopyMoveAndSwap()
    {
        std.NativeCopyAssigner copy = default(std.NativeCopyAssigner), source = default(std.NativeCopyAssigner);
        *(byte*)&source = 7;
        std.NativeCopyAssigner.CopyAssign(&copy, &source);
        Assert.Equal(new byte[] { 7, 7 }, new[] { *(byte*)&copy, *(byte*)&source });

        std.NativeMoveAssigner moved = default(std.NativeMoveAssigner), from = default(std.NativeMoveAssigner);
        *(byte*)&from = 8;
        std.NativeMoveAssigner.MoveAssign(&moved, &from);
        Assert.Equal(new byte[] { 8, 0 }, new[] { *(byte*)&moved, *(byte*)&from });

        std.NativeSwapper left = default(std.NativeSwapper), right = default(std.NativeSwapper);
        *(byte*)&left = 1;
        *(byte*)&right = 2;
        std.NativeSwapper.SwapWith(&left, &right);
        Assert.Equal(new byte[] { 2, 1 }, new[] { *(byte*)&left, *(byte*)&right });
    }
}
