/*
 * Takes one command-line word and either writes 0 or 1 to an OpenXR implicit API layer entry under
 * the local machine registry, or stops, starts or restarts a Windows service. "OXR1" and "OXR0"
 * take the registry path, and any other word takes the service path. No arguments, a missing key
 * or a missing entry all end the run with no error code; only a failed service command sets exit
 * code 1.
 */
using System;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Security.AccessControl;

namespace OXR_Configurator
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                return;
            }
            if(args[0] == "OXR1" || args[0] == "OXR0")
            {
                String keyName = @"SOFTWARE\Khronos\OpenXR\1\ApiLayers\Implicit";
                String searchString = @"UltraleapHandTracking";
                // The key is opened writable, which needs write rights under HKEY_LOCAL_MACHINE.
                RegistryKey apiKey = Registry.LocalMachine.OpenSubKey(keyName, true);
                if(apiKey == null)
                {
                    return;
                }
                String itemName = "";
                // Only the first value name containing the search text is used; later matches are
                // ignored.
                for(int i=0;i<apiKey.GetValueNames().Length;i++)
                {
                    if(apiKey.GetValueNames()[i].Contains(searchString))
                    {
                        itemName = apiKey.GetValueNames()[i];
                        break;
                    }
                }
                if(itemName == "")
                {
                    return;
                }
                else
                {
                    // The digit after "OXR" becomes the value: "OXR1" gives Substring(3) = "1",
                    // which is stored as the integer 1.
                    apiKey.SetValue(itemName,Convert.ToInt32(args[0].Substring(3)));
                    apiKey.Close();
                    return;
                }
            }
            else
            {
                try
                {
                    ServiceController sc = new ServiceController("EvtatorTracking");
                    if (args[0] == "RESTARTSERVICE")
                    {
                        if (sc.Status != ServiceControllerStatus.Stopped)
                        {
                            sc.Stop();
                        }
                        // This wait has no timeout and also runs when the service was already
                        // stopped, so Start only runs after a pending stop has finished.
                        sc.WaitForStatus(ServiceControllerStatus.Stopped);
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running);
                    }
                    else if (args[0] == "STARTSERVICE")
                    {
                        if (sc.Status != ServiceControllerStatus.Running)
                        {
                            // Unlike restart, start and stop return without waiting for the new
                            // state.
                            sc.Start();
                        }
                    }
                    else if (args[0] == "STOPSERVICE")
                    {
                        if (sc.Status != ServiceControllerStatus.Stopped)
                        {
                            sc.Stop();
                        }
                    }
                    sc.Close();
                }
                catch
                {
                    // A failed service command exits with 1, so the caller can tell it failed.
                    Environment.ExitCode = 1;
                    return;
                }
            }
        }
    }
}
