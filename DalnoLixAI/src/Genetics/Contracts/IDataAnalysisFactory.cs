/*
 * Contract for creating a new algorithm analysis record.
 */
namespace DalnoLix.AI.Genetics.Contracts
{
    public interface IDataAnalysisFactory
    {
        IAlgorithmAnalysisData Create();

    }
}
