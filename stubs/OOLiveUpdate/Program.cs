/*
 * Stand-in for the LiveUpdate tool (OOLiveUpdate.exe), which is not part of this project. Each
 * call is recorded with its arguments in OOLiveUpdate.log beside the tool. The silent check
 * (UpdateCheckSilent without UpdateSilent) ends with the exit code the environment variable
 * LIVEUPDATE_CHECK_RESULT names, e.g. UPDATE_AVAILABLE, or SUCCESS when it is not set; the silent
 * update (UpdateSilent) installs nothing and ends with SUCCESS.
 */
namespace Velmetor.LiveUpdateStub
{
	using System;
	using System.IO;
	using System.Linq;

	using Velmetor.Bootstrapper;

	internal static class Program
	{
		private static int Main(string[] args)
		{
			var record = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OOLiveUpdate.log");
			File.AppendAllText(record, string.Join(" ", args) + Environment.NewLine);

			if (args.Contains("UpdateSilent") || !args.Contains("UpdateCheckSilent"))
			{
				return (int)LiveUpdate.LiveUpdateExitCode.SUCCESS;
			}

			var result = Environment.GetEnvironmentVariable("LIVEUPDATE_CHECK_RESULT");
			return (int)(string.IsNullOrEmpty(result) ? LiveUpdate.LiveUpdateExitCode.SUCCESS : (LiveUpdate.LiveUpdateExitCode)Enum.Parse(typeof(LiveUpdate.LiveUpdateExitCode), result));
		}
	}
}
