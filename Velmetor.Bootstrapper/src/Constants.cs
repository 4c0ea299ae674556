/*
 * Branding values shared by the service installer, the named events, LiveUpdate and the log
 * folder. The service names and description are the ones ProjectInstaller.InitializeComponent sets.
 */
namespace Velmetor.Branding.Properties
{
	public static class Constants
	{
		public const string ServiceName = "OOVelmetorAgent";

		public const string ServiceDisplayName = "OOVelmetorAgent";

		public const string ServiceDescription = "Client service for ALRITRA Velmetor";

		public const string ProductNameForLiveUpdate = "Velmetor";

		public const string ProductProgramDataPath = "Velmetor";
	}
}
