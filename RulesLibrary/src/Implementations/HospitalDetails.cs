using System;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations
{
    /// <summary>
    /// A hospital building at the end of a turn: who owns it, its population, and the player who
    /// receives influence for it, if any.
    /// </summary>
    public class HospitalDetails
    {
        public Guid Owner { get; set; }
        public BuildingType Building { get; set; }
        public int Population { get; set; }
        public Guid? InfluenceReceiver { get; set; }
    }
}
