/*
 * Startup step that records whether the web is reachable in Global.NoInternet. When it is, it
 * starts log writer threads and a thread that reports install data to the server, guarded by a
 * registry flag. In both cases it then sets the application's start URI to HomeWindow.Xaml.
 */
using System;
using System.Threading;
using System.Windows;
using System.IO;
using System.Text;
using C1WebInstallerSpace;

namespace GrapeCity.Installers.Ultimate
{
   internal class Starter
    {
        #region events
        internal void Start()
        {
            if(Check.Misc.CheckIfCanGoToWeb())
            {
                // Two WriteLog loops are started, and both write the same file until
                // OperationsCompleted is set; as background threads they end with the process.
                var writeLogThread = new Thread(WriteLog) { IsBackground = true };
                writeLogThread.Start();

                // This thread is not marked as background, so it keeps the process alive until it
                // finishes unless the process is exited explicitly.
                var sendStartData = new Thread(SendStartServerData);
                sendStartData.Start();

                var secondWriteLogThread = new Thread(WriteLog) { IsBackground = true };
                secondWriteLogThread.Start();

                Variables.Global.NoInternet = false;
            }
            else
            {
                // When offline, no log writer starts, so this class does not write the log file.
                Variables.Global.NoInternet = true;
            }

            Application.Current.StartupUri = new Uri("HomeWindow.Xaml", UriKind.Relative);
        }

        private void SendStartServerData()
        {
            string toSend = Operations.CommonOps.CreateBaseServerTag();
            // The tag is encoded as ASCII and then Base64: for example, "ab" becomes bytes 97 and
            // 98 and then "YWI="; characters outside ASCII become '?'.
            var bytes = System.Text.Encoding.ASCII.GetBytes(toSend);
            var base64str = Convert.ToBase64String(bytes);
            var tgtServer = Application.Current.Resources["DownloadManager"].ToString();
            // The data is sent only while the registry flag is unset.
            if (Operations.RegistryOperations.CheckInitInfoSent() == false)
            {
                Operations.CommonOps.AddToLog(Operations.CommonOps.GetResourceString("InfoSend"),toSend);
                string reply = WebClientEx.SendRequest(tgtServer, new[] { "installdata=" + base64str });

                // A reply containing "exception" in any letter case leaves the flag unset, so the
                // send is tried again on a later start.
                if (reply.ToLower().Contains("exception") == false)
                {
                    Operations.CommonOps.AddToLog(Operations.CommonOps.GetResourceString("ErrorInfoSend"), toSend);
                    Operations.RegistryOperations.SetInitInfoSent();
                }
            }
        }

        private void WriteLog()
        {
            // The log goes to the user's Documents folder, under the file name from the "Logfile"
            // resource.
            var logPath =
                Path.Combine(
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.Personal),
                    Application.Current.Resources["Logfile"].ToString());
            // Rewrites the whole log every 2 seconds until operations are completed, and once more
            // after that; write errors are swallowed so a locked file only skips that write.
            bool completed = false;
            while (!completed)
            {
                completed = Variables.Global.OperationsCompleted;
                try
                {
                    // Overwrites the entire file with the current log text as UTF-8.
                    File.WriteAllText(logPath, Variables.Global.InstallLog,
                                      Encoding.UTF8);
                }
                catch
                {
                }
                Thread.Sleep(2000);
            }
        }

        #endregion
    }
}
