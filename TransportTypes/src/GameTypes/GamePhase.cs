namespace TransportTypes.GameTypes{

    /// <summary>
    /// Phase numbers, compared with the game state's int phase. Tiles are bought in phase 0, in
    /// snake order.
    /// </summary>
    public static class GamePhase
    {
        public const int ClusterPlacement = 0;
        public const int Purchase = 0;
        public const int Exploit = 1;
        public const int Build = 2;
    }
}
