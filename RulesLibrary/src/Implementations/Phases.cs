namespace RulesLibrary.Implementations
{
    /// <summary>
    /// The three phases of a turn by number, compared with the game state's int phase.
    /// </summary>
    public static class Phases
    {
        public const int PhaseOne = 0;
        public const int PhaseTwo = 1;
        public const int PhaseThree = 2;
    }
}
