/*
 * Runs the bootstrapper end to end against the local test server and counts the engine's log lines
 * to see it start and stop; test parallelization is turned off for the whole assembly because the
 * tests share registry settings, the log folder and a process-wide environment variable.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Velmetor.Tests
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Text.RegularExpressions;
	using System.Threading;

	using Xunit;

	public class BootstrapperTests
	{
		/// <summary>Lines the engine stand-in wrote to the logs in its own domain.</summary>
		private static int EngineLines(string what)
		{
			// Matches are summed over every log file and later compared with the counts taken
			// before Start, since earlier runs leave lines in the same folder; the domain is named
			// after the DLL's file name without extension.
			return Directory.GetFiles(Directory.CreateDirectory(LogClassTests.LogFolder).FullName, "*.log").Sum(file => Regex.Matches(LogClassTests.ReadShared(file), "Engine " + what + " in domain WeldaLioEngine").Count);
		}

		private static void WaitFor(Func<bool> condition)
		{
			// Polls every 100 ms for at most 600 tries, about a minute, then asserts once more so
			// that a timeout fails the test.
			for (var i = 0; i < 600 && !condition(); i++)
			{
				Thread.Sleep(100);
			}

			Assert.True(condition());
		}

		[Fact]
		public void StartReportsLoadsAndStartsTheEngineAndStopUnloadsIt()
		{
			using (var server = new StubWebService())
			{
				var started = EngineLines("started");
				var stopped = EngineLines("stopped");
				string trustedFile = null;

				Bootstrapper.Bootstrapper.Start(file => trustedFile = file, false);
				// The private static field is read by reflection before the second Start, so the
				// join at the end checks that this first thread really ends.
				var updateCheckThread = (Thread)typeof(Bootstrapper.Bootstrapper).GetField("UpdateCheckThread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

				// A second Start while running must not leave the first update thread behind.
				Bootstrapper.Bootstrapper.Start(file => trustedFile = file, false);
				WaitFor(() => EngineLines("started") > started);
				Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WeldaLioEngine.dll"), trustedFile);
				// Reports is keyed by operation name, so a count of 2 means one report of each
				// kind.
				Assert.Equal(2, server.Reports().Count);

				Bootstrapper.Bootstrapper.Stop();
				Assert.True(EngineLines("stopped") > stopped);
				Assert.True(updateCheckThread.Join(5000));
			}
		}
	}
}
