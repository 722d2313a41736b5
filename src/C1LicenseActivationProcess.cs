/*
 * Runs an activation executable that ships as an embedded resource. GetLicenseActivationExePath
 * extracts it and stores its path, and both GetInstalledKeyList and StartProcess read that path,
 * so it must be called first. GetInstalledKeyList loads the executable as an assembly in this
 * process and calls a static method on it through reflection. StartProcess instead runs the
 * executable as a separate process and waits for it to exit, and the exit handler fills
 * AppExitCode. CreateAuthorizationNumber gets a number through C1SacWrapper and caches it in
 * Global.AuthCode. Exceptions are logged and turned into null, false or empty results rather than
 * thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using GrapeCity.Installers.Ultimate.Check;
using GrapeCity.Installers.Ultimate.Enums;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Taskers;
using GrapeCity.Installers.Ultimate.Variables;

namespace GrapeCity.Installers.Ultimate
{
    public class C1LicenseActivationProcess
    {
        #region Members

        /// <summary>
        /// A new instance is created on each StartProcess call, and the Exited handler reads the
        /// exit code from it.
        /// </summary>
        private Process _actProc;

        /// <summary>
        /// Null until GetLicenseActivationExePath runs. With a null path, File.ReadAllBytes and
        /// Process.Start both throw, so the callers return null and false.
        /// </summary>
        private string _c1LicxExePath;

        /// <summary>
        /// The Exited handler sets this to true and the error-data handler sets it to false.
        /// StartProcess returns it after waiting.
        /// </summary>
        private bool _success;

        private int _installedKeysCount;

        #endregion

        #region Properties

        /// <summary>
        /// Set by CreateAuthorizationNumber, and empty when extraction or retrieval fails.
        /// </summary>
        public string AuthorizationNumber { get; set; }

        public string ActivationCode { get; set; }

        /// <summary>
        /// Set from the process exit code by a direct cast, so a code with no matching enum member
        /// is still stored.
        /// </summary>
        public ApplicationExitCode AppExitCode { get; set; }

        public ActivationAction Action { get; set; }

        #endregion

        #region Actions

        /// <summary>
        /// Loads the extracted file's bytes as an assembly and calls its public static
        /// QueryKeys.GetInstalledKeys with no arguments. The result is null if the type or method
        /// is missing, if the return value is not a string array, or if anything throws; exceptions
        /// are logged. Callers must handle null separately from an empty array.
        /// </summary>
        public string[] GetInstalledKeyList()
        {
            string[] aryKeys = null;

            try
            {
                // load the activation tool assembly and query its installed keys
                Assembly assembly = Assembly.Load(File.ReadAllBytes(_c1LicxExePath), null);
                // Assembly.Load with a byte array loads from memory, so the loader does not open
                // the file by path.
                Type queryKeysType = (assembly != null) ? assembly.GetType("C1LicenseActivation.QueryKeys") : null;
                if (queryKeysType != null)
                {
                    BindingFlags bindFlags = BindingFlags.Public | BindingFlags.Static;
                    MethodInfo method = queryKeysType.GetMethod("GetInstalledKeys", bindFlags);
                    if (method != null)
                    {
                        aryKeys = method.Invoke(null, null) as string[];
                    }
                }
            }
            catch(Exception ex)
            {
                // Logs a fixed number, the exception message and the method that threw.
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 57.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
                return null;
            }

            return aryKeys;
        }

        public string GetLicenseActivationExePath()
        {
            string exePath = Misc.ExtractResourceToTemp(".Tools.C1LicenseActivation.exe", "C1LicenseActivation.exe",  "");

            _c1LicxExePath = exePath;

            return exePath;
        }

        /// <summary>
        /// Starts the executable with args and blocks the calling thread until it exits. The result
        /// is false if starting or waiting throws, and _success otherwise.
        /// </summary>
        public bool StartProcess(string args)
        {
            // Exited is raised only when EnableRaisingEvents is true.
            _actProc = new Process { EnableRaisingEvents = true };
            _actProc.ErrorDataReceived += _actProc_ErrorDataReceived;
            _actProc.Exited += _actProc_Exited;

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                                                 {
                                                     FileName = _c1LicxExePath,
                                                     CreateNoWindow = true,
                                                     UseShellExecute = true,
                                                     Arguments = args
                                                 };
                _actProc.StartInfo = startInfo;
                _actProc.Start();
                _actProc.WaitForExit();
            }
            catch(Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 124.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
                return false;
            }

            return _success;
        }

        private void _actProc_Exited(object sender, EventArgs e)
        {
            AppExitCode = (ApplicationExitCode)_actProc.ExitCode;
            _success = true;
        }

        private void _actProc_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            _success = false;
        }

        public event DataReceivedEventHandler ActivationOutputDataReceived;
        public event DataReceivedEventHandler ActivationErrorDataReceived;

        public event EventHandler ActivationExited;

        /// <summary>
        /// Extracts c1sac.dll first, and an empty path stops here with an empty
        /// AuthorizationNumber. If Global.AuthCode already has a value, that value is reused and
        /// the extracted DLL is deleted; a failed delete is only logged. Otherwise the wrapper
        /// produces the number and it is stored in Global.AuthCode, so later calls take the cached
        /// branch. Extraction happens before the cache check, so it also runs on the cached path.
        /// </summary>
        public void CreateAuthorizationNumber()
        {
            string dllPath = Misc.ExtractResourceToTemp(".Resources.c1sac.dll", "c1sac.dll", @"C:\Windows\Temp\c1sac.dll");
            if (string.IsNullOrEmpty(dllPath))
            {
                // problem loading resource for SAC -- cannot proceed
                AuthorizationNumber = String.Empty;
                return;
            }

            // only retrieve Authorization Code if it hasn't already been created
            if (!string.IsNullOrEmpty(Global.AuthCode))
            {
                // use existing code for subsequent loads
                AuthorizationNumber = Global.AuthCode;
                try
                {
                    File.Delete(dllPath);
                }
                catch(Exception ex)
                {
                    CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 163.ToString());
                    CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                    CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
                }
                return;
            }

            // Get the SAC (Software Authorization Code)
            try
            {
                // The using block disposes the wrapper even if GetAuthenticationNumber throws. In
                // that case Global.AuthCode is not assigned, so the next call tries again.
                using (C1SacWrapper sw = new C1SacWrapper())
                {
                    AuthorizationNumber = sw.GetAuthenticationNumber();
                    Global.AuthCode = AuthorizationNumber;                    
                }
            }
            catch(Exception ex)
            {
                CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), 176.ToString());
                CommonOps.AddToLog(CommonOps.GetResourceString("ExceptionLog"), ex.Message);
                CommonOps.AddToLog(CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString());
                AuthorizationNumber = String.Empty;
            }
        }
        #endregion // Actions
    }
}
