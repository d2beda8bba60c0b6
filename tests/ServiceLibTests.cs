// The service library wrappers in ZENLEVIO.ServiceLibManaged, run against the service library stand-in.
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using ZENLEVIO.ServiceLibManaged;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The events on SdeGetWeighingDataProvider and FPServiceLib.MeterRelease are static and shared,
/// which is why test parallelization is turned off for the assembly.
/// </summary>
public unsafe class ServiceLibTests
{
    public ServiceLibTests()
    {
        // xUnit builds a new class instance for each test, so this sets the library instance
        // before every test, including after the test that clears it.
        ManagedFPServiceLib.Instance("Software\\Tests");
    }

    [Fact]
    public void AccountingRunsWithPostageAndReportsTheMissingPostage()
    {
        using (CuPerformAccountingProvider accounting = new CuPerformAccountingProvider())
        {
            accounting.SetWeightLb(2);
            // Without postage, Run fails with InvalidInput and an error text that mentions
            // postage.
            Assert.False(accounting.Run());
            Assert.Equal(FPServiceLib.InvalidInput, accounting.GetErrorInfo().ErrorCode);
            Assert.Contains("postage", accounting.GetErrorInfo().ErrorText);
            accounting.SetPostage(85);
            accounting.SetWeightOz(16);
            // 16 ounces is rejected with a text about ounces, while 15 ounces with 2 pounds and
            // postage 85 runs.
            Assert.False(accounting.Run());
            Assert.Contains("ounces", accounting.GetErrorInfo().ErrorText);
            accounting.SetWeightOz(15);
            Assert.True(accounting.Run());
            Assert.Equal(FPServiceLib.NoError, accounting.GetErrorInfo().ErrorCode);
        }
    }

    [Fact]
    public void SetMeterNeedsAnEndorsementAndEnablesTheExtendedSetMeter()
    {
        using (CuSetMeterProvider meter = new CuSetMeterProvider())
        using (CuSetMeterProviderExtended extended = new CuSetMeterProviderExtended())
        {
            meter.SetPostage(120);
            Assert.False(meter.Run());
            Assert.Contains("endorsement", meter.GetErrorInfo().ErrorText);
            meter.SetEndorsementId(7);
            Assert.True(meter.Run());
            // The extended provider runs after the plain set-meter has succeeded with an
            // endorsement, and the test relies on that order.
            Assert.True(extended.Run());
        }
    }

    [Fact]
    public void InitializeFillsTheInitDataFromTheMeter()
    {
        using (SdeRunInitializeProvider init = new SdeRunInitializeProvider())
        {
            // Three endorsements in the init data come back as ConcurrentEndorsements 3.
            init.GetInitData().Endorsements = new ushort[] { 1, 2, 3 };
            Assert.True(init.Run());
            Assert.Equal(3, init.GetInitData().ConcurrentEndorsements);
            // The meter time must fall within the last minute of the test's own clock.
            Assert.InRange(init.GetInitData().MeterDateTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }
    }

    [Fact]
    public void OpeningReportsVersionsAndAsksForReinitWhenTheMainReleasesDiffer()
    {
        using (SdeRunOpeningProvider opening = new SdeRunOpeningProvider())
        {
            Assert.True(opening.Run());
            Assert.False(opening.GetOpeningData().ReinitRequested);
            // A meter release of 2.3 differs in its main part from the running 1.0, which sets
            // ReinitRequested.
            FPServiceLib.MeterRelease = new FPServiceLib.SdeRelease { Main = 2, Sub = 3 };
            try
            {
                Assert.True(opening.Run());
                SdeOpeningData data = opening.GetOpeningData();
                Assert.Equal("1.0", data.ScaleProtocolVersion);
                Assert.Equal("2.3", data.MeterProtocolVersion);
                Assert.Equal("1.0", data.RunningProtocolVersion);
                Assert.True(data.ReinitRequested);
            }
            finally
            {
                // MeterRelease is static, so it is put back to 1.0 even on failure; later tests,
                // such as the weighing test that expects "5 Gram 1.0", read it.
                FPServiceLib.MeterRelease = new FPServiceLib.SdeRelease { Main = 1, Sub = 0 };
            }
        }
    }

    [Fact]
    public void WeighingStartDeliversReadingsEveryKeepAliveUntilStop()
    {
        // A native carrier on the stack is wrapped by the managed SdeCarrier. Init copies it into
        // the library, so readings later report carrier 5.
        FPServiceLib.SdeCarrier native = new FPServiceLib.SdeCarrier { CarrierId = 5, CurrentServiceId = 9 };
        using (SdeRunInitializeProvider init = new SdeRunInitializeProvider())
        {
            init.GetInitData().Carriers = new SdeCarrier[] { new SdeCarrier(&native) };
            Assert.True(init.Run());
        }
        List<bool> connection = new List<bool>();
        List<string> readings = new List<string>();
        // This waits for three readings. The IsSet check below stops extra callbacks from
        // signalling past zero, which CountdownEvent rejects with an exception.
        CountdownEvent three = new CountdownEvent(3);
        OnWeighingDataDelegate onData = w =>
        {
            // Readings arrive on another thread, so the list is locked on every access.
            lock (readings) readings.Add(string.Format("{0} {1} {2}", w.Carrier.CarrierId, w.WeightFormat, w.SdeReleaseVersion));
            if (!three.IsSet) three.Signal();
            return 0;
        };
        OnScaleConnectionChangedDelegate onConnection = c => { lock (connection) connection.Add(c); return 0; };
        SdeGetWeighingDataProvider.OnWeighingData += onData;
        SdeGetWeighingDataProvider.OnScaleConnectionChanged += onConnection;
        try
        {
            using (TcpConnectionInfo scale = Scale("localhost"))
            using (SdeGetWeighingDataProvider weighing = new SdeGetWeighingDataProvider(scale))
            {
                // With a 50 ms keep-alive, three readings should arrive well within the 1000 ms
                // wait.
                weighing.SetKeepAliveTimeout(50);
                Assert.True(weighing.Start());
                Assert.True(three.Wait(1000));
                weighing.Stop();
            }
            int count = readings.Count;
            Thread.Sleep(150);
            // For 150 ms after Stop, which is three keep-alive periods, no new reading may arrive.
            Assert.Equal(count, readings.Count);
            Assert.Equal("5 Gram 1.0", readings[0]);
            // Exactly two connection events: true when the scale connects, false when it is
            // stopped.
            Assert.Equal(new[] { true, false }, connection);
        }
        finally
        {
            // The handlers are static, so they are removed in finally to keep them out of later
            // tests.
            SdeGetWeighingDataProvider.OnWeighingData -= onData;
            SdeGetWeighingDataProvider.OnScaleConnectionChanged -= onConnection;
        }
    }

    [Fact]
    public void WeighingWithoutAScaleHostRaisesTheErrorEventAndDoesNotStart()
    {
        List<uint> errors = new List<uint>();
        OnWeighingErrorDelegate onError = e => { errors.Add(e.ErrorCode); return 0; };
        SdeGetWeighingDataProvider.OnWeighingError += onError;
        try
        {
            using (TcpConnectionInfo scale = Scale(""))
            using (SdeGetWeighingDataProvider weighing = new SdeGetWeighingDataProvider(scale))
            {
                // With an empty host Start fails, and the error event fires once with ScaleFault.
                Assert.False(weighing.Start());
                weighing.Stop();
                Assert.Equal(FPServiceLib.ScaleFault, weighing.GetErrorInfo().ErrorCode);
            }
            Assert.Equal(new[] { FPServiceLib.ScaleFault }, errors);
        }
        finally
        {
            SdeGetWeighingDataProvider.OnWeighingError -= onError;
        }
    }

    [Fact]
    public void RunWeighingDataRunsOnceTheScaleHasBeenRead()
    {
        using (TcpConnectionInfo scale = Scale("localhost"))
        using (SdeGetWeighingDataProvider weighing = new SdeGetWeighingDataProvider(scale))
        using (SdeRunWeighingDataProvider run = new SdeRunWeighingDataProvider())
        {
            // The weighing provider reads the scale first; the run provider is expected to succeed
            // only after that.
            Assert.True(weighing.Run());
            Assert.True(run.Run());
        }
    }

    [Fact]
    public void StatusAnswersEachRequestedItemAndNeedsARequestList()
    {
        using (SdGetStatusProvider status = new SdGetStatusProvider())
        {
            // Without a request list Run fails and the item buffer is empty.
            Assert.False(status.Run());
            Assert.Empty(status.GetStatusItems());
            status.SetStatusItemRequestList(new ushort[] { 0x0102, 0x0304 });
            Assert.True(status.Run());
            byte[] items = status.GetStatusItems();
            // Each requested id comes back high byte first, 0x0102 at indices 0–1 and 0x0304 at
            // 3–4, so items lie three bytes apart; the byte at index 2 is not checked.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { items[0], items[1], items[3], items[4] });
        }
    }

    [Fact]
    public void TcpConnectionInfoKeepsHostAndPortAndTakesNullAsEmpty()
    {
        using (TcpConnectionInfo info = Scale("scale.local"))
        {
            Assert.Equal("scale.local", info.GetHost());
            Assert.Equal(4001, info.GetPortNum());
            info.SetHost(null);
            // SetHost(null) is stored as an empty host, not null.
            Assert.Equal("", info.GetHost());
        }
    }

    [Fact]
    public void ProvidersFailUntilTheLibraryInstanceIsSet()
    {
        using (CuPerformAccountingProvider accounting = new CuPerformAccountingProvider())
        {
            accounting.SetPostage(85);
            // An empty instance name makes the next Run fail with NoInstance; resetting the name
            // lets the same provider run again.
            ManagedFPServiceLib.Instance("");
            Assert.False(accounting.Run());
            Assert.Equal(FPServiceLib.NoInstance, accounting.GetErrorInfo().ErrorCode);
            ManagedFPServiceLib.Instance("Software\\Tests");
            Assert.True(accounting.Run());
        }
    }

    [Fact]
    public void SdeReleaseStringsParseAndFormat()
    {
        FPServiceLib.SdeRelease value;
        FPServiceLib.SdeRelease* release = &value;
        Assert.Equal("4.7", SdeLiterals.GetSDEReleaseString(SdeLiterals.GetSDERelease(release, "4.7")));
        // A sub part of 300 comes back as "4.44", a three-part string gives "0.0", a non-numeric
        // part throws FormatException and null throws NullReferenceException.
        Assert.Equal("4.44", SdeLiterals.GetSDEReleaseString(SdeLiterals.GetSDERelease(release, "4.300")));
        Assert.Equal("0.0", SdeLiterals.GetSDEReleaseString(SdeLiterals.GetSDERelease(release, "4.7.1")));
        Assert.Throws<FormatException>(() => SdeLiterals.GetSDERelease(release, "4.x"));
        Assert.Throws<NullReferenceException>(() => SdeLiterals.GetSDERelease(release, null));
    }

    [Fact]
    public void MeterDateTimeJoinsCenturyAndYearAndRejectsMonthZero()
    {
        FPServiceLib.SdeDate day = new FPServiceLib.SdeDate { Century = 20, Year = 5, Month = 4, Day = 30 };
        FPServiceLib.SdeTime clock = new FPServiceLib.SdeTime { Hour = 13, Minute = 14, Second = 15 };
        FPServiceLib.SdeDate* date = &day;
        FPServiceLib.SdeTime* time = &clock;
        // Century 20 and year 5 combine into 20 * 100 + 5 = 2005.
        Assert.Equal(new DateTime(2005, 4, 30, 13, 14, 15), SdeLiterals.ConvertFromMeterDateTime(date, time));
        date->Month = 0;
        // Month 0 makes the conversion throw ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => SdeLiterals.ConvertFromMeterDateTime(date, time));
    }

    private static TcpConnectionInfo Scale(string host)
    {
        TcpConnectionInfo scale = new TcpConnectionInfo();
        scale.SetHost(host);
        // Every scale in these tests uses port 4001, and the host is the only thing that varies.
        scale.SetPortNum(4001);
        return scale;
    }
}
