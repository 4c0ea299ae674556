/*
 * Writes timestamped log lines to a per-day file under the common application data folder and
 * echoes each line to the console. GeneralLog creates one shared instance lazily. Every write
 * first checks whether the day has changed and, if it has, opens a new file named after the
 * current date. Entries below the minimum severity are dropped, and failures inside the write step
 * are swallowed.
 */
namespace Velmetor.Bootstrapper
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;

	using Velmetor.Branding.Properties;

	public class LogClass : IDisposable
	{
		private static LogClass _generalLog;

		// DateTime of the File-Date
		private DateTime m_LastFileChange;

		private TextWriterTraceListener m_TextWriter;

		public LogClass()
		{
			this.minLogSeverity = LogEventType.Err;
			if (Registry.SettingsClass.DoFullLogging)
			{
				this.minLogSeverity = LogEventType.Aud;
			}

			this.m_TextWriter = this.InitTextWriter();
		}

		public static LogClass GeneralLog
		{
			get
			{
				if (_generalLog != null)
				{
					return _generalLog;
				}
				else
				{
					_generalLog = new LogClass();
					return _generalLog;
				}
			}
		}

		private string PathFilename { get; set; }

		private string Filename { get; set; }

		private TimeSpan Lifetime { get; set; }

		private LogEventType minLogSeverity { get; set; }

		public string LogException(Exception ex)
		{
			return this.LogException(string.Empty, ex);
		}

		public string LogException(string message, Exception ex)
		{
			var msg = string.Empty;
			if (!string.IsNullOrWhiteSpace(message))
			{
				msg = message + Environment.NewLine;
			}

			// A null exception returns an empty string and writes nothing, even when a message was
			// given.
			if (ex == null)
			{
				return string.Empty;
			}

			msg = msg + ex.Message + Environment.NewLine;
			msg = msg + ex.StackTrace + Environment.NewLine;
			// Only the inner exception's message is added, between two "===" lines; its stack
			// trace and any deeper inner exceptions are left out.
			if (ex.InnerException != null)
			{
				msg = msg + "===" + Environment.NewLine;
				msg = msg + ex.InnerException.Message + Environment.NewLine;
				msg = msg + "===" + Environment.NewLine;
			}

			this.WriteToLog(msg, LogEventType.Err);

			return msg;
		}

		public void WriteToLog(LogEventType eventType, string message, params object[] parameters)
		{
			// The message is used as a composite format string, so literal braces in it must be
			// doubled, or string.Format throws before the protected write begins.
			this.WriteToLog(string.Format(message, parameters), eventType);
		}

		private void WriteToLog(string message, LogEventType eventType)
		{
			if (eventType < this.minLogSeverity)
			{
				/* Too trivial to log. */
				return;
			}

			try
			{
				// Get stack frames
				var stack = new StackTrace();

				// Get calling method name
				var methodName = string.Empty;
				// Frame 0 is this method; the frames of this class above it (the public overload and
				// the LogException overloads) are skipped, so the next frame names the code that
				// asked for the entry.
				var callerFrame = 1;
				while (callerFrame < stack.FrameCount - 1 && stack.GetFrame(callerFrame).GetMethod().DeclaringType == typeof(LogClass))
				{
					callerFrame++;
				}

				if (stack.FrameCount > 2)
				{
					methodName = stack.GetFrame(callerFrame).GetMethod().Name;
				}

				var className = string.Empty;
				if (stack.FrameCount > 2)
				{
					className = stack.GetFrame(callerFrame).GetMethod().DeclaringType.Name;
				}

				var toCons = string.Format(CultureInfo.InvariantCulture, "<General>: {0}: {1}: {2}", className, methodName, message);
				// The file line is the local timestamp, the level name, the thread id padded to
				// three digits in brackets and then the console text, for example "Err[007]:
				// <General>: Class: Method: text".
				var line = string.Format(CultureInfo.InvariantCulture, "{0} {1}[{2:000}]: <General>: {3}", DateTime.Now, eventType, System.Threading.Thread.CurrentThread.ManagedThreadId, toCons);

				// The file is rolled before writing, so the line lands in the current day's file.
				this.CheckLogFileForUpdateAndRemoval();

				this.m_TextWriter.WriteLine(line);
				this.m_TextWriter.Flush();

				Console.WriteLine(toCons);
			}
			catch
			{
				// ignore
			}
		}

		public void CheckLogFileForUpdateAndRemoval()
		{
			// Only the day-of-month recorded when the file was last opened is compared with now;
			// when they differ, the old writer is removed and closed and a new one is created.
			if (this.m_LastFileChange.Day == DateTime.Now.Day)
			{
				// -> nothing to do...
				return;
			}

			Trace.Listeners.Remove(this.m_TextWriter);
			this.m_TextWriter.Dispose();
			this.m_TextWriter = this.InitTextWriter();
		}

		private TextWriterTraceListener InitTextWriter()
		{
			var productInformationName = "TalvaTo";
			if (!string.IsNullOrEmpty(productInformationName))
			{
				var dateNow = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
				this.Filename = string.Format(CultureInfo.CurrentCulture, "{0}_{1}.log", productInformationName, dateNow);
				this.PathFilename = Path.Combine(GetOurProgramDataFolder(), this.Filename);

				// The new writer is also added to the global Trace listeners, so Trace output goes
				// to the same file.
				this.m_TextWriter = new TextWriterTraceListener(this.PathFilename);
				Trace.Listeners.Add(this.m_TextWriter);

				this.m_LastFileChange = DateTime.Now;
			}

			return this.m_TextWriter;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.m_TextWriter?.Dispose();
			}
		}

		private static string GetOurProgramDataFolder()
		{
			return GetOurProgramDataFolder(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
		}

		private static string GetOurProgramDataFolder(string baseFolderForData)
		{
			var programDataFolder = Path.Combine(baseFolderForData, Constants.ProductProgramDataPath);

			if (!Directory.Exists(programDataFolder))
			{
				try
				{
					Directory.CreateDirectory(programDataFolder);
				}
				catch (Exception)
				{
					// If the product folder cannot be created, the common data folder itself is
					// returned, so the log still has a place to be written.
					return baseFolderForData;
				}
			}

			return programDataFolder;
		}
	}
}
