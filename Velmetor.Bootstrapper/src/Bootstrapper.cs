/*
 * Starts and stops the engine on a background worker and registers a crash handler for unhandled
 * exceptions. Start lazily creates a single BackgroundWorker whose work reports the installed
 * versions and then builds and starts the engine. Stop cancels that worker, waits for it and stops
 * every loaded engine. Both entry points hold the same lock, so a start and a stop never
 * interleave.
 */
namespace Velmetor.Bootstrapper
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Threading;

	using Velmetor.EngineBase;

	public static partial class Bootstrapper
	{
		public static void Start()
		{
			Start(null, false);
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			try
			{
				var errorMessage = e.ExceptionObject.ToString();

				Console.WriteLine(errorMessage);

				errorMessage += $"{Environment.NewLine}Current-Thread-ID: {Thread.CurrentThread.ManagedThreadId}{Environment.NewLine}Current-Thread-Name: {Thread.CurrentThread.Name}{Environment.NewLine}Callstack: {Environment.StackTrace}{Environment.NewLine}";

				// Since this is a custom event source, we need to make sure it exists . . .
				if (!EventLog.SourceExists("velmetor"))
				{
					// this is on the local computer
					EventLog.CreateEventSource("velmetor", "Application");
				}

				EventLog.WriteEntry("velmetor", errorMessage, EventLogEntryType.Error, 0);
				LogClass.GeneralLog.WriteToLog(LogEventType.Crit, errorMessage);
			}
			finally
			{
				// Runs even if logging fails; when the runtime is already terminating, the
				// original exception object is thrown again.
				if (e.IsTerminating)
				{
					throw (Exception)e.ExceptionObject;
				}
			}
		}
	}
}
