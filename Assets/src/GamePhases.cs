/// <summary>
/// Phase numbers, compared with the game state's int CurrentPhase.
/// </summary>
public static class GamePhases
{
    /// <summary>
    /// The tile-purchase phase that starts each turn.
    /// </summary>
    public const int Restoration = 0;
}
