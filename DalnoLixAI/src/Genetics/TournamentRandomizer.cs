/*
 * Couples a tournament data record with a weight function, so that a weighted draw can select it.
 */
using DalnoLix.AI.Genetics.Contracts;
using System;

namespace DalnoLix.AI.Genetics
{
    internal class TournamentRandomizer<T, TF, TR> : IWeightedChanceParam
    {
        public Func<float> Probability { get; set; }
        public ITournamentData<T, TF, TR> Data { get; set; }
    }
}
