/*
 * Runs the version reports and the availability check against the local test server, then compares
 * what the server received with facts read directly from the files and the assembly.
 */
namespace Velmetor.Tests
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Security.Cryptography;

	using Velmetor.Bootstrapper;
	using Xunit;

	public class ServerCommunicatorTests
	{
		[Fact]
		public void ReportsReachTheServerWithEveryFileOfTheFolder()
		{
			using (var server = new StubWebService())
			{
				// SettingsClass reads the registry on each access, so a value written here just
				// before reporting shows up in the report.
				StubWebService.SetSetting("CredentialIdentifier", "credential-1");
				EngineManager.ReportInstalledEngineFiles();

				var reports = server.Reports();
				var bootstrapper = reports["ReportBootstrapperVersion"];
				Assert.Equal(typeof(LiveUpdate).Assembly.GetName().Version.ToString(), bootstrapper["BootstrapperVersion"]);
				Assert.Equal("credential-1", ((System.Collections.Generic.Dictionary<string, object>)bootstrapper["Authentication"])["CredentialIdentifier"]);

				var files = StubWebService.Files(reports["ReportNewEngineFilesVersion"]).ToDictionary(file => (string)file["Name"]);
				var engine = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WeldaLioEngine.dll");
				using (var md5 = MD5.Create())
				{
					// The expected hash is the MD5 bytes as lowercase hex with no separators, so
					// bytes 0A 1B become "0a1b".
					var expected = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(engine))).Replace("-", "").ToLowerInvariant();
					Assert.Equal(expected, files["WeldaLioEngine.dll"]["MD5"]);
				}
				Assert.Equal("1.0.0.0", files["WeldaLioEngine.dll"]["Version"]);
				Assert.Equal(new FileInfo(engine).CreationTimeUtc.ToString(System.Globalization.CultureInfo.InvariantCulture), files["WeldaLioEngine.dll"]["CreationDate"]);
				// Every reported name must be a file in the test folder, though the folder may
				// hold files that were not reported.
				Assert.Subset(files.Keys.ToHashSet(), Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Select(Path.GetFileName).ToHashSet());
			}
		}

		[Fact]
		public void CheckWebApiIsTrueOnlyWhileTheServerAnswers()
		{
			using (new StubWebService())
			{
				Assert.True(ServerCommunicator.CheckWebApi());
			}

			// Once Dispose has killed the server process, the same URL no longer answers, so the
			// check must now be false.
			Assert.False(ServerCommunicator.CheckWebApi());
		}
	}
}
