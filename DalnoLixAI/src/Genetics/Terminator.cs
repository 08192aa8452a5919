/*
 * Describes a leaf gene: a named function from the model input to a value, with a selection
 * probability that defaults to 1.
 */
using System;
using DalnoLix.AI.Genetics.Contracts;

namespace DalnoLix.AI.Genetics
{
    public class Terminator<T, TF> : IWeightedChanceParam
    {
        public Guid ID { get; set; } = Guid.NewGuid();
        public Func<IModelData<T>, TF> Value { get; set; }
        public Func<float> Probability { get; set; } = () => 1;
        public string Name { get; set; }
    }
}
