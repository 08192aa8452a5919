namespace RulesLibrary.Implementations
{
    /// <summary>
    /// Workers that a building position holds, passed to PlayerState.ActivateWorker and
    /// DeactivateWorker: a house holds one.
    /// </summary>
    public static class WorkerPosition
    {
        public const int House = 1;
    }
}
