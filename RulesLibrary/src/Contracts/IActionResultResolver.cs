/*
 * Builds an ActionResult from a phase result; the warning defaults to NoWarning.
 */
using RulesLibrary.Implementations;
using TransportTypes.GameTypes;

namespace RulesLibrary.Contracts
{
	public interface IActionResultResolver
	{
		ActionResult Create(PhaseActionResult result, ActionWarning warning = ActionWarning.NoWarning);
	}
}
