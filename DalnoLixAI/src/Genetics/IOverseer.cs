using System;
using System.Collections.Generic;
using DalnoLix.AI.Genetics.Contracts;

namespace DalnoLix.AI.Genetics
{
    //The overseer provides the genetic sequences their contexts, besides overall behavioral guidelines and algorithms to be used.

    //By this it ensures variety between the species and participants in each generation of the gene pool
    //It can control mutation rates, type of crossover and information present in the terminator nodes (buildings, rules and other algorithmic dependencies)
    public interface IOverseer<T,TF>
    {
        /// <summary>
        /// A genetic sequence can be reached by index through GetSequence, which returns a
        /// reference so changes affect this overseer.
        /// </summary>
        int Count { get; }
        Guid ID { get; }
        IGeneticSequence<T, TF> Root { get; }
        int Seed { get; }

        double MutationChance { get; set; }
        double CrossoverChance { get; set; }
        double IntermediateProbability { get; set; }

        /// <summary>
        /// Clone and FullClone are separate members; their difference is left to implementers.
        /// </summary>
        IOverseer<T,TF> Clone();

        IOverseer<T,TF> FullClone();

        void AddSequence(IGeneticSequence<T,TF> sequence);
        
        void Mutate();

        List<IGeneticSequence<T,TF>> Crossover(IOverseer<T,TF> partner);
        /// <summary>
        /// The delegate gets this overseer and the old sequence and returns its replacement.
        /// </summary>
        void ReplaceSequence(Guid sequenceToReplace,
            Func<IOverseer<T, TF>, IGeneticSequence<T, TF>, IGeneticSequence<T, TF>> replaceWith);
        //Returns a reference
        IGeneticSequence<T,TF> GetSequence(int index);

        List<IGeneticSequence<T, TF>> GetCrossoverPoints(bool ignoreChildren, List<IGeneticSequence<T,TF>> crossoverSequences = null);
        
        //Operator and Terminator management
        void AddOperator(params Operator<T, TF>[] op);

        void AddTerminator(params Terminator<T, TF>[] function);

        /// <summary>
        /// Builds a random tree between minDepth and maxDepth levels, optionally attached under
        /// parent.
        /// </summary>
        IGeneticSequence<T,TF> GenerateRandom(int maxDepth, int minDepth = 1, IGeneticSequence<T, TF> parent = null);

    }
}
