namespace RulesLibrary.Implementations
{
    /// <summary>
    /// Phase numbers of a turn, compared with the game state's int phase: a turn starts with the
    /// tile purchase phase.
    /// </summary>
    public static class Phase
    {
        public const int OwnTile = 0;
        public const int PlayerTurn = 0;
    }
}
