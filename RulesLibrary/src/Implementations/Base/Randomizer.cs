/*
 * RandomFactory owns one seeded Random and hands out Randomizer instances, each seeded from the
 * factory's next draw unless a seed is supplied, so one factory seed reproduces the whole run of
 * child seeds. Without a seed, Environment.TickCount is used. Both classes lock around their
 * Random, because one System.Random must not be used from several threads at once.
 */
using RulesLibrary.Contracts;
using System;

namespace RulesLibrary.Implementations.Base
{
    public class RandomFactory : IRandomFactory
    {
        private Random r;
        public int Seed { get; private set; }
        private object lockTarget = new object();

        public RandomFactory(int? seed = null)
        {
            Seed = seed == null ? Environment.TickCount : seed.Value;
            r = new Random(Seed);
        }

        public IRandom Create(int? seed = null)
        {
            lock (lockTarget)
            {
                // Child seeds fall in 0 to int.MaxValue - 1, since the upper bound of Next is
                // exclusive.
                return new Randomizer(seed ?? r.Next(0, int.MaxValue));
            }
        }
    }

    public class Randomizer : IRandom
    {
        private Random r;
        public int Seed { get; private set; }

        private object _lock = new object();

        public Randomizer(int? seed)
        {
            Seed = seed == null ? Environment.TickCount : seed.Value;
            r = new Random(Seed);
        }

        /// <summary>
        /// maxValue is exclusive, as in Random.Next.
        /// </summary>
        public int Next(int minValue, int maxValue)
        {
            lock (_lock)
            {
                return r.Next(minValue, maxValue);
            }
        }

        public double Next()
        {
            lock (_lock)
            {
                return r.NextDouble();
            }
        }
    }
}
