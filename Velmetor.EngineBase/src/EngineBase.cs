/*
 * Abstract engine base that is passed across application domains by reference, not copied.
 */
using System;

namespace Velmetor.EngineBase
{
	public abstract class EngineBase : MarshalByRefObject, IEngine
	{
		public abstract void Start();
		public abstract void Stop(bool sendShutdown = true);
		public override object InitializeLifetimeService()
		{
			// A null lease makes the remoting proxy never expire.
			return null;
		}
	}

}
