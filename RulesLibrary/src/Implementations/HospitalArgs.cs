namespace RulesLibrary.Implementations
{
    /// <summary>
    /// Workers moved between pools at the end of a turn; CycleWorkers takes one for each pool.
    /// </summary>
    public class HospitalArgs
    {
    }
}
