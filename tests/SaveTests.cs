using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.GameBase;
using Assets.SetupScene;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using Newtonsoft.Json;
using TMPro;
using TransportTypes;
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static GameTests;
using Object = UnityEngine.Object;

/// <summary>
/// Saves, cloud saves and storage logs, against the storage server (azurite) that .ci/run starts
/// at UseDevelopmentStorage=true; a cloud save's user logs in on the game server stand-in.
/// </summary>
[Collection("server")]
public class SaveTests
{
    static readonly CloudStorageAccount Storage = CloudStorageAccount.Parse("UseDevelopmentStorage=true");

    /// <summary>
    /// A table's rows in one partition, none while the table is not made yet (and below, a blob's
    /// text); off the main thread, whose awaits wait for the next frame.
    /// </summary>
    static System.Collections.Generic.IList<T> Query<T>(string table, string partition) where T : ITableEntity, new() =>
        Task.Run(async () =>
        {
            var reference = Storage.CreateCloudTableClient().GetTableReference(table);
            return await reference.ExistsAsync()
                ? await reference.ExecuteQueryAsync(new TableQuery<T>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, partition)))
                : new System.Collections.Generic.List<T>();
        }).Result;

    static string Blob(string container, string name) =>
        Task.Run(() => Storage.CreateCloudBlobClient().GetContainerReference(container).GetBlockBlobReference(name).DownloadTextAsync()).Result;

    /// <summary>
    /// Two AI players start a game from the setup scene and play until the game's first turn is
    /// over (or, with no turns, only its first frame); then the setup scene is back.
    /// </summary>
    static void PlayInSetupScene(int turns)
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "SaveTests_" + Guid.NewGuid().ToString("N")));
        GameTests.StartGame(Enumerable.Range(0, 2).ToDictionary(i => i, i => new PlayerDetails("Saver " + i, "Knight") { UseAi = true }));
        RunUntil(() => GameManager.Info.Manager.GameState.Iteration >= turns, 300);
        Program.LoadScene("setup2");
        Program.RunFrame();
    }

    /// <summary>
    /// Saves the game under the name through the load dialog's SaveLoadManager, as the board's save
    /// button does; gives back the saved text.
    /// </summary>
    static string Save(string name)
    {
        GameObject.Find("LoadButton").GetComponent<Button>().onClick.Invoke();
        GameObject.Find("LoadInput").GetComponent<TMP_InputField>().text = name;
        var saved = Object.FindObjectOfType<SaveLoadManager>().Save();
        RunUntil(() => saved.IsCompleted, 60);
        return saved.Result;
    }

    /// <summary>
    /// As the user does in the setup scene: opens the load dialog, picks the save by the name, loads
    /// it and starts it; the board scene's first frame runs (with the players held, unless told
    /// not to), and the game comes back in the saved form.
    /// </summary>
    static string LoadAndStart(string name, bool hold = true)
    {
        GameObject.Find("LoadButton").GetComponent<Button>().onClick.Invoke();
        RunUntil(() => GameObject.Find("LoadGameListContent").GetComponentsInChildren<TextMeshProUGUI>().Any(x => x.text.EndsWith(name)), 60);
        GameObject.Find("LoadInput").GetComponent<TMP_InputField>().text = name;
        var load = GameObject.Find("LoadGameButton").GetComponent<Button>();
        Assert.True(load.interactable);
        load.onClick.Invoke();
        RunUntil(() => GameObject.Find("LoadModal") == null, 60);
        Object.FindObjectOfType<SetupGame>().StartGame();
        Program.LoadScene(SceneManager.PendingScene);
        if (hold) Object.FindObjectOfType<GameManager>().SuspendUpdate();
        Program.RunFrame();
        return JsonConvert.SerializeObject(new GameManagerFactory().Build(null), Formatting.Indented);
    }

    /// <summary>
    /// The saved game without the AI players' plans, which a load makes again for the phase.
    /// </summary>
    static string WithoutAiPlans(string saved)
    {
        var game = JsonConvert.DeserializeObject<GameManagerStruct>(saved);
        var state = game.GameState;
        state.Players = state.Players.Select(x => { x.greedyAI = default; return x; }).ToList();
        state.RuleStateManager.PlayerCache = state.RuleStateManager.PlayerCache.ToDictionary(x => x.Key, x => { var player = x.Value; player.greedyAI = default; return player; });
        game.GameState = state;
        return JsonConvert.SerializeObject(game, Formatting.Indented);
    }

    [Fact]
    public void ASavedGameLoadsWithEveryResourceAndTheTurn()
    {
        PlayInSetupScene(1);
        // A tile farmed in this turn is still farmed when the game is loaded,
        var state = GameManager.Info.Manager.GameState;
        Assert.True(GameManager.Info.Manager.Rules.FarmResource(state.CurrentPlayer.OwnedTiles[0], state.CurrentPlayer, false, state, out _));
        // and a work completed in this turn is completed once, not once per player.
        state.RuleStateManager.CompleteWork(PublicWorkType.Cathedral);
        var saved = Save("roundtrip");

        // The first turn's production hands out resources past the first saves' thirteen.
        Assert.All(JsonConvert.DeserializeObject<GameManagerStruct>(saved).GameState.Players, x => Assert.True(x.Resources[ResourceType.Wool] > 0));
        Assert.Equal(WithoutAiPlans(saved), WithoutAiPlans(LoadAndStart("roundtrip")));
        Assert.Equal(1, GameManager.Info.Manager.GameState.Iteration);
    }

    [Fact]
    public void ACloudSaveWritesItsRowAndBlobAndLoadsBack()
    {
        var user = LobbyTests.Unique("saver");
        LobbyTests.LogIn(user);
        PlayInSetupScene(0);
        try
        {
            var saved = Save("cloud");
            // A local save of the same name made before logging in is listed too.
            File.WriteAllText(GameConfiguration.GetCommonSaveFolder() + "cloud.sav", saved);
            var row = Query<RulesEngine.Azure.AzureSource.GameEntity>("savegames", user).Single();
            Assert.Equal("cloud", row.RowKey);
            Assert.Equal(saved, Blob("savegames", row.GameInfo));
            Assert.Equal(WithoutAiPlans(saved), WithoutAiPlans(LoadAndStart("(Network)cloud")));
        }
        finally
        {
            Account.UserName = null;
        }
    }

    [Fact]
    public void TheLogRowsOfALoadedGameAreStored()
    {
        PlayInSetupScene(1);
        var id = GameManager.Info.Manager.GameId.ToString();
        RunUntil(() => Query<AzureLogEntity>("dalnolixlogs", id).Count(x => x.Message.StartsWith("Board of")) == 1, 60);
        // Each row keeps the level it was logged at.
        Assert.Equal(RulesLibrary.Contracts.LogLevel.Normal, Query<AzureLogEntity>("dalnolixlogs", id).Single(x => x.Message.StartsWith("Seed:")).Level);
        Save("logged");

        LoadAndStart("logged", hold: false);
        RunUntil(() => Query<AzureLogEntity>("dalnolixlogs", id).Count(x => x.Message.StartsWith("Board of")) == 2, 60);
    }

    [Fact]
    public void FeedbackGoesToItsTableOnceFilledIn()
    {
        Program.LoadScene("multiplayer");
        Program.RunFrame();
        var subject = "Saves " + Guid.NewGuid();
        LobbyTests.Type("type FeedbackInput A loaded game plays on.", "click SubmitFeedbackButton");
        Assert.Equal("Please fill in all the details", GameObject.Find("FeedbackForm").transform.Find("WarningRow/WarningText").GetComponent<TextMeshProUGUI>().text);

        LobbyTests.Type($"type SubjectInput {subject}", "click Suggestion", "click SubmitFeedbackButton");
        RunUntil(() => Query<Assets.CommonComponents.FeedbackEntity>("feedbackheroes", SystemInfo.deviceUniqueIdentifier).Any(x => x.Title == subject && x.State == "Suggestion"), 20);
    }

    [Fact]
    public void TheNetworkLogToggleTurnsTheLogRowsOffAndIsRemembered()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "SaveTests_" + Guid.NewGuid().ToString("N")));
        Program.LoadScene("multiplayer");
        Program.RunFrame();
        var logs = new AzureLogHelper("UseDevelopmentStorage=true", 1);
        var game = Guid.NewGuid().ToString();
        try
        {
            LobbyTests.Type("toggle EnableNetworkLogsToggle off");
            Assert.Equal(false.ToString(), GameConfiguration.ReadConfigLine("LogNetwork"));
            logs.LogLine(new AzureLogEntity { PartitionKey = game, RowKey = "off", Message = "off" });
        }
        finally
        {
            LobbyTests.Type("toggle EnableNetworkLogsToggle on");
        }
        logs.LogLine(new AzureLogEntity { PartitionKey = game, RowKey = "on", Message = "on" });
        RunUntil(() => Query<AzureLogEntity>("dalnolixlogs", game).Any(), 20);
        Assert.Equal("on", Query<AzureLogEntity>("dalnolixlogs", game).Single().RowKey);
    }
}
