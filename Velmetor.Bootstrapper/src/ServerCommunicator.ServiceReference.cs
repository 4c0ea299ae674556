/*
 * Sends version reports to the management web service through a SOAP client built for each call.
 * Each report wraps its payload with an authentication block holding the stored credential and
 * computer identifiers and the local host name. Any exception from building or sending is logged
 * and swallowed, so callers always continue.
 */
namespace Velmetor.Bootstrapper
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.ServiceModel;

	using Velmetor.Bootstrapper.Registry;

	public static class ServerCommunicator
	{
		/// <summary>
		/// Meldet die installierte(n) Dateiversion(en) an den WeldaLio-Server
		/// </summary>
		/// <param name="clientFiles"></param>
		public static void ReportNewEngineFilesVersion(List<ServiceReference.FileDefinition> clientFiles, ServiceReference.OperatingSystemArchitecture architecture)
		{
			try
			{
				var request = new ServiceReference.ReportNewEngineFilesVersionRequest
				{
					Authentication = new ServiceReference.ClientAuthentication
                    {
                        CredentialIdentifier = SettingsClass.CredentialIdentifier,
                        ComputerIdentifier = SettingsClass.ComputerIdentifier,
                        ComputerName = System.Net.Dns.GetHostName()
                    },
					EngineFiles = clientFiles.ToArray(),
					Architecture = architecture
				};

				var webService = GetWebService();
				webService.ReportNewEngineFilesVersion(new ServiceReference.ReportNewEngineFilesVersionRequest1
				{
					clientVersion = Assembly.GetExecutingAssembly().GetName().Version
	                    .ToString(),
					request = request
				});
			}
			catch (Exception ex)
			{
				LogClass.GeneralLog.LogException(ex);
			}
		}

		/// <summary>
		/// Meldet die Bootstrapper-Version an den WeldaLio-Server
		/// </summary>
		/// <param name="architecture"></param>
		/// <param name="bootstrapperVersion"></param>
		public static void ReportBootstrapperVersion(ServiceReference.OperatingSystemArchitecture architecture, string bootstrapperVersion)
		{
			try
			{
				var request = new ServiceReference.ReportBootstrapperVersionRequest
				{
					Authentication = new ServiceReference.ClientAuthentication
                    {
                        CredentialIdentifier = SettingsClass.CredentialIdentifier,
                        ComputerIdentifier = SettingsClass.ComputerIdentifier,
                        ComputerName = System.Net.Dns.GetHostName()
                    },
					Architecture = architecture,
					BootstrapperVersion = bootstrapperVersion
				};

				var webService = GetWebService();
				webService.ReportBootstrapperVersion(new ServiceReference.ReportBootstrapperVersionRequest1
				{
					request = request
				});
			}
			catch (Exception ex)
			{
				LogClass.GeneralLog.LogException(ex);
			}
		}

		public static void SendErrorToServer(string message)
		{
		}

		private static ServiceReference.WebServiceSoapClient GetWebService()
		{
			// The SOAP 1.2 endpoint configuration is chosen with the URL from settings, and then
			// its binding is replaced by a BasicHttpsBinding, so the call goes over HTTPS with
			// that binding's default settings.
			var serviceClient = new ServiceReference.WebServiceSoapClient(ServiceReference.WebServiceSoapClient.EndpointConfiguration.WebServiceSoap12, SettingsClass.WebServiceUrl);
            serviceClient.Endpoint.Binding = new System.ServiceModel.BasicHttpsBinding();
			return serviceClient;
		}
	}
}
