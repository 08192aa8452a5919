/*
 * Logs text, or a line of text, at a level that defaults to Off, returning a bool.
 */
namespace RulesLibrary.Contracts
{
	public interface IGameLogicLogger
	{
		// Methods
		bool Log(string content, LogLevel level = LogLevel.Off);

		bool LogLine(string content, LogLevel level = LogLevel.Off);
	}
}
