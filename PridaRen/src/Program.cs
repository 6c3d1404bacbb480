/*
 * Starts the tray app as a single instance across sessions. It takes a global named mutex, derived
 * from the assembly GUID and granted to everyone, with a five-second wait. If another instance
 * keeps holding it, the control panel is opened and this process exits; otherwise the tray form
 * runs until it closes, and then the mutex is released.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Reflection;

namespace PridaRen
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            TrayLogs.Log("Attempting to start tray app...");

            // Requires the assembly to carry a GuidAttribute; its value names the mutex, e.g.
            // Global\{guid}, where the doubled braces produce literal braces.
            var attribute = (GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0);
            var appGuid = attribute.Value.ToString();
            var mutexName = $@"Global\{{{appGuid}}}";

            bool createdNew = false;

            // Full control for the world SID lets instances under other accounts open the same
            // global mutex.
            MutexAccessRule allowEveryoneRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            MutexSecurity securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);
            using (Mutex mutex = new Mutex(false, mutexName, out createdNew, securitySettings))
            {
                var hasHandle = false;
                try
                {
                    try
                    {
                        // Waits up to five seconds so that an instance which is shutting down can
                        // let go first.
                        hasHandle = mutex.WaitOne(5000, false);
                        if (hasHandle == false)
                        {
                            TrayLogs.Log("Another instance of the tray app was detected! Redirecting to the Control Panel...");
                            PridaRen.OpenEvtatorCP(null, null);
                            TrayLogs.Log("PridaRen is exiting...");
                            TrayLogs.Log("===========================");
                            Application.Exit();
                            return;
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        // The previous owner ended without releasing the mutex; ownership still
                        // passes to this thread, so startup continues.
                        hasHandle = true;
                    }

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new PridaRen());
                }
                finally
                {
                    // Only the owning thread may release the mutex, hence the flag.
                    if (hasHandle)
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
        }
    }
}
