using System.Collections.Generic;

namespace DalnoLix.AI.AltAI
{
    /// <summary>
    /// What Tournament hands each simulation: the generation number and the previous generation's
    /// fitness results.
    /// </summary>
    public class SimData<TR>
    {
        public int Generation { get; set; }
        public List<TR> FitnessResults { get; set; }
    }
}
