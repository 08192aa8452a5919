/*
 * Orders tournament entries by simulation Result instead of fitness, using the same rules: higher
 * results first, NaN last, and nearly equal results equal under the inherited NearlyEqual test.
 */
using DalnoLix.AI.Genetics.Contracts;

namespace DalnoLix.AI.Genetics
{
    public class TournamentResultFloatComparer<T> : TournamentFloatComparer<T>
    {
        public override int Compare(ITournamentData<T, float, float> x, ITournamentData<T, float, float> y)
        {
            if (ReferenceEquals(x, y))
                return 0;

            if (float.IsNaN(x.Simulation.Result) && float.IsNaN(y.Simulation.Result))
                return 0;

            if (float.IsNaN(x.Simulation.Result))
                return 1;

            if (float.IsNaN(y.Simulation.Result))
                return -1;

            if (NearlyEqual(x.Simulation.Result, y.Simulation.Result, float.Epsilon))
                return 0;

            // Result 1 against 4 returns 1, so the entry with the larger result sorts ahead.
            return x.Simulation.Result < y.Simulation.Result ? 1 : -1;
        }
    }
}
