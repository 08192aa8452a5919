/*
 * Describes an operator gene: a named function that combines the input with two subtrees, plus a
 * display formatter.
 */
using System;
using DalnoLix.AI.Genetics.Contracts;

namespace DalnoLix.AI.Genetics
{
    public class Operator<T, TF>
    {
        public Guid ID { get; set; } = Guid.NewGuid();
        public Func<IModelData<T>, IGeneticSequence<T, TF>, IGeneticSequence<T, TF>, TF> Function { get; set; }
        public bool SingleOperand { get; set; }
        public string Name { get; set; }
        public Func<string, string, string> Display { get; set; }

        public Operator()
        {
            // The default formatter is infix, so Name "+" renders "(a+b)". Name is read when
            // Display runs, not when the operator is constructed.
            Display = (l, r) => $"({l}{Name}{r})";
        }
    }
}
