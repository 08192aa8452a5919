/*
 * Picks one parameter at random, with a chance in proportion to its Probability weight, and can
 * optionally skip excluded parameters.
 */
using RulesLibrary.Contracts;
using System.Collections.Generic;
using System.Linq;

namespace DalnoLix.AI.Genetics
{
    public class WeightedChanceExecutor
    {
        public double RatioSum => Parameters.Sum(p => p.Probability());
        private List<IWeightedChanceParam> Parameters = new List<IWeightedChanceParam>();
        private IRandom r;

        public WeightedChanceExecutor(IRandom random, params IWeightedChanceParam[] parameters)
        {
            r = random;
            Parameters.AddRange(parameters);
        }

        public void AddParameter(IWeightedChanceParam parameter)
        {
            Parameters.Add(parameter);
        }

        public IWeightedChanceParam Execute()
        {
            // The roll is scaled by the weight total. For example, with weights 1 and 3 and Next()
            // giving 0.5, the roll is 2. It is 1 after the first weight and -2 after the second,
            // so the second parameter is returned.
            var decimalRoll = r.Next() * RatioSum;
            foreach(var parameter in Parameters)
            {
                decimalRoll -= parameter.Probability();
                if (decimalRoll > 0)
                    continue;
                return parameter;
            }
            // This is reached only if the roll never drops to zero or below. If the list is empty,
            // this index throws.
            return Parameters[0];
        }

        public IWeightedChanceParam Execute(params IWeightedChanceParam[] exclude)
        {
            // The total covers only the parameters that are not excluded, which are the same ones
            // the loop subtracts.
            var decimalRoll = r.Next() * Parameters.Where(p => !exclude.Any(x => x == p)).Sum(p => p.Probability());
            foreach (var parameter in Parameters)
            {
                if (exclude.Any(x => x == parameter))
                    continue;
                decimalRoll -= parameter.Probability();
                if (decimalRoll > 0)
                    continue;
                return parameter;
            }
            return Parameters[0];
        }
    }
}
