/*
 * Drives the lobby room panel, where room members chat and then start a networked game. The hub
 * callbacks (TextToUpdate, ServerUpdate, UserJoined and both TriggerSetup overloads) only write
 * pending fields while holding the static AutoResetEvent. Update takes the same event and turns
 * those fields into chat lines, member-list changes or a game setup. The host reaches SetupGame
 * through StartGame, which first sends either new player details with a seed and game id, or a
 * serialized save, to the hub. _accounts mirrors the member rows, and while a save is loaded it
 * decides through CanStart whether the start button is enabled. Init must run first, because every
 * other method reads Room.
 */
using Assets.SetupScene;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using RulesLibrary.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TMPro;
using TransportTypes;
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Object = UnityEngine.Object;
using Random = System.Random;
using Toggle = UnityEngine.UI.Toggle;

public class LobbyRoomLogic : MonoBehaviour
{
    #region Props
    /// <summary>
    /// Set only by Init; supplies the room name, key, password and member list used everywhere
    /// below.
    /// </summary>
    private RoomDetails Room;
    private Guid? SetupGuid;
    private int SetupSeed;
    private Guid? SetupKey;
    private Dictionary<int, PlayerDetails> SetupDetails;
    /// <summary>
    /// Kept as an int so Interlocked can work on it; 1 means a new-game setup is waiting for
    /// Update.
    /// </summary>
    private int _startSetup = 0;
    public bool StartSetup
    {
        // Comparing with 1 and writing 1 leaves the value unchanged, so this is an atomic read
        // that is true only when the value is 1.
        get { return Interlocked.CompareExchange(ref _startSetup, 1, 1) == 1; }
        // Each branch writes only when the value is the opposite one, so after either call the
        // field holds the requested state.
        set { if (value) Interlocked.CompareExchange(ref _startSetup, 1, 0); else Interlocked.CompareExchange(ref _startSetup, 0, 1); }
    }
    /// <summary>
    /// Together with StartSaveSetup, this is the saved-game counterpart of SetupDetails and
    /// StartSetup, filled by the second TriggerSetup overload.
    /// </summary>
    private GameManagerStruct? NetworkSaveDetails;
    private bool StartSaveSetup;

    /// <summary>
    /// These static fields form a single pending-message slot, so a second callback that arrives
    /// before the next Update overwrites the first one.
    /// </summary>
    private static bool UpdateText = false;
    private static bool IsServer = false;
    private static bool Joining = false;
    private static bool HandleJoin = false;
    private static string Message = string.Empty;
    private static string MessageUser = string.Empty;
    private static string Group = string.Empty;
    private static DateTime Time = DateTime.MinValue;
    /// <summary>
    /// Holds one name per member row added by AddUser; a duplicate name appears twice and
    /// RemoveUser removes one occurrence.
    /// </summary>
    private List<string> _accounts = new List<string>();

    /// <summary>
    /// Starts signaled, so the first WaitOne passes. It serves as a lock: WaitOne takes the signal
    /// and Set hands it back to the next waiter.
    /// </summary>
    private static AutoResetEvent _stateLock = new AutoResetEvent(true);

    /// <summary>
    /// The save picked through InitNetworkedSave; while it is null, StartGame creates a new game
    /// instead.
    /// </summary>
    private GameManagerStruct? _loadedGame;

    /// <summary>
    /// Running vertical offset for the next chat line. It starts at 0 and drops by each line's
    /// height, so lines stack downward.
    /// </summary>
    private float lastHeight;
    #endregion Props

    #region Unity Methods
    void Update()
    {
        // Holding the event for the whole body stops a callback from changing the slot halfway
        // through; the finally block releases it even if setup throws.
        _stateLock.WaitOne();
        _stateLock.Reset();
        try
        {
            if (UpdateText)
            {
                UpdateText = false;
                // When the panel is hidden, the message is dropped, but the flags below are still
                // cleared.
                if (transform.parent.gameObject.activeSelf)
                {
                    // Server and join messages show regardless of group, while chat shows only
                    // when its group equals this room's name.
                    if (IsServer || Group == Room.RoomName)
                    {
                        // A join is shown as coming from "Server", but a leave is shown under the
                        // leaving user's name.
                        AddMessage(Joining ? "Server" : MessageUser, Message, Time, IsServer);
                    }
                }
                IsServer = false;
                // Join and leave events about the local account do not change the member list.
                if (HandleJoin && MessageUser != Account.UserName)
                {
                    if (Joining)
                        AddUser(SettingsUiMap.Instance.LobbyRoomPanel.LobbyMembers.transform, MessageUser);
                    else
                        RemoveUser(SettingsUiMap.Instance.LobbyRoomPanel.LobbyMembers.transform, MessageUser);
                }
                Joining = false;
                HandleJoin = false;
            }

            if (StartSetup)
            {
                // The flag is cleared before SetupGame, so a throwing setup is not retried every
                // frame.
                StartSetup = false;
                // SetupGuid has a value here because TriggerSetup assigns it before it raises the
                // flag.
                SetupGame(SetupDetails, false, SetupSeed, SetupGuid.Value);
            }

            if (StartSaveSetup)
            {
                StartSaveSetup = false;
                SetupGame(NetworkSaveDetails.Value, false);

            }
        }
        finally
        {
            _stateLock.Set();
        }
    }
    private void CleanMessages()
    {
        // Destroy is deferred until the end of the frame, so the rows still exist while the loop
        // runs.
        foreach (Transform parent in SettingsUiMap.Instance.LobbyRoomPanel.LobbyMessageScroll.FindDescendant("Content").transform)
            Destroy(parent.gameObject);
    }

    private void CleanUsers()
    {
        foreach (Transform parent in SettingsUiMap.Instance.LobbyRoomPanel.LobbyMembers.GetComponent<VerticalLayoutGroup>().transform)
            Destroy(parent.gameObject);
        // Keeps _accounts in step with the member rows just removed.
        _accounts.Clear();
    }
    #endregion Unity Methods
    #region Interaction Methods
    /// <summary>
    /// As an async void method, any exception from the hub call or the setup is caught here and
    /// logged to the in-game console.
    /// </summary>
    public async void StartGame()
    {
        try
        {
            int seed = 0;
            Dictionary<int, PlayerDetails> details = null;
            if (_loadedGame.HasValue == false)
            {
                details = CreateDebugValuesTemp();
                var detailsPackage = JsonConvert.SerializeObject(details);

                Random r = new Random();
                var guid = Guid.NewGuid();
                // The typed seed is used only when the toggle is on and the text parses as an int.
                // For example, with the toggle on, "42" gives 42 and "abc" gives a random seed;
                // with the toggle off, any text gives a random seed.
                var converted = int.TryParse(SettingsUiMap.Instance.LobbyRoomPanel.SeedInput.GetComponent<TMP_InputField>().text, out int seedAssignment);
                seed = SettingsUiMap.Instance.LobbyRoomPanel.UseSeedToggle.GetComponent<Toggle>().isOn && converted ? seedAssignment : r.Next();

                // The hub receives the same details, seed and guid before local setup, so other
                // clients can build the same game; if the call throws, local setup is skipped.
                await SetupLogic.Connection.InvokeAsync("StartNetworkGame", Room.RoomName, detailsPackage, seed, guid.ToString());

                SetupGame(details, true, seed, guid);
            }
            else
            {
                string gmsJson = JsonConvert.SerializeObject(_loadedGame.Value);
                await SetupLogic.Connection.InvokeAsync("StartSavedNetworkGame", Room.RoomName, gmsJson);

                SetupGame(_loadedGame.Value, true);
            }
        }
        catch (Exception ex)
        {
            FindObjectOfType<InGameConsole>().LogException(ex);
        }
    }

    /// <summary>
    /// Builds one entry per member row, keyed 0, 1, 2 and so on in row order. Each entry is a
    /// "Knight" with the Captain and Healer traits, and its colour comes from the same index in the
    /// five-entry table.
    /// </summary>
    private Dictionary<int, PlayerDetails> CreateDebugValuesTemp()
    {
        ColourStruct[] colours = new ColourStruct[] {
            new ColourStruct(){r=0.557f,g=0.921f,b=1f, a=1},
            new ColourStruct(){r=0.863f,g=0.166f,b=0.384f, a=1},
            new ColourStruct(){r=0.927f,g=0.434f,b=0.111f, a=1},
            new ColourStruct(){r=1f,g=1f,b=0.389f, a=1},
            new ColourStruct(){r=1f,g=0,b=1f, a=1},
        };

        Dictionary<int, PlayerDetails> temp = new Dictionary<int, PlayerDetails>();
        int count = 0;
        foreach (Transform item in SettingsUiMap.Instance.LobbyRoomPanel.LobbyMembers.transform)
        {
            PlayerDetails player = new PlayerDetails(item.GetComponentInChildren<TextMeshProUGUI>().text, "Knight");
            player.Colour = colours[count];
            player.AddTrait(TraitType.Captain);
            player.AddTrait(TraitType.Healer);
            temp.Add(count, player);
            count++;
        }
        return temp;
    }
    /// <summary>
    /// Called from a network callback and only stores the values; Update does the setup. SetupGuid
    /// is assigned before StartSetup is raised, under the event. Guid.Parse throws on malformed text.
    /// </summary>
    public void TriggerSetup(Dictionary<int, PlayerDetails> details, int seed, string guid)
    {
        // Parsing happens before the event is taken, so a malformed guid throws without touching
        // state or holding the lock.
        var parsedGuid = Guid.Parse(guid);
        _stateLock.WaitOne();
        _stateLock.Reset();
        SetupDetails = details;
        SetupSeed = seed;
        SetupGuid = parsedGuid;
        StartSetup = true;
        _stateLock.Set();
    }

    public void TriggerSetup(GameManagerStruct details)
    {
        _stateLock.WaitOne();
        _stateLock.Reset();
        NetworkSaveDetails = details;
        StartSaveSetup = true;
        _stateLock.Set();
    }

    /// <summary>
    /// Builds GameManager.Info from the save, using its GameId for the logger, marks the game as
    /// networked in this room, and then loads the main game scene asynchronously.
    /// </summary>
    public void SetupGame(GameManagerStruct savedGame, bool host)
    {
        var logHelper = new AzureLogHelper(GameObject.FindObjectOfType<AzureTableObject>().ConnectionString, 10);

        GameManager.Info = new GameInfoFactory().Create(new GameLogger(new BasicFileHandler(), "GameLogs", logHelper, savedGame.GameId), savedGame);
        GameManager.Info.NetworkController.IsHost = host;
        GameManager.Info.NetworkController.IsNetworked = true;
        GameManager.Info.NetworkController.NetworkRoom = Room.RoomName;
        GameManager.Info.NetworkController.Key = Room.RoomKey;
        GameManager.SetupGame(Room.RoomKey, Room.RoomName, Room.Password);
        CameraControls.ResetCameras();
        SceneManager.LoadSceneAsync("maingame");
    }
    /// <summary>
    /// For a new game, the guid serves as both the game id and the logger id.
    /// </summary>
    public void SetupGame(Dictionary<int, PlayerDetails> details, bool host, int seed, Guid guid)
    {
        var logHelper = new AzureLogHelper(GameObject.FindObjectOfType<AzureTableObject>().ConnectionString, 10);
        
        GameManager.Info = new GameInfoFactory().Create(guid, new GameLogger(new BasicFileHandler(), "GameLogs", logHelper, guid.ToString()), details, seed, true);
        GameManager.Info.NetworkController.IsHost = host;
        GameManager.Info.NetworkController.IsNetworked = true;
        GameManager.Info.NetworkController.NetworkRoom = Room.RoomName;
        GameManager.Info.NetworkController.Key = Room.RoomKey;
        GameManager.SetupGame(Room.RoomKey, Room.RoomName, Room.Password);
        CameraControls.ResetCameras();
        SceneManager.LoadSceneAsync("maingame");
    }
    /// <summary>
    /// Loading a save shows its name and the clear button, then enables start only if the current
    /// members match the save's players.
    /// </summary>
    public void InitNetworkedSave(string  saveName, GameManagerStruct game)
    {
        _loadedGame = game;
        SettingsUiMap.Instance.LobbyRoomPanel.ClearSaveGame.SetActive(true);
        SettingsUiMap.Instance.LobbyRoomPanel.SaveGameTitle.GetComponent<TextMeshProUGUI>().text = saveName;
        var details = game.GameState.Players;

        CanStart(details);
    }

    public void ClearNetworkSave()
    {
        // Returns to new-game mode, and the start button is re-enabled regardless of the members.
        _loadedGame = null;
        SettingsUiMap.Instance.LobbyRoomPanel.ClearSaveGame.SetActive(false);
        SettingsUiMap.Instance.LobbyRoomPanel.SaveGameTitle.GetComponent<TextMeshProUGUI>().text = string.Empty;
        SettingsUiMap.Instance.LobbyRoomPanel.StartGameButton.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// Start is allowed only when the counts are equal and every save player's name is among
    /// _accounts. For example, players [ann, bob] against accounts [bob, ann] gives true, and
    /// against [ann, carl] gives false. Empty lists on both sides skip the loop and leave start
    /// false.
    /// </summary>
    private void CanStart(List<PlayerStruct> players)
    {
        bool start = false;
        if (players.Count == _accounts.Count)
        {
            foreach (var pl in players)
            {
                start = _accounts.Any(pl2 => pl.Name == pl2);
                if (!start)
                    break;
            }
        }

        SettingsUiMap.Instance.LobbyRoomPanel.StartGameButton.GetComponent<Button>().interactable = start;
    }

    /// <summary>
    /// The creating flag decides whether the start, load-save and seed controls are usable. Adding
    /// each member from Room.Members refills _accounts.
    /// </summary>
    public void Init(RoomDetails details, bool creating)
    {
        Room = details;
        CleanMessages();
        CleanUsers();
        SettingsUiMap.Instance.LobbyRoomPanel.ServerName.GetComponent<TextMeshProUGUI>().text = Room.RoomName;
        SettingsUiMap.Instance.LobbyRoomPanel.StartGameButton.GetComponent<Button>().interactable = creating;
        SettingsUiMap.Instance.LobbyRoomPanel.LoadNetworkGame.transform.parent.gameObject.SetActive(creating);
        SettingsUiMap.Instance.LobbyRoomPanel.SeedInput.transform.parent.gameObject.SetActive(creating);

        SettingsUiMap.Instance.LobbyRoomPanel.SaveGameTitle.GetComponent<TextMeshProUGUI>().text = details.SaveGameInUse;
        SettingsUiMap.Instance.LobbyRoomPanel.ClearSaveGame.SetActive(!string.IsNullOrEmpty(details.SaveGameInUse));

        foreach (MemberDetails m in Room.Members)
        {
            AddUser(SettingsUiMap.Instance.LobbyRoomPanel.LobbyMembers.transform, m.Name);
        }
    }

    /// <summary>
    /// The local line is added only after the hub call returns, and it is shown under "You".
    /// </summary>
    public async void SendMessage()
    {
        var messageField = SettingsUiMap.Instance.LobbyRoomPanel.MessageInputField.GetComponent<TMP_InputField>();
        if (!string.IsNullOrEmpty(messageField.text))
        {
            await SetupLogic.Connection.InvokeAsync("MessageGroup", Account.UserName, Room.RoomName, Room.RoomKey, messageField.text, Account.Pin);
            AddMessage(Account.UserName, messageField.text, DateTime.Now);
            messageField.text = string.Empty;
            CheckIfCanSend();
        }
    }

    /// <summary>
    /// The send button is enabled only while the input holds text.
    /// </summary>
    public void CheckIfCanSend()
    {
        var text = SettingsUiMap.Instance.LobbyRoomPanel.MessageInputField.GetComponent<TMP_InputField>().text;
        SettingsUiMap.Instance.LobbyRoomPanel.SendMessageButton.GetComponent<Button>().interactable = !string.IsNullOrEmpty(text);
    }

    public async void Leave()
    {
        // The panel changes only after the hub call completes.
        await SetupLogic.Connection.InvokeAsync("LeaveRoom", Room.RoomName, Account.UserName, Account.Pin, AppStartSettings.BuildVersion());
        SettingsUiMap.Instance.TransitionTo<SettingsUiMap.LobbyPanelMap>();
    }
    #endregion Interaction Methods

    #region Client Methods
    /// <summary>
    /// Records a chat message for Update; the group is later compared against the room name.
    /// </summary>
    public void TextToUpdate(string user, string group, string message, DateTime time)
    {
        _stateLock.WaitOne();
        _stateLock.Reset();
        UpdateText = true;
        MessageUser = user;
        Message = message;
        Time = time;
        Group = group;
        _stateLock.Set();
    }

    /// <summary>
    /// Setting IsServer makes Update show the message in any group, stamped with the local time of
    /// receipt.
    /// </summary>
    public void ServerUpdate(string user, string message)
    {
        _stateLock.WaitOne();
        _stateLock.Reset();
        UpdateText = true;
        IsServer = true;
        MessageUser = user;
        Message = message;
        Time = DateTime.Now;
        _stateLock.Set();
    }

    /// <summary>
    /// Builds the text here, for example "ann has joined!" or "ann has left". HandleJoin makes
    /// Update add or remove ann's row.
    /// </summary>
    public void UserJoined(string user, bool joining, DateTime joinTime)
    {
        _stateLock.WaitOne();
        _stateLock.Reset();
        UpdateText = true;
        MessageUser = user;
        Message = user + " has " + (joining ? "joined!" : "left");
        Time = joinTime;
        HandleJoin = true;
        Joining = joining;
        IsServer = true;
        _stateLock.Set();
    }

    /// <summary>
    /// Acts on the first row whose text matches the name, re-checks the start button if a save is
    /// loaded, and does nothing when no row matches.
    /// </summary>
    private void RemoveUser(Transform parent, string name)
    {
        foreach (Transform user in parent)
        {
            if (user.GetComponentInChildren<TextMeshProUGUI>().text == name)
            {
                _accounts.Remove(name);
                if (_loadedGame.HasValue)
                    CanStart(_loadedGame.Value.GameState.Players);
                Destroy(user.gameObject);
                break;
            }
        }
    }

    private void AddUser(Transform parent, string name)
    {
        // Each call creates a new row, even for a name already listed.
        GameObject itemPrefab = Instantiate(Resources.Load("Prefabs/YourUserName")) as GameObject;
        itemPrefab.GetComponentInChildren<TextMeshProUGUI>().text = name;
        itemPrefab.transform.SetParent(parent);
        _accounts.Add(name);
        if (_loadedGame.HasValue)
            CanStart(_loadedGame.Value.GameState.Players);
    }

    
    private void AddMessage(string user, string message, DateTime time, bool isServer = false)
    {
        GameObject parent = SettingsUiMap.Instance.LobbyRoomPanel.LobbyMessageScroll.FindDescendant("Content");

        // Your own name is shown as "You" unless some member is actually named "You".
        string userString = user == Account.UserName && Room.Members.All(x=>x.Name != "You") ? "You" : user;

        GameObject itemPrefab = Instantiate(Resources.Load("Prefabs/MessageLine")) as GameObject;
        
        TextMeshProUGUI UserText = itemPrefab.FindDescendant("User").GetComponent<TextMeshProUGUI>();
        UserText.text = userString + " says:";
        TextMeshProUGUI MessageText = itemPrefab.FindDescendant("Message").GetComponent<TextMeshProUGUI>();
        MessageText.text = message;
        TextMeshProUGUI TimeText = itemPrefab.FindDescendant("Time").GetComponent<TextMeshProUGUI>();
        TimeText.text = time.ToShortTimeString();

        // The line height is the taller of two values: user text plus time text plus a 3-unit gap,
        // or the message text.
        float height = Math.Max(UserText.preferredHeight + TimeText.preferredHeight + 3, MessageText.preferredHeight);

        itemPrefab.transform.SetParent(parent.transform);
        itemPrefab.transform.localScale = Vector3.one;
        itemPrefab.transform.localPosition = new Vector3(0, lastHeight);

        var parentRectTransform = itemPrefab.transform.parent.GetComponent<RectTransform>();

        // Content is sized to this line's height so that GetHeight returns it. lastHeight then
        // drops by that amount, for example 0 to -20 to -50 for lines of 20 and 30.
        parentRectTransform.SetHeight(height);
        lastHeight -= parentRectTransform.GetHeight();
        SetLobbyToLowestScrollPosition(parent);
    }

    private void SetLobbyToLowestScrollPosition(GameObject parent)
    {
        // Content is resized to the total stacked height. If that exceeds the scroll view, Content
        // shifts up by the excess so the newest line sits at the bottom; for example, 50 against
        // 40 gives y = 10.
        float viewPortHeight = Math.Abs(lastHeight);
        RectTransform parentRectTransform = parent.GetComponent<RectTransform>();
        parentRectTransform.SetHeight(viewPortHeight);
        float realHeight = SettingsUiMap.Instance.LobbyRoomPanel.LobbyMessageScroll.GetComponent<RectTransform>().GetHeight();

        float diff = viewPortHeight - realHeight;
        if (diff > 0f)
            parentRectTransform.anchoredPosition = new Vector2(parentRectTransform.anchoredPosition.x, diff);
    }
    #endregion Client Methods service
}
