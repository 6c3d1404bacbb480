/*
 * Runs a notification-area tray app that watches one Windows tracking service and reports its
 * state through a context menu, a status icon and toast notifications. The constructor builds the
 * menu, checks the CPU for AVX, asks an external helper to start the service if needed, then calls
 * CheckService once and every second after that. CheckService compares the current service, pause
 * and connection state with the cached `_trackingServiceWasRunning` and
 * `_trackingServiceWasPaused` flags, so toasts fire only on transitions. Device plug and unplug
 * events come from DiagnosticAPI through OnDeviceCountChanged. The static TrayLogs and
 * TraySettings classes keep a rolling log and JSON toggles in a shared AppData folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using PridaRen.Properties;

using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace PridaRen
{
    /// <summary>
    /// Derives from ApplicationContext, so the message loop lives on with no visible form until
    /// StopService calls Application.Exit.
    /// </summary>
    public class PridaRen : ApplicationContext
    {
        /// <summary>
        /// These paths are relative, so File.Exists and Process.Start resolve them against the
        /// process's current working directory, not the executable's folder.
        /// </summary>
        private const string _prp_ElevatorPath = @"UnityApp\Evtator Control Panel_Data\StreamingAssets\Elevator.exe";
        private const string _prp_ControlPanelPath = @"UnityApp\Evtator Control Panel.exe";
        /// <summary>
        /// Passed to Process.GetProcessesByName, which matches the executable name without its
        /// ".exe" extension, so this must equal the control panel's file name.
        /// </summary>
        private const string _prp_ControlPanelAppTitle = @"Evtator Control Panel";

        /// <summary>
        /// The service name is used for every ServiceController query; the process name is used
        /// only as the version fallback in GetServiceVersion.
        /// </summary>
        private const string _prp_TrackingServiceName = @"EvtatorTracking";
        private const string _prp_TrackingProcessName = @"LeapSvc";

        /// <summary>
        /// CopyServiceInfoToClipboard strips these prefixes from menu text by length with
        /// Substring, so each menu item's text must begin with exactly its prefix.
        /// </summary>
        private const string _loc_ServiceVersionPre = @"Service Version: ";
        private const string _loc_ControlPanelVersionPre = @"Software Version: ";
        private const string _loc_ServiceDeviceCountPre = @"Devices Connected: ";
        private const string _loc_ServiceStatusPre = @"Service Status: ";
        private const string _loc_OpenCP = @"Open Control Panel";
        private const string _loc_PauseTracking = @"Pause Tracking";
        private const string _loc_ResumeTracking = @"Resume Tracking";
        /// <summary>
        /// These two labels are also the TraySettings keys, because UpdateTraySettings saves under
        /// the clicked item's Text; renaming a label changes which stored value it reads.
        /// </summary>
        private const string _loc_ServiceNotifications = @"Service Notifications";
        private const string _loc_DeviceNotifications = @"Device Notifications";

        /// <summary>
        /// Replaced with a fresh instance on resume and set to null on suspend by OnPowerChange;
        /// CheckService and the pause toggle read whichever instance is current.
        /// </summary>
        private DiagnosticAPI _diagAPI = null;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so CheckService runs off
        /// the UI thread.
        /// </summary>
        private System.Timers.Timer _checkTimer = new System.Timers.Timer();
        private NotifyIcon _trayIcon;
        
        // Main tray right-clicked menu.
        private MenuItem _ctm_ServiceVersion;
        private MenuItem _ctm_ControlPanelVersion;
        private MenuItem _ctm_ServiceDeviceCount;
        private MenuItem _ctm_ServiceStatus;
        private MenuItem _ctm_TogglePauseService;
        private MenuItem _ctm_ServiceNotifications;
        private MenuItem _ctm_DeviceNotifications;

        /// <summary>
        /// Last-seen states that CheckService compares against to detect transitions; both start
        /// false, so a service that is already running triggers the "active" path on the first
        /// check.
        /// </summary>
        private bool _trackingServiceWasPaused = false;
        private bool _trackingServiceWasRunning = false;

        /// <summary>
        /// The order matters: settings defaults come before the menu items that read them, and the
        /// AVX gate comes before the service start and the monitor timer.
        /// </summary>
        public PridaRen() 
        {
            _diagAPI = new DiagnosticAPI();
            _diagAPI.OnDeviceCountChanged += OnDeviceCountChanged;
            SystemEvents.PowerModeChanged += OnPowerChange;

            TrayLogs.Log("Checking TraySettings...");
            // If either key is missing, both are reset to true, so a stored false for the other
            // key is overwritten in that case.
            if (!TraySettings.Exists(_loc_ServiceNotifications) || !TraySettings.Exists(_loc_DeviceNotifications))
            {
                TraySettings.SetBool(_loc_ServiceNotifications, true);
                TraySettings.SetBool(_loc_DeviceNotifications, true);
            }

            TrayLogs.Log("Constructing tray app ContextMenu...");
            
            _ctm_ServiceVersion = new MenuItem("Service Version: Unknown") { Enabled = false };
            // Application.ProductVersion comes from this app's own assembly, so this item shows
            // the tray app's version, not the service's.
            _ctm_ControlPanelVersion = new MenuItem(_loc_ControlPanelVersionPre + Application.ProductVersion) { Enabled = false };
            _ctm_ServiceDeviceCount = new MenuItem("Devices Connected: 0") { Enabled = false };
            _ctm_ServiceStatus = new MenuItem("Service Status:  Unknown") { Enabled = false };
            _ctm_TogglePauseService = new MenuItem(_loc_PauseTracking, TogglePauseTracking);
            _ctm_ServiceNotifications = new MenuItem(_loc_ServiceNotifications, UpdateTraySettings) { Checked = TraySettings.GetBool(_loc_ServiceNotifications) };
            _ctm_DeviceNotifications = new MenuItem(_loc_DeviceNotifications, UpdateTraySettings) { Checked = TraySettings.GetBool(_loc_DeviceNotifications) };
            _trayIcon = new NotifyIcon()
            {
                Icon = Resources.stopped,
                ContextMenu = new ContextMenu(new MenuItem[]
                {
                    _ctm_ServiceVersion,
                    _ctm_ControlPanelVersion,
                    new MenuItem("Copy to Clipboard", CopyServiceInfoToClipboard),
                    new MenuItem("-"),
                    _ctm_ServiceStatus,
                    _ctm_ServiceDeviceCount,
                    _ctm_TogglePauseService,
                    new MenuItem("-"),
                    _ctm_ServiceNotifications,
                    _ctm_DeviceNotifications,
                    new MenuItem("-"),
                    new MenuItem(_loc_OpenCP, OpenEvtatorCP),
                    new MenuItem("-"),
                    new MenuItem("Restart Service", RestartService),
                    new MenuItem("Quit Service", StopService)
                }),
                Visible = true
            };
            // The tooltip mirrors the status item, and CheckService keeps the two in sync on every
            // tick.
            _trayIcon.Text = _ctm_ServiceStatus.Text;

            // Without AVX the constructor returns early, leaving the icon visible with the stopped
            // image but with no double-click handler, no service start and no monitoring timer.
            if (!AVXHelper.HasAvxSupport())
            {
                TrayLogs.Log($"FATAL: AVX is unsupported on this system! Gemini cannot function.");

                new ToastContentBuilder()
                    .AddText("Tracking Service Unsupported")
                    .AddAppLogoOverride(new Uri(Path.GetFullPath(@"TrayIcons\warning_triangle.png")))
                    .AddText($"Your system does not support AVX, therefore the Evtator Tracking Service cannot operate. Please upgrade your system!")
                        .Show();

                return;
            }

            // Double-click and the menu entry share one handler, which focuses a running control
            // panel or launches a new one.
            _trayIcon.DoubleClick += OpenEvtatorCP;

            // Starting service.
            TrayLogs.Log("Starting service...");
            try
            {
                // If the service is not installed, reading Status throws; the catch logs the error
                // and startup continues to the monitor.
                var service = new ServiceController(_prp_TrackingServiceName);

                if (service.Status != ServiceControllerStatus.Running)
                {
                    PerformElevatedCommand(ElevatedCommand.STARTSERVICE);
                }
            }
            catch (Exception ex)
            {
                TrayLogs.Log($"Tried to start service, encountered error: {ex}");
            }

            // Starting state checker.
            TrayLogs.Log("Starting service monitor...");
            // Calling the handler directly fills in the menu at once instead of leaving the
            // placeholder texts until the first tick one second later.
            CheckService(null, null);
            // The interval is in milliseconds, so the service is polled once per second.
            _checkTimer.Interval = 1000;
            _checkTimer.Elapsed += CheckService;
            _checkTimer.Start();
            
            TrayLogs.Log(" ~~ PridaRen started! ~~ ");
        }

        //handles SystemEvents.PowerModeChanged event
        private void OnPowerChange(object s, PowerModeChangedEventArgs e)
        {
            // Only Resume and Suspend are handled; other power mode changes leave the API instance
            // untouched.
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    // A fresh API instance is created on resume and the device handler is
                    // subscribed to it again. The old instance's subscription is not carried over.
                    // Clearing the running flag makes the next check connect the new instance.
                    _diagAPI = new DiagnosticAPI();
                    _diagAPI.OnDeviceCountChanged += OnDeviceCountChanged;
                    _trackingServiceWasRunning = false;
                    break;
                case PowerModes.Suspend:
                    // Dropping the instance during suspend means no connection is carried across
                    // sleep; a new one is built on resume.
                    _diagAPI = null;
                    break;
            }
        }

        /// <summary>
        /// Static, so it can be attached both as a menu click handler and as the icon's
        /// double-click handler.
        /// </summary>
        public static void OpenEvtatorCP(object sender, EventArgs e)
        {
            // Only the first matching process is focused when more than one instance is running.
            var uCPAppList = Process.GetProcessesByName(_prp_ControlPanelAppTitle);

            if (uCPAppList != null && uCPAppList.Length > 0)
            {
                TrayLogs.Log($"Focussing existing Control Panel process.");

                WindowHelper.BringProcessToFront(uCPAppList[0]);
            }
            else
            {
                TrayLogs.Log($"Starting new Control Panel process.");

                // The existence check lets a missing control panel produce a log warning instead
                // of an exception from Process.Start.
                if (File.Exists(_prp_ControlPanelPath))
                {
                    var startInfo = new ProcessStartInfo(_prp_ControlPanelPath);
                    Process.Start(startInfo);
                }
                else
                {
                    TrayLogs.Log($"WARNING: Could not find Control Panel application!");
                }
            }
        }

        // Event Handlers.
        private void RestartService(object sender, EventArgs e)
        {
            // The elevated call blocks this UI thread until the helper exits, and stopping the
            // timer keeps polling ticks from running during the restart.
            _checkTimer.Stop();

            if (PerformElevatedCommand(ElevatedCommand.RESTARTSERVICE))
            {
                // Clearing the flag makes the next tick that sees the service running treat it as
                // a fresh start, so it resets the device list, reconnects the API and shows the
                // "active" toast.
                _trackingServiceWasRunning = false;
            }

            _checkTimer.Start();
        }

        private void StopService(object sender, EventArgs e)
        {
            // Stopping service.
            try
            {
                // The stop is attempted only when the service is not already stopped; the app
                // exits afterwards whether or not the stop worked.
                var service = new ServiceController(_prp_TrackingServiceName);

                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    PerformElevatedCommand(ElevatedCommand.STOPSERVICE);
                }
            }
            catch (Exception ex)
            {
                TrayLogs.Log($"Tried to stop service, encountered error: {ex}");
            }

            TrayLogs.Log("PridaRen is exiting...");
            TrayLogs.Log("===========================");
            // Hiding the icon before Application.Exit removes it from the notification area
            // immediately.
            _trayIcon.Visible = false;
            Application.Exit();
        }

        private void TogglePauseTracking(object sender, EventArgs e)
        {
            // Only the pause request is sent here; the menu label, icon and toast follow on the
            // next CheckService tick, once ServicePaused reports the new state.
            _diagAPI.PauseService(!_diagAPI.ServicePaused);
        }

        private void CopyServiceInfoToClipboard(object sender, EventArgs e)
        {
            // Each item's fixed prefix is cut off by its length, so texts such as "Service Status:
            // Tracking" and "Devices Connected: 2" produce "Evtator Service Version: 1.2.3
            // (4.5.6). Tracking 2 device(s)." for a tray version of 4.5.6.
            Clipboard.SetText($"Evtator {_ctm_ServiceVersion.Text} ({_ctm_ControlPanelVersion.Text.Substring(_loc_ControlPanelVersionPre.Length)}). {_ctm_ServiceStatus.Text.Substring(_loc_ServiceStatusPre.Length)} {_ctm_ServiceDeviceCount.Text.Substring(_loc_ServiceDeviceCountPre.Length)} device(s).");
        }

        /// <summary>
        /// Each tick reads the service state, handles start and stop transitions, picks a status
        /// and icon by priority, handles pause transitions, then refreshes the tooltip and version;
        /// any exception skips the rest of that tick.
        /// </summary>
        private void CheckService(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // The pause toggle is clickable only while the diagnostic API is connected.
                _ctm_TogglePauseService.Enabled = _diagAPI.IsConnectedToAPI;

                // A new controller is created and closed on each tick, so the status is read fresh
                // every second.
                ServiceController trackingServiceController = new ServiceController(_prp_TrackingServiceName);
                bool serviceIsRunning = trackingServiceController.Status == ServiceControllerStatus.Running;
                trackingServiceController.Close();

                // Key events - comment out or remove as necessary.
                if ((serviceIsRunning != _trackingServiceWasRunning))
                {
                    // The flag is updated before the device list is reset and the API reconnected,
                    // so a later tick that sees the same state does not repeat this work.
                    _trackingServiceWasRunning = serviceIsRunning;
                    _diagAPI.ResetDeviceList();

                    if (serviceIsRunning)
                    {
                        _diagAPI.ConnectToAPI();

                        if (TraySettings.GetBool(_loc_ServiceNotifications))
                        {
                            new ToastContentBuilder()
                                .AddText("Hand Tracking Active")
                                .AddAppLogoOverride(new Uri(Path.GetFullPath(@"TrayIcons\logo_purple.png")))
                                .AddText($"The Evtator Hand Tracking Service is now active on your device.")
                                    .Show();
                        }


                        TrayLogs.Log("Tracking service started.");
                    }
                    else
                    {
                        if (TraySettings.GetBool(_loc_ServiceNotifications))
                        {
                            new ToastContentBuilder()
                                .AddText("Hand Tracking Stopped")
                                .AddAppLogoOverride(new Uri(Path.GetFullPath(@"TrayIcons\warning_triangle.png")))
                                .AddText($"The Evtator Hand Tracking Service has stopped. Tracking disabled.")
                                    .Show();
                        }

                        TrayLogs.Log("Tracking service stopped.");
                    }
                }

                // Check if service is running...
                if (!serviceIsRunning)
                {
                    // A stopped service always reports zero devices, whatever the API last held.
                    _ctm_ServiceStatus.Text = $"Service Status: Stopped";
                    _trayIcon.Icon = Resources.stopped;
                    _ctm_ServiceDeviceCount.Text = $"Devices Connected: {0}";
                }
                else
                {

                    // While the service runs, the device count comes from the API, whether it is
                    // paused or not.
                    _ctm_ServiceDeviceCount.Text = $"{_loc_ServiceDeviceCountPre}{_diagAPI.DeviceCount}";

                    // Check if the tracking is manually paused...
                    if (_diagAPI.ServicePaused)
                    {
                        // Status priority is Stopped, then Paused, then no devices, then devices
                        // with no clients, then Tracking; the first matching state sets the text
                        // and icon.
                        _ctm_ServiceStatus.Text = $"Service Status: Paused";
                        _trayIcon.Icon = Resources.paused;
                        _ctm_TogglePauseService.Text = _loc_ResumeTracking;
                    }
                    else
                    {
                        _ctm_TogglePauseService.Text = _loc_PauseTracking;

                        // Check if idle (no clients and no devices)...
                        if (_diagAPI.DeviceCount == 0)
                        {
                            // With no devices attached, the status is idle whatever the client
                            // counts are.
                            _ctm_ServiceStatus.Text = $"Service Status: Idle [No Devices]";
                            _trayIcon.Icon = Resources.idle;
                        }
                        else
                        {
                            // Client counts are summed over all devices; for example, devices with
                            // 0 and 2 clients give 2, which selects Tracking, while 0 and 0
                            // selects the "No Apps" status.
                            int totalClients = 0;
                            for (int i = 0; i < _diagAPI.DeviceInfo.Count; i++)
                            {
                                totalClients += _diagAPI.DeviceInfo[i].clients;
                            }

                            // Check if ready (no clients but yes we have connected devices)...
                            if (totalClients == 0)
                            {
                                _ctm_ServiceStatus.Text = $"Service Status: Idle [No Apps]";
                                _trayIcon.Icon = Resources.ready;
                            }
                            else // Only other option...
                            {
                                _ctm_ServiceStatus.Text = $"Service Status: Tracking";
                                _trayIcon.Icon = Resources.active;
                            }
                        }
                    }

                    // Pause transitions are checked only while the API is connected, so a pause
                    // state read while disconnected does not fire a toast.
                    if (_diagAPI.IsConnectedToAPI)
                    {
                        // Key events - comment out or remove as necessary
                        if (_trackingServiceWasPaused != _diagAPI.ServicePaused)
                        {

                            // Because the cached pause flag starts false, connecting to a service
                            // that is already paused fires the "paused" toast once.
                            if (_diagAPI.ServicePaused)
                            {
                                if (TraySettings.GetBool(_loc_ServiceNotifications))
                                {
                                    new ToastContentBuilder()
                                        .AddText("Hand Tracking Paused")
                                        .AddAppLogoOverride(new Uri(Path.GetFullPath(@"TrayIcons\warning_triangle.png")))
                                        .AddText($"The Evtator Hand Tracking Service is currently paused.")
                                            .Show();
                                }
                                
                                TrayLogs.Log("Tracking service paused.");
                            }
                            else
                            {
                                if (TraySettings.GetBool(_loc_ServiceNotifications))
                                {
                                    new ToastContentBuilder()
                                        .AddText("Hand Tracking Resumed")
                                        .AddAppLogoOverride(new Uri(Path.GetFullPath(@"TrayIcons\logo_purple.png")))
                                        .AddText($"The Evtator Hand Tracking Service has resumed operations.")
                                            .Show();
                                }
                                
                                TrayLogs.Log("Tracking service resumed.");
                            }

                            // Caching the new value makes the toast fire once per change rather
                            // than on every tick.
                            _trackingServiceWasPaused = _diagAPI.ServicePaused;
                        }
                    }
                }

                _trayIcon.Text = _ctm_ServiceStatus.Text;
                // The version is refreshed on every tick, so it changes from "Unknown" once the
                // API or the service process can supply it.
                _ctm_ServiceVersion.Text = _loc_ServiceVersionPre + GetServiceVersion();
            }
            catch (Exception ex)
            {
                TrayLogs.Log($"Tried to check service status, but encountered an error: {ex}");
            }
        }

        /// <summary>
        /// Finds the one device that differs between the two lists to name it in a toast; list
        /// membership uses the device type's equality through List.Contains.
        /// </summary>
        private void OnDeviceCountChanged(List<DiagnosticAPI.LeapDevice> previousDevices, List<DiagnosticAPI.LeapDevice> currentDevices)
        {
            string deviceName = "Tracker";
            string notificationTitle = "";
            string notificationMessage = "";
            string notificationIcon = "";
            string connectionState = "";

            // Equal counts fall into the "connected" branch; if no new device is found there, the
            // name stays "Tracker" and the default icon is used.
            if (currentDevices.Count < previousDevices.Count)
            {
                // Device disconnected
                for (int i = 0; i < previousDevices.Count; i++)
                {
                    // The loop stops at the first missing device, so when several disconnect
                    // together only one is named.
                    if (!currentDevices.Contains(previousDevices[i]))
                    {
                        deviceName = previousDevices[i].name;
                        // The short name is replaced by the long display name, which the icon
                        // switch below also matches.
                        if (deviceName == "LMC")
                        {
                            deviceName = "Leap Motion Controller";
                        }
                        break;
                    }
                }

                // The title, message and connectionState follow the direction of the change, and
                // connectionState picks the icon file variant.
                notificationTitle = $"{deviceName} Disconnected";
                connectionState = "disconnect";
                notificationMessage = $"An Evtator {deviceName} was disconnected from your device.";
                TrayLogs.Log($"Device '{deviceName}' disconnected!");
            }
            else
            {
                // Device connected
                for (int i = 0; i < currentDevices.Count; i++)
                {
                    if (!previousDevices.Contains(currentDevices[i]))
                    {
                        deviceName = currentDevices[i].name;
                        if (deviceName == "LMC")
                        {
                            deviceName = "Leap Motion Controller";
                        }
                        break;
                    }
                }

                notificationTitle = $"{deviceName} Connected";
                connectionState = "connect";
                notificationMessage = $"An Evtator {deviceName} has been connected to your device.";
                TrayLogs.Log($"Device '{deviceName}' connected!");
            }

            // Matching is case-insensitive on the final display name; for example, a device named
            // "3DI" that disconnects maps to TrayIcons\device_3di_disconnect.png.
            switch (deviceName.ToLower())
            {
                case "ganymede":
                case "lmc2":
                case "leap motion controller 2":
                    notificationIcon = $@"TrayIcons\device_lmc2_{connectionState}.png";
                    break;
                case "3di":
                    notificationIcon = $@"TrayIcons\device_3di_{connectionState}.png";
                    break;
                case "lmc":
                case "leap motion controller":
                    notificationIcon = $@"TrayIcons\device_lmc_{connectionState}.png";
                    break;
                case "sir170":
                    notificationIcon = $@"TrayIcons\device_sir170_{connectionState}.png";
                    break;
                default:
                    notificationIcon = $@"TrayIcons\device_default_{connectionState}.png";
                    break;
            }

            // The log entry and icon choice happen regardless of this setting; only the toast is
            // gated.
            if (TraySettings.GetBool(_loc_DeviceNotifications))
            {
                new ToastContentBuilder()
                    .AddText($"{notificationTitle}")
                    .AddAppLogoOverride(new Uri(Path.GetFullPath(notificationIcon)))
                    .AddText(notificationMessage)
                        .Show();
            }
            
        }

        

        /// <summary>
        /// Shared by both notification toggles; the sender's own Text is the settings key.
        /// </summary>
        private void UpdateTraySettings(object sender, EventArgs e)
        {
            MenuItem menuItemClicked = (MenuItem)sender;
            // The check mark is flipped before saving, so the stored value is the new state shown
            // in the menu.
            menuItemClicked.Checked = !menuItemClicked.Checked;

            TrayLogs.Log($"Updating settings value '{menuItemClicked.Text}' = {menuItemClicked.Checked}");
            TraySettings.SetBool(menuItemClicked.Text, menuItemClicked.Checked);
        }

        // Diagnostic functions.
        private string GetServiceVersion()
        {
            // The version comes from the API first, then from the tracking process's main
            // executable file, and otherwise is "Unknown".
            try
            {
                // A non-empty version reported by the API takes priority over the file version.
                if (_diagAPI.ServiceVersion != "")
                {
                    return _diagAPI.ServiceVersion;
                }

                // When the tracking process is not running, no file version can be read and
                // "Unknown" is returned.
                Process[] processList = Process.GetProcessesByName(_prp_TrackingProcessName);
                if (processList.Length == 0)
                {
                    return "Unknown";
                }
                else
                {
                    // Reading another process's module list can throw, for example without access
                    // rights; the catch then logs the error and returns "Unknown".
                    return processList[0].Modules[0].FileVersionInfo.FileVersion;
                }
            }
            catch (Exception ex)
            {
                TrayLogs.Log($"Tried to get service version, but encountered an error: {ex}");
            }

            return "Unknown";
        }

        private string GetServiceStatus()
        {
            try
            {
                // A pause reported by the API overrides the controller's status name; any
                // exception gives "NotRunning".
                ServiceController trackingServiceController = new ServiceController(_prp_TrackingServiceName);

                if (trackingServiceController == null)
                {
                    return "NotRunning";
                }
                else if (_diagAPI.ServicePaused)
                {
                    return "Paused";
                }
                else
                {
                    return trackingServiceController.Status.ToString();
                }
            }
            catch (Exception ex)
            {
                TrayLogs.Log($"Tried to get service status, but encountered an error: {ex}");
            }

            return "NotRunning";
        }

        // Service elevated control functions.
        private enum ElevatedCommand
        {
            /// <summary>
            /// Each member name is passed verbatim as the helper's command-line argument through
            /// ToString, so renaming a member changes what the helper receives.
            /// </summary>
            OXR1,
            OXR0,
            RESTARTSERVICE,
            STARTSERVICE,
            STOPSERVICE
        };
        /// <summary>
        /// Starts the helper with the command name and polls every 50 ms until it exits; it returns
        /// true whenever the helper runs to exit, whatever its exit code, and false only if
        /// starting or waiting throws.
        /// </summary>
        private bool PerformElevatedCommand(ElevatedCommand command)
        {
            try
            {
                // start the elevated process
                var process = Process.Start(_prp_ElevatorPath, command.ToString());
                // The wait blocks the calling thread, so the tray menu does not respond while the
                // helper runs.
                while (!process.HasExited)
                {
                    Thread.Sleep(50);
                }

                TrayLogs.Log($"Successfully performed elevated command '{command}'");
                return true;
            }
            catch (Exception ex)
            {
                TrayLogs.Log($"Tried to perform elevated command '{command}', but encountered an error: {ex}");
                return false;
            }
        }

    }

    /// <summary>
    /// Reads the OS-enabled extended state features to decide whether AVX can be used.
    /// </summary>
    public static class AVXHelper
    {
        [DllImport("kernel32.dll")]
        static extern long GetEnabledXStateFeatures();

        public static bool HasAvxSupport()
        {
            try
            {
                // Bit 2 of the returned mask is the AVX state flag; for example, a mask of 0x7
                // gives 0x7 & 0x4 = 4, which is greater than 0, so AVX is reported.
                return (GetEnabledXStateFeatures() & (1 << 2)) > 0;
            }
            catch
            {
                // Any failure of the native call, such as the export not being found, is treated
                // as no AVX support.
                return false;
            }
        }
    }

    /// <summary>
    /// Wraps the Win32 calls used to bring an existing window to the foreground.
    /// </summary>
    public static class WindowHelper
    {
        /// <summary>
        /// The Win32 ShowWindow command value that restores a minimized window to its previous size
        /// and position.
        /// </summary>
        private const int SW_RESTORE = 9;

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);

        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr handle, int nCmdShow);

        [DllImport("User32.dll")]
        private static extern bool IsIconic(IntPtr handle);

        public static void BringProcessToFront(Process process)
        {
            IntPtr handle = process.MainWindowHandle;
            // The window is restored first when it is minimized, because giving focus alone would
            // leave it minimized.
            if (IsIconic(handle))
            {
                ShowWindow(handle, SW_RESTORE);
            }

            SetForegroundWindow(handle);
        }
    }

    /// <summary>
    /// Keeps the last 150 timestamped lines in memory and writes all of them to TrayLogs.txt in the
    /// AppData folder after every call.
    /// </summary>
    static class TrayLogs
    {
        static List<string> _logs;
        static string _configPath;

        /// <summary>
        /// Existing lines are loaded at startup, so the log history carries over from earlier runs.
        /// </summary>
        static TrayLogs()
        {
            _logs = new List<string>();
            _configPath = "TrayLogs.txt";
            // Logs and settings both live under the roaming AppData "Evtator" folder, which is
            // created on first use.
            var cpfDir = Environment.GetFolderPath(
                   Environment.SpecialFolder.ApplicationData) + "/Evtator/";

            if (!System.IO.Directory.Exists(cpfDir))
            {
                System.IO.Directory.CreateDirectory(cpfDir);
            }
            _configPath = cpfDir + _configPath;

            // Without a file from an earlier run, the log starts as an empty list.
            if (File.Exists(_configPath))
            {
                _logs = File.ReadAllLines(_configPath).ToList();
            }
        }
        
        public static void Log(string log)
        {
            // Called from the UI, timer and API threads, so one call at a time.
            lock (_logs)
            {
                // DateTime.Now is formatted with the current culture, so the timestamp format
                // follows system settings.
                _logs.Add($"[{DateTime.Now}] {log}");

                // The oldest lines are dropped first; for example, a full file of 150 lines plus
                // one new entry makes 151, and the first line is removed.
                int maxLogs = 150;
                while (_logs.Count > maxLogs)
                {
                    _logs.RemoveAt(0);
                }

                // The whole file is rewritten on each call inside the lock, so two writers never
                // interleave.
                File.WriteAllLines(_configPath, _logs);
            }
        }
    }

    /// <summary>
    /// Holds tray settings as a single JSON object that is loaded once and written back to
    /// TraySettings.json after every set.
    /// </summary>
    static class TraySettings
    {
        static Newtonsoft.Json.Linq.JObject _jsonConfig;
        static string _configPath;

        /// <summary>
        /// Uses the same AppData "Evtator" folder as TrayLogs and creates it if it is missing.
        /// </summary>
        static TraySettings()
        {
            _jsonConfig = null;
            _configPath = "TraySettings.json";
            var cpfDir = Environment.GetFolderPath(
                   Environment.SpecialFolder.ApplicationData) + "/Evtator/";

            if (!System.IO.Directory.Exists(cpfDir))
            {
                System.IO.Directory.CreateDirectory(cpfDir);
            }
            _configPath = cpfDir + _configPath;

            // A missing file starts an empty object; the file is created on the first save.
            if (!System.IO.File.Exists(_configPath))
            {
                _jsonConfig = new Newtonsoft.Json.Linq.JObject();
            }
            else
            {
                // A malformed JSON file makes Parse throw here, and an exception from a static
                // constructor leaves the class unusable for the rest of the process.
                _jsonConfig = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(_configPath));
            }
        }

        public static bool Exists(string name)
        {
            // The JObject indexer returns null for an absent key, which is how presence is tested.
            return (_jsonConfig[name] != null);
        }

        /// <summary>
        /// The typed getters return false, "", 0 or 0f for a missing key instead of throwing.
        /// </summary>
        public static bool GetBool(string name)
        {
            if (!Exists(name))
            {
                return false;
            }
            // Value<bool> converts the stored token, so a value of another type that cannot be
            // converted throws.
            return (_jsonConfig[name].Value<bool>());
        }

        public static string GetString(string name)
        {
            if (!Exists(name))
            {
                return "";
            }
            return (_jsonConfig[name].Value<string>());
        }

        public static int GetInteger(string name)
        {
            if (!Exists(name))
            {
                return 0;
            }
            return (_jsonConfig[name].Value<int>());
        }

        public static float GetFloat(string name)
        {
            if (!Exists(name))
            {
                return 0;
            }
            return (_jsonConfig[name].Value<float>());
        }
        
        /// <summary>
        /// Each setter adds or replaces the key and saves at once, so every change is written to
        /// disk immediately.
        /// </summary>
        public static void SetBool(string name, bool value)
        {
            _jsonConfig[name] = value;
            Save();
        }
        
        public static void SetString(string name, string value)
        {
            _jsonConfig[name] = value;
            Save();
        }

        public static void SetInteger(string name, int value)
        {
            _jsonConfig[name] = value;
            Save();
        }

        public static void SetFloat(string name, float value)
        {
            _jsonConfig[name] = value;
            Save();
        }

        /// <summary>
        /// The whole object is written as indented JSON, replacing the file's contents.
        /// </summary>
        private static void Save()
        {
            System.IO.File.WriteAllText(_configPath, _jsonConfig.ToString(Newtonsoft.Json.Formatting.Indented));
        }
    }
}
