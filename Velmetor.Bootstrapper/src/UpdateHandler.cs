/*
 * Checks a remote service for engine updates and either applies them at startup or ends the
 * process if they are found while running. Any failure in the check or the update is logged along
 * with the machine's reported internet connection state. A failed check returns null, as does a
 * check that finds nothing to apply.
 */
using Velmetor.Bootstrapper.WebReference;
using System;
using System.Text;

namespace Velmetor.Bootstrapper
{
    internal class UpdateHandler
    {
        public static SynchronizeEngineResponse CheckForEngineUpdates()
        {
            SynchronizeEngineResponse responseEngineUpdates;
            try
            {
                responseEngineUpdates = EngineManager.CheckForEngineUpdates();
            }
            catch (Exception ex)
            {
                LogClass.GeneralLog.LogException(ex);

                int connectionType;
                StringBuilder sb = new StringBuilder(1024);

                // The connection state is queried only for the log and never changes the result.
                // The 1024 passed in matches the StringBuilder's capacity so the connection name
                // fits the buffer.
                bool status = CheckInternetConnection.InternetGetConnectedStateEx(out connectionType, sb, 1024, 0);

                LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "Internet-Connection-Type (Connected: " + status + "): " + connectionType);
                LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "Internet-Connection-Name: " + sb);

                // Callers cannot tell a failed check from one that found no updates.
                return null;
            }

            // A non-null return therefore always means updates are pending.
            if (EngineManager.HasEngineUpdates(responseEngineUpdates))
            {
                return responseEngineUpdates;
            }

            return null;
        }

        public static void PerformEngineUpdateOnStart(SynchronizeEngineResponse responseEngineUpdates)
        {
            if (EngineManager.HasEngineUpdates(responseEngineUpdates))
            {
                try
                {
                    EngineManager.PerformEngineUpdates(responseEngineUpdates);
                }
                catch (Exception ex)
                {
                    // The exception is swallowed after logging, so startup continues with the
                    // current engine.
                    LogClass.GeneralLog.LogException(ex);

                    int connectionType;
                    StringBuilder sb = new StringBuilder(1024);

                    bool status = CheckInternetConnection.InternetGetConnectedStateEx(out connectionType, sb, 1024, 0);

                    LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "Internet-Connection-Type (Connected: " + status + "): " + connectionType);
                    LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "Internet-Connection-Name: " + sb);
                }
            }
        }

        public static void PerformEngineUpdateWhileRunning(SynchronizeEngineResponse responseEngineUpdates)
        {
            if (EngineManager.HasEngineUpdates(responseEngineUpdates))
            {
                // A pending update ends the process with exit code 1 instead of being applied
                // here.
                Environment.Exit(1);
            }
        }
    }
}
