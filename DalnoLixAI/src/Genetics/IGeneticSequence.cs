/*
 * Models a genetic sequence as a binary tree node. SequenceType separates terminator leaves from
 * intermediate nodes, and Left, Right and Parent link the tree. Value evaluates the node against
 * model data. Clone copies it under a given overseer and parent, and Mutate swaps in a new
 * operator or terminator.
 */
using System;

namespace DalnoLix.AI.Genetics
{
    public enum SequenceType
    {
        Terminator,
        Intermediate
    }
}

namespace DalnoLix.AI.Genetics.Contracts
{
    public interface IGeneticSequence<T, TF>
    {
        Guid SequenceTypeId { get; }
        Guid ID { get; }
        IGeneticSequence<T, TF> Left { get; set; }
        IGeneticSequence<T, TF> Right { get; set; }
        IGeneticSequence<T, TF> Parent { get; }
        IOverseer<T, TF> Overseer { get; }

        TF Value(IModelData<T> input);

        SequenceType SequenceType { get; }
 
        IGeneticSequence<T,TF> Clone(IOverseer<T, TF> overseer, IGeneticSequence<T, TF> parent);

        //leaf mutation as well as to the selection of functions containing variables
        void Mutate(Operator<T, TF> newOperator);

        void Mutate(Terminator<T, TF> newTerminator);

        String Name();
    }
}
