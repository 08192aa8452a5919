/*
 * Drives a save/load modal in three scenes: it saves the running game as JSON to a local ".sav"
 * file and, when connected, to Azure storage; lists saved games; and loads one back into the game
 * or hands it to the lobby or setup screen. Every public method first calls FindAzureTableObject,
 * which finds the AzureTableObject once and then runs InitMap to bind the scene's controls and
 * buttons. PopulateList fills _gameNames. That dictionary then drives the Load button's enabled
 * state and decides which save Load opens. A load in the main game replaces GameManager.Info, sets
 * the game up again and reloads the "maingame" scene.
 */
using Assets.GameBase;
using Assets.SetupScene;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using TransportTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SaveLoadManager : MonoBehaviour
{
    /// <summary>
    /// Each key is either a bare save name (Item1) or its display string, such as "(Local)alpha".
    /// Tuple use: Item2 is the local path or the blob name given to ReadInfo, Item3 orders the
    /// candidates, and Item4 is true for local saves.
    /// </summary>
    private Dictionary<string, List<(string, string, DateTime, bool)>> _gameNames =
        new Dictionary<string, List<(string, string, DateTime, bool)>>();
    /// <summary>
    /// Row prefab, loaded once in InitMap and cloned once per listed game.
    /// </summary>
    private UnityEngine.Object RowItem;
    private GameManager GameManager;
    private AzureTableObject AzureTable;

    /// <summary>
    /// The panel map for the active scene, assigned in InitMap; every method reads its controls
    /// from here.
    /// </summary>
    private SettingsUiMap.SaveLoadGamePanelMap Controls;

    // Use this for initialization
    void Start()
    {
        FindAzureTableObject();
    }

    private void InitMap()
    {
        if (RowItem == null)
        {
            RowItem = Resources.Load("Prefabs/SaveLoadEntry");
        }
        // When FileName is already set, the controls count as bound and the method returns here.
        // Button handlers are then not wired again on each later call.
        if (Controls?.FileName != null)
        {
            return;
        }
        switch (SceneManager.GetActiveScene().name)
        {
            // Only the main game wires both buttons, and its Load runs the in-game path that
            // rebuilds GameManager.
            case "maingame":
                if (GameManager == null)
                {
                    GameManager = FindObjectOfType<GameManager>();
                }
                Controls = GameManager.UiMap.SaveLoadMap;

                // Clearing the listeners first leaves exactly one handler, even if this branch
                // runs more than once.
                Controls.Load.GetComponent<Button>().onClick.RemoveAllListeners();
                Controls.Load.GetComponent<Button>().onClick.AddListener(async () =>
                {
                    await Load(networked: false, inGame: true);
                    Controls.Modal.SetActive(false);
                });

                Controls.Save.GetComponent<Button>().onClick.RemoveAllListeners();
                Controls.Save.GetComponent<Button>().onClick.AddListener(async () =>
                {
                    await Save();
                    Controls.Modal.SetActive(false);
                });
                break;

            // The multiplayer scene wires only Load, and the loaded save goes to LobbyRoomLogic.
            case "multiplayer":
                //networking map
                Controls = SettingsUiMap.Instance.LoadGamePanel;

                Controls.Load.GetComponent<Button>().onClick.RemoveAllListeners();
                Controls.Load.GetComponent<Button>().onClick.AddListener(async () =>
                {
                    await Load(networked: true, inGame: false);
                    Controls.Modal.SetActive(false);
                });
                break;

            // The setup scene builds its own map and starts with the modal hidden. After a load,
            // the name and the state go to SetupGame.UpdateDetails.
            case "setup2":
                Controls = new SettingsUiMap.SaveLoadGamePanelMap("LoadModal", false);
                Controls.Load.GetComponent<Button>().onClick.RemoveAllListeners();
                Controls.Load.GetComponent<Button>().onClick.AddListener(async () =>
                {
                    var lobbyUpdate = await Load(networked: false, inGame: false);
                    FindObjectOfType<SetupGame>().UpdateDetails(lobbyUpdate.Item1, lobbyUpdate.Item2);
                    Controls.Modal.SetActive(false);
                    return;
                });
                Controls.Modal.SetActive(false);
                break;

        }
        // Cancel only hides the modal, in every scene.
        Controls.Cancel.GetComponent<Button>().onClick.AddListener(() =>
        {
            Controls.Modal.SetActive(false);
        });
    }

    private void FindAzureTableObject()
    {
        if (AzureTable == null)
        {
            AzureTable = FindObjectOfType<AzureTableObject>();
        }
        InitMap();
    }

    /// <summary>
    /// Builds a snapshot of GameManager through GameManagerFactory and serializes it as indented
    /// JSON. With inMemory true, only the string is returned. Otherwise an input of "turn5" writes
    /// GetSaveFolder(user) + "turn5.sav", and the same JSON is uploaded under that name when the
    /// account is connected.
    /// </summary>
    public async Task<string> Save(bool inMemory = false)
    {
        FindAzureTableObject();
        var result = new GameManagerFactory().Build(GameManager);

        var jsonSaveObject = JsonConvert.SerializeObject(result, Formatting.Indented);
        if (!inMemory)
        {
            var saveName = Controls.FileName.GetComponent<TMP_InputField>().text;
            System.IO.File.WriteAllText(GameConfiguration.GetSaveFolder(Account.UserName) + saveName + ".sav", jsonSaveObject);

            if (Account.IsConnected)
            {
                await AzureTable.AzureSource.WriteInfo(jsonSaveObject, Account.UserName, Controls.FileName.GetComponent<TMP_InputField>().text);
            }
        }
        return jsonSaveObject;
    }

    public async void PopulateList()
    {
        FindAzureTableObject();
        // The old rows and keys are cleared only after this fetch completes, so the previous list
        // stays visible while it runs.
        var gameFiles = await AzureTable.AzureSource.GetGames(Account.UserName);

        _gameNames.Clear();
        foreach (Transform child in Controls.GameList.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        foreach (var file in gameFiles)
        {
            var rowItem = Instantiate(RowItem, Controls.GameList.transform) as GameObject;
            if (rowItem != null)
            {
                var rectTransform = Controls.GameList.GetComponent<RectTransform>();
                // The height is read before this row is counted, so each row adds exactly its own
                // height to the list's running total.
                var totalHeight = rectTransform.GetHeight();


                // A local save named "alpha" shows as "(Local)alpha" and a network save as
                // "(Network)alpha".
                var display = $"({(file.Item4 ? "Local" : "Network")}){file.Item1}";
                rowItem.GetComponentInChildren<TextMeshProUGUI>().text = display;

                // A bare-name key gathers every entry with that name, so it can hold several
                // saves; Load then has to pick one of them.
                var key = file.Item1;
                if (!_gameNames.ContainsKey(key))
                {
                    _gameNames.Add(key, new List<(string, string, DateTime, bool)>(4));
                }
                _gameNames[key].Add(file);
                // The same display string comes twice for a local save of one name in both the
                // user's and the common folder; both go under it.
                if (!_gameNames.ContainsKey(display))
                {
                    _gameNames.Add(display, new List<(string, string, DateTime, bool)>(1));
                }
                _gameNames[display].Add(file);

                // Each lambda captures the display string from its own iteration, so every row
                // fills in its own name.
                rowItem.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // Clicking a row fills the input with the display string.
                    PopulateInput(display);
                });

                // The list container grows by one row height so the scroll content covers every
                // row.
                rectTransform.SetHeight(totalHeight + rowItem.GetComponent<RectTransform>().GetHeight());
            }


        }

    }

    private void PopulateInput(string name)
    {
        FindAzureTableObject();
        Controls.FileName.GetComponent<TMP_InputField>().text = name;
    }

    /// <summary>
    /// Switches the modal to load mode, empties the name field and disables Load. Load is enabled
    /// again only while the text exactly equals a key of _gameNames, which is either a bare name or
    /// a display string. The list is then fetched again.
    /// </summary>
    public void InitializeLoad()
    {
        FindAzureTableObject();
        Controls.Title.GetComponent<TextMeshProUGUI>().text = "Load Game";
        Controls.Save?.SetActive(false);
        Controls.Load?.SetActive(true);
        if (Controls.FileName != null)
        {
            Controls.FileName.GetComponent<TMP_InputField>().text = "";
        }

        if (Controls.Load != null && Controls.FileName != null)
        {
            Controls.Load.GetComponent<Button>().interactable = false;
        }

        Controls.FileName?.GetComponent<TMP_InputField>().onValueChanged.AddListener(x =>
        {
            Controls.Load.GetComponent<Button>().interactable = _gameNames.ContainsKey(x);
        });
        PopulateList();
    }

    /// <summary>
    /// Switches the modal to save mode and removes the validator that load mode attached to the
    /// name field.
    /// </summary>
    public void InitializeSave()
    {
        FindAzureTableObject();

        Controls.Title.GetComponent<TextMeshProUGUI>().text = "Save Game";
        Controls.Save?.SetActive(true);
        Controls.Load?.SetActive(false);
        Controls.FileName?.GetComponent<TMP_InputField>().onValueChanged.RemoveAllListeners();
        PopulateList();
    }

    /// <summary>
    /// Resolves the name field's text through _gameNames and returns that text with the loaded
    /// state. A name that is not a key leaves loadGameStruct null.
    /// </summary>
    public async Task<(string, GameManagerStruct)> Load(bool networked, bool inGame)
    {
        FindAzureTableObject();
        string fileName = Controls.FileName.GetComponent<TMP_InputField>().text;
        GameManagerStruct? loadGameStruct = null;
        if (_gameNames.ContainsKey(fileName))
        {
            var overloadedNames = _gameNames[fileName];
            // A single local match is read as a local file path from Item2.
            if (overloadedNames.Count == 1 && overloadedNames[0].Item4)
            {
                loadGameStruct = JsonConvert.DeserializeObject<GameManagerStruct>(System.IO.File.ReadAllText(overloadedNames[0].Item2));

            }
            else if (overloadedNames.Count > 0)
            {
                // A network save, or several saves under one bare name: the one with the earliest
                // Item3 is taken, skipping network saves when offline; First throws if none qualify.
                var firstSave = overloadedNames.OrderBy(x =>
                {
                    return x.Item3;
                }).First(x => Account.IsConnected || x.Item4);

                // Example: the key "alpha" holds an earlier network save and a later local save.
                // Connected, the network save is taken; offline, the local one. A local save is
                // read from the path in Item2; a network save is fetched with ReadInfo(user,
                // Item2).
                if (firstSave.Item4) //if local
                {
                    loadGameStruct = JsonConvert.DeserializeObject<GameManagerStruct>(System.IO.File.ReadAllText(firstSave.Item2));
                }
                else
                {
                    var blobStr = await AzureTable.AzureSource.ReadInfo(Account.UserName, firstSave.Item2);

                    loadGameStruct = JsonConvert.DeserializeObject<GameManagerStruct>(blobStr);

                }
            }

        }

        // These two flags are independent. The lobby hand-off and the in-game rebuild each run
        // only when their flag is set.
        if (loadGameStruct != null)
        {
            if (networked)
            {
                var lobbyLogic = FindObjectOfType<LobbyRoomLogic>();
                lobbyLogic.InitNetworkedSave(fileName, loadGameStruct.Value);
            }
            if (inGame)
            {
                // A new logger is created, tied to the loaded GameId and writing under "GameLogs"
                // and to Azure through the table's connection string.
                var gameLogger = new GameLogger(new BasicFileHandler(), "GameLogs",
                    new AzureLogHelper(AzureTable.ConnectionString, 10), loadGameStruct.Value.GameId);
                var tempInfo = new GameInfoFactory().Create(gameLogger, loadGameStruct.Value);
                GameManager.Info = tempInfo;

                // Info must be assigned before SetupGame. SuspendUpdate then runs before the scene
                // reload.
                GameManager.SetupGame();

                GameManager.SuspendUpdate();
                SceneManager.LoadScene("maingame");
            }
        }

        return (fileName, loadGameStruct.Value);
    }

    /// <summary>
    /// Takes the checkpoint JSON as a string, such as the string Save returns, and rebuilds the
    /// game the same way as the in-game path of the other Load.
    /// </summary>
    public void Load(string checkpoint, RulesLibrary.Contracts.INetworkController networker = null)
    {
        FindAzureTableObject();
        var loadGameStruct = JsonConvert.DeserializeObject<GameManagerStruct>(checkpoint);

        var gameLogger = new GameLogger(new BasicFileHandler(), "GameLogs",
            new AzureLogHelper(AzureTable.ConnectionString, 10), loadGameStruct.GameId);
        var tempInfo = new GameInfoFactory().Create(gameLogger, loadGameStruct);
        GameManager.Info = tempInfo;
        if (networker != null)
        {
            // A controller passed in here replaces whatever controller Info received from Create.
            GameManager.Info.NetworkController = networker;
        }

        GameManager.SetupGame();
        GameManager.SuspendUpdate();
        SceneManager.LoadScene("maingame");
    }
}
