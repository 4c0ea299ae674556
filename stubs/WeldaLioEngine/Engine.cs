/*
 * Stand-in for the real engine (WeldaLioEngine.dll), which is not part of this project. It does no
 * work of its own: Start and Stop only write to the bootstrapper's log, in the engine's own
 * application domain, so a run shows the engine was loaded, started and stopped.
 */
namespace Velmetor.Engine
{
	using System;

	using Velmetor.Bootstrapper;

	public class Engine : EngineBase.EngineBase
	{
		public override void Start()
		{
			LogClass.GeneralLog.WriteToLog(LogEventType.Err, "Engine started in domain {0}", AppDomain.CurrentDomain.FriendlyName);
		}

		public override void Stop(bool sendShutdown = true)
		{
			LogClass.GeneralLog.WriteToLog(LogEventType.Err, "Engine stopped in domain {0} (sendShutdown: {1})", AppDomain.CurrentDomain.FriendlyName, sendShutdown);
		}
	}
}
