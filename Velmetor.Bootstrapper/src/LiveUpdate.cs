/*
 * Drives an external updater executable in the application's folder. CheckAndPerformUpdate first
 * runs it in silent check mode and waits for its exit code, and only when that code reports an
 * available update or upgrade runs it a second time to install silently. ExecuteLiveUpdate builds
 * the command line from the product name, the executing assembly's version and the install folder,
 * then maps the process exit code onto LiveUpdateExitCode. A missing executable or any exception
 * becomes FAILURE.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Velmetor.Branding.Properties;

namespace Velmetor.Bootstrapper
{
    public static class LiveUpdate
    {
        #region Enums
        /// <summary>
        /// Exit codes of the updater process; apart from SUCCESS each is a distinct power of two,
        /// but the code here compares them only as single values.
        /// </summary>
        public enum LiveUpdateExitCode
        {
            // Summary:
            //     The application completed successfully.
            SUCCESS = 0,
            //
            // Summary:
            //     The application failed
            FAILURE = 1,

            // Summary:
            //     An Update is available
            UPDATE_AVAILABLE = 2,

            // Summary:
            //     An Upgrade is available
            UPGRADE_AVAILABLE = 4,

            // Summary:
            //     An Update is available and about to start unattended
            UPDATE = 8,

            // Summary:
            //     An Upgrade is available and about to start unattended
            UPGRADE_START = 16,

            // Summary:
            //     An Installation is running
            INSTALLATION = 32,

            // Summary:
            //     An Installation is available
            INSTALLATION_AVAILABLE = 64,

            // Summary:
            //     The Operating System is not compatible
            OS_NOT_COMPATIBLE = 128,

            // Summary:
            //     Launch the Advertisement Viewer
            SHOW_AD_VIEWER = 256,
        }
        #endregion

        #region Methods
        private static LiveUpdateExitCode ExecuteLiveUpdate(string additionalParameters, bool bWaitForExit)
        {
            try
            {
                // Appending a separator and taking the directory again yields the assembly's
                // folder without a trailing separator, which is passed on as InstalledLocation.
                string fullLocation = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\");

                string LiveUpdatePath = Path.Combine(fullLocation, "OOLiveUpdate.exe");

                string programVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                string parameter = string.Format("ProgramName \"{0}\" ProgramVersion \"{1}\" InstalledLocation \"{2}\" Language \"1033\"", Constants.ProductNameForLiveUpdate, programVersion, fullLocation);
                // Extra switches follow the fixed arguments after one space; blank ones add
                // nothing.
                if (!string.IsNullOrWhiteSpace(additionalParameters))
                    parameter += " " + additionalParameters;

                LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "Executing {0} with params: {1}", LiveUpdatePath, parameter);

                // Checked before starting, so a missing executable returns FAILURE with an error
                // entry rather than an exception.
                if (!File.Exists(LiveUpdatePath))
                {
                    LogClass.GeneralLog.WriteToLog(LogEventType.Err, "Could not find {0}", LiveUpdatePath);
                    return LiveUpdateExitCode.FAILURE;
                }

                using (var process = Process.Start(LiveUpdatePath, parameter))
                {
                    // When waiting, the call blocks for as long as the updater runs, and the exit
                    // code is cast directly, so a code outside the enum comes back as that raw
                    // number. When not waiting, SUCCESS only means the process was started.
                    if (bWaitForExit)
                    {
                        process.WaitForExit();
                        LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "LiveUpdate returned {0}", process.ExitCode);
                        return (LiveUpdateExitCode)process.ExitCode;
                    }
                    else
                    {
                        return LiveUpdateExitCode.SUCCESS;
                    }
                }
            }
            catch (Exception ex)
            {
                LogClass.GeneralLog.LogException(ex);
                return LiveUpdateExitCode.FAILURE;
            }
        }
        private static LiveUpdateExitCode CheckForUpdate()
        {
            // Always waits for the exit code, because CheckAndPerformUpdate needs it to decide on
            // the second run.
            return ExecuteLiveUpdate("UpdateCheckSilent UpdateIntervalInHours 1", true);
        }
        public static LiveUpdateExitCode CheckAndPerformUpdate()
        {
            LiveUpdateExitCode exitCode = CheckForUpdate();
            // Only exactly UPDATE_AVAILABLE (2) or UPGRADE_AVAILABLE (4) triggers the install run;
            // any other code, including a combination such as 6, is returned unchanged. The
            // install run's exit code replaces that of the check.
            switch (exitCode)
            {
                case LiveUpdateExitCode.UPDATE_AVAILABLE:
                case LiveUpdateExitCode.UPGRADE_AVAILABLE:
                    return ExecuteLiveUpdate("UpdateCheckSilent UpdateSilent", true);
                default:
                    return exitCode;
            }
        }
        #endregion
    }
}
