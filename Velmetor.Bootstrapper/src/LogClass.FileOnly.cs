/*
 * Writes timestamped log lines to a per-day file under the common application data folder through
 * a TextWriterTraceListener registered in Trace.Listeners. GeneralLog lazily creates one shared
 * instance whose minimum severity is fixed at construction from the full-logging setting. Each
 * public write goes through the private WriteToLog, which filters by severity, finds the calling
 * method from the stack, formats the entry and switches to a new file when the day has changed,
 * then writes and flushes. Failures while writing are swallowed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security;
using System.Threading;
using Velmetor.Bootstrapper.Registry;
using Velmetor.Branding.Properties;

namespace Velmetor.Bootstrapper
{
	public class LogClass : IDisposable
	{
		private static LogClass _generalLog;

		/// <summary>
		/// The threshold is read only here, so a later change to the full-logging setting does not
		/// affect an existing instance.
		/// </summary>
		public LogClass()
		{
			minLogSeverity = LogEventType.Err;
			if (SettingsClass.DoFullLogging)
				minLogSeverity = LogEventType.Aud;

			m_TextWriter = InitTextWriter();
		}
		
		#region Properties
		/// <summary>
		/// Created on first access and returned on every later one.
		/// </summary>
		public static LogClass GeneralLog
		{
			get
			{
				if (_generalLog != null)
					return _generalLog;

				_generalLog = new LogClass();
				return _generalLog;
			}
		}

		private string PathFilename { get; set; }
		private string Filename { get; set; }
		private TimeSpan Lifetime { get; set; }
		private DateTime m_LastFileChange = new DateTime();

		private LogEventType minLogSeverity { get; set; }
		private TextWriterTraceListener m_TextWriter;
		#endregion

		#region Main/Public Logging methods
		public string LogException(Exception ex)
		{
			return LogException(string.Empty, ex);
		}

		/// <summary>
		/// Returns an empty string and writes nothing when ex is null. Otherwise the text is the
		/// optional message line, the exception message and stack trace, and the first inner
		/// exception's message between two === lines; deeper inner exceptions are left out. The
		/// same text is logged at Err and returned so callers can pass it on.
		/// </summary>
		public string LogException(string message, Exception ex)
		{
			string exceptionMessage = string.Empty;
			if (!string.IsNullOrWhiteSpace(message))
				exceptionMessage = message + Environment.NewLine;

			if (ex == null)
				return string.Empty;

			exceptionMessage = exceptionMessage + ex.Message + Environment.NewLine;
			exceptionMessage = exceptionMessage + ex.StackTrace + Environment.NewLine;

			if (ex.InnerException != null)
			{
				exceptionMessage = exceptionMessage + "===" + Environment.NewLine;
				exceptionMessage = exceptionMessage + ex.InnerException.Message + Environment.NewLine;
				exceptionMessage = exceptionMessage + "===" + Environment.NewLine;
			}

			WriteToLog(exceptionMessage, LogEventType.Err);

			return exceptionMessage;
		}

		/// <summary>
		/// message is a composite format string filled from parameters; this Format call runs
		/// before the private method's catch, so a malformed format throws to the caller.
		/// </summary>
		public void WriteToLog(LogEventType eventType, string message, params object[] parameters)
		{
			WriteToLog(string.Format(message, parameters), eventType);
		}
		#endregion

		#region Private Methods
		private void WriteToLog(string message, LogEventType eventType)
		{
			// Entries ordered below the threshold are dropped before any stack walk or file work.
			if (eventType < minLogSeverity)
				return;

			try
			{
				// The first frame outside this class is the caller, since frame 0, the public
				// WriteToLog overload and the LogException overloads all belong to it.
				var stackTrace = new StackTrace();
				var callerFrame = 1;
				while (callerFrame < stackTrace.FrameCount - 1 && stackTrace.GetFrame(callerFrame).GetMethod().DeclaringType == typeof(LogClass))
					callerFrame++;

				string callingMethodName = string.Empty;
				// With two frames or fewer, the class and method names stay empty.
				if (stackTrace.FrameCount > 2)
					callingMethodName = stackTrace.GetFrame(callerFrame).GetMethod().Name;

				string callingClassName = string.Empty;
				if (stackTrace.FrameCount > 2)
					callingClassName = stackTrace.GetFrame(callerFrame).GetMethod().DeclaringType.Name;

				string logEntry = string.Format(CultureInfo.InvariantCulture, "<General>: {0}: {1}: {2}", callingClassName, callingMethodName, message);
				// Produces the time, the event type, the thread id padded to three digits (thread
				// 7 gives [007]) and the entry; the time uses invariant culture formatting.
				string entryMessage = string.Format(CultureInfo.InvariantCulture, "{0} {1}[{2:000}]: <General>: {3}", DateTime.Now, eventType, Thread.CurrentThread.ManagedThreadId, logEntry);

				// Runs before every write, so the first entry after the day changes already goes
				// to the new file.
				CheckLogFileForUpdateAndRemoval();

				m_TextWriter.WriteLine(entryMessage);
				m_TextWriter.Flush();
			}
			catch { }
		}

		public void CheckLogFileForUpdateAndRemoval()
		{
			// Returns at once while the day of the month equals that of the last file switch.
			if (m_LastFileChange.Day == DateTime.Now.Day)
				return;

			// Opens a new file named by today's date, e.g. TalvaTo_2024-05-01.log, after the
			// previous writer is removed from Trace.Listeners and disposed.
			Trace.Listeners.Remove(m_TextWriter);
			m_TextWriter.Dispose();
			m_TextWriter = InitTextWriter();
		}

		/// <summary>
		/// Stores the new listener in m_TextWriter and also returns it, so the assignments in the
		/// constructor and in CheckLogFileForUpdateAndRemoval store the same object. Because the
		/// listener sits in Trace.Listeners, other Trace output in the process also lands in this
		/// file.
		/// </summary>
		private TextWriterTraceListener InitTextWriter()
		{
			var productInformationName = "TalvaTo";
			if (!String.IsNullOrEmpty(productInformationName))
			{
				var dateString = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
				// The file name joins the product name with today's date formatted as yyyy-MM-dd.
				Filename = String.Format(CultureInfo.CurrentCulture, "{0}_{1}.log", productInformationName, dateString);
				PathFilename = Path.Combine(GetOurProgramDataFolder(), Filename);

				m_TextWriter = new TextWriterTraceListener(PathFilename);
				Trace.Listeners.Add(m_TextWriter);
				m_LastFileChange = DateTime.Now;
			}
			return m_TextWriter;
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or
		/// resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Internal Dispose.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Only the listener is disposed, and only on an explicit Dispose.
			if (disposing && m_TextWriter != null)
				m_TextWriter.Dispose();
		}
		#endregion
		#region Static Helper routines
		private static string GetOurProgramDataFolder()
		{
			return GetOurProgramDataFolder(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
		}

		/// <summary>
		/// Creates the product's subfolder if it is missing; if creating it throws, the base folder
		/// itself is returned and logs go there instead.
		/// </summary>
		private static string GetOurProgramDataFolder(string baseFolderForData)
		{
			var dataFolder = Path.Combine(baseFolderForData, Constants.ProductProgramDataPath);
			if (!Directory.Exists(dataFolder))
			{
				try
				{
					Directory.CreateDirectory(dataFolder);
				}
				catch (Exception)
				{
					return baseFolderForData;
				}
			}
			
			return dataFolder;
		}

		#endregion Static Helper routines
	}
}
