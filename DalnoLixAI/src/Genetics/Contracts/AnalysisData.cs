/*
 * Holds summary statistics for analysed results: minimum, maximum and average fitness, the best
 * fit as text, and term counts.
 */
using System.Collections.Generic;

namespace DalnoLix.AI.Genetics.Contracts
{
    public interface AnalysisData
    {
        float MinFitness { get; set; }
        float MaxFitness { get; set; }
        float AverageFitness { get; set; }
        string BestFit { get; set; }
        Dictionary<int, int> TermCounts { get; set; }
    }
}
