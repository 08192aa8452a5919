/*
 * Describes one action: its name, its cost as resource–amount pairs, a delegate run with rules,
 * tile and player, and an ExecuteOnClick flag.
 */
using System;
using System.Collections.Generic;
using TransportTypes.GameTypes;
using RulesLibrary.Contracts;

namespace RulesLibrary.Implementations.Base
{
    public class ActionInfo
    {
        public ActionName Name { get; set; }
        public List<KeyValuePair<ResourceType, int>> Cost { get; set; }
        public Func<IRules, ITile, PlayerState, ActionResult> Action { get; set; }
        public bool ExecuteOnClick { get; set; }
    }
}
