/*
 * Contracts for running a genetic sequence in a simulation, where a factory creates a simulation
 * for an overseer and also collects participants.
 */
using System;
using System.Collections.Generic;

namespace DalnoLix.AI.Genetics.Contracts
{
    public interface ISimulationFactory<T, TF, TResult> {
        ISimulation<T, TF, TResult> Create(IOverseer<T, TF> overseer);
        void Collect(IEnumerable<IOverseer<T, TF>> participants);
    }

    /// <summary>
    /// Extends IModelData, so a simulation also serves as model data with named float variables,
    /// plus a fitness, an ID and a typed result.
    /// </summary>
    public interface ISimulation<T, TF, TResult> : IModelData<T> {
        bool CanReuse { get; }
        float Fitness { get; }
        Guid ID { get; }
        TResult Result { get; set; }

        string ExportAlgorithm(IGeneticSequence<T, TF> input);
        void Simulate(IGeneticSequence<T, TF> input, object data);
    }
}
