/*
 * Runs the library's device classes against a device folder created under the temp directory and
 * named in DEVICE_ROOT: timing, object store space, registry reads, run-at-event registration and
 * registry change notification. Registry values are plain files under Registry/HKEY_CURRENT_USER,
 * and run-at registrations are lines of a RunAt file, so the tests set them up and check them with
 * file calls. The static constructor sets DEVICE_ROOT before any test runs, so each call into the
 * library sees the same fresh root.
 */
using System;
using System.IO;
using System.Threading;
using EVNEBEX.Utility.CF;
using EVNEBEX.Utility.CF.IO;
using EVNEBEX.Utility.CF.Status;
using EVNEBEX.Utility.CF.Win32;
using Xunit;

/// <summary>
/// Jobs on the stand-in device: all in this one class, so they never run in parallel with each
/// other on the shared DEVICE_ROOT.
/// </summary>
public class DeviceTests
{
    static readonly string Root = Path.Combine(Path.GetTempPath(), "evnebex-device-" + Guid.NewGuid().ToString("N"));

    static DeviceTests()
    {
        Environment.SetEnvironmentVariable("DEVICE_ROOT", Root);
    }

    /// <summary>Writes a value file under HKEY_CURRENT_USER.</summary>
    static void WriteValue(string key, string name, string content)
    {
        // A key is a folder per level and each value a file in it, so the '\' separators become
        // path separators.
        string folder = Path.Combine(Root, "Registry", "HKEY_CURRENT_USER", key.Replace('\\', '/'));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, name), content);
    }

    static string RunAt()
    {
        string path = Path.Combine(Root, "RunAt");
        // No RunAt file means nothing is registered, so it reads as the empty string.
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    [Fact]
    public void TimesAnIntervalIntoAWellKnownSlot()
    {
        var timer = new EVNEBEX.Utility.CF.Timer();
        timer.Start();
        Thread.Sleep(100);
        // Stop returns the milliseconds since Start and records them in the dataLoad slot.
        long elapsed = timer.Stop(EVNEBEX.Utility.CF.Timer.WellKnownTimer.dataLoad);

        Assert.InRange(elapsed, 90, 5000);
        Assert.StartsWith("DataLoad: " + elapsed + "\r\n", EVNEBEX.Utility.CF.Timer.WellknownTimers);
        Assert.Equal(0, timer.Stop(EVNEBEX.Utility.CF.Timer.MAX_TIMERS));
    }

    [Fact]
    public void FreeSpaceFallsByTheFilesWritten()
    {
        Directory.CreateDirectory(Root);
        int before = ObjectStoreInformation.GetStoreInformation().FreeSize;
        File.WriteAllBytes(Path.Combine(Root, "store.bin"), new byte[100000]);
        ObjectStoreInformation after = ObjectStoreInformation.GetStoreInformation();
        File.Delete(Path.Combine(Root, "store.bin"));

        Assert.True(before - after.FreeSize >= 100000);
        Assert.True(after.FreeSize < after.StoreSize);
    }

    [Fact]
    public void ReadsRegistryValues()
    {
        WriteValue(@"Software\Evnebex", "Count", "dword:0000002a\n");
        WriteValue(@"Software\Evnebex", "Title", "Évnebex\n");

        RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Evnebex");
        // The data is hex: "dword:0000002a" is 0x2a, the int 42.
        Assert.Equal(42, key.GetValue("Count"));
        // A value file without a type prefix is read back as its string, with the trailing newline
        // dropped.
        Assert.Equal("Évnebex", key.GetValue("Title"));
        Assert.Null(key.GetValue("None"));
        Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\None"));
    }

    [Fact]
    public void RegistersAnAppAtAnEvent()
    {
        Notify.RunAppAtEvent(@"\Windows\app.exe", NotificationEvent.NetConnect);
        // Each registration is a line of the event's number and the application path; NetConnect
        // is 5.
        Assert.Contains("5 \\Windows\\app.exe\n", RunAt());
        Notify.RunAppAtEvent(@"\Windows\app.exe", NotificationEvent.None);
        Assert.DoesNotContain("app.exe", RunAt());

        var error = Assert.Throws<WinAPIException>(() => Notify.RunAppAtEvent("", NotificationEvent.NetConnect));
        // An empty path fails, and the exception's message carries native error code 87.
        Assert.Contains("87", error.Message);
    }

    [Fact]
    public void RunAtMonitorRegistersWhileItWatches()
    {
        var monitor = new RunAtEventMonitor(null, "EvnebexTestRunAt", 0, "monitor.exe", NotificationEvent.NetConnect);
        var told = new ManualResetEvent(false);
        monitor.NetworkEvent += (sender, e) => told.Set();

        monitor.StartMonitor();
        // StartMonitor registers monitor.exe for NetConnect, and StopMonitor below removes it
        // again.
        Assert.Contains("5 monitor.exe\n", RunAt());
        EventMonitorTests.Signal("EvnebexTestRunAt");
        Assert.True(told.WaitOne(5000));
        monitor.StopMonitor();
        Assert.DoesNotContain("monitor.exe", RunAt());
    }

    [Fact]
    public void TellsOfRegistryChangesUntilDisposed()
    {
        WriteValue(@"Software\Status", "Flags", "dword:00000001");
        var masked = new Notification(0x80000001u, @"Software\Status", "Flags", 0, 0x0C);
        var raw = new Notification(0x80000001u, @"Software\Status", "Flags", 0);
        object maskedValue = null, rawValue = null;
        var maskedTold = new ManualResetEvent(false);
        var rawTold = new ManualResetEvent(false);
        masked.Changed += (sender, args) => { maskedValue = args.Value; maskedTold.Set(); };
        raw.Changed += (sender, args) => { rawValue = args.Value; rawTold.Set(); };
        masked.StartMonitor();
        raw.StartMonitor();

        WriteValue(@"Software\Status", "Flags", "dword:0000000e");
        Assert.True(maskedTold.WaitOne(5000));
        Assert.True(rawTold.WaitOne(5000));
        // 0x0e is 14; masked by 0x0C it keeps 12, reported as 3, while the unmasked notification
        // reports the full 14.
        Assert.Equal(3, maskedValue);
        Assert.Equal(14, rawValue);

        masked.Dispose();
        raw.Dispose();
        maskedTold.Reset();
        WriteValue(@"Software\Status", "Flags", "dword:00000004");
        // After Dispose the masked notification stays silent for a new write; half a second is the
        // window allowed for a stray report.
        Assert.False(maskedTold.WaitOne(500));
    }

    [Fact]
    public void UnknownRootIsAnInvalidArgument()
    {
        using (var notification = new Notification(0x80000005u, @"Software\Status", "Flags", 0))
        {
            var error = Assert.Throws<Exception>(() => notification.StartMonitor());
            // A root handle the library does not know makes StartMonitor throw a plain Exception
            // with this message.
            Assert.Equal("RegisterTransient:RegistryNotifyWindow InvalidArgs", error.Message);
        }
    }
}
