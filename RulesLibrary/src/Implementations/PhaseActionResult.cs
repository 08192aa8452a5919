/*
 * Outcomes of a phase action; Success is first, so it is the default.
 */
namespace RulesLibrary.Implementations
{
	public enum PhaseActionResult
	{
		Success,
		Warning,
		Cancel,
		Busy,
		Continue

	}
}
