/*
 * Builds a game manager from a genetic sequence and its simulation. DalnoLixSimulator passes
 * itself as the simulation.
 */
using RulesLibrary.Contracts;

namespace DalnoLix.AI.Genetics.Contracts
{
    public interface IGameManagerFactory<T,TF,TResult>
    {
        IGameManager Create(IGeneticSequence<T, TF> geneticSequence, ISimulation<T, TF, TResult> simulation);
    }
}
