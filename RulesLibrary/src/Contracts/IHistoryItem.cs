namespace RulesLibrary.Contracts
{
    /// <summary>
    /// One entry of a game's history.
    /// </summary>
    public interface IHistoryItem
    {
    }
}
