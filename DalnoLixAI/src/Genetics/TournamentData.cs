/*
 * Pairs overseers with simulations as tournament data records: Create wraps one overseer and one
 * simulation, and CreateBulk builds one record per overseer, each with a simulation from the
 * factory.
 */
using DalnoLix.AI.Genetics.Contracts;
using System.Collections.Generic;

namespace DalnoLix.AI.Genetics
{
    public class TournamentDataFactory<T, TF, TR> : ITournamentDataFactory<T, TF, TR>
    {
        public ITournamentData<T, TF, TR> Create(IOverseer<T, TF> algorithm, ISimulation<T, TF, TR> simulation)
        {
            var data = new TournamentData<T, TF, TR>
            {
                Algorithm = algorithm,
                Simulation = simulation
            };
            return data;
        }

        /// <summary>
        /// The output keeps the order in which the overseers are enumerated, and an empty sequence
        /// gives an empty list.
        /// </summary>
        public List<ITournamentData<T, TF, TR>> CreateBulk(IEnumerable<IOverseer<T, TF>> overseers, ISimulationFactory<T, TF, TR> simulationFactory)
        {
            var list = new List<ITournamentData<T, TF, TR>>();
            foreach (var overseer in overseers)
                list.Add(Create(overseer, simulationFactory.Create(null)));
            return list;
        }
    }

    /// <summary>
    /// Used to group together a tournament instance and its results
    /// </summary>
    public class TournamentData<T, TF, TR> : ITournamentData<T, TF, TR>
    {
        /// <summary>
        /// The Tournament instance used
        /// </summary>
        public ISimulation<T, TF, TR> Simulation { get; set; }

        /// <summary>
        /// The Gene provider instance used
        /// </summary>
        public IOverseer<T, TF> Algorithm { get; set; }
    }
}
