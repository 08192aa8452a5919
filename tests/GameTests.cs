using System;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.SetupScene;
using Newtonsoft.Json;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using TransportTypes;
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in and GameManager keep their scene in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    static IGameManager StartGame(int aiPlayers) =>
        StartGame(Enumerable.Range(0, aiPlayers).ToDictionary(i => i, i => new PlayerDetails("AI " + i, "Knight") { UseAi = true }));

    /// <summary>
    /// Starts the program as the player does: the setup scene with these players in settings.json
    /// (and the seed typed in, when given), StartGame, then the board scene's first frame.
    /// </summary>
    internal static IGameManager StartGame(System.Collections.Generic.Dictionary<int, PlayerDetails> details, string seed = null)
    {
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(GameInfo).Assembly.Location), "settings.json"), JsonConvert.SerializeObject(details));
        Program.LoadScene("setup2");
        if (seed != null)
        {
            GameObject.Find("SeedInput").GetComponent<TMPro.TMP_InputField>().text = seed;
            GameObject.Find("UseSeedToggle").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        }
        Program.RunFrame();
        Object.FindObjectOfType<SetupGame>().StartGame();
        Program.LoadScene(SceneManager.PendingScene);
        Program.RunFrame();
        return GameManager.Info.Manager;
    }

    /// <summary>Runs the player's frames, and the scenes they load, until done.</summary>
    internal static void RunUntil(Func<bool> done, int seconds = 10)
    {
        var deadline = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < deadline)
        {
            if (SceneManager.PendingScene != null) Program.LoadScene(SceneManager.PendingScene);
            Program.RunFrame();
            Thread.Sleep(5);
        }
        Assert.True(done(), "timed out");
    }

    [Fact]
    public void ANewGameHasTheBoardThePlayerCountGives()
    {
        // Two or three players leave 12 of the 49 board slots out.
        Assert.Equal(37, StartGame(3).GameState.GameTiles.Count);
    }

    [Fact]
    public void AnAiTurnActsThroughPhaseActions()
    {
        var manager = StartGame(3);
        Assert.IsType<PhaseActions>(manager.Actions);
        var first = manager.GameState.CurrentPlayer;
        RunUntil(() => manager.GameState.CurrentPlayer != first, 30);
        Assert.Single(first.OwnedTiles);
    }

    [Fact]
    public void AGameOfAiPlayersEndsWithAWinner()
    {
        var manager = StartGame(2);
        RunUntil(() => manager.GameOver && manager.GameState.History.Items.Last().Message.StartsWith("Game over."), 600);
        Assert.Contains(manager.WinningPlayer.Name + " has the most influence", manager.GameState.History.Items.Last().Message);
    }

    [Fact]
    public void SetPrestigeSetsTheCitysPrestige()
    {
        var manager = StartGame(2);
        new GameObject("Console").AddComponent<ConsoleProcessor>().Process("setprestige 5");
        Assert.Equal(5, manager.GameState.City.Prestige);
    }

    [Fact]
    public void ABoardActionTheRulesRefuseChangesNothing()
    {
        var manager = StartGame(Enumerable.Range(0, 2).ToDictionary(i => i, i => new PlayerDetails("Human " + i, "Knight")));
        var player = manager.GameState.CurrentPlayer;
        // The rules price no fort, so placing one fails, and the tile's defence stays as it was.
        var tile = manager.GameState.GameTiles[0];
        Assert.Throws<ArgumentOutOfRangeException>(() => manager.Actions.BuildBuilding(tile, player, null, BuildingSlot.Building, 0, BuildingType.Fort));
        Assert.Equal(0, tile.GetDefensiveness().Score);
        // With no workers left, farming is refused.
        player.UseWorkers(player.GetAmount(ResourceType.Workers));
        Assert.Equal(PhaseActionResult.Warning, ((PhaseActions)manager.Actions).FarmResource((Tile)tile, player).Result);
    }

    [Fact]
    public void AConsoleCommandThatFailsLeavesTheGameRunning()
    {
        GameManager.Info = null;
        Program.LoadScene("maingame");
        Program.RunFrame();
        // With no game loaded, history throws inside the console's frame.
        foreach (var line in new[] { "BackQuote", "Return", "type ConsoleInput history", "Return" })
        {
            Program.Handle(line);
            Program.RunFrame();
            Input.EndFrame();
        }
        Assert.True(System.Threading.Tasks.Task.Run(() => Debug.Log("still running")).Wait(5000));
    }
}
