using System.IO;
using System.Linq;
using Assets.SetupScene;
using Newtonsoft.Json;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using TMPro;
using TransportTypes;
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The board scene's jobs with two human players, as the player builds the scene.
/// </summary>
public class BoardTests
{
    /// <summary>
    /// Two human players on seed 1234, set in the setup scene's own fields, then the board
    /// scene's first frame.
    /// </summary>
    static IGameManager StartHumanGame()
    {
        var humans = new[] { "Ada", "Bram" }.Select((x, i) => (i, details: new PlayerDetails(x, "Knight"))).ToDictionary(x => x.i, x => x.details);
        var manager = GameTests.StartGame(humans, "1234");
        // The board's tiles are made in the first frame and start in the second.
        Program.RunFrame();
        return manager;
    }

    static string Text(string name) => GameObject.Find(name).GetComponentInChildren<TextMeshProUGUI>().text;

    [Fact]
    public void AClickedTileShowsItsPriceInDucatsOnThePurchasePanel()
    {
        StartHumanGame();
        Program.MouseClick(GameObject.Find("T1"));
        Assert.Equal("T1", GameManager.CurrentTile.name);
        Assert.Equal("Vacant", Text("BuyTileOwnerStatus"));
        Assert.Equal("0 ducats", Text("BuyTilePriceStatus"));
        Assert.Equal(BuyAction.Buy, Object.FindObjectOfType<BuyButtonLogic>().CurrentAction);
    }

    [Fact]
    public void AFoundationGoesOnATileTheRulesOfferForIt()
    {
        var manager = StartHumanGame();
        var state = manager.GameState;
        var ada = state.CurrentPlayer;
        Program.MouseClick(GameObject.Find("T1"));
        GameObject.Find("BuyTileButton").GetComponent<Button>().onClick.Invoke();
        var work = manager.Rules.AvailablePublicWorksFoundations(state, ada).First(x => manager.Rules.ValidPublicWorksTiles(state, x.WorkType).Count > 0);
        var position = manager.Rules.ValidPublicWorksTiles(state, work.WorkType).First();
        // Nothing hands out ducats, timber or tools in phase 0: the player is given the price
        // but for the workers, which she holds.
        ada.Receive(work.GetPrice(manager.Rules, ada, state.GameTiles[position], state).Where(x => x.resource != ResourceType.Workers).ToList());
        var result = manager.Actions.BuildWonder(state.GameTiles[position], ada, work, 0, null, true);
        Assert.Equal(PhaseActionResult.Success, result.Result);
        Assert.Contains(position, GameManager.TilesWithPublicWorks());
    }

    [Fact]
    public void EveryRivalsCityPageHasItsRewardConditions()
    {
        var manager = StartHumanGame();
        var state = manager.GameState;
        Assert.Contains(Rival.Rome, state.City.Rivals);
        var pages = state.City.Rivals.Select(x => manager.Rules.RuleText.GetCityInfo(x, manager.Rules, state)).ToList();
        Assert.All(pages, x => Assert.NotEmpty(x.RewardConditions));
        Assert.Contains("Have a completed Coliseum", pages[state.City.Rivals.IndexOf(Rival.Rome)].RewardConditions);
    }

    static void Press(KeyCode key)
    {
        Input.SetKeyDown(key);
        Program.RunFrame();
        Input.EndFrame();
    }

    [Fact]
    public void ACommandTypedIntoTheConsoleChangesTheGame()
    {
        var player = StartHumanGame().GameState.CurrentPlayer;
        var influence = player.influence;
        Press(KeyCode.BackQuote);
        Press(KeyCode.Return);
        GameObject.Find("ConsoleInput").GetComponent<InputField>().text = "addinfluence 3";
        Press(KeyCode.Return);
        Assert.Equal(influence + 3, player.influence);
    }
}
