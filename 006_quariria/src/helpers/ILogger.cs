/*
 * A single method that accepts a message string to log.
 */
namespace quariria.helpers
{
	public interface ILogger
	{
		void LogMessage(string messageToLog);
	}
}
