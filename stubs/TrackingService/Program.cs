// Stand-in for the Evtator hand-tracking service (EvtatorTracking): serves the Diagnostic API the tray reads
// over WebSocket, on the ip and port of hand_tracker_config.json (broadcast_server_ip, broadcast_server_port;
// default 127.0.0.1:1024), by the same path the tray's DiagnosticAPI builds (under Mono its backslashes stay
// in the file name: /usr/share\Evtator\HandTracker\hand_tracker_config.json). Version "1.0.0", a pause
// flag set by SetPause, and devices and a notification from devices.json beside this program, re-read on
// every request: {"devices": [{"type": "LMC", "device_id": "1", "clients": 0}], "notification": "text"}
// (a changed notification is pushed once to each subscribed client).
// For the ServiceProcess stand-in: "TrackingService.exe install" records this program as the service's
// ImagePath, and once listening it records its process id as ProcessId (reporting Running).
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace TrackingService
{
    class Program
    {
        const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\EvtatorTracking";

        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "install")
            {
                using (var key = Registry.LocalMachine.CreateSubKey(ServiceKey))
                {
                    key.SetValue("ImagePath", typeof(Program).Assembly.Location);
                }
                return;
            }

            string ip = "127.0.0.1";
            string port = "1024";
            var filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Evtator\\HandTracker\\hand_tracker_config.json";
            if (File.Exists(filePath))
            {
                var settings = JObject.Parse(File.ReadAllText(filePath));
                ip = settings.Value<string>("broadcast_server_ip") ?? ip;
                port = settings.Value<string>("broadcast_server_port") ?? port;
            }

            var server = new WebSocketServer(IPAddress.Parse(ip), int.Parse(port)) { ReuseAddress = true };
            server.AddWebSocketService<DiagnosticAPI>("/");
            server.Start();
            using (var key = Registry.LocalMachine.CreateSubKey(ServiceKey))
            {
                key.SetValue("ProcessId", Process.GetCurrentProcess().Id);
            }
            Console.WriteLine($"Tracking service stand-in listening on ws://{ip}:{port}");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    class DiagnosticAPI : WebSocketBehavior
    {
        static readonly string DevicesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.json");
        static JObject devices = new JObject();
        static bool paused;

        string notification;
        bool subscribed;

        protected override void OnMessage(MessageEventArgs e)
        {
            var message = JObject.Parse(e.Data);
            switch (message.Value<string>("type"))
            {
                case "GetServerInfo":
                    Reply("GetServerInfo", new JObject { ["server_version"] = "1.0.0" });
                    break;
                case "GetPause":
                    Reply("GetPause", paused);
                    break;
                case "SetPause":
                    paused = message.Value<string>("payload") == "true";
                    break;
                case "SubscribeNotifications":
                    subscribed = true;
                    notification = Devices().Value<string>("notification");
                    break;
                case "GetDevices":
                    var current = Devices();
                    Reply("GetDevices", current["devices"] ?? new JArray());
                    var text = current.Value<string>("notification");
                    if (subscribed && !string.IsNullOrEmpty(text) && text != notification)
                    {
                        Reply("Notification", text);
                    }
                    notification = text;
                    break;
            }
        }

        // Keeps the last readable contents while the file is missing or half written.
        static JObject Devices()
        {
            try
            {
                devices = JObject.Parse(File.ReadAllText(DevicesPath));
            }
            catch (Exception)
            {
            }
            return devices;
        }

        void Reply(string type, JToken payload)
        {
            Send(new JObject { ["type"] = type, ["payload"] = payload }.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
