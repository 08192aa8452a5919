/*
 * Records how an algorithm entered a generation, and its analysis entry: fitness, function text,
 * generation, ID, origin, parent IDs and result.
 */
using System;
using System.Collections.Generic;

namespace DalnoLix.AI.Genetics.Contracts
{
    public enum CreationType
    {
        Injected,
        Survived,
        Mutated,
        Offspring
    }

    public interface IAlgorithmAnalysisData
    {
        string Fitness { get; set; }
        string Function { get; set; }
        string RawFunction { get; set; }
        int Generation { get; set; }
        Guid ID { get; set; }
        CreationType Origin { get; set; }
        List<Guid> Parents { get; set; }
        string Result { get; set; }
    }
}
