/*
 * Keeps a WebSocket link to a local tracking service and mirrors its pause state, version and
 * device list for the tray app. The constructor starts an asynchronous connect and a background
 * loop. Once the socket is open, that loop subscribes to notifications once and then asks for
 * pause state and devices every second. Replies arrive in OnMessage, which updates the shared
 * fields under a static mutex and raises OnDeviceCountChanged when the device count moves;
 * notifications become Windows toasts. The public properties take the same mutex and hand back
 * copies, so callers can read them from any thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json.Linq;
using WebSocketSharp;

namespace PridaRen
{
    public class DiagnosticAPI
    {
        /// <summary>
        /// Device entry parsed from a GetDevices reply. Equality uses only name and uid, so two
        /// entries that differ only in client count compare equal; ordering is ordinal by uid.
        /// </summary>
        public struct LeapDevice : IComparable<LeapDevice>
        {
            public string name;
            public string uid;
            public int clients;

            public override bool Equals(object obj)
            {
                if (!(obj is LeapDevice))
                {
                    return false;
                }

                var o = (LeapDevice)obj;
                return o.name == name && o.uid == uid ;
            }

            public static bool operator ==(LeapDevice x, LeapDevice y)
            {
                return x.Equals(y);
            }

            public static bool operator !=(LeapDevice x, LeapDevice y)
            {
                return !(x == y);
            }

            /// <summary>
            /// A null or empty uid hashes to -1; otherwise the uid must parse as an Int32, e.g. "7"
            /// hashes to 7.
            /// </summary>
            public override int GetHashCode()
            {
                if (uid == null || uid == "")
                {
                    return -1;
                }
                return Convert.ToInt32(uid);
            }

            public int CompareTo(LeapDevice other)
            {
                return string.Compare(uid, other.uid, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Called with (previous list, current list) on the socket's message thread while the mutex
        /// is held; a handler that reads the properties re-enters the mutex on that same thread,
        /// which Mutex allows.
        /// </summary>
        public Action<List<LeapDevice>, List<LeapDevice>> OnDeviceCountChanged;

        public bool ServicePaused    { get { _mutex.WaitOne(); var ret = _servicePaused;           _mutex.ReleaseMutex(); return ret; } }
        public string ServiceVersion { get { _mutex.WaitOne(); var ret =(string)_serviceVersion.Clone(); _mutex.ReleaseMutex(); return ret; } }
        public int DeviceCount       { get { _mutex.WaitOne(); var ret = _devices.Count();         _mutex.ReleaseMutex(); return ret; } }
        /// <summary>
        /// Copies each entry into a new list, so callers never hold the list that OnMessage clears
        /// and refills.
        /// </summary>
        public List<LeapDevice> DeviceInfo { get { _mutex.WaitOne(); var ret = _devices.ConvertAll(o => new LeapDevice { name = o.name, uid = o.uid, clients = o.clients }); _mutex.ReleaseMutex(); return ret; } }
        public List<LeapDevice> DeviceInfoPrev { get { _mutex.WaitOne(); var ret = _devicesLastUpdate.ConvertAll(o => new LeapDevice { name = o.name, uid = o.uid, clients = o.clients }); _mutex.ReleaseMutex(); return ret; } }
        public bool IsConnectedToAPI => _client != null && _client.IsAlive;

        /// <summary>
        /// Static, so every instance shares one lock; a Mutex is owned by the thread that took it
        /// and must be released on that thread.
        /// </summary>
        private static Mutex _mutex = new Mutex();

        private bool _servicePaused = false;
        private string _serviceVersion = "";

        private List<LeapDevice> _devices = new List<LeapDevice>();
        private List<LeapDevice> _devicesLastUpdate = new List<LeapDevice>();
        /// <summary>
        /// When true, the next device reply becomes the baseline instead of being compared with the
        /// previous one.
        /// </summary>
        private bool _shouldResetDeviceList = true;

        private bool _didSubToNotifications = false;

        private WebSocket _client;
        private Task _keepValuesSynced;

        public DiagnosticAPI()
        {
            // The connect is asynchronous; the loop started next waits until the socket reports
            // Open.
            ConnectToAPI();
            _keepValuesSynced = Task.Factory.StartNew(() => { KeepValuesSynced(); });
        }

        ~DiagnosticAPI()
        {
            if (_client != null)
            {
                _client.Close();
            }
            _keepValuesSynced.Dispose();
        }

        public void ConnectToAPI()
        {
            // Reuses a live connection; a dead one is closed and replaced.
            if (_client != null && _client.IsAlive)
            {
                return;
            }
            if (_client != null)
            {
                _client.Close();
            }

            string ip = "127.0.0.1";
            string port = "1024";

            // An optional config file under the common application data folder overrides the
            // default host and port by key; any missing key keeps its default.
            var filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Evtator\\HandTracker\\hand_tracker_config.json";
            if (File.Exists(filePath))
            {
                var overrideSettings = JObject.Parse(File.ReadAllText(filePath));
                if (overrideSettings.ContainsKey("broadcast_server_ip"))
                {
                    ip = overrideSettings.GetValue("broadcast_server_ip").Value<string>();
                }
                if (overrideSettings.ContainsKey("broadcast_server_port"))
                {
                    port = overrideSettings.GetValue("broadcast_server_port").Value<string>();
                }
            }

            TrayLogs.Log($"Attempting connection to Diagnostic API: {ip}:{port}");
            _client = new WebSocket($"ws://{ip}:{port}");
            _client.OnMessage += OnMessage;
            _client.OnOpen += OnOpen;
            _client.OnClose += OnClose;
            // Returns before the handshake finishes; OnOpen and the sync loop take over once the
            // state is Open.
            _client.ConnectAsync();
        }

        public void PauseService(bool shouldPause = true)
        {
            if (_client != null)
            {
                // bool.ToString gives "True" or "False", so the value is lowered before it is sent
                // as a string, e.g. shouldPause false sends payload "false". The new state is read
                // back by the next GetPause poll.
                _client.Send("{\"type\":\"SetPause\", \"payload\":\"" + shouldPause.ToString().ToLower() + "\"}");
            }
        }

        public void ResetDeviceList()
        {
            // Makes the next GetDevices reply the new baseline, so that reply cannot raise
            // OnDeviceCountChanged.
            _shouldResetDeviceList = true;
        }

        private void KeepValuesSynced()
        {
            while (true)
            {
                // Wait until the websocket connection is open
                if (_client == null || !_client.IsAlive || _client.ReadyState != WebSocketState.Open)
                {
                    // Any drop clears both flags, so after a reconnect the subscription is sent
                    // again and the first device list is taken as a baseline.
                    _shouldResetDeviceList = true;
                    _didSubToNotifications = false;
                    Thread.Sleep(100);
                    continue;
                }

                // Subscribe to notifications once so that you'll only see ONE per open
                if (!_didSubToNotifications)
                {
                    _client.Send("{\"type\":\"SubscribeNotifications\"}");
                    _didSubToNotifications = true;
                }

                // Request service pause status
                _client.Send("{\"type\":\"GetPause\"}");

                // Request devices connected to service
                _client.Send("{\"type\":\"GetDevices\"}");

                // Polls once a second; the replies are handled asynchronously in OnMessage.
                Thread.Sleep(1000);
            }
        }

        private void OnMessage(object sender, MessageEventArgs e)
        {
            // Empty frames and frames whose first byte is 3 are dropped before JSON parsing.
            if (e.RawData.Length == 0 || e.RawData[0] == 3)
            {
                return;
            }

            // Parse JSON
            var json = JObject.Parse(e.Data);
            // Set while a case holds the mutex, so the catch below can release it.
            var mutexTaken = false;

            try
            {
                switch (json.GetValue("type").ToString())
                {
                    case "GetPause":
                        mutexTaken = _mutex.WaitOne();
                        _servicePaused = (bool)json.GetValue("payload");
                        _mutex.ReleaseMutex();
                        break;

                    case "GetDevices":
                        mutexTaken = _mutex.WaitOne();
                        var payload = (JArray)json.GetValue("payload");
                        // In the normal case, a copy of the previous reply's list is kept as the
                        // comparison point before the list is rebuilt.
                        if (!_shouldResetDeviceList)
                        {
                            _devicesLastUpdate = _devices.ConvertAll(o => new LeapDevice { name = o.name, uid = o.uid, clients = o.clients });
                        }

                        _devices.Clear();
                        for (var i = 0; i < payload.Count; ++i)
                        {
                            var subObject = (JObject)payload[i];
                            _devices.Add(new LeapDevice
                            {
                                name = subObject.GetValue("type").ToString(),
                                uid = subObject.GetValue("device_id").ToString(),
                                clients = (int)subObject.GetValue("clients")
                            });
                        }

                        // After a reset both lists match, so the count check below raises nothing.
                        // Example: with two devices before, three now and no reset, the handler
                        // gets the two-entry list and the three-entry list.
                        if (_shouldResetDeviceList)
                        {
                            _devicesLastUpdate = _devices.ConvertAll(o => new LeapDevice { name = o.name, uid = o.uid, clients = o.clients });
                            _shouldResetDeviceList = false;
                        }
                        // Only counts are compared, so replacing one device with another leaves
                        // the count equal and raises nothing.
                        if (_devices.Count != _devicesLastUpdate.Count)
                        {
                            // A null handler throws here; the catch below swallows it and releases
                            // the mutex.
                            OnDeviceCountChanged(_devicesLastUpdate, _devices);
                        }

                        _mutex.ReleaseMutex();
                        break;

                    case "GetServerInfo":
                        mutexTaken = _mutex.WaitOne();
                        _serviceVersion = ((JObject)json.GetValue("payload")).GetValue("server_version").ToString();
                        _mutex.ReleaseMutex();
                        break;

                    case "Notification":
                        // Shows the notification payload as a Windows toast, with an icon path
                        // resolved against the working directory.
                        new ToastContentBuilder()
                            .AddAppLogoOverride(new Uri(Path.GetFullPath("TrayIcons\\warning_triangle.png")))
                            .AddText("Tracking Service Notification")
                            .AddText(json.GetValue("payload").ToString())
                            .Show();
                        break;

                    default:
                        break;
                }
            }
            catch
            {
                // Missing keys or bad casts land here. The mutex is released only if this thread
                // took it, because releasing a Mutex the thread does not own throws.
                if (mutexTaken)
                {
                    _mutex.ReleaseMutex();
                }
                return;
            }
        }

        private void OnOpen(object sender, EventArgs e)
        {
            if (_client != null)
            {
                // Asks for server info once per open; the GetServerInfo case fills in the version
                // from the reply.
                _client.Send("{\"type\":\"GetServerInfo\"}");
            }
        }

        private void OnClose(object sender, CloseEventArgs e)
        {
            // Cleared so that ServiceVersion reads empty while disconnected.
            _serviceVersion = "";
        }
    }
}
