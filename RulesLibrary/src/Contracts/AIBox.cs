/*
 * Pairs two IBaseAI instances, ai3 and ai2, as settable properties.
 */
using RulesLibrary.Implementations.AI;

namespace RulesLibrary.Contracts
{
    public class AIBox
    {
        public IBaseAI ai3 { get; set; }
        public IBaseAI ai2 { get; set; }
    }
}
