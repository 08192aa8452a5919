/*
 * Contract that turns a simulation result and an input into a fitness.
 */
namespace DalnoLix.AI.Genetics.Contracts
{
    public interface IFitnessCalculator<K>
    {
        float Calculate(float Result, K input);
    }
}
