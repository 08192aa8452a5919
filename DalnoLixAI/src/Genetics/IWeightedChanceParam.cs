/*
 * Contract exposing a probability as a function that is evaluated each time it is called.
 */
using System;

namespace DalnoLix.AI.Genetics
{
    public interface IWeightedChanceParam
    {
        Func<float> Probability { get; }

    }
}
