/*
 * Detects internet connectivity through the WinInet connected-state call. When there is none, it
 * logs the connection and proxy details and then polls once per second until a connection appears
 * or the given worker is cancelled. The outcome is also stored in SettingsClass.InternetAvailable.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Velmetor.Bootstrapper
{
    class CheckInternetConnection
    {
        [DllImport("WinInet.dll", EntryPoint = "InternetGetConnectedStateEx", CharSet = CharSet.Auto)]
        public static extern bool InternetGetConnectedStateEx([MarshalAs(UnmanagedType.U4)] out int lpdwFlags, StringBuilder lpszConnectionName, [MarshalAs(UnmanagedType.U4)] int dwNameLen, [MarshalAs(UnmanagedType.U4)] int dwReserved);

        /// <summary>
        /// Wraps the native call with a 1024-character buffer for the connection name;
        /// connectionType receives the raw flag bits that WinInet returns.
        /// </summary>
        public static bool IsConnectedToInternet(out int connectionType, out string connectionName)
        {
            StringBuilder connectionNameBuilder = new StringBuilder(1024);
            bool isConnected = InternetGetConnectedStateEx(out connectionType, connectionNameBuilder, 1024, 0);
            connectionName = connectionNameBuilder.ToString();
            return isConnected;
        }

        public static bool WaitForInternetConnection(BackgroundWorker backgroundWorker)
        {
            int connectionType;
            string connectionName;

            // Stored even when false, so other code reading the setting sees the offline state
            // while this method waits.
            Registry.SettingsClass.InternetAvailable = IsConnectedToInternet(out connectionType, out connectionName);
            if (Registry.SettingsClass.InternetAvailable)
            {
                return true;
            }

            LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "Internet-Connection-Type: " + connectionType);
            LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "Internet-Connection-Name: " + connectionName);

            // The proxy details only feed the log; a null proxy string is logged as no proxy.
            ServerCommunicator.WINHTTP_PROXY_INFO proxyInfo = default(ServerCommunicator.WINHTTP_PROXY_INFO);
            ServerCommunicator.WinHttpGetDefaultProxyConfiguration(ref proxyInfo);
            if (proxyInfo.lpszProxy != null)
            {
                LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "AccessType: " + proxyInfo.dwAccessType);
                LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "Proxy: " + proxyInfo.lpszProxy);
                LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "ProxyBypass: " + proxyInfo.lpszProxyBypass);
            }
            else
                LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "No Proxy!");

            LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "No internet available");
            // Checks for cancellation before each one-second sleep and returns false when it is
            // pending; with a null worker the loop ends only once a connection is reported.
            while (!IsConnectedToInternet(out connectionType, out connectionName))
            {
                if (backgroundWorker != null && backgroundWorker.CancellationPending)
                    return false;
                Thread.Sleep(1 * 1000);
            }

            Registry.SettingsClass.InternetAvailable = true;
            LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "Internet available");

            return true;
        }
    }
}
