/*
 * Contract for analysing a generation's participants, adding single algorithm entries, and
 * exporting everything accumulated as a string.
 */
using System.Collections.Generic;

namespace DalnoLix.AI.Genetics.Contracts
{
    public interface IDataAnalysis<T, TF, TR>
    {
        void Analyse(List<ITournamentData<T, TF, TR>> _participants, int generationCount);

        void AddAnalysisAlgorithm(IAlgorithmAnalysisData data, int generationCount);

        string Export();
    }
}
