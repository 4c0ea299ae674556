/*
 * Drives LiveUpdate.CheckAndPerformUpdate against the OOLiveUpdate.exe beside the assembly,
 * setting the check's exit code through an environment variable and reading back the calls the
 * tool records.
 */
namespace Velmetor.Tests
{
	using System;
	using System.IO;

	using Velmetor.Bootstrapper;
	using Xunit;

	public class LiveUpdateTests
	{
		private static readonly string Tool = Path.Combine(Path.GetDirectoryName(typeof(LiveUpdate).Assembly.Location), "OOLiveUpdate.exe");

		private static readonly string Record = Path.Combine(Path.GetDirectoryName(Tool), "OOLiveUpdate.log");

		[Fact]
		public void FailsWhenTheToolIsMissing()
		{
			// The tool is renamed rather than deleted, so the finally block can put it back even
			// when the assertion fails.
			File.Move(Tool, Tool + ".away");
			try
			{
				Assert.Equal(LiveUpdate.LiveUpdateExitCode.FAILURE, LiveUpdate.CheckAndPerformUpdate());
			}
			finally
			{
				File.Move(Tool + ".away", Tool);
			}
		}

		[Theory]
		[InlineData("UPDATE_AVAILABLE", true)]
		[InlineData("UPGRADE_AVAILABLE", true)]
		[InlineData("SUCCESS", false)]
		public void RunsTheSilentUpdateOnlyWhenTheCheckFindsOne(string checkResult, bool updateExpected)
		{
			// Deleting the record first means the lines read below come only from this run.
			File.Delete(Record);
			Environment.SetEnvironmentVariable("LIVEUPDATE_CHECK_RESULT", checkResult);
			try
			{
				Assert.Equal(LiveUpdate.LiveUpdateExitCode.SUCCESS, LiveUpdate.CheckAndPerformUpdate());
			}
			finally
			{
				Environment.SetEnvironmentVariable("LIVEUPDATE_CHECK_RESULT", null);
			}

			var calls = File.ReadAllLines(Record);
			Assert.Contains("UpdateCheckSilent UpdateIntervalInHours 1", calls[0]);
			// An update counts as run only when there is exactly a second call ending in both
			// silent switches; SUCCESS must leave a single line.
			Assert.Equal(updateExpected, calls.Length == 2 && calls[1].EndsWith("UpdateCheckSilent UpdateSilent"));
		}
	}
}
