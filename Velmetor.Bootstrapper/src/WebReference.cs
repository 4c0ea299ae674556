/*
 * Client of the management web service (SOAP 1.1, document/literal, namespace
 * http://tempuri.org/). The service has no built-in address: the caller sets Url from the
 * settings, and each report goes to its own .asmx endpoint.
 */
namespace Velmetor.Bootstrapper.WebReference
{
	using System.Web.Services;
	using System.Web.Services.Description;
	using System.Web.Services.Protocols;

	/// <summary>
	/// The binding name and namespace given here, together with the attribute on each method below,
	/// decide the SOAP envelope that SoapHttpClientProtocol builds, so they must match what the
	/// service expects.
	/// </summary>
	[WebServiceBinding(Name = "WebServiceSoap", Namespace = "http://tempuri.org/")]
	public class WebService : SoapHttpClientProtocol
	{
		/// <summary>
		/// With the wrapped style the arguments sit inside an element named after the operation;
		/// with no arguments the request body is just that empty element.
		/// </summary>
		[SoapDocumentMethod("http://tempuri.org/GetMyIP", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string GetMyIP()
		{
			// Invoke returns the response values as an array whose first entry is the operation's
			// return value, cast here to a string.
			return (string)this.Invoke("GetMyIP", new object[0])[0];
		}

		[SoapDocumentMethod("http://tempuri.org/ReportBootstrapperVersion", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void ReportBootstrapperVersion(ReportBootstrapperVersionRequest request)
		{
			// The request object goes out as one parameter named request inside the operation's
			// wrapper element, which is why the test server finds it under request twice.
			this.Invoke("ReportBootstrapperVersion", new object[] { request });
		}

		[SoapDocumentMethod("http://tempuri.org/ReportNewEngineFilesVersion", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void ReportNewEngineFilesVersion(string clientVersion, ReportNewEngineFilesVersionRequest request)
		{
			// Invoke matches values to parameters by position, so clientVersion must stay ahead of
			// request in this array.
			this.Invoke("ReportNewEngineFilesVersion", new object[] { clientVersion, request });
		}
	}

	/// <summary>
	/// XmlSerializer writes enum members by name, so renaming a member changes the text the server
	/// receives.
	/// </summary>
	public enum OperatingSystemArchitecture
	{
		X86,
		X64,
	}

	public class ClientAuthentication
	{
		public string CredentialIdentifier { get; set; }

		public string ComputerIdentifier { get; set; }

		public string ComputerName { get; set; }
	}

	/// <summary>
	/// Version and CreationDate travel as plain text, so their format is whatever the sender
	/// writes.
	/// </summary>
	public class FileDefinition
	{
		public string Name { get; set; }

		public string Version { get; set; }

		public string MD5 { get; set; }

		public string CreationDate { get; set; }
	}

	public class ReportBootstrapperVersionRequest
	{
		public ClientAuthentication Authentication { get; set; }

		public OperatingSystemArchitecture Architecture { get; set; }

		public string BootstrapperVersion { get; set; }
	}

	public class ReportNewEngineFilesVersionRequest
	{
		public ClientAuthentication Authentication { get; set; }

		/// <summary>
		/// An array is sent as an EngineFiles element holding one FileDefinition element per entry,
		/// the shape StubWebService.Files reads back.
		/// </summary>
		public FileDefinition[] EngineFiles { get; set; }

		public OperatingSystemArchitecture Architecture { get; set; }
	}
}
