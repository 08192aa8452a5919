/*
 * Carries one action's info, whether it runs immediately, and a phase function that maps rules,
 * tile and player to an ActionResult.
 */
using System;
using RulesLibrary.Contracts;

namespace RulesLibrary.Implementations.Base
{
    public class ActionArgs : EventArgs
    {
        public ActionInfo Info { get; set; }
        public bool ExecuteImmediately { get; set; }
        public Func<IRules, ITile, PlayerState, ActionResult> PhaseAction { get; set; }
    }
}
