using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using WebSocketSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PridaRen.Tests
{
    /// <summary>
    /// The tray's and Elevator's jobs against the stand-in service installed from this folder, laid out as the
    /// tray expects (UnityApp\...\Elevator.exe). Each test starts with the service stopped and stops it again.
    /// xunit.runner.json turns shadow copying off, so PridaRen.exe runs beside its kernel32 stand-in and dllmap.
    /// </summary>
    public class TrayJobsTests : IDisposable
    {
        const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\EvtatorTracking";
        const string LayersKey = @"SOFTWARE\Khronos\OpenXR\1\ApiLayers\Implicit";
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        readonly ServiceController service = new ServiceController("EvtatorTracking");
        readonly TextWriter stdout = Console.Out;
        PridaRen tray;

        public TrayJobsTests()
        {
            // Each tray's DiagnosticAPI keeps a pool thread polling for good.
            ThreadPool.SetMinThreads(32, 32);
            Environment.CurrentDirectory = Bin;
            var assets = Directory.CreateDirectory("UnityApp/Evtator Control Panel_Data/StreamingAssets").FullName;
            foreach (var file in new[] { "Elevator.exe", "System.ServiceProcess.dll" })
            {
                File.Copy(file, Path.Combine(assets, file), true);
            }
            Devices("");
            InstallStoppedService();
        }

        public void Dispose()
        {
            Console.SetOut(stdout);
            if (tray != null)
            {
                ((System.Timers.Timer)Field(tray, "_checkTimer")).Stop();
                ((NotifyIcon)Field(tray, "_trayIcon")).Dispose();
            }
            InstallStoppedService();
            Registry.LocalMachine.DeleteSubKeyTree(LayersKey, false);
        }

        [Fact]
        public void TrayStartsTheServiceAndShowsItsStatus()
        {
            StartTray();
            Until(() => Shows("Service Status: Idle [No Devices]") && Shows("Devices Connected: 0"));
            Devices("{'type':'LMC','device_id':'1','clients':0}");
            Until(() => Shows("Devices Connected: 1") && Shows("Service Status: Idle [No Apps]"));
            Devices("{'type':'LMC','device_id':'1','clients':1}");
            Until(() => Shows("Service Status: Tracking") && Icon.Text == "Service Status: Tracking");
            // A device entry lacking a field fails that reply alone; the next one is shown.
            Devices("{'type':'LMC','device_id':'1'}");
            Until(() => Shows("Devices Connected: 0"));
            Devices("{'type':'LMC','device_id':'1','clients':1}");
            Until(() => Shows("Service Status: Tracking"));
        }

        [Fact]
        public void OnPowerResumeTheTrayConnectsAgain()
        {
            StartTray();
            var timer = (System.Timers.Timer)Field(tray, "_checkTimer");
            timer.Stop();
            // The service restarts while the system resumes, and runs again by the tray's next check.
            Power(PowerModes.Suspend);
            service.Stop();
            Power(PowerModes.Resume);
            service.Start();
            Devices("{'type':'LMC','device_id':'1','clients':0}");
            timer.Start();
            Until(() => Shows("Devices Connected: 1"));
        }

        [Fact]
        public void PauseTrackingPausesTheServiceAndResumeReturns()
        {
            StartTray();
            Click("Pause Tracking");
            Until(() => Shows("Service Status: Paused") && Shows("Resume Tracking"));
            Click("Resume Tracking");
            Until(() => Shows("Service Status: Idle [No Devices]") && Shows("Pause Tracking"));
        }

        [Fact]
        public void NotificationTogglesAreKeptInTraySettings()
        {
            tray = new PridaRen();
            var item = Items.First(m => m.Text == "Device Notifications");
            var was = item.Checked;
            Click("Device Notifications");
            Assert.Equal(!was, item.Checked);
            Assert.Equal(!was, TraySettings.GetBool("Device Notifications"));
            Click("Device Notifications");
            Assert.Equal(was, TraySettings.GetBool("Device Notifications"));
        }

        [Fact]
        public void RestartServiceRestartsItThroughElevator()
        {
            StartTray();
            var before = ProcessId();
            Click("Restart Service");
            Assert.Equal(ServiceControllerStatus.Running, service.Status);
            Assert.NotEqual(before, ProcessId());
            Devices("{'type':'3Di','device_id':'2','clients':0}");
            Until(() => Shows("Devices Connected: 1"));
        }

        [Fact]
        public void QuitServiceStopsItThroughElevator()
        {
            StartTray();
            Click("Quit Service");
            Until(() => service.Status == ServiceControllerStatus.Stopped && Shows("Service Status: Stopped"));
            Assert.False(Icon.Visible);
        }

        [Fact]
        public void DevicesAndServiceNotificationsAreToasted()
        {
            TraySettings.SetBool("Device Notifications", true);
            var output = new StringWriter();
            var synced = TextWriter.Synchronized(output);
            Console.SetOut(synced);
            Func<string, bool> toasted = text => { lock (synced) { return output.ToString().Contains("TOAST: " + text); } };
            StartTray();
            Devices("{'type':'LMC','device_id':'1','clients':0}");
            Until(() => toasted("Leap Motion Controller Connected | An Evtator Leap Motion Controller has been connected to your device. [device_lmc_connect.png]"));
            Devices("", "Tracker too warm");
            Until(() => toasted("Leap Motion Controller Disconnected | An Evtator Leap Motion Controller was disconnected from your device. [device_lmc_disconnect.png]")
                && toasted("Tracking Service Notification | Tracker too warm"));
        }

        [Fact]
        public void ElevatorSetsTheHandTrackingLayerValue()
        {
            Layer("XR_APILAYER_UltraleapHandTracking.json");
            Elevator("OXR0");
            using (var key = Registry.LocalMachine.OpenSubKey(LayersKey))
            {
                Assert.Equal(0, key.GetValue("XR_APILAYER_UltraleapHandTracking.json"));
            }
        }

        [Fact]
        public void ElevatorStartsAndStopsTheService()
        {
            Elevator("STARTSERVICE");
            Until(() => service.Status == ServiceControllerStatus.Running);
            Elevator("STOPSERVICE");
            Until(() => service.Status == ServiceControllerStatus.Stopped);
        }

        [Fact]
        public void WithoutTheServiceInstalledNothingStartsIt()
        {
            Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
            Assert.Throws<InvalidOperationException>(() => service.Status);
            Elevator("STARTSERVICE");
            tray = new PridaRen();
            Assert.True(Shows("Service Status:  Unknown"));
            Assert.Throws<InvalidOperationException>(() => service.Status);
        }

        [Fact]
        public void WithoutTheServiceTheDiagnosticApiStaysUnconnected()
        {
            var api = new DiagnosticAPI();
            Until(() => ((WebSocket)Field(api, "_client")).ReadyState == WebSocketState.Closed);
            Assert.False(api.IsConnectedToAPI);
            Assert.Equal("", api.ServiceVersion);
            Assert.Equal(0, api.DeviceCount);
        }

        [Fact]
        public void ElevatorLeavesOtherLayersAlone()
        {
            Layer("XR_APILAYER_OtherTracking.json");
            Elevator("OXR0");
            using (var key = Registry.LocalMachine.OpenSubKey(LayersKey))
            {
                Assert.Equal(new[] { "XR_APILAYER_OtherTracking.json" }, key.GetValueNames());
                Assert.Equal(1, key.GetValue("XR_APILAYER_OtherTracking.json"));
            }
        }

        IEnumerable<MenuItem> Items => Icon.ContextMenu.MenuItems.Cast<MenuItem>();
        NotifyIcon Icon => (NotifyIcon)Field(tray, "_trayIcon");
        bool Shows(string text) => Items.Any(m => m.Text == text);
        void Click(string text) => Items.First(m => m.Text == text).PerformClick();

        // Started as Program.Main starts it; ready once it shows the service's version and can pause.
        void StartTray()
        {
            tray = new PridaRen();
            Until(() => Shows("Service Version: 1.0.0") && Items.Any(m => m.Text == "Pause Tracking" && m.Enabled));
        }

        void Power(PowerModes mode)
        {
            tray.GetType().GetMethod("OnPowerChange", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tray, new object[] { null, new PowerModeChangedEventArgs(mode) });
        }

        // Installs the stand-in service from this folder (as "TrackingService.exe install" does) and stops it.
        void InstallStoppedService()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(ServiceKey))
            {
                key.SetValue("ImagePath", Path.Combine(Bin, "TrackingService.exe"));
            }
            service.Stop();
            Until(() => service.Status == ServiceControllerStatus.Stopped);
        }

        static object ProcessId()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ServiceKey))
            {
                return key.GetValue("ProcessId");
            }
        }

        static void Devices(string devices, string notification = "")
        {
            File.WriteAllText(Path.Combine(Bin, "devices.json"), $"{{'devices': [{devices}], 'notification': '{notification}'}}");
        }

        static void Layer(string name)
        {
            Registry.LocalMachine.DeleteSubKeyTree(LayersKey, false);
            using (var key = Registry.LocalMachine.CreateSubKey(LayersKey))
            {
                key.SetValue(name, 1);
            }
        }

        static void Elevator(string command)
        {
            var program = Assembly.Load("Elevator").GetType("OXR_Configurator.Program");
            program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { command } });
        }

        static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        static void Until(Func<bool> condition)
        {
            for (var end = DateTime.Now.AddSeconds(20); !condition(); Thread.Sleep(100))
            {
                Assert.True(DateTime.Now < end, "timed out");
            }
        }
    }
}
