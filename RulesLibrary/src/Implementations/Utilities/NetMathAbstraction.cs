/*
 * Implements IMathAbstraction by forwarding each call to System.Math.
 */
using System;
using RulesLibrary.Contracts;

namespace RulesLibrary.Implementations.Utilities
{
    public class NetMathAbstraction : IMathAbstraction
    {
        public float Floor(float value)
        {
            return (float)Math.Floor(value);
        }
        /// <summary>
        /// Floors before the cast, so -1.5 gives -2 where a plain cast would give -1.
        /// </summary>
        public int FloorToInt(float value)
        {
            return (int)Math.Floor(value);
        }
        /// <summary>
        /// Math.Abs throws OverflowException for int.MinValue.
        /// </summary>
        public int Abs(int value)
        {
            return Math.Abs(value);
        }
        public float Abs(float value)
        {
            return Math.Abs(value);
        }
        public int Max(int a1, int a2)
        {
            return Math.Max(a1, a2);
        }

        public float Max(float a1, float a2)
        {
            return Math.Max(a1, a2);
        }

        public int Min(int a1, int a2)
        {
            return Math.Min(a1, a2);
        }

        public float Min(float a1, float a2)
        {
            return Math.Min(a1, a2);
        }
    }
}
