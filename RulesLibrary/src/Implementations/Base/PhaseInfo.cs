using System.Collections.Generic;
using RulesLibrary.Contracts;

namespace RulesLibrary.Implementations.Base
{
    public class PhaseInfo
    {
        /// <summary>
        /// Order sets the phase's place in the turn; Actions lists what can be done in it.
        /// </summary>
        public string Name { get; set; }
        public int Order { get; set; }
        public List<ActionInfo> Actions { get; set; }
    }
}
