// The library as a device app uses it, on the stand-in device of stubs/ (DEVICE_ROOT, or the
// folder "device" in the current directory).
using System;
using System.IO;
using System.Threading;
using EVNEBEX.Utility;
using EVNEBEX.Utility.CF;
using EVNEBEX.Utility.CF.Status;
using EVNEBEX.Utility.CF.Win32;

class Program
{
    static void Main()
    {
        // Prints the assembly's full name, then " Version: " and its version number.
        Console.WriteLine(AssemblyResources.GetUtilitiesAssemblyVersion());
        Console.Write("Logo: " + AssemblyResources.ReadUtilityResource("EVNEBEX.Utility.Media.logo.txt"));

        // The device's part: a DWORD value in its registry.
        string key = Path.Combine(Environment.GetEnvironmentVariable("DEVICE_ROOT") ?? "device",
            "Registry", "HKEY_CURRENT_USER", "Software", "Example");
        Directory.CreateDirectory(key);
        // A value file holds its type and hex data; GetValue turns "dword:00000001" into the int
        // 1.
        File.WriteAllText(Path.Combine(key, "Status"), "dword:00000001");
        Console.WriteLine("Status read: " + Registry.CurrentUser.OpenSubKey(@"Software\Example").GetValue("Status"));

        ManualResetEvent told = new ManualResetEvent(false);
        // Watches Status under root 0x80000001u with mask 0x0C; leaving the using block disposes
        // it and ends the reports.
        using (Notification notification = new Notification(0x80000001u, @"Software\Example", "Status", 0, 0x0C))
        {
            notification.Changed += (sender, args) => { Console.WriteLine("Status changed, bits 0x0C: " + args.Value); told.Set(); };
            notification.StartMonitor();
            // Changes 1 to 0x0e; masked by 0x0C that leaves 0x0C, which reaches the handler as 3.
            File.WriteAllText(Path.Combine(key, "Status"), "dword:0000000e");
            told.WaitOne(5000);
        }

        EventMonitor monitor = new EventMonitor("example", "ExampleNetworkEvent", 0);
        // Clears the earlier Set; otherwise the next wait would return at once.
        told.Reset();
        monitor.NetworkEvent += (sender, e) => { Console.WriteLine("NetworkEvent: " + e.NetworkEvent + ", user data: " + e.UserData); told.Set(); };
        monitor.StartMonitor();
        bool created;
        // Sets the monitor's named event through a second handle, as the device would.
        new EventWaitHandle(false, EventResetMode.AutoReset, "ExampleNetworkEvent", out created).Set();
        told.WaitOne(5000);
        monitor.StopMonitor();
    }
}
