/*
 * Orders tournament entries by simulation fitness, with higher fitness sorting first in an
 * ascending sort. NaN fitness sorts after every number, and nearly equal values compare equal.
 * NearlyEqual tests relative error, and falls back to an absolute bound near zero.
 */
using System;
using System.Collections.Generic;
using DalnoLix.AI.Genetics.Contracts;

namespace DalnoLix.AI.Genetics
{
    public class TournamentFloatComparer<T> : IComparer<ITournamentData<T, float, float>>
    {
        public float Tolerance = 0.00001f;

        public virtual int Compare(ITournamentData<T, float, float> x, ITournamentData<T, float, float> y)
        {
            if (ReferenceEquals(x, y))
                return 0;

            if (float.IsNaN(x.Simulation.Fitness) && float.IsNaN(y.Simulation.Fitness))
                return 0;

            if (float.IsNaN(x.Simulation.Fitness))
                return 1;

            if (float.IsNaN(y.Simulation.Fitness))
                return -1;

            // With float.Epsilon as the tolerance, only values that are essentially identical
            // count as equal.
            if (NearlyEqual(x.Simulation.Fitness, y.Simulation.Fitness, float.Epsilon))
                return 0;

            // Fitness 2 against 3 returns 1, so the entry with 3 sorts first.
            return x.Simulation.Fitness < y.Simulation.Fitness ? 1 : -1;
        }

        public static bool NearlyEqual(float a, float b, float epsilon)
        {
            double absA = Math.Abs(a);
            double absB = Math.Abs(b);
            double diff = Math.Abs(a - b);

            if (a.Equals(b))
                return true; // shortcut, handles infinities

            // Near zero, relative error breaks down, so the bound becomes epsilon times the
            // smallest normal double.
            if (a == 0 || b == 0 || (absA + absB) < 2.2250738585072014E-308)
            {
                // a or b is zero or both are extremely close to it
                // relative error is less meaningful here
                return diff < (epsilon * 2.2250738585072014E-308);
            }

            // use relative error
            return (diff / (absA + absB)) < epsilon;
        }
    }
}
