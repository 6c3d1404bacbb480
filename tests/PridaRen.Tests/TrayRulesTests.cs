using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PridaRen.Tests
{
    public class TrayRulesTests
    {
        static readonly string EvtatorDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Evtator/";

        [Fact]
        public void TrayLogsKeepsTheNewest150Lines()
        {
            var run = Guid.NewGuid().ToString("N");
            for (int i = 0; i < 160; i++)
            {
                TrayLogs.Log($"{run} line {i}");
            }

            var lines = File.ReadAllLines(EvtatorDir + "TrayLogs.txt");
            Assert.Equal(150, lines.Length);
            Assert.EndsWith($"{run} line 10", lines[0]);
            Assert.EndsWith($"{run} line 159", lines[149]);
        }

        [Fact]
        public void TraySettingsReadsMissingKeysAsDefaultsAndSavesEachSet()
        {
            var key = "Test Setting " + Guid.NewGuid();
            Assert.False(TraySettings.Exists(key));
            Assert.False(TraySettings.GetBool(key));
            Assert.Equal("", TraySettings.GetString(key));
            Assert.Equal(0, TraySettings.GetInteger(key));

            TraySettings.SetBool(key, true);

            Assert.True(TraySettings.GetBool(key));
            var saved = JObject.Parse(File.ReadAllText(EvtatorDir + "TraySettings.json"));
            Assert.True(saved.Value<bool>(key));
        }

        [Fact]
        public void LeapDevicesAreEqualWhateverTheirClientCount()
        {
            var device = new DiagnosticAPI.LeapDevice { name = "LMC", uid = "7", clients = 0 };
            var tracking = new DiagnosticAPI.LeapDevice { name = "LMC", uid = "7", clients = 2 };
            var other = new DiagnosticAPI.LeapDevice { name = "LMC", uid = "8", clients = 0 };

            Assert.True(device == tracking);
            Assert.Equal(device.GetHashCode(), tracking.GetHashCode());
            Assert.True(device != other);
            Assert.Contains(tracking, new List<DiagnosticAPI.LeapDevice> { device });
            Assert.Equal(-1, new DiagnosticAPI.LeapDevice { name = "x" }.GetHashCode());
        }
    }
}
