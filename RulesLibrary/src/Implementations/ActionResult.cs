/*
 * Pairs a phase action outcome with a warning code and can't be changed after construction; the
 * warning defaults to ActionWarning.NoWarning when omitted.
 */
using RulesLibrary.Contracts;

namespace RulesLibrary.Implementations
{
    public class ActionResult
    {
        public PhaseActionResult Result { get; private set; }
        public ActionWarning Warning { get; private set; }

        public ActionResult(PhaseActionResult result, ActionWarning warning = ActionWarning.NoWarning)
        {
            Result = result;
            Warning = warning;
        }
    }
}
