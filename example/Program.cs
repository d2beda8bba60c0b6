// Runs each job of the library once against the stand-ins and prints what comes back.
using System;
using System.Threading;
using FMAux.FMCommandLib;
using FMAux.FMProxyLib;
using ConnectionInfo = FMAux.FMProxyLib.ConnectionInfo;
using FlowControl = ZENLEVIO.FpCommManaged.FlowControl;
using ZENLEVIO.FpCommManaged;
using ZENLEVIO.ServiceLibManaged;

internal static unsafe class Program
{
    private static void Main()
    {
        // Sets up the service library instance with a registry root before any provider is created
        // or run.
        ManagedFPServiceLib.Instance("Software\\Example");
        // Each Run call builds a fresh provider, lets the lambda call its setters, runs it once
        // and disposes it; here postage 85 and endorsement 7 are set before Run.
        Run("set meter", new CuSetMeterProvider(), p => { p.SetPostage(85); p.SetEndorsementId(7); });
        Run("set meter extended", new CuSetMeterProviderExtended(), p => { });
        Run("accounting", new CuPerformAccountingProvider(), p => { p.SetPostage(85); p.SetWeightLb(1); p.SetWeightOz(3); });
        // A second accounting provider with no setter called, so the printed error code and text
        // show what Run reports for unset input.
        Run("accounting without postage", new CuPerformAccountingProvider(), p => { });

        using (SdeRunInitializeProvider init = new SdeRunInitializeProvider())
        {
            init.GetInitData().Endorsements = new ushort[] { 1, 2 };
            // C# evaluates arguments left to right, so init.Run() happens before the two
            // GetInitData reads, and the printed meter time and endorsement count are those left
            // after the run.
            Console.WriteLine("initialize: {0}, meter time {1}, endorsements {2}", init.Run(), init.GetInitData().MeterDateTime, init.GetInitData().ConcurrentEndorsements);
        }
        using (SdeRunOpeningProvider opening = new SdeRunOpeningProvider())
        {
            bool ok = opening.Run();
            SdeOpeningData data = opening.GetOpeningData();
            Console.WriteLine("opening: {0}, scale {1}, meter {2}, running {3}, reinit {4}", ok, data.ScaleProtocolVersion, data.MeterProtocolVersion, data.RunningProtocolVersion, data.ReinitRequested);
        }

        // The connection info is disposed only after the weighing provider in the inner using,
        // since that provider was built over its native pointer.
        using (TcpConnectionInfo scaleAddress = new TcpConnectionInfo())
        {
            scaleAddress.SetHost("localhost");
            scaleAddress.SetPortNum(4001);
            Console.WriteLine("tcp connection info: {0}:{1}", scaleAddress.GetHost(), scaleAddress.GetPortNum());
            ManualResetEvent read = new ManualResetEvent(false);
            OnWeighingDataDelegate onData = w => { Console.WriteLine("weighing data: {0} {1}, class {2}, release {3}", w.Weight, (EWeightFormats)w.WeightFormat, w.WeightClass, w.SdeReleaseVersion); read.Set(); return 0; };
            OnScaleConnectionChangedDelegate onConnection = c => { Console.WriteLine("scale connected: {0}", c); return 0; };
            // The events are static, so the handlers are attached before the provider starts and
            // detached only after it is disposed; left attached they would also receive calls
            // raised for any later provider.
            SdeGetWeighingDataProvider.OnWeighingData += onData;
            SdeGetWeighingDataProvider.OnScaleConnectionChanged += onConnection;
            using (SdeGetWeighingDataProvider weighing = new SdeGetWeighingDataProvider(scaleAddress))
            {
                weighing.SetKeepAliveTimeout(200);
                Console.WriteLine("weighing start: {0}", weighing.Start());
                // Returns after the first reading or after 5000 ms, whichever comes first; the
                // result is ignored, so Stop runs either way.
                read.WaitOne(5000);
                weighing.Stop();
            }
            SdeGetWeighingDataProvider.OnWeighingData -= onData;
            SdeGetWeighingDataProvider.OnScaleConnectionChanged -= onConnection;
        }
        Run("run weighing data", new SdeRunWeighingDataProvider(), p => { });
        using (SdGetStatusProvider status = new SdGetStatusProvider())
        {
            status.SetStatusItemRequestList(new ushort[] { 0x0102 });
            // Run is evaluated before GetStatusItems, so the bytes shown are from this run;
            // BitConverter.ToString prints them as hyphen-separated hex pairs, and an empty array
            // prints as an empty string.
            Console.WriteLine("status: {0}, items {1}", status.Run(), BitConverter.ToString(status.GetStatusItems()));
        }

        FmProxy();
        FpComm();
    }

    /// <summary>
    /// Generic so one helper serves every provider type; the using disposes the provider even when
    /// the setter lambda or Run throws, and each GetErrorInfo call makes a new wrapper over the
    /// provider's error record.
    /// </summary>
    private static void Run<T>(string job, T provider, Action<T> set) where T : ZENLEVIO.ServiceLibManaged.IServiceProvider, IDisposable
    {
        using (provider)
        {
            set(provider);
            bool ok = provider.Run();
            Console.WriteLine("{0}: {1} (error {2} {3})", job, ok, provider.GetErrorInfo().ErrorCode, provider.GetErrorInfo().ErrorText);
        }
    }

    private static void FmProxy()
    {
        ConnectionInfo info;
        // info is uninitialized stack memory until this constructor call, so it has to come before
        // the transport and port setters.
        Module1.ConstructConnectionInfo(&info);
        Module1.transportLayer(&info, ConnectionInfo.ETransportLayer.eSerial);
        MixedString port = default(MixedString);
        // The cast works because the handle slot is the first 4 bytes of MixedString; the slot is
        // taken here, before Assign stores text, and released at the end of the method.
        Module1.AllocateInstanceHandle((HandleSlot*)&port);
        Module1.Assign(&port, "COM1");
        Module1.comPort(&info, Module1.ToNative(&port));
        boost.FMProxyPtr proxy;
        Module1.CreateProxy(&proxy, &info, (std.ao*)Module1.ToNative(&port));
        boost.ConnectionInfoPtr connection;
        *(ConnectionInfo**)&connection = &info;
        ConnectCommand connect;
        Module1.ConstructConnectCommand(&connect, (std.ao*)Module1.ToNative(&port), &connection);
        Console.WriteLine("fm proxy on {0}, connect: {1}", Module1.ToManaged(&port), Module1.ExecuteCommand((FMCommand*)&connect, &proxy));
        Module1.FreeInstanceHandle((HandleSlot*)&port);
    }

    private static void FpComm()
    {
        // Nested usings dispose in reverse order, so the X25 built on the link's native pointer
        // goes before the link itself.
        using (SerialLink link = new SerialLink("/dev/ttyS0", FlowControl.USE_RTS_CTS_AS_DTE))
        using (X25 x25 = new X25(link))
        {
            x25.Connect();
            x25.Disconnect();
            Console.WriteLine("x25: connected and disconnected");
            try
            {
                // Disconnecting a second time goes through Check; if the native side returns an
                // exception object it surfaces here as an FPCommException.
                x25.Disconnect();
            }
            catch (FPCommException ex)
            {
                Console.WriteLine("x25 disconnect again: error {0}: {1}", ex.GetErrorNumber(), ex.What());
            }
        }
    }
}
