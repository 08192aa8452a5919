/*
 * Checks small pieces of the game one at a time, each test building only what it needs. The pieces
 * are: user config kept under a fresh persistent-data folder, a log file written beside one that
 * already exists, a public work advanced in an in-memory game and then restored from its saved
 * form, and a drawn line fed its points out of order. TempFolder gives a test its own empty
 * directory, so files left from earlier runs can't change a result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.GameBase;
using RulesLibrary.Implementations.InGame.Players;
using TransportTypes.GameTypes;
using UnityEngine;
using Xunit;

public class AssetsTests
{
    /// <summary>
    /// A new GUID in the name makes every call a separate, empty directory.
    /// </summary>
    static string TempFolder()
    {
        var path = Path.Combine(Path.GetTempPath(), "AssetsTests_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    [Fact]
    public void UserPinAndSaveFoldersAreKeptInConfig()
    {
        // The persistent data path is set before any config call, so the name and pin read back
        // are only the ones this test writes.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", TempFolder());

        GameConfiguration.WriteUserName("alice", "1234");
        Assert.Equal(("alice", "1234"), GameConfiguration.GetUserNameAndPin());
        // A null pin comes back as an empty string, not null.
        GameConfiguration.WriteUserName("bob", null);
        Assert.Equal(("bob", ""), GameConfiguration.GetUserNameAndPin());

        var folders = GameConfiguration.GetAllSaveFolders("bob");
        // The order is checked too: the user's own folder first, then the common one.
        Assert.Equal(new[] { GameConfiguration.GetSaveFolder("bob"), GameConfiguration.GetCommonSaveFolder() }, folders);
        Assert.All(folders, f => Assert.True(Directory.Exists(f)));
    }

    [Fact]
    public void EverySetupClassNameLeadsBackToItsClass()
    {
        var names = PlayerClassHelper.GetNames();
        // The count is checked first, then the round trip: the name at each position must map back
        // to the enum value at that position.
        Assert.Equal(Enum.GetValues(typeof(PlayerClass)).Length, names.Count);
        Assert.Equal(Enum.GetValues(typeof(PlayerClass)).Cast<PlayerClass>(), names.Select(PlayerClassHelper.GetEnumByName));
    }

    [Fact]
    public void GameLogGoesIntoItsFolderAfterTheLogsThere()
    {
        var folder = TempFolder();
        // GameLog_1.txt already exists, so the logger is expected to pick the next number,
        // GameLog_2.txt.
        File.WriteAllText(Path.Combine(folder, "GameLog_1.txt"), "");
        var logger = new GameLogger(new BasicFileHandler(), folder, null, "game");
        logger.LogLine("bought tile T1");
        logger.Close();

        var lines = File.ReadAllLines(Path.Combine(folder, "GameLog_2.txt"));
        Assert.Equal("Game Log", lines[0]);
        // lines[0] is the header and lines[1] is not checked; the logged line carries a bracketed
        // prefix, so only its ending is compared.
        Assert.EndsWith("] bought tile T1", lines[2]);
    }

    [Fact]
    public void SavedPublicWorkProgressIsRestored()
    {
        var (state, rules, _) = RulesTests.NewGame();
        var work = state.PublicWorks[PublicWorkType.Cathedral];
        work.Advance(state.City, state.Players[0]);
        work.Advance(state.City, state.Players[1]);
        // Build gives the saved form. AdjustFromSave applies it to a freshly reset Cathedral, so
        // any progress on the loaded work can only come from the save.
        var saved = new PublicWorkFactory().Build(work);

        var loaded = new PublicWorkFactory().AdjustFromSave(rules.ResetPublicWorks()[PublicWorkType.Cathedral], saved, state);
        Assert.Equal(work.Foundation.StagesCompleted, loaded.Foundation.StagesCompleted);
        Assert.Equal(work.MainPhase.StagesCompleted, loaded.MainPhase.StagesCompleted);
        Assert.Equal(work.StageTracker, loaded.StageTracker);
    }

    [Fact]
    public void DrawingPointsThatArriveEarlyWaitForTheirTurn()
    {
        var line = new LineData(Guid.NewGuid(), new GameObject().AddComponent<LineRenderer>(), DateTime.Now);
        // These points belong at index 2, but indices 0 and 1 have not arrived yet, so nothing is
        // added.
        line.AddPoints(2, new List<Vector3> { new Vector3(2, 0, 0), new Vector3(3, 0, 0) });
        Assert.Equal(0, line.Count());
        // Once indices 0 and 1 arrive, the held points follow them: four in all, ending at x = 3.
        line.AddPoints(0, new List<Vector3> { new Vector3(0, 0, 0), new Vector3(1, 0, 0) });
        Assert.Equal(4, line.Count());
        Assert.Equal(new Vector3(3, 0, 0), line.Last());
    }
}
