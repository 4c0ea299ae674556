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

	public static class Bootstrapper
	{
		private static BackgroundWorker _syncAndStartEngineWorker;

		private static readonly object StopLock = new object();

		private static readonly List<EngineBase> EngineLoader = new List<EngineBase>();

		public static void Start()
		{
			lock (StopLock)
			{
				AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

				try
				{
					if (_syncAndStartEngineWorker == null)
					{
						_syncAndStartEngineWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
						_syncAndStartEngineWorker.DoWork += StartEngineWorker_DoWork;
					}

					// RunWorkerAsync throws when the worker is busy, so a second Start while work
					// is running does nothing.
					if (!_syncAndStartEngineWorker.IsBusy)
					{
						_syncAndStartEngineWorker.RunWorkerAsync();
					}
				}
				catch (Exception ex)
				{
					ServerCommunicator.SendErrorToServer(LogClass.GeneralLog.LogException(ex));
					throw;
				}
			}
		}

		public static void Stop(bool sendShutdown = true)
		{
			lock (StopLock)
			{
				try
				{
					if (_syncAndStartEngineWorker != null)
					{
						if (_syncAndStartEngineWorker.IsBusy)
						{
							_syncAndStartEngineWorker.CancelAsync();
						}

						// Waits about ten seconds at most: after each one-second sleep i + 1 is
						// checked, and the tenth sleep (i = 9) ends the loop even if the worker is
						// still busy.
						for (int i = 0; _syncAndStartEngineWorker.IsBusy; i++)
						{
							Thread.Sleep(1000);
							if (i + 1 >= 10)
							{
								break;
							}
						}
					}

					StopAndUnloadEngine(sendShutdown);
				}
				catch (Exception ex)
				{
					ServerCommunicator.SendErrorToServer(LogClass.GeneralLog.LogException(ex));
				}
			}
		}

		/// <summary>
		/// Every engine is asked to stop even if an earlier one throws; the result is false when
		/// any stop failed.
		/// </summary>
		private static bool StopAndUnloadEngine(bool sendShutdown = true)
		{
			var result = true;

			foreach (var eng in EngineLoader)
			{
				try
				{
					eng.Stop(sendShutdown);
				}
				catch (Exception ex)
				{
					LogClass.GeneralLog.LogException(ex);
					result = false;
				}
			}

			return result;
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

		private static void StartEngineWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Cancellation is checked only once, before any work, so a cancel that arrives later
			// does not interrupt reporting or engine start.
			if (_syncAndStartEngineWorker != null && _syncAndStartEngineWorker.CancellationPending)
			{
				return;
			}

			// (nur) 1x nach dem Engine-Start wird das ganze auch dem WeldaLio-Server übermittelt!
			EngineManager.ReportInstalledEngineFiles();

			/* try to Load the Engine */
			try
			{
				// Each run adds a new Engine to the shared list, which Stop later walks to stop
				// every engine added.
				EngineLoader.Add(new Engine.Engine());

				if (EngineLoader.Count == 0)
				{
					throw new Exception("No Engine found!");
				}

				foreach (var loadedEngine in EngineLoader)
				{
					loadedEngine.Start();
				}
			}
			catch (Exception ex)
			{
				var exception = LogClass.GeneralLog.LogException(ex);
				ServerCommunicator.SendErrorToServer(exception);
			}
		}
	}
}
