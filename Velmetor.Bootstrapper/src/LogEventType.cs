/*
 * Severity levels are ordered by value, so a numeric comparison filters log entries.
 */
namespace Velmetor.Bootstrapper
{
	public enum LogEventType
	{
		Aud = 0,
		Warn = 1,
		Err = 2,
		Crit = 3,
	}
}
