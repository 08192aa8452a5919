using System;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.SetupScene;
using Newtonsoft.Json;
using RulesLibrary.Contracts;
using TransportTypes;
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
}
