/*
 * Contract for producing a list of AnalysisData summaries from tournament data.
 */
using System.Collections.Generic;

namespace DalnoLix.AI.Genetics.Contracts
{
    public interface IAnalysisPackage<T, K> where T : ITournamentData<object, float, K>
    {
        List<AnalysisData> Analyse();
    }
}
