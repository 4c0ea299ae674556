/*
 * Brings up the bootstrapper service: Start hooks the crash handlers, launches a background
 * update-check thread and runs a BackgroundWorker that waits for connectivity, runs a live update
 * if enabled, reports the installed files, then loads and starts the engine assembly. Stop holds
 * the same lock as Start, signals the update thread, cancels the worker and waits up to about ten
 * seconds for it, then stops and unloads every loaded engine. The update thread waits on two
 * handles and wakes on a stop request, on a named event another process can set, or every six
 * hours. StopThread and Event_ThreadRequest are the state that Stop shares with that thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Velmetor.AssemblyLoader;
using Velmetor.Bootstrapper.Registry;
using Velmetor.Branding.Properties;
using Velmetor.EngineBase;

namespace Velmetor.Bootstrapper
{
    public static partial class Bootstrapper
    {
        #region Fields
        /// <summary>
        /// Called with the engine path before the engine is loaded and replaced on each Start;
        /// CheckEngineTrust treats any exception from it as a failed check.
        /// </summary>
        public static Action<string> TrustFileAction = null;
        /// <summary>
        /// Created on the first Start and reused afterwards, so a later Start reruns the same
        /// worker once its earlier run has finished.
        /// </summary>
        private static BackgroundWorker _syncAndStartEngineWorker = null;

        /// <summary>
        /// Serializes Start and Stop so a stop cannot interleave with hooking the handlers or
        /// launching the worker.
        /// </summary>
        private static readonly object StopLock = new object();
        private static readonly AssemblyLoader<Velmetor.EngineBase.EngineBase> EngineLoader = new AssemblyLoader<Velmetor.EngineBase.EngineBase>();

        /// <summary>
        /// Named auto-reset event; because it has a name, a separate process can open it and wake
        /// the update thread to run a live update.
        /// </summary>
        private static EventWaitHandle Event_LiveUpdate;
        /// <summary>
        /// Set by Stop before it signals Event_ThreadRequest; the update thread exits only when it
        /// wakes on that handle and finds this true.
        /// </summary>
        private static bool StopThread;
        private static EventWaitHandle Event_ThreadRequest;
        private static Thread UpdateCheckThread;
        #endregion

        #region Methods
        public static void Start(Action<string> trustFileAction, bool bootstrapperTrusted)
        {
            TrustFileAction = trustFileAction;
            lock (StopLock)
            {
                // Removed first, so a Start after a Stop hooks each handler once.
                Application.ThreadException -= Application_ThreadException;
                Application.ThreadException += Application_ThreadException;
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                // Runs before the worker starts, so the periodic check exists even while the
                // worker is still waiting for internet.
                InitializeUpdateCheckThread();

                try
                {
                    if (_syncAndStartEngineWorker == null)
                    {
                        _syncAndStartEngineWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
                        _syncAndStartEngineWorker.DoWork += SyncAndStartEngineWorker_DoWork;
                    }
                    // RunWorkerAsync on a busy worker throws InvalidOperationException, so a Start
                    // during an earlier run leaves that run going. The bool reaches DoWork as
                    // e.Argument.
                    if (!_syncAndStartEngineWorker.IsBusy)
                        _syncAndStartEngineWorker.RunWorkerAsync(bootstrapperTrusted);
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
                StopThread = true;
                // Null-conditional because Stop can run before any Start has created the handle.
                Event_ThreadRequest?.Set();
                try
                {
                    //cancell Worker for waiting for internet connection
                    if (_syncAndStartEngineWorker != null)
                    {
                        if (_syncAndStartEngineWorker.IsBusy)
                            _syncAndStartEngineWorker.CancelAsync();
                        // Polls once per second for at most ten seconds: after the tenth sleep
                        // seconds reaches 10 and the loop ends even if the worker is still busy.
                        // The internet wait rechecks cancellation every second, so a worker
                        // waiting there notices the cancel within about a second.
                        int seconds = 0;
                        while (_syncAndStartEngineWorker.IsBusy)
                        {
                            Thread.Sleep(1000);
                            ++seconds;

                            if (seconds >= 10)
                                break;
                        }
                    }

                    //we stop all engines, because we are can be unloaded by auto-update
                    StopAndUnloadEngine(sendShutdown);
                }
                catch (Exception ex)
                {
                    // Errors while stopping are logged here and, unlike in Start, not rethrown.
                    ServerCommunicator.SendErrorToServer(LogClass.GeneralLog.LogException(ex));
                }
            }
        }
        /// <summary>
        /// Stops all engines by calling their Stop method and tries to unload remaining assemblies
        /// </summary>
        /// <param name="sendShutdown">If true all engines tells the server they are not running due to shutdown</param>
        /// <returns>True if all assemblies could be closed, otherwise false</returns>
        private static bool StopAndUnloadEngine(bool sendShutdown = true)
        {
            var success = true;
            // An engine whose Stop throws is logged and marks the result false, but the remaining
            // engines are still stopped and the unload below still runs.
            foreach (var engine in EngineLoader.GetAllLoadedAssemblies())
            {
                try
                {
                    engine.Value.Stop(sendShutdown);
                }
                catch (Exception ex)
                {
                    LogClass.GeneralLog.LogException(ex);
                    success = false;
                }
            }
            //the engine must be unloaded because he is running in a different domain
            EngineLoader.UnloadAllAssemblies();
            // False if at least one engine's Stop threw.
            return success;
        }
        /// <summary>
        /// Handles exceptions that escape Windows Forms threads: writes the exception to the
        /// console, then appends the thread id, thread name and current call stack before recording
        /// the text in the Application event log and in the file log at Crit level.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            string message = e.Exception.ToString();
            Console.WriteLine(message);
            message += string.Format("{0}Current-Thread-ID: {1}{0}Current-Thread-Name: {2}{0}Callstack: {3}{0}", Environment.NewLine, Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.Name, Environment.StackTrace);

            // The event source is registered on first use so that WriteEntry below can write under
            // it.
            if (!EventLog.SourceExists("velmetor"))
                EventLog.CreateEventSource("velmetor", "Application");
            EventLog.WriteEntry("velmetor", message, EventLogEntryType.Error, 0);
            LogClass.GeneralLog.WriteToLog(LogEventType.Crit, message);
        }

        private static void SyncAndStartEngineWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Wait for internet connection is available
            if (_syncAndStartEngineWorker != null && !_syncAndStartEngineWorker.CancellationPending)
            {
                try
                {
                    // Returns false only when the worker was cancelled while waiting; an exception
                    // from the wait is swallowed and the run goes on to the web API check.
                    if (!CheckInternetConnection.WaitForInternetConnection(_syncAndStartEngineWorker))
                        return;
                }
                catch (Exception)
                {
                }
                ServerCommunicator.CheckWebApi();
            }


            // This second check covers a Stop that arrived during the web API probe, or one that
            // was already pending when the first block was skipped.
            if (_syncAndStartEngineWorker != null && _syncAndStartEngineWorker.CancellationPending)
                return;

            if (SettingsClass.DoLiveUpdate)
            {
                LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "Start: checking LiveUpdate");
                LiveUpdate.CheckAndPerformUpdate();
            }

            // Runs whether or not live update is enabled, so the server gets the file list on
            // every engine start.
            EngineManager.ReportInstalledEngineFiles();
            try
            {
                var enginePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WeldaLioEngine.dll");

                var trusted = CheckEngineTrust(enginePath);
                // Falls back to false when Start's argument is not a bool.
                var bootstrapperTrusted = e.Argument is bool ? (bool)e.Argument : false;
                EngineLoader.LoadAssembly(enginePath);

                // If loading added no engine, this exception lands in the catch below, so nothing
                // is started and the failure is only logged.
                if (EngineLoader.GetAllLoadedAssemblies().Count == 0)
                    throw new Exception("No Engine found!");

                foreach (var engine in EngineLoader.GetAllLoadedAssemblies())
                {
                    engine.Value.Start();
                }
            }
            catch (Exception ex)
            {
                ServerCommunicator.SendErrorToServer(LogClass.GeneralLog.LogException(ex));
            }
        }

        /// <summary>
        /// Returns true when no action is set or the action returns normally, and false when it
        /// throws; the exception itself is discarded.
        /// </summary>
        private static bool CheckEngineTrust(string filename)
        {
            try
            {
                if (TrustFileAction != null)
                    TrustFileAction.Invoke(filename);
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        #region UpdateCheckThread
        /// <summary>
        /// Creates the live-update event, a fresh stop handle and the update thread. Each call that
        /// gets past the guard replaces both handles, and StopThread is cleared before the thread
        /// starts so it does not exit on its first wake.
        /// </summary>
        private static void InitializeUpdateCheckThread()
        {
            // A running update thread that was not asked to stop keeps its handles; a second
            // Start creates no other thread.
            if (UpdateCheckThread != null && UpdateCheckThread.IsAlive && !StopThread)
                return;

            var serviceName = Constants.ServiceName;

            var eventName_LiveUpdate = serviceName + "_LiveUpdate";
            bool createdNew_LiveUpdate;
            Event_LiveUpdate = new EventWaitHandle(false, EventResetMode.AutoReset, eventName_LiveUpdate, out createdNew_LiveUpdate);
            // createdNew is false when an event with this name already existed; that is logged as
            // critical, but the opened handle is still used.
            if (!createdNew_LiveUpdate)
            {
                LogClass.GeneralLog.WriteToLog(LogEventType.Crit, "Can´t create {0}", eventName_LiveUpdate);
                ServerCommunicator.SendErrorToServer("Can´t create " + eventName_LiveUpdate);
            }

            Event_ThreadRequest = new EventWaitHandle(false, EventResetMode.AutoReset);

            StopThread = false;

            UpdateCheckThread = new Thread(UpdateCheckThreadRoutine);
            UpdateCheckThread.Start();
        }
        private static void UpdateCheckThreadRoutine()
        {
            // The handles are copied into a local array once, so this thread keeps waiting on the
            // handles that existed when it started.
            var lstWaitHandles = new WaitHandle[2];
            lstWaitHandles[0] = Event_ThreadRequest;
            lstWaitHandles[1] = Event_LiveUpdate;

            // 6 × 60 × 60 × 1000 = 21,600,000 ms between periodic checks when nothing is
            // signalled.
            var updateTimeout = 6 * 60 * 60 * 1000; //6 Stunden
            while (true)
            {
                // When both handles are signalled, WaitAny returns the lowest index, so a stop
                // request wins over a live-update event.
                var index = WaitHandle.WaitAny(lstWaitHandles, updateTimeout);

                switch (index)
                {
                    // A wake without StopThread set just loops back to waiting.
                    case 0:
                        //stop requested
                        if (StopThread)
                            return;
                        break;
                    case 1:
                        //event kommt per Neu-Installation vom Installer
                        CheckLiveUpdate();
                        break;
                    // On a timeout the file list is always reported, but the live update runs only
                    // when the setting allows it; the event in case 1 runs it regardless of that
                    // setting.
                    case WaitHandle.WaitTimeout:
                        //timeout
                        EngineManager.ReportInstalledEngineFiles();
                        if (SettingsClass.DoLiveUpdate)
                            CheckLiveUpdate();
                        break;
                }
            }
        }

        /// <summary>
        /// Logs the check and runs the updater; the returned exit code is discarded.
        /// </summary>
        private static void CheckLiveUpdate()
        {
            LogClass.GeneralLog.WriteToLog(LogEventType.Aud, "Task: checking LiveUpdate");
            LiveUpdate.CheckAndPerformUpdate();
        }
        #endregion

        #endregion
    }
}
