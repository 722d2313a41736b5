/*
 * Starts a WPF installer application and makes sure it runs with administrator rights and as a
 * single instance. The constructor records the running executable in a per-user compatibility
 * registry entry. Startup then takes one of two paths: elevated, it shows a splash, reads switches
 * into Global and claims a named system mutex before handing control to Starter; not elevated, it
 * relaunches itself through the shell's elevation prompt and shuts down. Any unhandled exception
 * in the app domain is logged and ends the app.
 */
using GrapeCity.Installers.Ultimate.Controls;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using Microsoft.Win32;

namespace GrapeCity.Installers.Ultimate
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
    {
        public C1LicenseActivationProcess ActivationProcess { get; set; }

        /// <summary>
        /// Kept static so the Mutex created at startup stays referenced, and so stays held, while
        /// the application runs.
        /// </summary>
        private static Mutex _mutex = null;
        /// <summary>
        /// The name is shared across processes, so a second instance opening it finds the first
        /// one's mutex.
        /// </summary>
        private const string MutexName = "C1UltimateOnlyOneInstanceAllowed";

        /// <summary>
        /// Every argument beginning with "-l" sets Global.AlternateProductXml to the rest of that
        /// argument, trimmed, so "-lproduct.xml" gives "product.xml". If several match, the last
        /// one wins, and a bare "-l" gives an empty string.
        /// </summary>
        static void ReadArgs(string[] args)
        {
            foreach (string item in args)
            {
                if (item.StartsWith("-l"))
                {
                    Global.AlternateProductXml = item.Substring(2).Trim();
                }
            }
        }

        /// <summary>
        /// Under UAC an administrator's non-elevated token usually fails this role check, so a
        /// false result here is what triggers the elevated relaunch in Application_Startup.
        /// </summary>
        public static bool IsElevated()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Runs before Startup, so the registry value is written even by the non-elevated instance
        /// that is about to relaunch itself.
        /// </summary>
        public App()
        {
            AddCompatibilityRegEntry(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Subscribed first so that failures in the splash, the mutex or Starter are logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            if (IsElevated())
            {
                Global.Splash = new SplashScreen("UltimateSplash.png");
                // With autoClose set to false the splash stays up until something closes
                // Global.Splash.
                Global.Splash.Show(false);
                ReadArgs(e.Args);
                bool createdNew;
                // initiallyOwned is true, so the first instance acquires the mutex. createdNew
                // comes back false when a mutex with this name already exists.
                _mutex = new Mutex(true, MutexName, out createdNew);
                if (!createdNew)
                {
                    DTIMessageBoxWithScrollBar messageBox = new DTIMessageBoxWithScrollBar(CommonOps.GetResourceString("Error"), CommonOps.GetResourceString("AnotherInstanceRunning"), MessageBoxButton.OK, false);
                    messageBox.ShowDialog();
                    // Environment.Exit ends the process at once, without the normal WPF shutdown
                    // sequence.
                    Environment.Exit(0);
                }
                else
                {
                    Starter starter = new Starter();
                    starter.Start();
                }
            }
            else
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("RestartAdminLog"), "");
                string exeName = System.Reflection.Assembly.GetExecutingAssembly().Location;
                string commandLine = Environment.CommandLine;
                ProcessStartInfo startInfo = new ProcessStartInfo(exeName, commandLine);
                startInfo.UseShellExecute = true;
                // UseShellExecute with the "runas" verb asks the shell to start the process
                // elevated. If the user declines the prompt, Start throws, and the exception is
                // logged below.
                startInfo.Verb = "runas";
                Process p = new System.Diagnostics.Process() { StartInfo = startInfo, EnableRaisingEvents = true };
                try
                {
                    p.Start();
                }
                catch (Exception exc)
                {
                    CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), (96).ToString());
                    CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), exc.Message);
                    CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), exc.TargetSite.ToString());
                }
                // This instance shuts down whether or not the elevated copy started.
                CommonOps.ShutdownApp();
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exc = e.ExceptionObject as Exception;
            CommonOps.AddToLog(CommonOps.GetResourceString("Error"), exc.Message);
            CommonOps.AddToLog(CommonOps.GetResourceString("InnerExceptionLog"), exc.InnerException != null ? exc.InnerException.Message : "");
            CommonOps.AddToLog(CommonOps.GetResourceString("StackTraceLog"), exc.StackTrace);
            // Logging runs first so the error is recorded before the application closes.
            CommonOps.ShutdownApp();
            
        }

        /// <summary>
        /// Looks up a value named after the given path under the current user's Compatibility
        /// Assistant "Persisted" key. Only an int value of 1 counts as already set. Otherwise the
        /// key is opened or created and a DWORD 1 is written. Errors from the read or the write are
        /// logged and not rethrown.
        /// </summary>
        public static void AddCompatibilityRegEntry(string keyentry)
        {
            if (System.Environment.OSVersion.Version.Major >= 6) //Not Windows XP or Windows 2003 server
            {
                string regKeyName = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Compatibility Assistant\Persisted";
                bool isSet = false;
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regKeyName))
                    {
                        if (key != null)
                        {
                            int value = 0;
                            // A missing value returns the default 0. A value of another type, such
                            // as a string, also leaves value at 0, so it gets overwritten.
                            object regVal = key.GetValue(keyentry, value);
                            if (regVal != null && regVal is int) value = (int)regVal;
                            isSet = (value == 1);
                        }
                    }
                }
                catch (Exception exc)
                {
                    CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), (142).ToString());
                    CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), exc.Message);
                    CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), exc.TargetSite.ToString());
                }

                if (!isSet)
                {
                    try
                    {
                        // CreateSubKey opens the key for writing if it already exists and creates
                        // it if it does not.
                        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regKeyName))
                        {
                            if (key != null)
                            {
                                key.SetValue(keyentry, 1, RegistryValueKind.DWord);
                                isSet = true;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), (162).ToString());
                        CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), exc.Message);
                        CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), exc.TargetSite.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the value written by AddCompatibilityRegEntry. Because throwOnMissingValue is
        /// false, an absent value is not an error. Other failures are shown in a message box and
        /// break into the debugger when one is attached.
        /// </summary>
        public static void RemoveCompatibilityRegEntry(string keyentry)
        {
            if (System.Environment.OSVersion.Version.Major >= 6) //Not Windows XP or Windows 2003 server
            {
                string regKeyName = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Compatibility Assistant\Persisted";
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regKeyName, true))
                    {
                        if (key != null)
                        {
                            key.DeleteValue(keyentry, false);
                        }
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message);
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
            }
        }
    }
}
