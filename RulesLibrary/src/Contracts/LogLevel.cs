/*
 * Logging severity levels; Off is first, so it is the default value.
 */
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;

namespace RulesLibrary.Contracts
{
	public enum LogLevel
	{
		Off,

		Error,

		Warning,

		INFORMATION,

		Verbose,

		Normal
	}
}
