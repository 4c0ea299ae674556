/*
 * Contract for engines that can be started and stopped; Stop's flag defaults to true.
 */
namespace Velmetor.EngineBase
{
	public interface IEngine
	{
		void Start();
		void Stop(bool sendShutdown = true);
	}
}
