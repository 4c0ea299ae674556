/*
 * Checks the log's dated file name, line layout, severity filter and exception text, reading files
 * that the logger may still hold open.
 */
namespace Velmetor.Tests
{
	using System;
	using System.Globalization;
	using System.IO;

	using Velmetor.Bootstrapper;
	using Velmetor.Branding.Properties;
	using Xunit;

	public class LogClassTests
	{
		internal static string LogFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProductProgramDataPath);

		internal static string ReadShared(string path)
		{
			// FileShare.ReadWrite lets this reader open a file that the logger still has open for
			// writing.
			using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				return reader.ReadToEnd();
			}
		}

		[Fact]
		public void WritesTheDatedFileAndDropsEntriesUnderTheMinimumSeverity()
		{
			// DoFullLogging is not set, so Err is the minimum.
			var marker = Guid.NewGuid().ToString();
			LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "audit {0}", marker);
			LogClass.GeneralLog.WriteToLog(LogEventType.Err, "error {0}", marker);

			var log = ReadShared(Path.Combine(LogFolder, "TalvaTo_" + DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture) + ".log"));
			// The expected line has the log name twice, then the calling class and method, then
			// the formatted message; the part before "]:" is not checked.
			Assert.Contains("]: <General>: <General>: LogClassTests: WritesTheDatedFileAndDropsEntriesUnderTheMinimumSeverity: error " + marker, log);
			Assert.DoesNotContain("audit " + marker, log);
		}

		[Fact]
		public void LogExceptionGivesMessageStackAndInnerMessage()
		{
			Exception caught;
			try
			{
				throw new InvalidOperationException("outer", new ArgumentException("inner"));
			}
			catch (Exception ex)
			{
				caught = ex;
			}

			var nl = Environment.NewLine;
			// Expected layout: the context, the outer message and its stack trace, a ===
			// separator, then the inner message and another separator, each followed by a newline.
			Assert.Equal("context" + nl + "outer" + nl + caught.StackTrace + nl + "===" + nl + "inner" + nl + "===" + nl, LogClass.GeneralLog.LogException("context", caught));
		}
	}
}
