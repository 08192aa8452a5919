/*
 * Implements a node in a genetic-programming expression tree. A node that holds a terminator is a
 * leaf and evaluates it directly. Any other node applies its operator's function to its left and
 * right subtrees. Each constructor gives the node a fresh ID and registers it with the overseer,
 * if there is one, before any children are built. Children created through the factory functions
 * therefore register after their parent and receive it as their parent. Clone rebuilds a tree for
 * another overseer, and Mutate swaps a node's gene in place.
 */
using System;
using DalnoLix.AI.Genetics.Contracts;

namespace DalnoLix.AI.Genetics
{
    public class GeneticSequence<T, TF> : IGeneticSequence<T, TF>
    {
        public Guid ID { get; }
        /// <summary>
        /// Unlike the per-node ID, this ID belongs to the terminator or operator, so every node
        /// that uses the same gene shares it.
        /// </summary>
        public Guid SequenceTypeId => _value?.ID ?? _operation.ID;
        public IGeneticSequence<T, TF> Parent { get; set; }
        public IGeneticSequence<T, TF> Left { get; set; }
        public IGeneticSequence<T, TF> Right { get; set; }
        public IOverseer<T, TF> Overseer { get; private set; }
        /// <summary>
        /// A set terminator takes priority over the operator here and in Value. A terminator set by
        /// Mutate therefore makes the node a leaf and leaves its children unused.
        /// </summary>
        public SequenceType SequenceType => _value == null ? SequenceType.Intermediate : SequenceType.Terminator;

        private Terminator<T, TF> _value;
        private Operator<T, TF> _operation;


        public GeneticSequence(IOverseer<T, TF> overseer, IGeneticSequence<T, TF> parent, Operator<T, TF> operation)
        {
            Overseer = overseer;
            Parent = parent;
            ID = Guid.NewGuid();
            Overseer?.AddSequence(this);
            _value = null;
            _operation = operation;
        }

        public GeneticSequence(IOverseer<T, TF> overseer, IGeneticSequence<T, TF> parent, Operator<T, TF> operation, 
            Func <IGeneticSequence<T, TF>, IGeneticSequence<T, TF>> left, Func<IGeneticSequence<T, TF>, IGeneticSequence<T, TF>> right)
        {
            Overseer = overseer;
            Parent = parent;
            ID = Guid.NewGuid();
            Overseer?.AddSequence(this);
            // Left is built before Right. Both factories receive the new node so that each child
            // can link to it as its parent.
            Left = left?.Invoke(this);
            Right = right?.Invoke(this);
            _value = null;
            _operation = operation;
        }

        public GeneticSequence(IOverseer<T, TF> overseer, IGeneticSequence<T, TF> parent, Terminator<T, TF> value)
        {
            Overseer = overseer;
            ID = Guid.NewGuid();
            Parent = parent;
            Overseer?.AddSequence(this);
            Left = null;
            Right = null;
            _value = value;
            _operation = null;
        }

        public TF Value(IModelData<T> input)
        {

            if (_value != null)
                return _value.Value(input);

            // The children are passed to the operator unevaluated, so the operator function
            // decides how to evaluate them. Right may be null.
            return _operation.Function(input,  Left, Right);
        }
        
        public IGeneticSequence<T, TF> Clone(IOverseer<T, TF> overseer, IGeneticSequence<T, TF> parent)
        {
            // Left is cloned unconditionally and Right only when present. The clones refer to the
            // same Terminator and Operator objects rather than copies.
            return _value == null
                ? new GeneticSequence<T, TF>(overseer, parent, _operation, x => Left.Clone(overseer, x),
                    x => Right?.Clone(overseer, x))
                : new GeneticSequence<T, TF>(overseer, parent, _value); 
        }

        public void Mutate(Operator<T, TF> op)
        {
            _operation = op;
        }

        public void Mutate(Terminator<T, TF> terminator)
        {
            _value = terminator;
        }

        public string Name() => _operation?.Name ?? _value?.Name;

        public override string ToString()
        {
            if (_value != null)
            {
                // Terminators whose names start with "Const" are shown as their value, evaluated
                // with a null input.
                var s = _value.Name.StartsWith("Const") ? $"({_value.Value(null)})" : _value.Name;

                return s;
            }
            else
            {
                // The operator formats the children's rendered text, and a missing Right passes
                // null to Display.
                return _operation.Display(Left.ToString(), Right?.ToString());
            }
        }
    }
}
