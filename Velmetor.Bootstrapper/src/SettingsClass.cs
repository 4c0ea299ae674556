/*
 * The bootstrapper's settings, read from the machine's registry key on each access so a changed
 * value is seen without a restart. Switches are DWORD values, where any value but 0 means on; a
 * missing value means off or empty. InternetAvailable is not stored: the internet check sets it.
 */
namespace Velmetor.Bootstrapper.Registry
{
	using System;

	public static class SettingsClass
	{
		public const string KeyPath = @"SOFTWARE\ALRITRA\Velmetor";

		public static string WebServiceUrl => ReadValue("WebServiceUrl") as string;

		public static bool DisableProxy => ReadSwitch("DisableProxy");

		public static bool DoLiveUpdate => ReadSwitch("DoLiveUpdate");

		public static bool DoFullLogging => ReadSwitch("DoFullLogging");

		public static string CredentialIdentifier => ReadValue("CredentialIdentifier") as string;

		public static string ComputerIdentifier => ReadValue("ComputerIdentifier") as string;

		public static bool InternetAvailable { get; set; }

		private static bool ReadSwitch(string name)
		{
			return Convert.ToInt32(ReadValue(name) ?? 0) != 0;
		}

		private static object ReadValue(string name)
		{
			using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(KeyPath))
			{
				return key?.GetValue(name);
			}
		}
	}
}
