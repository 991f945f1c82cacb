/*
 * Tests EventMonitor by setting its named event from a second handle, the way the device signals
 * it, and watching what the monitor reports. The tests cover the reported arguments and InUse, the
 * missed-event count when IsConnected returns false, a handler that stops its own monitor, and a
 * handler that throws. Each test uses its own event name, so no two monitors share an event.
 */
using System;
using System.Threading;
using EVNEBEX.Utility.CF;
using Xunit;
using EventResetMode = EVNEBEX.Utility.CF.Threading.EventResetMode;
using EventWaitHandle = EVNEBEX.Utility.CF.Threading.EventWaitHandle;

public class EventMonitorTests
{
    /// <summary>Sets the named event through a second handle, as the device would.</summary>
    internal static void Signal(string name)
    {
        bool created;
        using (var handle = new EventWaitHandle(false, EventResetMode.AutoReset, name, out created))
        {
            // created must be false: the monitor already made the event, so this handle shares it
            // rather than making a new one.
            Assert.False(created);
            handle.Set();
        }
    }

    class NeverConnected : EventMonitor
    {
        public NeverConnected(string name) : base(null, name, 0) { }
        /// <summary>
        /// Returning false turns each signal into a missed event rather than a report, as the test
        /// below checks.
        /// </summary>
        protected override bool IsConnected() { return false; }
    }

    [Fact]
    public void ReportsConnectedWithUserData()
    {
        var monitor = new EventMonitor("data", "EvnebexTestConnected", 0);
        NetworkEventArgs received = null;
        var done = new ManualResetEvent(false);
        monitor.NetworkEvent += (sender, e) => { received = e; done.Set(); };
        Assert.False(monitor.InUse);

        monitor.StartMonitor();
        Assert.True(monitor.InUse);
        // A running monitor refuses a second start, and another monitor on the same event name
        // cannot be created while this one holds it.
        Assert.Throws<Exception>(() => monitor.StartMonitor());
        Assert.Throws<Exception>(() => new EventMonitor(null, "EvnebexTestConnected", 0));
        Signal("EvnebexTestConnected");
        Assert.True(done.WaitOne(5000));
        monitor.StopMonitor();

        Assert.False(monitor.InUse);
        Assert.Equal(NetworkEventType.Connected, received.NetworkEvent);
        Assert.Equal("data", received.UserData);
        Assert.Equal(0, received.MissedEvents);
    }

    [Fact]
    public void CountsMissedEventsWhenNotConnected()
    {
        var monitor = new NeverConnected("EvnebexTestMissed");
        bool told = false;
        monitor.NetworkEvent += (sender, e) => told = true;
        monitor.StartMonitor();
        Signal("EvnebexTestMissed");
        // Polls up to 50 times 100 ms, five seconds in all, for the missed count to rise.
        for (int i = 0; i < 50 && monitor.MissedEvents == 0; i++)
            Thread.Sleep(100);
        monitor.StopMonitor();

        Assert.Equal(1, monitor.MissedEvents);
        Assert.False(told);
    }

    [Fact]
    public void AHandlerCanStopTheMonitor()
    {
        var monitor = new EventMonitor(null, "EvnebexTestSelfStop", 0);
        var stopped = new ManualResetEvent(false);
        monitor.NetworkEvent += (sender, e) => { monitor.StopMonitor(); stopped.Set(); };
        monitor.StartMonitor();
        Signal("EvnebexTestSelfStop");

        Assert.True(stopped.WaitOne(5000));
    }

    [Fact]
    public void AThrowingHandlerEndsMonitoring()
    {
        var monitor = new EventMonitor(null, "EvnebexTestThrowing", 0);
        monitor.NetworkEvent += (sender, e) => { throw new InvalidOperationException(); };
        monitor.StartMonitor();
        Signal("EvnebexTestThrowing");
        // A throwing handler ends the monitor's work, so InUse turns false; the loop waits up to
        // five seconds for that.
        for (int i = 0; i < 50 && monitor.InUse; i++)
            Thread.Sleep(100);

        Assert.False(monitor.InUse);
    }
}
