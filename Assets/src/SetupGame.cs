/*
 * Holds the details of up to five players for the setup screen and turns them into a GameInfo when
 * the game starts. Start fills slots 0 to 4 from settings.json or from defaults and sets the
 * player-count slider. UI controls then edit whichever slot selectedPlayer points to, while
 * UpdateDetails instead copies players from a saved game and locks those controls. StartGame trims
 * unused slots for a new game, picks the seed, builds the GameInfo and loads the main scene.
 */
using Assets.SetupScene;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TransportTypes;
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SetupGame : MonoBehaviour {
    /// <summary>
    /// Slot that every edit method writes to; ChangePlayerCount keeps it below NumberOfPlayers.
    /// </summary>
    private int selectedPlayer = 0;
    /// <summary>
    /// Keyed by slot 0 to 4; Start adds all five, and StartGame removes unused ones for a new game.
    /// </summary>
    private readonly Dictionary<int, PlayerDetails> playerDetails = new Dictionary<int, PlayerDetails>();
    /// <summary>
    /// Human names put aside while a slot uses AI, so AiPlayerNameOverride can restore them.
    /// </summary>
    private readonly Dictionary<int, string> _oldNames = new Dictionary<int, string>();

    private Slider PlayerCountSlider;
    /// <summary>
    /// Static, so the chosen seed can still be read after the scene changes; it starts random and
    /// StartGame replaces it.
    /// </summary>
    public static int seed = new System.Random().Next();
    /// <summary>
    /// Read in Start: when true the count slider is fixed at 1.
    /// </summary>
    public static bool SinglePlayer = false;
    public int SelectedPlayer => selectedPlayer;
    public int NumberOfPlayers 
    { 
        get 
        {
            // Reads 0 until Start has found the slider; the slider's float value is truncated
            // toward zero.
            return (int)(PlayerCountSlider?.value ?? 0);
        } 
    }

    private TMPro.TextMeshProUGUI loadGameName;
    /// <summary>
    /// Null for a new game; set by UpdateDetails once a saved game is chosen.
    /// </summary>
    private GameManagerStruct? _loadedGame;

    // Use this for initialization
    void Start() {
        var loaded = GetDetails();

        // A saved entry is used only when the file has that key; a file with keys 0 and 1 gives
        // those two plus default slots 2 to 4.
        playerDetails.Add(0, loaded != null && loaded.ContainsKey(0) ? loaded[0] : new PlayerDetails("Player 1", "Knight") { Colour = new ColourStruct() { r = 0.557f, g = 0.921f, b = 1, a = 1 } });
        playerDetails.Add(1, loaded != null && loaded.ContainsKey(1) ? loaded[1] : new PlayerDetails("Player 2", "Knight") { Colour = new ColourStruct() { r = 0.863f, g = 0.166f, b = 0.384f, a = 1 } });
        playerDetails.Add(2, loaded != null && loaded.ContainsKey(2) ? loaded[2] : new PlayerDetails("Player 3", "Knight") { Colour = new ColourStruct() { r = 0.927f, g = 0.434f, b = 0.111f, a = 1 } });
        playerDetails.Add(3, loaded != null && loaded.ContainsKey(3) ? loaded[3] : new PlayerDetails("Player 4", "Knight") { Colour = new ColourStruct() { r = 1f, g = 1f, b = .389f, a = 1 } });
        playerDetails.Add(4, loaded != null && loaded.ContainsKey(4) ? loaded[4] : new PlayerDetails("Player 5", "Knight") { Colour = new ColourStruct() { r = 1, g = 0, b = 1, a = 1 } });

        PlayerCountSlider = GameObject.Find("PlayerCountSlider").GetComponent<Slider>();
        // A single-player game has one player; otherwise the count comes from the file, or is 2.
        if (SinglePlayer)
        {
            PlayerCountSlider.value = 1;
        }
        else if (loaded != null)
        {
            PlayerCountSlider.value = loaded.Count;
        }
        else
        {
            PlayerCountSlider.value = 2;
        }

        // Pulls the selection back inside the new count; with a count of 1 and slot 3 selected,
        // selectedPlayer becomes 0.
        ChangePlayerCount();

        loadGameName = GameObject.Find("LoadedGameName").GetComponent<TMPro.TextMeshProUGUI>();
        loadGameName.text = "";
    }

    Dictionary<int, PlayerDetails> GetDetails()
    {
        try
        {
            // The file is looked up next to the assembly that defines GameInfo, not in the working
            // directory.
            var path = Path.GetDirectoryName(typeof(GameInfo).Assembly.Location);
            var fileLocation = Path.Combine(path, "settings.json");
            if (!File.Exists(fileLocation))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<Dictionary<int, PlayerDetails>>(File.ReadAllText(fileLocation));
        }
        catch (Exception)
        {

        }

        // Any read or parse error is swallowed, so a broken file acts like a missing one and Start
        // uses the defaults.
        return null;
    }

    public void ChangePlayerCount() {
        // Only shrinking moves the selection; with 2 players and slot 3 selected it becomes 1, and
        // a larger count leaves it as is.
        if (NumberOfPlayers <= selectedPlayer)
        {
            selectedPlayer = NumberOfPlayers - 1;
        }
    }

    public PlayerDetails GetCurrentDetails()
    {
        return playerDetails[selectedPlayer];
    }

    public void UpdatePlayer(int player)
    {
        selectedPlayer = player;
    }

    /// <summary>
    /// Copies a saved game's players into slots 0 to n-1, leaving higher slots as they were;
    /// players past the fifth are not copied.
    /// </summary>
    public void UpdateDetails(string name, GameManagerStruct struc)
    {
        // Once this is set, StartGame builds from the saved struct rather than from playerDetails.
        _loadedGame = struc;

        if (name != null)
        {
            loadGameName.text = name;
        }

        //just update the player list with what was in the saved game
        for (int i = 0; i < 5; i++)
        {
            if (struc.GameState.Players.Count > i)
            {
                playerDetails[i].Class = struc.GameState.Players[i].Class;
                playerDetails[i].Name = struc.GameState.Players[i].Name;
                playerDetails[i].Colour = struc.GameState.Players[i].Colour;
                playerDetails[i].UseAi = struc.GameState.Players[i].useAi;
            }
        }

        FindObjectOfType<CanvasScript>().UpdateControls(struc.GameState.Players.Count);
        FindObjectOfType<CanvasScript>().UpdateControls2();
        // Locking the slider keeps NumberOfPlayers at the saved count for the rest of setup.
        PlayerCountSlider.interactable = false;

        var disableList = new List<string>
        {
            "leftPlayer1",
            "redSlider",
            "greenSlider",
            "blueSlider",
            "rightPlayer1",
            "AiToggle",
        };

        // GameObject.Find returns only active objects, so a name already hidden comes back null
        // and is skipped.
        disableList.ForEach(x => {
            var comp = GameObject.Find(x);
            if (comp != null)
            {
                comp.SetActive(false);
            }
        });
        // The name field stays visible but can no longer be edited.
        GameObject.Find("NamePlayer1").GetComponent<TMPro.TMP_InputField>().readOnly = true;
    }


    public void SetAi(bool value)
    {
        playerDetails[selectedPlayer].UseAi = value;
    }

    public void ChangePlayerClass(string text)
    {
        playerDetails[selectedPlayer].Class = text;
    }

    public void ChangePlayerName(string text)
    {
        playerDetails[selectedPlayer].Name = text;
    }

    /// <summary>
    /// Turning AI on keeps the current name and applies the given AI name; turning it off restores
    /// the kept name, or keeps the current one if none was kept. E.g. "Player 2" with AI on and
    /// text "Bot" gives "Bot"; AI off then gives "Player 2" again.
    /// </summary>
    public string AiPlayerNameOverride(string text, bool aivalue)
    {
        if (aivalue)
        {
            if (!_oldNames.ContainsKey(selectedPlayer))
            {
                _oldNames.Add(selectedPlayer, playerDetails[selectedPlayer].Name);
            }
            else
            {
                _oldNames[selectedPlayer] = playerDetails[selectedPlayer].Name;
            }
        }

        ChangePlayerName(aivalue ? text : _oldNames.ContainsKey(selectedPlayer) ? _oldNames[selectedPlayer] : playerDetails[selectedPlayer].Name);

        return playerDetails[selectedPlayer].Name;
    }

    public void ChangePlayerColour(Color colour)
    {
        playerDetails[selectedPlayer].Colour = colour.ToColourStruct();
    }

    public bool HasTrait(TraitType traitType)
    {
        return playerDetails[selectedPlayer].HasTrait(traitType);
    }

    public void AddTrait(TraitType traitType)
    {
        // Unlike the other editors, this creates an entry with empty name and class when the
        // selected slot has none.
        if (!playerDetails.ContainsKey(selectedPlayer))
        {
            playerDetails.Add(selectedPlayer, new PlayerDetails("", ""));
        }

        playerDetails[selectedPlayer].AddTrait(traitType);
    }

    public void RemoveTrait(TraitType traitType)
    {
        // A missing slot is ignored rather than created.
        if (!playerDetails.ContainsKey(selectedPlayer))
        {
            return;
        }

        playerDetails[selectedPlayer].RemoveTrait(traitType);
    }

    /// <summary>
    /// When overrideSeed is set, seedToOverride replaces the seed StartGame picks, including one
    /// typed into the seed field.
    /// </summary>
    public bool overrideSeed = false;
    public int seedToOverride = 0;

    public void StartGame() {
        // Only a new game drops slots at or above the player count; with 3 players, slots 3 and 4
        // go and slots 0 to 2 reach GameInfoFactory.
        if (_loadedGame == null)
        {
            for (var i = 0; i < 5; i++)
            {
                if (i >= NumberOfPlayers)
                {
                    playerDetails.Remove(i);
                }
            }
        }

        // TryParse gives false and 0 for empty or non-numeric text.
        var isValid = int.TryParse(GameObject.Find("SeedInput").GetComponent<TMPro.TMP_InputField>().text, out int setSeed); // we needed to stop the seeding from changing unless you actually wanted that.
        // & binds tighter than ?:, so the typed seed is used only when the toggle is on and the
        // text parsed; otherwise a fresh random seed is drawn.
        seed = GameObject.Find("UseSeedToggle").GetComponent<Toggle>().isOn & isValid ? setSeed : new System.Random().Next();

        // This id names a new game's logs; a loaded game reuses its saved GameId instead.
        System.Guid guid = System.Guid.NewGuid();

        var seedFinal = overrideSeed ? seedToOverride : seed;

        // Log entries go through a helper built from the connection string of the scene's
        // AzureTableObject.
        var helper = new AzureLogHelper(FindObjectOfType<AzureTableObject>().ConnectionString, 10);

        var gameInfo = _loadedGame == null
            ? new GameInfoFactory().Create(guid,
            new GameLogger(new BasicFileHandler(),
            "GameLogs", helper, guid.ToString()),
            playerDetails, seedFinal, false)
            : new GameInfoFactory().Create(
            new GameLogger(new BasicFileHandler(),
            "GameLogs", helper, _loadedGame.Value.GameId), _loadedGame.Value);

        // GameManager.Info is static, so the built game outlives the scene load below; SetupGame
        // runs only after it is set.
        GameManager.Info = gameInfo;
        GameManager.SetupGame();

        CameraControls.ResetCameras();
        SceneManager.LoadScene("maingame");
    }

    public void Back()
    {
        SceneManager.LoadScene("multiplayer");
    }
}
