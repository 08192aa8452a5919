// Stand-in for the Unity player: the intro and lobby scene "multiplayer", built as the root objects
// and children its scripts look up by name (SettingsUiMap's maps), with buttons, inputs and
// toggles wired to the scripts as the scene wires them. Art is blank.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static partial class Program
{
    static void BuildMultiplayer()
    {
        // SettingsUiMap looks the objects up in its Awake, which runs first, as the scene orders it.
        new GameObject("SettingsUiMap").AddComponent<SettingsUiMap>();
        var canvas = new GameObject("Canvas");
        var account = new GameObject("Account").AddComponent<Account>();
        AzureTableObject();
        BuildConsole();

        var warning = Child(canvas, "AccountWarningModal");
        Child(warning, "Panel");
        Child(warning, "OKButton").AddComponent<Button>().onClick.AddListener(() => warning.SetActive(false));
        Child(warning, "MainText").AddComponent<Text>();

        var settings = Child(canvas, "SettingsModal");
        Child(settings, "SettingsDialog");
        Child(settings, "ClosePanelButton").AddComponent<Button>().onClick.AddListener(() => settings.SetActive(false));
        Child(settings, "AccountInput").AddComponent<TMP_InputField>().onValueChanged.AddListener(account.ReactToInputChangingInSettings);
        Child(settings, "PinInput").AddComponent<TMP_InputField>();
        Click(settings, "LoginAccountButton", account.Login);
        Click(settings, "CreateAccountButton", account.CreateUser);
        Click(settings, "PlayOfflineButton", account.PlayOffline);
        Child(settings, "RememberPinToggle").AddComponent<Toggle>();
        Child(settings, "WarningText").AddComponent<TextMeshProUGUI>();

        var join = Child(canvas, "EnterPasswordModal");
        Child(join, "JoinRoomPanel");
        Child(join, "JoinNameInput").AddComponent<InputField>();
        var password = Child(join, "JoinRoomPasswordInput");
        password.AddComponent<InputField>();
        Child(password, "Placeholder").AddComponent<Text>();
        Child(join, "RoomJoinBack").AddComponent<Button>().onClick.AddListener(() => join.SetActive(false));
        Child(join, "LoginFailureText").AddComponent<Text>();

        var create = Child(canvas, "CreateRoomModal");
        var creator = Child(create, "CreateRoomPanel").AddComponent<CreateRoomLogic>();
        Child(create, "RoomPasswordInput").AddComponent<TMP_InputField>();
        Child(create, "RoomNameInput").AddComponent<TMP_InputField>();
        Click(create, "RoomCreateButton", creator.Create);
        Click(create, "RoomCreateBack", creator.Cancel);

        var passwordModal = Child(canvas, "PasswordModal");
        foreach (var name in new[] { "CancelPasswordButton", "ChangePasswordButton" }) Child(passwordModal, name).AddComponent<Button>();
        Child(passwordModal, "PasswordInput").AddComponent<TMP_InputField>();
        Child(passwordModal, "PasswordPanel");

        var roomPanel = Child(canvas, "LobbyRoomPanel");
        var room = roomPanel.AddComponent<LobbyRoomLogic>();
        Child(roomPanel, "LobbyMembers").AddComponent<VerticalLayoutGroup>();
        var messages = Child(roomPanel, "LobbyMessageScroll");
        messages.AddComponent<RectTransform>();
        Child(messages, "Content").AddComponent<RectTransform>();
        Child(roomPanel, "MessageInputField").AddComponent<TMP_InputField>().onValueChanged.AddListener(_ => room.CheckIfCanSend());
        Child(roomPanel, "PasswordButton").AddComponent<Button>();
        LoadDialog(Child(Child(roomPanel, "LoadNetworkGamePanel"), "LoadNetworkGame"));
        Click(roomPanel, "QuitServerButton", room.Leave);
        Click(roomPanel, "SendMessageButton", room.SendMessage);
        Click(roomPanel, "StartGameButton", room.StartGame);
        Child(roomPanel, "ServerTitleLabel").AddComponent<TextMeshProUGUI>();
        Child(roomPanel, "PlayerReadyToggle").AddComponent<Toggle>();
        Child(roomPanel, "SaveGameTitle").AddComponent<TextMeshProUGUI>();
        Click(roomPanel, "ClearSaveGame", room.ClearNetworkSave);
        Child(Child(roomPanel, "SeedPanel"), "SeedInput").AddComponent<TMP_InputField>();
        Child(roomPanel, "UseSeedToggle").AddComponent<Toggle>();

        var lobbyPanel = Child(canvas, "LobbyPanel");
        var lobby = lobbyPanel.AddComponent<LobbyLogic>();
        Click(lobbyPanel, "BackButton", lobby.Back);
        Click(lobbyPanel, "CreateServerButton", lobby.Create);
        Click(lobbyPanel, "JoinServerButton", lobby.Join);
        Click(lobbyPanel, "RefreshButton", lobby.Refresh);
        Child(Child(lobbyPanel, "LobbyListScroll"), "Content").AddComponent<VerticalLayoutGroup>();
        Child(lobbyPanel, "YourUserName").AddComponent<TextMeshProUGUI>();
        Click(join, "RoomJoinButton", lobby.JoinRequest);

        var intro = Child(canvas, "IntroPanel");
        var setup = intro.AddComponent<SetupLogic>();
        Click(intro, "ExitButton", setup.Exit);
        Click(intro, "HotSeatButton", setup.OpenHotSeat);
        Click(intro, "MultiplayerButton", setup.EnterLobby);
        Click(intro, "SinglePlayerButton", setup.OpenSinglePlayer);
        Child(intro, "Version").AddComponent<TextMeshProUGUI>();

        var status = Child(canvas, "AccountInfoForm");
        Child(status, "AccountName").AddComponent<TextMeshProUGUI>();
        Click(status, "UpdateAccountInfoButton", () => account.Open(true));

        // The feedback form (its state buttons toggle one another; the first starts chosen) and the
        // network-log toggle, showing the setting read at start.
        var feedback = Child(canvas, "FeedbackForm");
        var form = feedback.AddComponent<FeedbackForm>();
        Child(Child(feedback, "SubjectRow"), "SubjectInput").AddComponent<TMP_InputField>();
        Child(Child(feedback, "FeedbackTextRow"), "FeedbackInput").AddComponent<TMP_InputField>();
        Child(Child(feedback, "WarningRow"), "WarningText", false).AddComponent<TextMeshProUGUI>();
        var states = new[] { "Bug", "Suggestion", "Other" };
        for (var i = 0; i < states.Length; i++)
        {
            var state = Child(feedback, states[i] + "Button");
            var toggle = state.AddComponent<ToggleButton>();
            toggle.myPlayer = i;
            state.AddComponent<Button>().onClick.AddListener(toggle.Toggle);
            Child(state, "Label").AddComponent<TextMeshProUGUI>().text = states[i];
        }
        Click(feedback, "SubmitFeedbackButton", form.Submit);
        Click(feedback, "ClearFeedbackButton", form.Reset);

        var logs = Child(canvas, "EnableNetworkLogsToggle").AddComponent<Toggle>();
        logs.isOn = AzureLogHelper.SendNetworkLogs;
        logs.onValueChanged.AddListener(logs.gameObject.AddComponent<CommonSettings>().ToggleNetworkLogs);

        var row = new GameObject("ServerItemRow");
        var click = row.AddComponent<ServerItemClick>();
        row.AddComponent<Image>();
        row.AddComponent<Button>().onClick.AddListener(click.HandleClick);
        Child(row, "Highlight").AddComponent<Image>();
        var items = Child(row, "RowItems");
        foreach (var name in new[] { "ServerName", "HostNameItem", "PlayerCountItem", "PasswordEnabledItem" }) Child(items, name).AddComponent<TextMeshProUGUI>();
        // Unity's Resources has no Register method; there Resources.Load finds a prefab asset
        // under a Resources folder. This stub instead registers, under the same path, a row object
        // built in the scene.
        Resources.Register("Prefabs/ServerItemRow", row);

        var member = new GameObject("YourUserName");
        Child(member, "Name").AddComponent<TextMeshProUGUI>();
        Resources.Register("Prefabs/YourUserName", member);

        var line = new GameObject("MessageLine");
        foreach (var name in new[] { "User", "Message", "Time" }) Child(line, name).AddComponent<TextMeshProUGUI>();
        Resources.Register("Prefabs/MessageLine", line);
    }

    static void Click(GameObject parent, string name, Action action) =>
        Child(parent, name).AddComponent<Button>().onClick.AddListener(() => action());
}
