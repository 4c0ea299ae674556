/*
 * Talks to the SOAP web service. GetWebService builds a fresh client on each call, takes its URL
 * from settings when one is set, and applies the WinHTTP default proxy unless proxies are
 * disabled. CheckWebApi probes whether the service answers, and the two report methods send the
 * bootstrapper version and the installed file list, each pointing its own client at a dedicated
 * endpoint by rewriting the service path. The shown methods log and swallow their exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Net;
using Velmetor.Bootstrapper.Registry;
using Velmetor.Bootstrapper.WebReference;

namespace Velmetor.Bootstrapper
{
	public static class ServerCommunicator
	{
		#region Enum
		/// <summary>
		/// Mirrors the access-type values of the WinHTTP proxy info structure.
		/// </summary>
		public enum WINHTTP_ACCESS_TYPES
		{
			WINHTTP_ACCESS_TYPE_DEFAULT_PROXY = 0,
			WINHTTP_ACCESS_TYPE_NO_PROXY = 1,
			WINHTTP_ACCESS_TYPE_NAMED_PROXY = 3,
		}
		#endregion

		#region Structs
		/// <summary>
		/// Sequential layout with Unicode strings matches the native structure, so
		/// WinHttpGetDefaultProxyConfiguration can fill it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WINHTTP_PROXY_INFO
		{
			public WINHTTP_ACCESS_TYPES dwAccessType;
			public string lpszProxy;
			public string lpszProxyBypass;
		}
		#endregion

		#region DLL Imports
		[DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "WinHttpGetDefaultProxyConfiguration")]
		public static extern bool WinHttpGetDefaultProxyConfiguration(ref WINHTTP_PROXY_INFO info);
		#endregion

		#region Methods
		/// <summary>
		/// Returns true if a GetMyIP round trip succeeds, and false after logging any exception.
		/// </summary>
		public static bool CheckWebApi()
		{
			try
			{
				var server = GetWebService();
				server.GetMyIP();
				return true;
			}
			catch (Exception ex)
			{
				LogClass.GeneralLog.LogException(ex);
				return false;
			}
		}

		#region Report Files
		public static void ReportNewEngineFilesVersion(List<FileDefinition> clientFiles, OperatingSystemArchitecture architecture)
		{
			try
			{
				// The authentication block takes the credential and computer identifiers from
				// settings and the current host name.
				var request = new ReportNewEngineFilesVersionRequest
				{
					Authentication = new ClientAuthentication
					{ 
						CredentialIdentifier = SettingsClass.CredentialIdentifier,
						ComputerIdentifier = SettingsClass.ComputerIdentifier,
						ComputerName = System.Net.Dns.GetHostName(),
					},
					EngineFiles = clientFiles.ToArray(),
					Architecture = architecture,
				};

				var server = GetWebService();
				// Replace swaps only that path segment; when the URL does not contain it, the URL
				// stays unchanged. The client comes fresh from GetWebService, so the rewrite does
				// not carry over to other calls.
				server.Url = server.Url.Replace("/WebService.asmx", "/ReportNewEngineFilesVersionWebService.asmx");
				// The executing assembly's version is sent as a separate argument besides the
				// request.
				server.ReportNewEngineFilesVersion(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), request);
			}
			catch (Exception ex)
			{
				LogClass.GeneralLog.LogException(ex);
			}
		}

		public static void ReportBootstrapperVersion(OperatingSystemArchitecture architecture, string bootstrapperVersion)
		{
			try
			{
				var request = new ReportBootstrapperVersionRequest
				{
					Authentication = new ClientAuthentication
					{
						CredentialIdentifier = SettingsClass.CredentialIdentifier,
						ComputerIdentifier = SettingsClass.ComputerIdentifier,
						ComputerName = System.Net.Dns.GetHostName(),
					},
					Architecture = architecture,
					BootstrapperVersion = bootstrapperVersion,
				};

				var server = GetWebService();
				server.Url = server.Url.Replace("/WebService.asmx", "/ReportBootstrapperVersionWebService.asmx");
				server.ReportBootstrapperVersion(request);
			}
			catch (Exception ex)
			{
				LogClass.GeneralLog.LogException(ex);
			}
		}
		#endregion

		#region Error Reports
		//Even other enginge versions have something that is used. We have to keep it
		//So therefore we do not log to the server anymore
		public static void SendErrorToServer(string message)
		{
		}
		#endregion

		private static WebService GetWebService()
		{
			var server = new WebService();
			// A blank setting keeps the client's built-in URL.
			if (!string.IsNullOrWhiteSpace(SettingsClass.WebServiceUrl))
				server.Url = SettingsClass.WebServiceUrl;
			try
			{
				if (!SettingsClass.DisableProxy)
				{
					WINHTTP_PROXY_INFO proxyInfo = new WINHTTP_PROXY_INFO();
					WinHttpGetDefaultProxyConfiguration(ref proxyInfo);
					// A null proxy string means no named proxy, so the client keeps its default
					// proxy setting.
					if (proxyInfo.lpszProxy != null)
						server.Proxy = new WebProxy(proxyInfo.lpszProxy);
				}
			}
			catch (Exception ex)
			{
				// A failure while reading the proxy is only logged, and the client is returned
				// without it.
				LogClass.GeneralLog.LogException(ex);
			}

			return server;
		}
		#endregion
	}
}
