/*
 * Contracts pairing an overseer, exposed as Algorithm, with a simulation; the factory builds one
 * pair, or a list of pairs from overseers and a simulation factory.
 */
using System.Collections.Generic;

namespace DalnoLix.AI.Genetics.Contracts
{
    public interface ITournamentDataFactory<T, TF, TR> {
        ITournamentData<T, TF, TR> Create(IOverseer<T, TF> algorithm, ISimulation<T, TF, TR> simulation);
        List<ITournamentData<T, TF, TR>> CreateBulk(IEnumerable<IOverseer<T, TF>> overseers, ISimulationFactory<T, TF, TR> simulationFactory);
    }

    public interface ITournamentData<T, TF, TResult> {
        ISimulation<T, TF, TResult> Simulation { get; set; }
        IOverseer<T, TF> Algorithm { get; set; }
    }
}
