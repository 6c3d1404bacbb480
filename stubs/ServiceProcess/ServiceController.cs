// Stand-in for System.ServiceProcess, Windows' service control manager: Mono's ServiceController throws
// NotImplementedException on Linux. Only the members the tray and Elevator call. A service is installed when
// its start command is recorded as ImagePath under HKLM\SYSTEM\CurrentControlSet\Services\<name> (Mono's
// registry, so every process sees the same state). Start launches that command and waits until the service
// has recorded its process id there as ProcessId, as a Windows service reports Running to the manager. Status
// is Running while that process lives, Stopped otherwise; Stop ends it.
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        private readonly string name;

        public ServiceController(string name)
        {
            this.name = name;
        }

        /// <summary>Throws InvalidOperationException for a service that is not installed.</summary>
        public ServiceControllerStatus Status
        {
            get { return Alive() ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        /// <summary>Returns once the service runs, or its process has ended.</summary>
        public void Start()
        {
            var process = Process.Start(new ProcessStartInfo((string)Value("ImagePath")) { UseShellExecute = false });
            while (!process.HasExited && !Alive())
            {
                Thread.Sleep(100);
            }
        }

        public void Stop()
        {
            if (Alive())
            {
                Process.GetProcessById((int)Value("ProcessId")).Kill();
            }
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
            {
                Thread.Sleep(100);
            }
        }

        public void Close()
        {
        }

        private object Value(string valueName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + name))
            {
                if (key == null || key.GetValue("ImagePath") == null)
                {
                    throw new InvalidOperationException($"Service {name} was not found on computer '.'.");
                }
                return key.GetValue(valueName);
            }
        }

        // The recorded process lives while its command line (gone for an ended process, empty for one
        // not yet reaped) still names the service's ImagePath; a reused process id does not.
        private bool Alive()
        {
            var imagePath = (string)Value("ImagePath");
            try
            {
                return File.ReadAllText($"/proc/{Value("ProcessId") ?? 0}/cmdline").Contains(imagePath);
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
