/*
 * Fills the game-over panel with the city's earned prestige, the prestige needed to win, the
 * result text and one score row per player. SubscribeCity and SubscribePlayer attach handlers to
 * city and player events. Each handler refreshes its text when a value changes. Handlers call Init
 * first, so they work even if an event fires before the GameManager and panel map are found. A
 * player removed from the game loses its score entry.
 */
using Assets.CommonComponents;
using Microsoft.AspNetCore.SignalR.Client;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using static SettingsUiMap;
using TMPro;
using TransportTypes;
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.UI;

public class GameOverPanel : NavigatesToMainMenu
{
    private float xPosition = 75f;
    private SettingsUiMap.GameOverPanel GameOver;
    
    /// <summary>
    /// Lazily finds the GameManager and the game-over part of its UI map. It only searches while a
    /// field is still null.
    /// </summary>
    protected override void Init()
    {
        if (GameManager == null)
        {
            GameManager = FindObjectOfType<GameManager>();
        }
        if (GameOver == null)
        {
            GameOver = GameManager?.UiMap.GameOver;
        }
    }
    private void Start()
    {
        GameManager.PlayerRemoved += GameManager_PlayerRemoved;
    }

    public void SubscribeCity(IGameState state, IRules rules)
    {
        state.City.PrestigeUpdated += City_PrestigeUpdated;
        state.City.RivalPrestigeUpdated += CityOnRivalPrestigeUpdated;
        // Both handlers are called once right away so the panel shows current values before any
        // event fires.
        CityOnRivalPrestigeUpdated(this, new PrestigeArgs
        {
            NewPrestige = rules.VictoryPrestige(state)
        });
        City_PrestigeUpdated(this, new PrestigeArgs
        {
            NewPrestige = state.City.Prestige
        });
    }

    public void SubscribePlayer(Player player)
    {
        // Each player gets its own row from the prefab, parented into the score container. Scale
        // is reset and y is zeroed so the row fits the container's local space.
        var endPlayerScore = Instantiate(Resources.Load("Prefabs/EndPlayerScorePrefab")) as GameObject;
        endPlayerScore.transform.SetParent(GameOver.PlayerScoreContainer.transform);
        endPlayerScore.transform.localScale = Vector3.one;
        endPlayerScore.transform.localPosition = new Vector3(endPlayerScore.transform.localPosition.x, 0, endPlayerScore.transform.localPosition.z);
        player.InfluenceChanged += PlayerOnInfluenceChanged;
        // Stored by player ID, so influence events and removal can find the row later.
        GameOver.Scores.Add(player.ID, new PlayerScorePrefab(endPlayerScore, true));

        GameOver.Scores[player.ID].Name.GetComponent<TextMeshProUGUI>().text = player.Name;
        GameOver.Scores[player.ID].InfluenceScore.GetComponent<TextMeshProUGUI>().text =
            string.Format("Influence: {0}", player.influence);
    }

    private void GameManager_PlayerRemoved(object sender, PlayerState e)
    {
        if (GameOver.Scores.ContainsKey(e.ID))
            GameOver.Scores.Remove(e.ID);
    }

    private void CityOnRivalPrestigeUpdated(object sender, PrestigeArgs e)
    {
        Init();
        GameOver.RivalPrestige.GetComponent<TextMeshProUGUI>().text =
            string.Format("Rival prestige: {0}", e.NewPrestige);
    }

    private void City_PrestigeUpdated(object sender, PrestigeArgs e)
    {
        Init();
        GameOver.CityPrestige.GetComponent<TextMeshProUGUI>().text =
            string.Format("Earned prestige: {0}", e.NewPrestige);
        // Winning needs strictly more than the threshold: with a threshold of 20, prestige 20
        // shows "You lost!" and 21 shows "You won!".
        var result = e.NewPrestige > GameManager.Info.Manager.Rules.VictoryPrestige(GameManager.Info.Manager.GameState);
        GameOver.Result.GetComponent<TextMeshProUGUI>().text = result ? "You won!" : "You lost!";
        GameOver.ResultFlavour.GetComponent<TextMeshProUGUI>().text =
            result ? "Your city is the new gold standard" : "Your city is quickly forgotten";
        GameOver.PlayerResult.GetComponent<TextMeshProUGUI>().text = result ?
            "The winning player is " + GameManager.Info.Manager.WinningPlayer.Name : "All players have lost. But who was the best at it?";
    }

    private void PlayerOnInfluenceChanged(object sender, PrestigeArgs e)
    {
        Init();
        // Events whose sender is not a Player are ignored.
        var player = sender as Player;
        if (player != null)
            GameOver.Scores[player.ID].InfluenceScore.GetComponent<TextMeshProUGUI>().text = string.Format("Influence {0}", e.NewPrestige);
    }
}
