/*
 * Gathers named references to the menu scene's UI objects and switches which panel is visible.
 * Awake stores this component in a static field and builds one map per panel; each map's
 * constructor looks up its GameObjects by name through SelfInitializer, which throws
 * MissingComponentException when a name is not found. Start then hides most of the panels, and
 * TransitionTo shows only the panel whose map type matches its type argument. The nested maps also
 * cover in-game panels (options, settings, game over, player scores) that this class does not
 * construct itself.
 */
using System;
using Object = UnityEngine.Object;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
public class SettingsUiMap : InterfaceMapBase
{
    /// <summary>
    /// Assigned in Awake, so it is ready for other components' Start methods, such as
    /// SetupLogic.Start, which reads LobbyPanel through it.
    /// </summary>
    public static SettingsUiMap Instance;

    public LobbyPanelMap LobbyPanel;
    public IntroPanelMap IntroPanel;
    public LobbyRoomMap LobbyRoomPanel;
    public PasswordModalMap PasswordModal;
    public CreateRoomPanelMap CreateRoomPanel;

    public JoinPasswordMap JoinRoomPanel;

    public SaveLoadGamePanelMap LoadGamePanel;
    public IntroSettingsMap AccountMap;
    public BasicModalPanel AccountWarning;
    public AccountDisplay AccountStatus;

    /// <summary>
    /// Compares each map's runtime type with T, so only the matching panel is activated and every
    /// other listed one is deactivated; a T that matches none of them hides them all. The account
    /// status form follows the intro panel's state. LoadGamePanel, AccountMap and AccountWarning
    /// are left as they are.
    /// </summary>
    public void TransitionTo<T>()
    {
        var t = typeof(T);
        var lobbyActive = LobbyPanel.GetType() == t;
        LobbyPanel.Panel.SetActive(lobbyActive);
        if (lobbyActive)
        {
            // Init runs on every transition to the lobby, after the panel has been activated.
            LobbyPanel.Panel.GetComponent<LobbyLogic>().Init();
        }
        var introActive = IntroPanel.GetType() == t;
        IntroPanel.Panel.SetActive(introActive);
        AccountStatus.Modal.SetActive(introActive);
        LobbyRoomPanel.Panel.SetActive(LobbyRoomPanel.GetType() == t);
        PasswordModal.Modal.SetActive(PasswordModal.GetType() == t);
        CreateRoomPanel.Modal.SetActive(CreateRoomPanel.GetType() == t);
        JoinRoomPanel.Modal.SetActive(JoinRoomPanel.GetType() == t);
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so the named root objects must be active in the
    /// scene when Awake runs; Start deactivates them afterward.
    /// </summary>
    private void Awake()
    {
        SettingsUiMap.Instance = this;

        // No "no" button name is given, so No stays null; because leaveActive defaults to false,
        // the constructor also hides this modal.
        AccountWarning = new BasicModalPanel("AccountWarningModal", "Panel", "OKButton", null, "MainText");
        AccountMap = new IntroSettingsMap();
        // Passing false hides the save button, which makes this a load-only dialog.
        LoadGamePanel = new SaveLoadGamePanelMap("LoadModal", false);
        JoinRoomPanel = new JoinPasswordMap();
        CreateRoomPanel = new CreateRoomPanelMap();
        LobbyRoomPanel = new LobbyRoomMap();
        PasswordModal = new PasswordModalMap();
        LobbyPanel = new LobbyPanelMap();
        IntroPanel = new IntroPanelMap();
        AccountStatus = new AccountDisplay("AccountInfoForm");
    }

    // Start is called before the first frame update
    void Start()
    {
        // IntroPanel and AccountStatus are not hidden here, so the intro screen stays visible when
        // the scene starts.
        LoadGamePanel.Modal.SetActive(false);

        LobbyPanel.Panel.SetActive(false);
        LobbyRoomPanel.Panel.SetActive(false);
        PasswordModal.Modal.SetActive(false);
        CreateRoomPanel.Modal.SetActive(false);
        JoinRoomPanel.Modal.SetActive(false);
        AccountMap.Modal.SetActive(false);
    }

    /// <summary>
    /// Looks up the load/save dialog under the named modal root. The save button is shown only when
    /// enableSave is true, so one map type serves both the load and the save dialog.
    /// </summary>
    public class SaveLoadGamePanelMap : SelfInitializer
    {
        public GameObject Modal;
        public GameObject Panel;
        public GameObject Title;
        public GameObject Cancel;
        public GameObject GameList;
        public GameObject FileName;
        public GameObject Load;

        public GameObject Save;

        public SaveLoadGamePanelMap(string modal, bool enableSave)
        {
            Modal = SafeInit(modal);
            // Children are searched for under Modal rather than across the whole scene, so their
            // names only need to be unique within this modal.
            Cancel = SafeInit(Modal, "ClosePanelButton");
            FileName = SafeInit(Modal, "LoadInput");
            GameList = SafeInit(Modal, "LoadGameListContent");
            Load = SafeInit(Modal, "LoadGameButton");

            Save = SafeInit(Modal, "SaveGameButton");
            Save.SetActive(enableSave);
            Panel = SafeInit(Modal, "LoadDialog");
            Title = SafeInit(Modal, "LoadTitle");
        }
    }

    /// <summary>
    /// Holds the account info form that TransitionTo shows together with the intro panel, with its
    /// name label and update button.
    /// </summary>
    public class AccountDisplay : SelfInitializer
    {
        public GameObject Modal;
        public GameObject Name;
        public GameObject UpdateButton;

        public AccountDisplay(string modal)
        {
            Modal = SafeInit(modal);
            Name = SafeInit(Modal, "AccountName");
            UpdateButton = SafeInit(Modal, "UpdateAccountInfoButton");
        }
    }

    /// <summary>
    /// Holds the room-join dialog, with the room name and password inputs, the join and back
    /// buttons, and the failure text.
    /// </summary>
    public class JoinPasswordMap : SelfInitializer
    {
        public GameObject Modal;
        public GameObject Panel;
        public GameObject RoomName;
        public GameObject Password;
        public GameObject Join;
        public GameObject Cancel;
        public GameObject Failure;
        public JoinPasswordMap()
        {
            Modal = SafeInit("EnterPasswordModal");
            Panel = SafeInit(Modal, "JoinRoomPanel");
            RoomName = SafeInit(Modal, "JoinNameInput");
            Password = SafeInit(Modal, "JoinRoomPasswordInput");
            Join = SafeInit(Modal, "RoomJoinButton");
            Cancel = SafeInit(Modal, "RoomJoinBack");
            Failure = SafeInit(Modal, "LoginFailureText");
        }

    }

    /// <summary>
    /// Holds the room-creation dialog. Its Panel object is the one that carries the CreateRoomLogic
    /// component used by SetupLogic.Connect.
    /// </summary>
    public class CreateRoomPanelMap : SelfInitializer
    {
        public GameObject Modal;
        public GameObject Panel;
        public GameObject Password;
        public GameObject Create;
        public GameObject Name;
        public GameObject Back;
        public CreateRoomPanelMap()
        {
            Modal = SafeInit("CreateRoomModal");
            Panel = SafeInit(Modal, "CreateRoomPanel");
            Password = SafeInit(Modal, "RoomPasswordInput");
            Create = SafeInit(Modal, "RoomCreateButton");
            Name = SafeInit(Modal, "RoomNameInput");
            Back = SafeInit(Modal, "RoomCreateBack");
        }

    }
    /// <summary>
    /// Holds the password modal, with its input field and its change and cancel buttons.
    /// </summary>
    public class PasswordModalMap : SelfInitializer
    {
        public GameObject Modal;
        public GameObject Panel;

        public GameObject ChangePasswordButton;
        public GameObject Input;
        public GameObject CancelPasswordButton;

        public PasswordModalMap()
        {
            Modal = SafeInit("PasswordModal");
            CancelPasswordButton = SafeInit(Modal, "CancelPasswordButton");
            ChangePasswordButton = SafeInit(Modal, "ChangePasswordButton");
            Input = SafeInit(Modal, "PasswordInput");
            Panel = SafeInit(Modal, "PasswordPanel");
        }
    }
    /// <summary>
    /// Unlike most maps, every object here is found by name across the whole scene rather than
    /// under Panel. These names must therefore be unique in the scene and active at construction
    /// time.
    /// </summary>
    public class LobbyRoomMap : SelfInitializer
    {
        public GameObject Panel;
        public GameObject LobbyMessageScroll;
        public GameObject StartGameButton;
        public GameObject PasswordButton;
        public GameObject LoadNetworkGame;
        public GameObject QuitServerButton;
        public GameObject LobbyMembers;
        public GameObject MessageInputField;
        public GameObject SendMessageButton;
        public GameObject ServerName;
        public GameObject Ready;
        public GameObject SaveGameTitle;
        public GameObject ClearSaveGame;
        public GameObject SeedInput;
        public GameObject UseSeedToggle;

        public LobbyRoomMap()
        {
            Panel = SafeInit("LobbyRoomPanel");
            LobbyMembers = SafeInit("LobbyMembers");
            LobbyMessageScroll = SafeInit("LobbyMessageScroll");
            MessageInputField = SafeInit("MessageInputField");
            PasswordButton = SafeInit("PasswordButton");
            LoadNetworkGame = SafeInit("LoadNetworkGame");
            QuitServerButton = SafeInit("QuitServerButton");
            SendMessageButton = SafeInit("SendMessageButton");
            StartGameButton = SafeInit("StartGameButton");
            ServerName = SafeInit("ServerTitleLabel");
            Ready = SafeInit("PlayerReadyToggle");
            SaveGameTitle = SafeInit("SaveGameTitle");
            ClearSaveGame = SafeInit("ClearSaveGame");
            SeedInput = SafeInit("SeedInput");
            UseSeedToggle = SafeInit("UseSeedToggle");
            // The ready toggle and the password button start hidden until the lobby room logic
            // shows them.
            Ready.SetActive(false);
            PasswordButton.SetActive(false);
            
        }
    }

    /// <summary>
    /// Holds the lobby list screen. Its Panel carries the LobbyLogic component that TransitionTo
    /// initialises and that SetupLogic feeds with room lists.
    /// </summary>
    public class LobbyPanelMap : SelfInitializer
    {
        public GameObject Panel;
        public GameObject LobbyListScroll;
        public GameObject JoinServerButton;
        public GameObject BackButton;
        public GameObject CreateServerButton;
        public GameObject YourUserName;
        public LobbyPanelMap()
        {
            Panel = SafeInit("LobbyPanel");
            BackButton = SafeInit(Panel, "BackButton");
            CreateServerButton = SafeInit(Panel, "CreateServerButton");
            JoinServerButton = SafeInit(Panel, "JoinServerButton");
            LobbyListScroll = SafeInit(Panel, "LobbyListScroll");
            YourUserName = SafeInit(Panel, "YourUserName");
        }
    }

    public class IntroPanelMap : SelfInitializer
    {
        public GameObject Panel;
        public GameObject SinglePlayerButton;
        public GameObject HotSeatButton;
        public GameObject MultiplayerButton;
        public GameObject ExitButton;
        public GameObject Version;
        /// <summary>
        /// Looks up the intro screen's buttons and fills in the version label as soon as the map is
        /// built.
        /// </summary>
        public IntroPanelMap()
        {
            Panel = SafeInit("IntroPanel");
            ExitButton = SafeInit(Panel, "ExitButton");
            HotSeatButton = SafeInit(Panel, "HotSeatButton");
            MultiplayerButton = SafeInit(Panel, "MultiplayerButton");
            SinglePlayerButton = SafeInit(Panel, "SinglePlayerButton");
            Version = SafeInit(Panel, "Version");
            // The label shows "ver " followed by the build version, so a build version of "1.2" is
            // displayed as "ver 1.2".
            Version.GetComponent<TextMeshProUGUI>().text = "ver " + AppStartSettings.BuildVersion();
        }
    }

    /// <summary>
    /// Holds the login and account settings modal, with inputs for the account and the pin and
    /// buttons for login, create account and offline play.
    /// </summary>
    public class IntroSettingsMap : SelfInitializer
    {
        public GameObject Modal;
        public GameObject Panel;
        public GameObject Back;
        public GameObject AccountInput;
        public GameObject PinInput;
        public GameObject Login;
        public GameObject Offline;
        public GameObject Create;
        public GameObject RememberPin;
        public GameObject WarningText;
        public IntroSettingsMap()
        {
            Modal = SafeInit("SettingsModal");
            Panel = SafeInit(Modal, "SettingsDialog");
            Back = SafeInit(Modal, "ClosePanelButton");
            AccountInput = SafeInit(Modal, "AccountInput");
            PinInput = SafeInit(Modal, "PinInput");
            Login = SafeInit(Modal, "LoginAccountButton");
            Create = SafeInit(Modal, "CreateAccountButton");
            Offline = SafeInit(Modal, "PlayOfflineButton");
            RememberPin = SafeInit(Modal, "RememberPinToggle");
            WarningText = SafeInit(Modal, "WarningText");
            // The warning text starts hidden until something needs to display it.
            WarningText.SetActive(false);
        }
    }

    /// <summary>
    /// Holds the options modal and its two toggles. The modal is hidden right after it is found,
    /// unless leaveActive is true.
    /// </summary>
    public class OptionsMap : SelfInitializer
    {
        public GameObject Modal;
        public GameObject Panel;
        public GameObject ShowTileNames;
        public GameObject ShowPhaseAnnouncements;

        public bool ShowPhaseAnnouncementsToggle { get; private set; }

        public OptionsMap(string modal, bool leaveActive=false)
        {
            Modal = SafeInit(modal);
            Modal.SetActive(leaveActive);
            Panel = SafeInit(Modal, "SettingsDialog");
            ShowTileNames = SafeInit(Panel, "Toggle");
            ShowPhaseAnnouncements = SafeInit(Panel, "Toggle2");
            // The property starts false and changes only when the toggle's value changes, so it
            // holds the most recent value the toggle reported.
            ShowPhaseAnnouncements.GetComponent<Toggle>().onValueChanged.AddListener(x => ShowPhaseAnnouncementsToggle = x);
        }
    }

    /// <summary>
    /// Holds the in-game settings panel, with its save, load, exit, options and close buttons and a
    /// seed display. The modal is hidden only after all of its children have been found.
    /// </summary>
    public class InGameSettingsMap : SelfInitializer
    {
        public GameObject Modal;
        public GameObject Panel;
        public GameObject Save;
        public GameObject Load;
        public GameObject Exit;
        public GameObject MainMenu;
        public GameObject Options;
        public GameObject Close;
        public GameObject SeedText;
        public GameObject Clipboard;

        /// <summary>
        /// Reads the first TextMeshProUGUI on SeedText or its children, which is the same component
        /// that SetSeed writes to.
        /// </summary>
        public string Seed { get { return SeedText.GetComponentInChildren<TextMeshProUGUI>().text; } }

        public InGameSettingsMap(string modal, bool includeSave , bool leaveActive = false)
        {
            Modal = SafeInit(modal);
            // Panel is looked up across the whole scene by name rather than under Modal, and the
            // other buttons are then searched for under Panel.
            Panel = SafeInit("SettingsPanel");
            Save = SafeInit(Panel,"SaveButton");
            Load = SafeInit(Panel,"LoadButton");
            Exit = SafeInit(Panel, "ExitButton");
            Close = SafeInit(Panel, "CloseButton");
            Options = SafeInit(Panel, "OptionsButton");
            MainMenu = SafeInit(Panel, "MainMenuButton");
            SeedText = SafeInit(Panel, "SeedText");
            Clipboard = SafeInit(Panel, "Clipboard");
            Modal.SetActive(leaveActive);
        }

        public void SetSeed(string seed)
        {
            SeedText.GetComponentInChildren<TextMeshProUGUI>().text = seed;
        }
    }

    public class BasicModalPanel : SelfInitializer
    {
        public GameObject Modal;
        public GameObject Panel;
        public GameObject Yes;
        public GameObject No;
        public GameObject Text;

        /// <summary>
        /// Leaves every field null, for callers that fill the fields in themselves.
        /// </summary>
        public BasicModalPanel()
        {

        }
        /// <summary>
        /// Each name is optional: a null or empty name leaves its field null. Panel, Yes, No and
        /// Text are searched for under Modal, and Modal.SetActive runs unconditionally at the end,
        /// so callers must pass a modal name.
        /// </summary>
        public BasicModalPanel(
            string modal = null, 
            string panel = null, 
            string yes = null,
            string no = null,
            string text = null,
            bool leaveActive = false)
        {
            if (!String.IsNullOrEmpty(modal))
            {
                Modal = SafeInit(modal);
            }

            if (!String.IsNullOrEmpty(panel))
            {
                Panel = SafeInit(Modal, panel);
            }

            if (!String.IsNullOrEmpty(yes))
            {
                Yes = SafeInit(Modal, yes);
            }

            if (!String.IsNullOrEmpty(no))
            {
                No = SafeInit(Modal, no);
            }

            if (!String.IsNullOrEmpty(text))
            {
                Text = SafeInit(Modal, text);
            }

            Modal.SetActive(leaveActive);
        }
    }

    /// <summary>
    /// Holds the end-of-game modal. Scores starts empty and is keyed by player Guid, with one
    /// PlayerScorePrefab per player.
    /// </summary>
    public class GameOverPanel : SelfInitializer
    {

        public GameObject Modal;
        public GameObject Panel;
        public GameObject Result;
        public GameObject ResultFlavour;

        public GameObject CityPrestige;
        public GameObject RivalPrestige;
        public GameObject PlayerResult;
        public GameObject MainMenu;

        public GameObject PlayerScoreContainer;
        public Dictionary<Guid, PlayerScorePrefab> Scores;
        public GameOverPanel(string containerName, bool leaveActive)
        {
            Modal = SafeInit(containerName);
            Panel = SafeInit(Modal, "EndGamePanel");
            Result = SafeInit(Modal,"WinningStatusLabel");
            // The score container is searched for under Panel, while the result labels are
            // searched for under Modal.
            PlayerScoreContainer = SafeInit(Panel, "Scores");
            ResultFlavour = SafeInit(Modal, "WinningSubtitle");
            PlayerResult = SafeInit(Modal, "WinningPlayerLabel");
            CityPrestige = SafeInit(Modal, "WinningCityPrestige");
            RivalPrestige = SafeInit(Modal, "WinningRivalPrestige");
            MainMenu = SafeInit(Modal, "WinningMainMenu");
            Scores = new Dictionary<Guid, PlayerScorePrefab>();
            Modal.SetActive(leaveActive);
        }

        /// <summary>
        /// Shows the modal that the constructor hid, unless leaveActive was true.
        /// </summary>
        internal void Activate()
        {
            Modal.SetActive(true);
        }
    }

    

    /// <summary>
    /// Base for the maps: both lookups throw MissingComponentException naming the asset when it is
    /// not found, unless allowUnsafe is true. allowUnsafe defaults to false, and when it is true a
    /// null is returned instead.
    /// </summary>
    public abstract class SelfInitializer
    {
        protected bool allowUnsafe;
        protected GameObject SafeInit(string assetName)
        {
            GameObject gameObject = GameObject.Find(assetName);
            if (gameObject == null && !allowUnsafe)
            {
                throw new MissingComponentException("Missing asset. Name: " + assetName);
            }

            return gameObject;
        }
        /// <summary>
        /// Searches below ancestor using FindDescendant. A null value for active leaves the child's
        /// active state unchanged, while true or false sets it.
        /// </summary>
        protected GameObject SafeInit(GameObject ancestor, string assetName, bool? active = null)
        {
            var child = ancestor.FindDescendant(assetName);
            if (child == null && !allowUnsafe)
            {
                throw new MissingComponentException("Missing asset. Name: " + assetName);
            }
            if (active != null)
            {
                child.SetActive(active.Value);
            }

            return child;
        }
    }

    /// <summary>
    /// Wraps a score entry that already exists, finds its title and influence value under the
    /// container, and hides the entry unless leaveActive is true.
    /// </summary>
    public class PlayerScorePrefab: SelfInitializer
    {
        public GameObject Container;
        public GameObject Name;
        public GameObject InfluenceScore;
        public PlayerScorePrefab(GameObject container, bool leaveActive)
        {
            Container = container;
            Name = SafeInit(container, "EndPlayerScoreTitle");
            InfluenceScore = SafeInit(container, "EndInfluenceValue");
            Container.SetActive(leaveActive);
        }
    }
}
