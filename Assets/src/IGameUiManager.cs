/// <summary>
/// The board scene's UI as the phase actions see it.
/// </summary>
public interface IGameUiManager
{
    /// <summary>
    /// true holds the UI (no input) while a networked action waits for its answer; false frees it.
    /// </summary>
    void SetUiHoldStatus(bool hold);
}
