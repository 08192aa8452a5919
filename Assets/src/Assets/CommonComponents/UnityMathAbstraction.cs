/*
 * Implements the rules library's IMathAbstraction by passing each floor, absolute, max and min
 * overload straight to UnityEngine.Mathf, so code that depends only on the interface runs on
 * Unity's math.
 */
using System.Linq;
using RulesLibrary.Contracts;
using UnityEngine;

namespace Assets.CommonComponents
{
    public class UnityMathAbstraction : IMathAbstraction
    {
        public float Floor(float value)
        {
            return Mathf.Floor(value);
        }

        /// <summary>
        /// Rounds toward negative infinity, so -1.5 gives -2, where a plain int cast would give -1.
        /// </summary>
        public int FloorToInt(float value)
        {
            return Mathf.FloorToInt(value);
        }

        public int Abs(int value) {
            return Mathf.Abs(value);
        }

        public float Abs(float value)
        {
            return Mathf.Abs(value);
        }

        public int Max(int a1, int a2)
        {
            return Mathf.Max(a1, a2);
        }

        public float Max(float a1, float a2)
        {
            return Mathf.Max(a1, a2);
        }

        public int Min(int a1, int a2)
        {
            return Mathf.Min(a1, a2);
        }

        public float Min(float a1, float a2)
        {
            return Mathf.Min(a1, a2);
        }
    }
}
