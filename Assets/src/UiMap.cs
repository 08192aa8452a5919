/*
 * Maps the main game scene's UI into code. On the first Awake, Init resolves named scene objects
 * into fields and wraps groups of them in nested component classes. Each component's constructor
 * resolves its own children, either from the scene root or relative to a container found earlier.
 * Most nested classes only hold references. HelpPanelComponent and HistoryPanelComponent wire
 * buttons that open, widen, narrow and navigate the panels, PageableSubAction cycles pages with
 * wraparound, HelpBuildingRuleText fills rule text, and EndOfTurnModal builds rows showing each
 * player's resource changes across a turn's stages. Init's order matters because several lookups
 * are made relative to objects resolved earlier in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.CommonComponents.Console;
using Assets.MainScene.ColliderScripts;
using Assets.MainScene.Overlay.Maps;
using Assets.MainScene.UIActions;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations.Base;
using TMPro;
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene-wide registry of UI objects and component wrappers. Other UI code reads these fields after
/// Init has filled them.
/// </summary>
public class UiMap : InterfaceMapBase
{
    public GameObject LeftPanel;
    public GameObject ExchangeResourcesButton;
    public GameObject ExchangeInfluenceButton;
    public GameObject AnnouncementModal;
    public GameObject FarmResourceInfo;
    public GameObject BottomInfoPanel;

    public GameObject Phase2Buttons;
    public GameObject Phase2SubActions;

    public GameObject ComboPhase;
    public GameObject ComboPhaseSubActions;

    public GameObject Phase3Buttons;
    public GameObject Phase3SubActions;

    public GameObject TradeModal;
    public GameObject BuyTileInfo;

    public GameObject BuyTileButton;
    public GameObject BuyTileOwnerStatus;
    public GameObject BuyTilePriceStatus;

    public GameObject TradeAction;
    public GameObject PillageAction;
    public GameObject BuildRoadAction;
    public GameObject PublicWorksAction;

    public GameObject Phase3PassButton;
    public GameObject Phase2PassButton;

    public GameObject PlantRightListButton;
    public GameObject PlantLeftListButton;
    public GameObject PlantPlaceButton;
    public GameObject PlantFinishButton;
    public GameObject PlantTilePriceStatus;
    public GameObject PlantBackButton;

    public GameObject BuildRightListButton;
    public GameObject BuildLeftListButton;
    public GameObject BuildPlaceButton;
    public GameObject BuildFinishButton;
    public GameObject BuildPriceStatus;
    public GameObject BuildNameLabel;
    public GameObject BuildImageLabel;
    public GameObject BuildGoBackButton;

    public GameObject BuildLeftRiverListButton;
    public GameObject BuildRightRiverListButton;
    public GameObject BuildMainSite;
    /// <summary>
    /// Filled by Init with the six objects "Building (1)" to "Building (6)" under BuildTilePreview,
    /// so list index 0 is "Building (1)". "Building (0)" is held separately in BuildMainSite.
    /// </summary>
    public List<GameObject> BuildRiverSlots = new List<GameObject>();
    public GameObject BuildTilePreview;
    public CraneControl BuildCraneControl;
    /// <summary>
    /// Rule text shown in the build flow, resolved under the same "BuildResourceInfo" object as
    /// BuildCraneControl.
    /// </summary>
    internal HelpBuildingRuleText BuildHelpText;

    public GameObject NetworkUiDisable;
    public GameObject CurrentPlayerStatus;
    public GameObject UndoButton;

    /// <summary>
    /// Set to true only as the last step of Init, so Awake skips Init once it has completed. Init
    /// itself does not check this flag.
    /// </summary>
    private bool _initialized;


    public Assets.MainScene.Overlay.Maps.NetworkTradeMap NetworkTradeMap;
    public Assets.MainScene.Overlay.Maps.TradePanelMap TradePanel;
    public SettingsUiMap.SaveLoadGamePanelMap SaveLoadMap;
    public SettingsUiMap.InGameSettingsMap GameSettings;
    public SettingsUiMap.GameOverPanel GameOver;
    internal EndOfTurnModal EndTurnModal;
    public SettingsUiMap.BasicModalPanel AreYouSure;
    public SettingsUiMap.OptionsMap Options;
    public ConsoleMap ConsoleMap;
    public PublicWorksMap PublicWorksMap;

    internal UpgradeInfoAction UpgradeSubMenu;
    internal ConvertInfoAction ConvertSubMenu;
    internal ExchangeAction ExchangeModal;
    internal GarrisonAction GarrisonMenu;
    internal BuildRoadSubAction BuildRoadMenu;
    internal PillageSubAction PillageMenu;
    internal PillageModal Loot;
    internal PillageAttackCasualties PillageCasualties;
    internal AnnouncementPanel PillageNotification;
    internal GameObject actionCounter;
    internal HelpPanelComponent HelpPanel;
    internal HistoryPanelComponent HistoryPanel;
    internal RequestUndoModal UndoModal;
    internal GameObject DrawingPanel;
    internal RaidAction RaidSubMenu;

    /// <summary>
    /// Unity calls Awake when the object loads. If Init was already called directly, the flag makes
    /// this call do nothing.
    /// </summary>
    public void Awake()
    {
        if(_initialized == false)
        {
            Init();
        }
    }

    /// <summary>
    /// Resolves every field and component in one pass. Later lookups depend on earlier ones: the
    /// building slots need BuildTilePreview, the help text and crane need the local BuildExchange,
    /// and the two exchange buttons need LeftPanel. If any lookup returns an object that is then
    /// used immediately, that object must exist when Init runs.
    /// </summary>
    public void Init()
    {
        ActionManager.Init(true);
        // GameObject.Find only returns active objects, so "DebugCheat" must be active in the scene
        // at this point. Otherwise SetActive is called on null and Init stops with an exception,
        // leaving _initialized false.
        GameObject.Find("DebugCheat").SetActive(false);
        // Uses the same scene object, "Phase3SubActions", that is stored in Phase3SubActions
        // further down. The raid controls therefore live inside the phase-three sub-action
        // container.
        RaidSubMenu = new UiMap.RaidAction("Phase3SubActions");
        DrawingPanel = SafeInit("DrawingControlsPanel");
        DrawingPanel.SetActive(false);
        UndoButton = SafeInit("UndoStateButton");
        HistoryPanel = new HistoryPanelComponent("History", "HistoryPanel");
        HelpPanel = new HelpPanelComponent("HelpButton", "HelpPanel");
        Options = new SettingsUiMap.OptionsMap("OptionsModal", false);
        // The announcement is resolved as the child "PillageAnnouncement" of
        // "NetworkAnnouncements", with its two text children looked up inside it.
        PillageNotification = new AnnouncementPanel(SafeInit("NetworkAnnouncements"), "PillageAnnouncement", "PillageSummary", "PillageCasualties");
        PillageNotification.Container.SetActive(false);
        PillageCasualties = new PillageAttackCasualties("PillageCasualtiesModal");
        Loot = new PillageModal("PillageLootModal");
        PillageMenu = new PillageSubAction("PillageInfo");
        BuildRoadMenu = new BuildRoadSubAction("BuildRoadInfo");
        GarrisonMenu = new GarrisonAction("GarrisonInfo");
        ExchangeModal = new ExchangeAction("ExchangeModal", "CancelButton", "AcceptExchange");
        ExchangeModal.Container.SetActive(false);
        ConvertSubMenu = new ConvertInfoAction("ConvertResourceInfo");
        ConvertSubMenu.Container.SetActive(false);
        UpgradeSubMenu = new UpgradeInfoAction("UpgradeResourceInfo");
        ConsoleMap = new ConsoleMap("DevConsole", "ConsoleDialog", "ConsoleList", "ConsoleInput", "ConsoleContent", false);
        GameOver = new SettingsUiMap.GameOverPanel("EndGameModal", false);
        GameSettings = new SettingsUiMap.InGameSettingsMap("SettingsModal", true, false);
        // The five string arguments name the modal, its panel and its buttons. The null and false
        // arguments are passed through to the settings map unchanged.
        AreYouSure = new SettingsUiMap.BasicModalPanel("AreYouSureModal", "AreYouSurePanel", "Yes", "No", null, false);
        CurrentPlayerStatus = SafeInit("CurrentPlayerStatus");
        BuyTileButton = SafeInit("BuyTileButton");
        BuyTileOwnerStatus = SafeInit("BuyTileOwnerStatus");
        BuyTilePriceStatus = SafeInit("BuyTilePriceStatus");
        // Hidden from the start. It is stored under a field name that suggests it blocks the UI
        // while network actions are pending.
        NetworkUiDisable = SafeInit("HoldUiPanel");
        NetworkUiDisable.SetActive(false);
        SaveLoadMap = new SettingsUiMap.SaveLoadGamePanelMap("SaveLoadModal", true);
        // The save and load modal is built first and then hidden through its Modal object, rather
        // than through a constructor flag.
        SaveLoadMap.Modal.SetActive(false);
        NetworkTradeMap = new NetworkTradeMap();
        TradePanel = new TradePanelMap();
        UndoModal = new RequestUndoModal("RequestUndoModal");
        PublicWorksMap = new PublicWorksMap();
        EndTurnModal = new EndOfTurnModal("EndTurnModal");

        // The phase button groups and their sub-action containers are only resolved here. Their
        // visibility is left as the scene defines it.
        Phase3Buttons = SafeInit("Phase3");
        Phase3SubActions = SafeInit("Phase3SubActions");

        TradeModal = SafeInit("TradeModal");
        // The trade modal starts hidden, unlike the trade button resolved below.
        TradeModal.SetActive(false);

        TradeAction = SafeInit("TradeButton");
        PillageAction = SafeInit("PillageButton");
        BuildRoadAction = SafeInit("BuildRoadButton");
        PublicWorksAction = SafeInit("PublicWorksButton");

        Phase3PassButton = SafeInit("PassPhaseThreeButton");
        Phase2PassButton = SafeInit("PassPhaseTwoButton");

        BuildRightListButton = SafeInit("BListRightButton");
        BuildLeftListButton = SafeInit("BListLeftButton");
        BuildTilePreview = SafeInit("BuildTilePreview");
        // A local variable only. It becomes the parent for both BuildCraneControl and
        // BuildHelpText, so it must be resolved before either is built.
        var BuildExchange = SafeInit("BuildResourceInfo");
        BuildCraneControl = new CraneControl(BuildExchange, "Crane Exchange");
        // The main building slot and the six river slots are looked up inside BuildTilePreview,
        // which must already be assigned. The main slot passes true as the third argument and the
        // river slots pass false.
        BuildMainSite = SafeInit(BuildTilePreview, "Building (0)", true);
        BuildRiverSlots.Add(SafeInit(BuildTilePreview, "Building (1)", false));
        BuildRiverSlots.Add(SafeInit(BuildTilePreview, "Building (2)", false));
        BuildRiverSlots.Add(SafeInit(BuildTilePreview, "Building (3)", false));
        BuildRiverSlots.Add(SafeInit(BuildTilePreview, "Building (4)", false));
        BuildRiverSlots.Add(SafeInit(BuildTilePreview, "Building (5)", false));
        BuildRiverSlots.Add(SafeInit(BuildTilePreview, "Building (6)", false));

        BuildLeftRiverListButton = SafeInit("BuildLeftRiverListButton");
        BuildRightRiverListButton = SafeInit("BuildRightRiverListButton");
        BuildPlaceButton = SafeInit("BuildButton");
        BuildFinishButton = SafeInit("BuildFinishButton");
        BuildPriceStatus = SafeInit("BuildPriceCost");
        BuildNameLabel = SafeInit("BuildingName");
        BuildImageLabel = SafeInit("BuildingImage");
        BuildGoBackButton = SafeInit("BuildGoBackButton");
        // The null setActive leaves the "Row 4" container's active state as the scene defines it.
        BuildHelpText = new HelpBuildingRuleText(BuildExchange, "Row 4", null);

        PlantPlaceButton = SafeInit("PlantPlaceButton");
        PlantFinishButton = SafeInit("PlantFinishButton");
        PlantTilePriceStatus = SafeInit("PlantTilePriceStatus");
        PlantRightListButton = SafeInit("ListRightButton");
        PlantLeftListButton = SafeInit("ListLeftButton");
        PlantBackButton = SafeInit("PlantGoBackButton");

        Phase2SubActions = SafeInit("Phase2SubActions");
        Phase2Buttons = SafeInit("Phase2");

        ComboPhaseSubActions = SafeInit("ComboPhaseSubActions");
        ComboPhase = SafeInit("ComboPhase");

        AnnouncementModal = SafeInit("AnnouncementModal");

        BuyTileInfo = SafeInit("BuyTileInfo");
        FarmResourceInfo = SafeInit("FarmResourceInfo");
        BottomInfoPanel = SafeInit("BottomInfoPanel");

        LeftPanel = SafeInit("LeftPanel");
        // Both buttons are found as children of LeftPanel, which is why LeftPanel is resolved on
        // the line just before.
        ExchangeResourcesButton = SafeInit(LeftPanel, "ExchangeButton");
        ExchangeInfluenceButton = SafeInit(LeftPanel, "InfluenceButton");

        // Setting the flag last means an exception anywhere above leaves it false, so a later
        // Awake would run Init again.
        _initialized = true;
    }

    /// <summary>
    /// Groups the display for one upgrade option: name, image, six cost slots and a help button,
    /// all under the child container resolved from parent.
    /// </summary>
    internal class UpgradePath : SettingsUiMap.SelfInitializer
    {
        internal GameObject Container { get; set; }
        internal GameObject Name { get; set; }
        internal GameObject Image { get; set; }
        internal List<GameObject> CostItems { get; set; }
        internal GameObject HelpButton { get; set; }

        internal UpgradePath(GameObject parent, string container)
        {
            // Every following lookup is relative to this container, so it must be resolved first.
            Container = SafeInit(parent, container);
            Name = SafeInit(Container, "UpgradeName");
            Image = SafeInit(Container, "UpgradeImage");
            CostItems = new List<GameObject>();
            // Cost slots are "Cost0" to "Cost5", so CostItems[i] is the slot named "Cost" followed
            // by i.
            CostItems.Add(SafeInit(Container, "Cost0"));
            CostItems.Add(SafeInit(Container, "Cost1"));
            CostItems.Add(SafeInit(Container, "Cost2"));
            CostItems.Add(SafeInit(Container, "Cost3"));
            CostItems.Add(SafeInit(Container, "Cost4"));
            CostItems.Add(SafeInit(Container, "Cost5"));
            HelpButton = SafeInit(Container, "Help");
        }
    }

    /// <summary>
    /// Sub-action panel for upgrading a building. It is built by Init on "UpgradeResourceInfo" and
    /// mirrors the build flow's preview: a main slot, six river slots, a crane control and rule
    /// text.
    /// </summary>
    internal class UpgradeInfoAction : SubAction
    {
        public GameObject WarningMessage;
        public GameObject UpgradeButton;

        public GameObject LeftPage;
        public GameObject UpgradeName;

        public GameObject RightPage;
        public GameObject UpgradeImage;
        public GameObject UpgradePriceCost;
        public GameObject LeftRiverPage;
        public GameObject RightRiverPage;
        public GameObject MainSlot;
        public List<GameObject> RiverSlots = new List<GameObject>();
        public GameObject TilePreview;
        public CraneControl CraneControl;

        internal HelpBuildingRuleText Rules;

        /// <summary>
        /// The base constructor resolves Container from parent together with the back and finish
        /// buttons. Every lookup below then runs relative to that Container.
        /// </summary>
        internal UpgradeInfoAction(string parent, string back = "BackButton", string finish = "FinishButton") : base(parent, back, finish)
        {
            WarningMessage = SafeInit(Container, "UpgradeWarningMessage");
            UpgradeButton = SafeInit(Container, "UpgradeButton");
            LeftPage = SafeInit(Container, "LeftPage");
            UpgradeName = SafeInit(Container, "UpgradeName");
            RightPage = SafeInit(Container, "RightPage");
            LeftRiverPage = SafeInit(Container, "LeftRiverPage");
            RightRiverPage = SafeInit(Container, "RightRiverPage");
            UpgradeImage = SafeInit(Container, "UpgradeImage");
            TilePreview = SafeInit(Container, "TilePreview");
            UpgradePriceCost = SafeInit(Container, "UpgradePriceCost");
            MainSlot = SafeInit(Container, "Building (0)");
            // River slots are added in order, so RiverSlots[0] holds "Building (1)" and
            // RiverSlots[5] holds "Building (6)".
            RiverSlots.Add(SafeInit(Container, "Building (1)", false));
            RiverSlots.Add(SafeInit(Container, "Building (2)", false));
            RiverSlots.Add(SafeInit(Container, "Building (3)", false));
            RiverSlots.Add(SafeInit(Container, "Building (4)", false));
            RiverSlots.Add(SafeInit(Container, "Building (5)", false));
            RiverSlots.Add(SafeInit(Container, "Building (6)", false));
            // SafeInit(parent) resolves the same root name the base class used for Container. The
            // crane and the "Row 4" rule text are therefore found under that root object, and the
            // rule text keeps its scene-defined active state.
            CraneControl = new CraneControl(SafeInit(parent), "Crane Exchange");
            Rules = new HelpBuildingRuleText(SafeInit(parent), "Row 4", null);
        }
    }

    /// <summary>
    /// One cell of an exchange grid, holding five player markers named "Player0" to "Player4".
    /// </summary>
    internal class Cell : SettingsUiMap.SelfInitializer
    {
        public List<GameObject> Players;
        public GameObject Container;

        /// <summary>
        /// Reads the player list from the game state at construction time. The cell must therefore
        /// be built after players exist, and it does not react if the player count changes later.
        /// </summary>
        public Cell(GameObject parent, string cell)
        {
            Container = SafeInit(parent, cell);
            Players = new List<GameObject>();
            // Example: with three players, markers 0 to 2 are shown and tinted with each player's
            // colour, and markers 3 and 4 are hidden. The fixed count of five caps how many
            // players a cell can show.
            for (int i = 0; i < 5; i++)
            {
                Players.Add(SafeInit(Container, string.Format("Player{0}", i)));
                if (GameManager.Info.Manager.GameState.Players.Count > i)
                {
                    Players[i].SetActive(true);
                    Players[i].GetComponent<Image>().color = (GameManager.Info.Manager.GameState.Players[i] as Player).colour;
                }
                else
                {
                    Players[i].SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// One row of an exchange grid: a label, a limit display and five cells. Each cell resolves
    /// five player markers, so one row performs 25 marker lookups.
    /// </summary>
    internal class ExchangeRow : SettingsUiMap.SelfInitializer
    {
        public GameObject Container;
        public GameObject Label;
        public GameObject Limit;
        public List<Cell> Cells;

        public ExchangeRow(GameObject parent, string rowContainer, bool allowUnsafe = false)
        {
            // Assigned before any lookup, so every SafeInit call below runs with the caller's
            // allowUnsafe value.
            this.allowUnsafe = allowUnsafe;
            Container = SafeInit(parent, rowContainer);
            Label = SafeInit(Container, "Label");
            Limit = SafeInit(Container, "Limit");
            Cells = new List<Cell>();
            for (int i = 0; i < 5; i++)
            {
                // Cells are named "Cell (0)" to "Cell (4)", so Cells[i] matches the cell with that
                // number.
                Cells.Add(new Cell(Container, string.Format("Cell ({0})", i)));
            }
        }
    }

    /// <summary>
    /// Garrison sub-action: a warning, details, a tile count with decrease and increase buttons,
    /// supply and strength counts, and an info row. All are found under the sub-action's Container.
    /// </summary>
    internal class GarrisonAction : SubAction
    {
        public GameObject Warning;
        public GameObject GarrisonDetails;

        public GameObject TileDecrease;
        public GameObject TileIncrease;
        public GameObject TileCount;
        public GameObject SupplyCount;
        public GameObject StrengthCount;
        public GameObject InfoRow;

        internal GarrisonAction(string parent, string back = "BackButton", string finish = "FinishButton") : base(parent, back, finish)
        {
            Warning = SafeInit(Container, "GarrisonWarning");
            GarrisonDetails = SafeInit(Container, "GarrisonDetails");
            TileDecrease = SafeInit(Container, "TileLeftButton");
            TileCount = SafeInit(Container, "TileCount");
            TileIncrease = SafeInit(Container, "TileRightButton");
            SupplyCount = SafeInit(Container, "SupplyCount");
            StrengthCount = SafeInit(Container, "StrengthCount");
            InfoRow = SafeInit(Container, "InfoRow");
        }
    }

    /// <summary>
    /// Raid sub-action. It adds a city picker and a campaign preview for each player, plus one
    /// neutral preview, to a tile counter like the garrison one.
    /// </summary>
    internal class RaidAction : SubAction
    {
        public GameObject Warning;
        public GameObject CityLeft;
        public GameObject CityRight;
        public GameObject CityName;
        public GameObject CityDetails;
        public List<CampaignPreview> PlayerCampaignContributions;
        public CampaignPreview NeutralCampaignContribution;

        public GameObject RaidDetails;
        public GameObject TileDecrease;
        public GameObject TileIncrease;
        public GameObject TileCount;
        public GameObject ExtraAddedThisTurnCount;
        public GameObject TotalCampaignStrength;
        public GameObject InfoRow;

        /// <summary>
        /// Built by Init on "Phase3SubActions", so these children are looked up inside the
        /// phase-three sub-action container.
        /// </summary>
        internal RaidAction(string parent, string back = "BackButton", string finish = "FinishButton") : base(parent, back, finish)
        {
            Warning = SafeInit(Container, "RaidWarning");
            CityDetails = SafeInit(Container, "CityDetails");
            CityLeft = SafeInit(Container, "CityLeftButton");
            CityName = SafeInit(Container, "CityTitle");
            CityRight = SafeInit(Container, "CityRightButton");
            RaidDetails = SafeInit(Container, "RaidDetails");
            TileDecrease = SafeInit(Container, "TileLeftButton");
            TileCount = SafeInit(Container, "TileCount");
            TileIncrease = SafeInit(Container, "TileRightButton");
            // The field names differ from the scene names here. ExtraAddedThisTurnCount is the
            // object "SupplyCount" and TotalCampaignStrength is "StrengthCount".
            ExtraAddedThisTurnCount = SafeInit(Container, "SupplyCount");
            TotalCampaignStrength = SafeInit(Container, "StrengthCount");
            InfoRow = SafeInit(Container, "InfoRow");
            PlayerCampaignContributions = new List<CampaignPreview>();
            // PlayerCampaignContributions[i] is "Column_i" for i from 0 to 4. "Column_5" is kept
            // apart as the neutral contribution.
            PlayerCampaignContributions.Add(new CampaignPreview(Container, "Column_0"));
            PlayerCampaignContributions.Add(new CampaignPreview(Container, "Column_1"));
            PlayerCampaignContributions.Add(new CampaignPreview(Container, "Column_2"));
            PlayerCampaignContributions.Add(new CampaignPreview(Container, "Column_3"));
            PlayerCampaignContributions.Add(new CampaignPreview(Container, "Column_4"));
            NeutralCampaignContribution = new CampaignPreview(Container, "Column_5");
        }
    }

    /// <summary>
    /// One hex tile in the pillage views: a weapon count display and Up and Down controls, all
    /// under the tile's own container.
    /// </summary>
    internal class PillageTile : InterfaceComponent
    {
        public GameObject WeaponDisplay;
        public GameObject Up;
        public GameObject Down;

        internal PillageTile(GameObject parent, string myName) : base(parent, myName)
        {
            WeaponDisplay = SafeInit(Container, "WeaponCountDisplay");
            Up = SafeInit(Container, "Up");
            Down = SafeInit(Container, "Down");
        }
    }

    /// <summary>
    /// Modal for assigning pillage casualties across the six tiles around a target tile.
    /// </summary>
    internal class PillageAttackCasualties : InterfaceComponent
    {
        public PillageTile TopLeft, BottomLeft, Bottom, BottomRight, TopRight, Top;
        public GameObject TargetTile;
        public GameObject Panel, Accept, Instructions;

        internal PillageAttackCasualties(string parent) : base(parent)
        {
            Instructions = SafeInit(Container, "Instructions");
            Panel = SafeInit(Container, "PillagePanel");
            // Each tile position maps to a fixed scene name: TopLeft is "Tile1", then clockwise
            // through BottomLeft, Bottom, BottomRight and TopRight to Top, which is "Tile6". Code
            // that addresses tiles by number relies on this mapping.
            TopLeft = new PillageTile(Container, "Tile1");
            BottomLeft = new PillageTile(Container, "Tile2");
            Bottom = new PillageTile(Container, "Tile3");
            BottomRight = new PillageTile(Container, "Tile4");
            TopRight = new PillageTile(Container, "Tile5");
            Top = new PillageTile(Container, "Tile6");
            TargetTile = SafeInit(Container, "CenterTile");
            Accept = SafeInit(Container, "Accept");

            // Hidden once all children are resolved, so the modal starts closed.
            Container.SetActive(false);
        }
    }

    /// <summary>
    /// Road-building sub-action made of four step containers. Some controls sit inside a specific
    /// step.
    /// </summary>
    internal class BuildRoadSubAction : SubAction
    {
        public GameObject Warning;
        public GameObject Info;
        public GameObject BridgeToggle;
        public GameObject RoadToggle;
        public GameObject Step1, Step2, Step3, Step4;

        internal BuildRoadSubAction(string parent, string back = "BackButton", string finish = "FinishButton") : base(parent, back, finish)
        {
            Step1 = SafeInit(Container, "Step1");
            Step2 = SafeInit(Container, "Step2");
            Step3 = SafeInit(Container, "Step3");
            Step4 = SafeInit(Container, "Step4");
            // Warning, Info and the two toggles are looked up inside Step2, Step3 and Step4, so
            // the steps must be resolved first.
            Warning = SafeInit(Step2, "Road Warning");
            Info = SafeInit(Step3, "Road Info");
            BridgeToggle = SafeInit(Step4, "Bridge");
            RoadToggle = SafeInit(Step4, "Road");
        }
    }

    /// <summary>
    /// Pillage sub-action: two step containers, the six neighbouring tiles around a target, attack
    /// and defence bonus breakdowns, and result values.
    /// </summary>
    internal class PillageSubAction : SubAction
    {
        public GameObject Step1;
        public GameObject Step2;
        public PillageTile TopLeft, BottomLeft, Bottom, BottomRight, TopRight, Top;
        public List<PillageTile> Neighbours;
        public GameObject TargetTile;

        public GameObject AttackBonus0;
        public GameObject AttackBonus1;
        public GameObject AttackBonus2;
        public GameObject AttackBonus3;
        public GameObject AttackTotal;

        public GameObject DefenseBonus0;
        public GameObject DefenseBonus1;
        public GameObject DefenseBonus2;
        public GameObject DefenseBonus3;
        public GameObject DefenseTotalBonus;

        public GameObject AttackersDead;
        public GameObject DefendersDead;
        public GameObject ResourcesLooted;
        public GameObject PillageTokens;
        public GameObject Instructions;

        internal PillageSubAction(string parent, string back = "BackButton", string finish = "FinishButton") : base(parent, back, finish)
        {
            Step1 = SafeInit(Container, "Step1");
            Step2 = SafeInit(Container, "Step2");
            Instructions = SafeInit(Container, "PillagingInstructions");
            // The six tiles are looked up inside Step2, not directly under Container, and they use
            // the same "Tile1" to "Tile6" position mapping as PillageAttackCasualties.
            TopLeft = new PillageTile(Step2, "Tile1");
            BottomLeft = new PillageTile(Step2, "Tile2");
            Bottom = new PillageTile(Step2, "Tile3");
            BottomRight = new PillageTile(Step2, "Tile4");
            TopRight = new PillageTile(Step2, "Tile5");
            Top = new PillageTile(Step2, "Tile6");
            // Neighbours keeps the Tile1 to Tile6 order, so Neighbours[i] is the tile named "Tile"
            // followed by i + 1.
            Neighbours = new List<PillageTile>() { TopLeft, BottomLeft, Bottom, BottomRight, TopRight, Top };

            // The target tile is resolved under Container, while its neighbours are under Step2.
            TargetTile = SafeInit(Container, "CenterTile");

            // Bonus index meaning comes from the scene names. For attack: 0 is garrison, 1
            // barracks, 2 stable, 3 arsenal. For defence: 0 garrison, 1 barracks, 2 fort, 3
            // castle.
            AttackBonus0 = SafeInit(Container, "AttackGarrison");
            AttackBonus1 = SafeInit(Container, "AttackBarracksBonus");
            AttackBonus2 = SafeInit(Container, "AttackStableBonus");
            AttackBonus3 = SafeInit(Container, "AttackArsenalBonus");
            AttackTotal = SafeInit(Container, "AttackTotalBonus");

            DefenseBonus0 = SafeInit(Container, "DefenseGarrison");
            DefenseBonus1 = SafeInit(Container, "DefenseBarracksBonus");
            DefenseBonus2 = SafeInit(Container, "DefenseFortBonus");
            DefenseBonus3 = SafeInit(Container, "DefenseCastleBonus");
            DefenseTotalBonus = SafeInit(Container, "DefenseTotalBonus");

            // The scene object for AttackersDead is named "AttacksDeadValue", not
            // "AttackersDeadValue".
            AttackersDead = SafeInit(Container, "AttacksDeadValue");
            DefendersDead = SafeInit(Container, "DefendersDeadValue");
            ResourcesLooted = SafeInit(Container, "ResourcesLooted");
            PillageTokens = SafeInit(Container, "PillageTokens");
        }
    }

    /// <summary>
    /// Announcement with a container and two text children whose names the caller supplies.
    /// </summary>
    internal class AnnouncementPanel : InterfaceComponent
    {
        public GameObject SubText1, SubText2;

        internal AnnouncementPanel(GameObject parent, string myContainer, string subText1, string subText2) : base(parent, myContainer)
        {
            SubText1 = SafeInit(Container, subText1);
            SubText2 = SafeInit(Container, subText2);
        }
    }

    /// <summary>
    /// Modal for choosing loot, with one TradeItemRow per resource type and a counter. It starts
    /// hidden.
    /// </summary>
    internal class PillageModal : InterfaceComponent
    {
        public GameObject ResourceCounter;

        public TradeItemRow Wheat, Stone, Timber, Gold, Iron, Artifacts, Ducats, Sculpture, Planks, Scaffolds, Tools, Weapons;
        public List<TradeItemRow> Rows;
        public GameObject LootButton;
        public GameObject Panel;

        public PillageModal(string parent) : base(parent)
        {
            Panel = SafeInit(Container, "PillagePanel");
            ResourceCounter = SafeInit(Panel, "ResourceCounter");
            LootButton = SafeInit(Panel, "LootButton");
            // Each row is created for its resource type, then bound to its scene object. Init
            // returns the row, which is what gets assigned.
            Wheat = new TradeItemRow(ResourceType.Wheat).Init(SafeInit(Panel, "Wheat"), true);
            Stone = new TradeItemRow(ResourceType.Stone).Init(SafeInit(Panel, "Stone"), true);
            // The row stored as Timber is bound to the scene object "Timber" but carries
            // ResourceType.Wood.
            Timber = new TradeItemRow(ResourceType.Wood).Init(SafeInit(Panel, "Timber"), true);
            Gold = new TradeItemRow(ResourceType.Gold).Init(SafeInit(Panel, "Gold"), true);
            Iron = new TradeItemRow(ResourceType.Iron).Init(SafeInit(Panel, "Iron"), true);
            Artifacts = new TradeItemRow(ResourceType.Artifact).Init(SafeInit(Panel, "Artifacts"), true);
            Ducats = new TradeItemRow(ResourceType.Ducat).Init(SafeInit(Panel, "Ducats"), true);
            Sculpture = new TradeItemRow(ResourceType.Sculpture).Init(SafeInit(Panel, "Sculpture"), true);
            Planks = new TradeItemRow(ResourceType.Planks).Init(SafeInit(Panel, "Planks"), true);
            Scaffolds = new TradeItemRow(ResourceType.Scaffolds).Init(SafeInit(Panel, "Scaffolds"), true);
            Tools = new TradeItemRow(ResourceType.Tools).Init(SafeInit(Panel, "Tools"), true);
            Weapons = new TradeItemRow(ResourceType.Weapons).Init(SafeInit(Panel, "Weapons"), true);
            // Rows keeps the same twelve rows in declaration order, so code can loop over all of
            // them.
            Rows = new List<TradeItemRow>() { Wheat, Stone, Timber, Gold, Iron, Artifacts, Ducats, Sculpture, Planks, Scaffolds, Tools, Weapons };

            Container.SetActive(false);
        }
    }

    /// <summary>
    /// Rule text area with a scrollbar, filled from the rules library for a building or a public
    /// work.
    /// </summary>
    internal class HelpBuildingRuleText : InterfaceComponent
    {
        public GameObject RuleText;
        public GameObject RuleTextContainer;
        public Scrollbar RuleTextScroll;

        /// <summary>
        /// With setActive null the container's active state is left as the scene defines it. With
        /// true or false it is set to that value.
        /// </summary>
        public HelpBuildingRuleText(GameObject container, string componentName, bool? setActive) : base(container, componentName)
        {
            RuleText = SafeInit(Container, "BuildingRules");
            RuleTextContainer = SafeInit(RuleText, "Text (TMP)");
            // Uses the first Scrollbar found among RuleText's children, in Unity's search order.
            RuleTextScroll = RuleText.GetComponentInChildren<Scrollbar>();
            if (setActive.HasValue)
            {
                Container.SetActive(setActive.Value);
            }
        }

        /// <summary>
        /// The rule text directly inside the given container.
        /// </summary>
        public HelpBuildingRuleText(GameObject container) : base(container)
        {
            RuleText = SafeInit(Container, "BuildingRules");
            RuleTextContainer = SafeInit(RuleText, "Text (TMP)");
            RuleTextScroll = RuleText.GetComponentInChildren<Scrollbar>();
        }

        /// <summary>
        /// Static, so one cached reference is shared by every instance of this class.
        /// </summary>
        static GameManager Manager;
        /// <summary>
        /// Looks up the GameManager only while the cached reference is still null. Later calls
        /// reuse the first result.
        /// </summary>
        private void Init()
        {
            
            if (Manager == null)
            {
                Manager = GameObject.FindObjectOfType<GameManager>();
            }
        }

        /// <summary>
        /// Resets the scrollbar to 1 before setting the text, so each shown building opens at the
        /// same scroll position. BuildingType.None shows empty text instead of calling the rules
        /// library.
        /// </summary>
        public void Show(BuildingType building)
        {
            Init();
            RuleTextScroll.value = 1;
            // "is BuildingType.None" is a constant pattern and behaves like an equality test.
            var fullText = building is BuildingType.None ? "" : GameManager.Info.Manager.Rules.RuleText.GetText(building, 28);
            RuleTextContainer.GetComponent<TextMeshProUGUI>().text = fullText;
        }

        /// <summary>
        /// Same steps as the building overload, but for public works. PublicWorkType.None clears
        /// the text.
        /// </summary>
        public void Show(PublicWorkType pw)
        {
            Init();
            RuleTextScroll.value = 1;
            var fullText = pw is PublicWorkType.None ? "" : GameManager.Info.Manager.Rules.RuleText.GetText(pw, 28);
            RuleTextContainer.GetComponent<TextMeshProUGUI>().text = fullText;
        }
    }

    /// <summary>
    /// Help page for a single building: image, name, four help rows, two cost toggles and rule
    /// text. It starts hidden.
    /// </summary>
    internal class HelpBuildingDescriptionPage : InterfaceComponent
    {
        public GameObject BuildingImage;
        public GameObject BuildingName;

        public GameObject HelpRow1;
        public GameObject HelpRow2;
        public GameObject HelpRow3;
        public GameObject HelpRow4;

        public GameObject LeftToggle;
        public GameObject RightToggle;

        public HelpBuildingRuleText Rules;

        public HelpBuildingDescriptionPage(GameObject container, string componentName) : base(container, componentName)
        {
            BuildingImage = SafeInit(Container, "BuildingImage");
            BuildingName = SafeInit(Container, "BuildingName");
            HelpRow1 = SafeInit(Container, "HelpRow_1");
            HelpRow2 = SafeInit(Container, "HelpRow_2");
            HelpRow3 = SafeInit(Container, "HelpRow_3");
            HelpRow4 = SafeInit(Container, "HelpRow_4");
            // The rule text sits in "Row (2)" and passes null, so it keeps its scene-defined
            // active state.
            Rules = new HelpBuildingRuleText(Container, "Row (2)", null);
            LeftToggle = SafeInit(Container, "LeftCostToggle");
            RightToggle = SafeInit(Container, "RightCostToggle");
            Container.SetActive(false);
        }
    }

    /// <summary>
    /// One column of four help rows, used twice by PublicWorksHelpDescriptionPage.
    /// </summary>
    internal class HelpDescriptionColumn : InterfaceComponent
    {
        public GameObject HelpRow1;
        public GameObject HelpRow2;
        public GameObject HelpRow3;
        public GameObject HelpRow4;

        public HelpDescriptionColumn(GameObject container, string componentName) : base(container, componentName)
        {
            HelpRow1 = SafeInit(Container, "HelpRow_1");
            HelpRow2 = SafeInit(Container, "HelpRow_2");
            HelpRow3 = SafeInit(Container, "HelpRow_3");
            HelpRow4 = SafeInit(Container, "HelpRow_4");
        }
    }

    /// <summary>
    /// Help page for a single public work. It holds its own rule text fields instead of using
    /// HelpBuildingRuleText. It starts hidden.
    /// </summary>
    internal class PublicWorksHelpDescriptionPage : InterfaceComponent
    {
        public GameObject Image;
        public GameObject Name;
        public GameObject RuleText;
        public GameObject RuleTextContainer;
        public Scrollbar RuleTextScroll;
        public HelpDescriptionColumn Left;
        public HelpDescriptionColumn Right;

        public GameObject LeftToggle;
        public GameObject RightToggle;

        public PublicWorksHelpDescriptionPage(GameObject container, string componentName) : base(container, componentName)
        {
            Image = SafeInit(Container, "WonderImage");
            Name = SafeInit(Container, "WonderName");
            Left = new HelpDescriptionColumn(Container, "LeftColumn");
            Right = new HelpDescriptionColumn(Container, "RightColumn");
            LeftToggle = SafeInit(Container, "LeftCostToggle");
            RightToggle = SafeInit(Container, "RightCostToggle");
            RuleText = SafeInit(Container, "WonderRules");
            RuleTextContainer = SafeInit(RuleText, "Text (TMP)");
            // As in HelpBuildingRuleText, this is the first Scrollbar found under the rules
            // object.
            RuleTextScroll = RuleText.GetComponentInChildren<Scrollbar>();
            Container.SetActive(false);
        }
    }

    /// <summary>
    /// History list page. The list's "Content" child is the parent that history entries would go
    /// under.
    /// </summary>
    internal class HistoryPage : InterfaceComponent
    {
        public GameObject HistoryList;
        public GameObject HistoryListContent;

        /// <summary>
        /// base(componentName) resolves the page by its own name, not relative to the history
        /// panel's container.
        /// </summary>
        public HistoryPage(string componentName) : base(componentName)
        {
            HistoryList = SafeInit(Container, "HistoryList");
            HistoryListContent = SafeInit(HistoryList, "Content");
        }
    }

    /// <summary>
    /// List of public works in the help panel, resolved by name from the root like HistoryPage.
    /// </summary>
    internal class HelpPublicWorksPage : InterfaceComponent
    {
        public GameObject PublicWorksList;
        public GameObject PublicWorksListContent;

        public HelpPublicWorksPage(string componentName) : base(componentName)
        {
            PublicWorksList = SafeInit(Container, "WonderList");
            PublicWorksListContent = SafeInit(PublicWorksList, "Content");
        }
    }

    /// <summary>
    /// Help page listing buildings, with four filter buttons and a scrollable content area.
    /// </summary>
    internal class HelpBuildingPage : InterfaceComponent
    {
        public Button AllBuildings;
        public Button Tier1Buildings;
        public Button Tier2Buildings;
        public Button Tier3Buildings;

        public GameObject BuildingsList;
        public GameObject BuildingsListContent;

        public HelpBuildingPage(string componentName) : base(componentName)
        {
            // GetComponent returns the Button on each filter object. If an object has no Button,
            // the field stays null.
            AllBuildings = SafeInit(Container, "AllBuildingsFilter").GetComponent<Button>();
            Tier1Buildings = SafeInit(Container, "Tier1BuildingsFilter").GetComponent<Button>();
            Tier2Buildings = SafeInit(Container, "Tier2BuildingsFilter").GetComponent<Button>();
            Tier3Buildings = SafeInit(Container, "Tier3BuildingsFilter").GetComponent<Button>();

            BuildingsList = SafeInit(Container, "BuildingsList");
            BuildingsListContent = SafeInit(BuildingsList, "Content");
        }
    }

    /// <summary>
    /// Landing page of the help panel, with four topic buttons.
    /// </summary>
    internal class HelpMainPage : InterfaceComponent
    {
        public Button BuildingsHelp;
        public Button PublicWorksHelp;
        public Button RulesHelp;
        public Button ResourcesHelp;

        public HelpMainPage(string componentName) : base(componentName)
        {
            BuildingsHelp = SafeInit(Container, "BuildingsHelp").GetComponent<Button>();
            PublicWorksHelp = SafeInit(Container, "PublicWorksHelp").GetComponent<Button>();
            RulesHelp = SafeInit(Container, "RulesHelp").GetComponent<Button>();
            ResourcesHelp = SafeInit(Container, "ResourcesHelp").GetComponent<Button>();
        }
    }

    /// <summary>
    /// Help panel controller. It wires the open, expand, close and back buttons and moves between
    /// the main, list and description pages. It starts hidden and shows only the main page when
    /// opened.
    /// </summary>
    internal class HelpPanelComponent : InterfaceComponent
    {
        public Button Back;
        public GameObject Expand;
        public GameObject Shrink;
        public GameObject Caller;
        public HelpBuildingPage Buildings;
        public HelpPublicWorksPage PublicWorks;
        public HelpBuildingDescriptionPage BuildingDescription;
        public PublicWorksHelpDescriptionPage PublicWorksDescription;
        public HelpMainPage MainPage;

        public bool Expanded { get; protected set; }
        /// <summary>
        /// Panel widths for the normal and expanded states. Rule text uses font size 28 at normal
        /// width and 35 when expanded.
        /// </summary>
        private float regularWidth = 500.0f;
        private float expandedWidth = 830.0f;

        public HelpPanelComponent(string callerName, string componentName) : base(componentName)
        {
            // The list and main pages are resolved by name from the root. The two description
            // pages are resolved under this panel's Container.
            Buildings = new HelpBuildingPage("Help_BuildingsView");
            BuildingDescription = new HelpBuildingDescriptionPage(Container, "Help_SpecificBuilding");
            PublicWorks = new HelpPublicWorksPage("Help_PublicWorks");
            PublicWorksDescription = new PublicWorksHelpDescriptionPage(Container, "Help_SpecificPublicWork");
            MainPage = new HelpMainPage("Help_MainView");

            Back = SafeInit(Container, "BackButton").GetComponent<Button>();
            Caller = SafeInit(callerName);
            Expand = SafeInit(Container, "Expand_Help");
            Shrink = SafeInit(Container, "Close_Help");

            // Opening through the caller button always applies the normal width and the normal
            // font sizes, shows the panel, then asks the rows to resize.
            Caller.GetComponent<Button>().onClick.AddListener(() =>
            {
                Container.GetComponent<RectTransform>().SetWidth(regularWidth);
                BuildingDescription.Rules.RuleTextContainer.GetComponent<TextMeshProUGUI>().fontSize = 28;
                PublicWorksDescription.RuleTextContainer.GetComponent<TextMeshProUGUI>().fontSize = 28;
                Container.SetActive(true);
                Recalculate();
            });

            // Does nothing if already expanded. Otherwise it widens the panel, enlarges the rule
            // fonts, redraws any description page currently visible so its layout follows the new
            // size, and hides the Expand button.
            Expand.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (Expanded) return;
                Container.GetComponent<RectTransform>().SetWidth(expandedWidth);
                Expanded = true;
                BuildingDescription.Rules.RuleTextContainer.GetComponent<TextMeshProUGUI>().fontSize = 35;
                if(BuildingDescription.Container.activeInHierarchy)
                {
                    BuildingDescription.Container.GetComponent<BuildingHelpDescription>().Redraw();
                }
                PublicWorksDescription.RuleTextContainer.GetComponent<TextMeshProUGUI>().fontSize = 35;
                if(PublicWorksDescription.Container.activeInHierarchy)
                {
                    PublicWorksDescription.Container.GetComponent<PublicWorksHelpDescription>().Redraw();
                }
                Expand.SetActive(false);
                Recalculate();
            });

            // Acts as close when the panel is at normal width. When expanded, it only returns to
            // normal width and fonts, restores the Expand button, and redraws visible description
            // pages.
            Shrink.GetComponent<Button>().onClick.AddListener(() =>
            {
                if(!Expanded)
                {
                    Container.SetActive(false);
                    return;
                }
                Container.GetComponent<RectTransform>().SetWidth(regularWidth);
                Expanded = false;
                Expand.SetActive(true);
                BuildingDescription.Rules.RuleTextContainer.GetComponent<TextMeshProUGUI>().fontSize = 28;
                if(BuildingDescription.Container.activeInHierarchy)
                {
                    BuildingDescription.Container.GetComponent<BuildingHelpDescription>().Redraw();
                }
                PublicWorksDescription.RuleTextContainer.GetComponent<TextMeshProUGUI>().fontSize = 28;
                if(PublicWorksDescription.Container.activeInHierarchy)
                {
                    PublicWorksDescription.Container.GetComponent<PublicWorksHelpDescription>().Redraw();
                }
                Recalculate();
            });

            // Steps back one level based on the first visible page found, in this check order:
            // building list to main, building description to building list, public work
            // description to public works list, public works list to main, and main closes the
            // panel. If two pages were visible at once, the earlier check wins.
            Back.onClick.AddListener(() =>
            {
                if (Buildings.Container.activeInHierarchy)
                {
                    Buildings.Container.SetActive(false);
                    MainPage.Container.SetActive(true);
                }
                else if (BuildingDescription.Container.activeInHierarchy)
                {
                    BuildingDescription.Container.SetActive(false);
                    Buildings.Container.SetActive(true);
                }
                else if (PublicWorksDescription.Container.activeInHierarchy)
                {
                    PublicWorksDescription.Container.SetActive(false);
                    PublicWorks.Container.SetActive(true);
                }
                else if (PublicWorks.Container.activeInHierarchy)
                {
                    PublicWorks.Container.SetActive(false);
                    MainPage.Container.SetActive(true);
                }
                else if (MainPage.Container.activeInHierarchy)
                {
                    Container.SetActive(false);
                }
                Recalculate();
            });

            // Switches from the main page to the building list.
            MainPage.BuildingsHelp.onClick.AddListener(() =>
            {
                MainPage.Container.SetActive(false);
                Buildings.Container.SetActive(true);
                Recalculate();
            });

            // Switches from the main page to the public works list.
            MainPage.PublicWorksHelp.onClick.AddListener(() =>
            {
                MainPage.Container.SetActive(false);
                PublicWorks.Container.SetActive(true);
                Recalculate();
            });

            // Sets the starting state: only the main page is visible among the pages, and the
            // whole panel is hidden until the caller button opens it.
            Buildings.Container.SetActive(false);
            BuildingDescription.Container.SetActive(false);
            PublicWorks.Container.SetActive(false);
            PublicWorksDescription.Container.SetActive(false);
            MainPage.Container.SetActive(true);
            Container.SetActive(false);
        }

        /// <summary>
        /// Marks the ResizeControllers on the "Row" and "Row 2" children as dirty so they lay out
        /// again. Transform.Find returns null for a missing child, so both rows must exist directly
        /// under Container.
        /// </summary>
        public void Recalculate()
        {
            Container.transform.Find("Row").GetComponent<ResizeController>().SetDirty();
            Container.transform.Find("Row 2").GetComponent<ResizeController>().SetDirty();
        }
    }

    /// <summary>
    /// Modal shown when another player asks to undo, with allow and decline buttons and an info
    /// text. It starts hidden.
    /// </summary>
    internal class RequestUndoModal : InterfaceComponent
    {
        internal GameObject DeclineButton, AllowButton;
        internal GameObject Panel, Text;

        public RequestUndoModal(string name) : base(name)
        {
            Panel = SafeInit(Container, "UndoPanel");
            AllowButton = SafeInit(Container, "AllowUndoButton");
            DeclineButton = SafeInit(Container, "UndoDeclineButton");
            Text = SafeInit(Container, "RequestInfoText");

            Container.SetActive(false);
        }
    }

    /// <summary>
    /// History panel controller. It has the same open, expand and close pattern as the help panel,
    /// with different widths and no font changes. Back always closes the panel.
    /// </summary>
    internal class HistoryPanelComponent : InterfaceComponent
    {
        public Button Back;
        public GameObject Expand;
        public GameObject Shrink;
        public GameObject Caller;
        public HistoryPage History;

        public bool Expanded { get; protected set; }
        private float regularWidth = 600.0f;
        private float expandedWidth = 930.0f;

        public HistoryPanelComponent(string callerName, string componentName) : base(componentName)
        {
            History = new HistoryPage("History_List");

            Back = SafeInit(Container, "BackButton").GetComponent<Button>();
            Caller = SafeInit(callerName);
            Expand = SafeInit(Container, "Expand_History");
            Shrink = SafeInit(Container, "Close_History");

            // Opening always resets the panel to its normal width before showing it.
            Caller.GetComponent<Button>().onClick.AddListener(() =>
            {
                Container.GetComponent<RectTransform>().SetWidth(regularWidth);
                Container.SetActive(true);
                Recalculate();
            });

            Expand.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (Expanded) return;
                Container.GetComponent<RectTransform>().SetWidth(expandedWidth);
                Expanded = true;
                Expand.SetActive(false);
                Recalculate();
            });

            // When not expanded, this button closes the panel. When expanded, it only returns to
            // normal width and shows the Expand button again.
            Shrink.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (!Expanded)
                {
                    Container.SetActive(false);
                    return;
                }
                Container.GetComponent<RectTransform>().SetWidth(regularWidth);
                Expanded = false;
                Expand.SetActive(true);
                Recalculate();
            });

            // The history panel has a single page, so back simply hides the whole panel.
            Back.onClick.AddListener(() =>
            {
                Container.SetActive(false);
                Recalculate();
            });

            Container.SetActive(false);
        }

        public void Recalculate()
        {
            Container.transform.Find("Row").GetComponent<ResizeController>().SetDirty();
            Container.transform.Find("Row 2").GetComponent<ResizeController>().SetDirty();
        }
    }

    /// <summary>
    /// End-of-turn summary. Each player gets a column of rows, one per resource, showing how much
    /// that resource changed over the whole turn, during raids, and during favour.
    /// </summary>
    internal class EndOfTurnModal : InterfaceComponent
    {
        public List<GameObject> PlayerNames = new List<GameObject>();
        public List<GameObject> PlayerColumns = new List<GameObject>();
        public GameObject Panel, Close, PlayerNameRow, PlayerColumnRow, FavourSummary;

        /// <summary>
        /// Text colours from GetColour: positive is used for values above zero and negative for
        /// values below zero.
        /// </summary>
        private Color positive = new Color(21 / 255.0f, 118 / 255.0f, 0, 1);
        private Color negative = new Color(181 / 255.0f, 4 / 255.0f, 0, 1);
        /// <summary>
        /// Render wraps this value into the range of valid player indices. Scroll changes it by an
        /// increment.
        /// </summary>
        private int indexOfLeft = 0;

        public EndOfTurnModal(string parent) : base(parent)
        {
            // The Close button hands the modal's Container to GameBoardColliderDetector.CloseThis.
            Panel = SafeInit(Container, "EndTurnPanel");
            Close = SafeInit(Panel, "Close");
            Close.GetComponent<Button>().onClick.AddListener(() =>
            {
                GameBoardColliderDetector.CloseThis(Container);
            });

            PlayerNameRow = SafeInit(Panel, "PlayerNameRow");
            PlayerColumnRow = SafeInit(Panel, "PlayerColumnRow");
            // Five name slots and five columns are resolved, so the modal can show at most five
            // players. Populate indexes PlayerColumns by player index.
            for (int i = 0; i < 5; i++)
            {
                PlayerNames.Add(SafeInit(PlayerNameRow, string.Format("Player_{0}_Name", i)));
                PlayerColumns.Add(SafeInit(PlayerColumnRow, string.Format("Player_{0}_Raw_Column", i)));
            }

            FavourSummary = SafeInit(Panel, "CityFavourSummary");

            Container.SetActive(false);
        }

        /// <summary>
        /// Cached by Render so Scroll can redraw with the same data.
        /// </summary>
        RulesLibrary.Implementations.Base.EndTurnArgs _cachedArgs;
        List<ResourceType> cachedTypes;

        /// <summary>
        /// Wraps indexOfLeft by one step at either end. Example with 4 players: -1 becomes 3 and 4
        /// becomes 0. It then caches the arguments, rebuilds the column of every player in
        /// finalState, and shows the modal.
        /// </summary>
        public void Render(RulesLibrary.Implementations.Base.EndTurnArgs args, List<ResourceType> types)
        {
            if (indexOfLeft < 0)
            {
                indexOfLeft = GameManager.Info.Manager.GameState.Players.Count - 1;
            }
            else if (indexOfLeft >= GameManager.Info.Manager.GameState.Players.Count)
            {
                indexOfLeft = 0;
            }

            _cachedArgs = args;
            cachedTypes = types;

            // The loop bound comes from finalState. The other states used in Populate must have at
            // least as many players.
            for (int x = 0; x < _cachedArgs.finalState.Players.Count; x++)
            {
                Populate(x);
            }

            Container.SetActive(true);
        }

        /// <summary>
        /// Moves indexOfLeft by increment and redraws using the cached arguments.
        /// </summary>
        private void Scroll(int increment)
        {
            indexOfLeft += increment;
            Render(_cachedArgs, cachedTypes);
        }

        /// <summary>
        /// Rebuilds one player's column in this order: an empty title row, one row per reported
        /// resource, a header row with the labels "Ready", "Busy" and "Idle", and a final favour
        /// row.
        /// </summary>
        private void Populate(int index)
        {
            // Remove any existing summary list
            foreach (Transform child in PlayerColumns[index].transform) GameObject.Destroy(child.gameObject);

            // Draw title (empty)
            SetupRow(PlayerColumns[index].transform, ResourceType.Nothing);
            // Draw rows of resources we care about
            foreach (var t in cachedTypes)
            {
                // A continue inside this switch skips to the next resource in the foreach loop.
                // Favour, PlayerHumanCount and PlayerAiCount are left out here because the final
                // favour row reports them.
                switch(t)
                {
                    case ResourceType.Favour:
                        continue;
                    case ResourceType.PlayerHumanCount:
                    case ResourceType.PlayerAiCount:
                        continue;
                }

                // Each delta compares two snapshots of the same player. Example: original 5,
                // postTriggers 7, postRaid 4, postFavour 6, final 6 gives turn 1, raid -3, favour
                // 2.
                var turnAmount = _cachedArgs.finalState.Players[index].GetAmount(t) - _cachedArgs.originalState.Players[index].GetAmount(t);
                var raidAmount = _cachedArgs.postRaidState.Players[index].GetAmount(t) - _cachedArgs.postTriggersState.Players[index].GetAmount(t);
                var favourAmount = _cachedArgs.postFavourState.Players[index].GetAmount(t) - _cachedArgs.postRaidState.Players[index].GetAmount(t);
                SetupRow(PlayerColumns[index].transform, t, turnAmount.ToString(), raidAmount.ToString(), favourAmount.ToString());
            }

            // The labels are not numbers, so GetColour makes them black and SetupRow does not
            // raise their font size limit.
            SetupRow(PlayerColumns[index].transform, ResourceType.Nothing, "Ready", "Busy", "Idle");

            // This row's three columns hold the turn-long changes of Favour, PlayerHumanCount and
            // PlayerAiCount, matching the labels of the header row above.
            SetupRow(PlayerColumns[index].transform, ResourceType.Favour,
                ((_cachedArgs.finalState.Players[index].GetAmount(ResourceType.Favour) - _cachedArgs.originalState.Players[index].GetAmount(ResourceType.Favour))).ToString(),
                ((_cachedArgs.finalState.Players[index].GetAmount(ResourceType.PlayerHumanCount) - _cachedArgs.originalState.Players[index].GetAmount(ResourceType.PlayerHumanCount))).ToString(),
                ((_cachedArgs.finalState.Players[index].GetAmount(ResourceType.PlayerAiCount) - _cachedArgs.originalState.Players[index].GetAmount(ResourceType.PlayerAiCount))).ToString());

            // The summary is skipped when finalState has no RuleStateManager. Because Populate
            // runs once per player, the same sentence is written once for each player. It joins
            // "Name has favour" or "Name doesn't have favour" for each rival with ". ".
            var state = _cachedArgs.finalState.RuleStateManager;
            if (state != null)
            {
                // Summaries
                FavourSummary.GetComponent<TextMeshProUGUI>().text = string.Join(". ", _cachedArgs.finalState.City.Rivals.Select(x => x.Name + " " + (state.DoesCityQualifyForRewards(x.Name) ? "has" : "doesn't have") + " favour"));
            }
        }

        /// <summary>
        /// Instantiates the EndTurnRow prefab from Resources under parent and fills only the texts
        /// given. Null or empty strings leave that field as the prefab defines it.
        /// </summary>
        private void SetupRow(Transform parent, ResourceType type, string total = null, string raid = null, string favour = null)
        {
            var newRow = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/EndTurnRow"), parent) as GameObject;
            {
                var newRect = newRow.GetComponent<RectTransform>();
                // Anchors at the top edge across the full width, so with zero left and right
                // offsets the row spans the column.
                newRect.anchorMin = new Vector2(0, 1);
                newRect.anchorMax = new Vector2(1, 1);
                newRect.SetLeft(0);
                newRect.SetRight(0);
                newRow.GetComponent<ResizeController>().SetDirty();
                newRow.transform.localRotation = Quaternion.identity;
            }
            // The title icon is set only for real resources. ResourceType.Nothing rows keep the
            // prefab's image. The sprite comes from SpriteHelpReferences on the "GameInstance"
            // object.
            if (type != ResourceType.Nothing)
            {
                newRow.FindDescendant("TypeTitle").GetComponent<Image>().sprite = GameObject.Find("GameInstance").GetComponent<SpriteHelpReferences>().GetSprite(type);
            }

            int result;
            if (!string.IsNullOrEmpty(total))
            {
                newRow.FindDescendant("TotalAmount").GetComponent<TextMeshProUGUI>().text = total;
                newRow.FindDescendant("TotalAmount").GetComponent<TextMeshProUGUI>().color = GetColour(total);
                // Numeric values get a font size cap of 45. Text such as "Ready" keeps the
                // prefab's cap.
                if(int.TryParse(total, out result))
                {
                    newRow.FindDescendant("TotalAmount").GetComponent<TextMeshProUGUI>().fontSizeMax = 45;
                }
            }
            if (!string.IsNullOrEmpty(raid))
            {
                newRow.FindDescendant("RaidTitle").GetComponent<TextMeshProUGUI>().text = raid;
                newRow.FindDescendant("RaidTitle").GetComponent<TextMeshProUGUI>().color = GetColour(raid);
                if(int.TryParse(raid, out result))
                {
                    newRow.FindDescendant("RaidTitle").GetComponent<TextMeshProUGUI>().fontSizeMax = 45;
                }
            }
            if (!string.IsNullOrEmpty(favour))
            {
                newRow.FindDescendant("FavourTitle").GetComponent<TextMeshProUGUI>().text = favour;
                newRow.FindDescendant("FavourTitle").GetComponent<TextMeshProUGUI>().color = GetColour(favour);
                if(int.TryParse(favour, out result))
                {
                    newRow.FindDescendant("FavourTitle").GetComponent<TextMeshProUGUI>().fontSizeMax = 45;
                }
            }
        }

        /// <summary>
        /// Picks a text colour from the sign of the parsed value. Example: "-3" gives negative, "2"
        /// gives positive, while "0" and non-numbers like "Busy" give black.
        /// </summary>
        private Color GetColour(string line)
        {
            int value;
            if (!int.TryParse(line, out value) || value == 0)
            {
                return Color.black;
            }
            else if (value > 0)
            {
                return positive;
            }
            else
            {
                return negative;
            }
        }

        /// <summary>
        /// Shows the first count name slots and columns and hides the rest. It then builds a
        /// spacing string so the visible columns fill a total width of 60.
        /// </summary>
        internal void InitForPlayers(int count)
        {
            for (int i = 0; i < PlayerNames.Count; i++)
            {
                bool active = i < count;
                PlayerNames[i].SetActive(active);
                PlayerColumns[i].SetActive(active);
            }

            var nameRowController = PlayerNameRow.GetComponent<ColumnSpacingController>();
            var colRowController = PlayerColumnRow.GetComponent<ColumnSpacingController>();

            // Example: count 3 gives remainder 60 - 36 = 24 and startEnd 12, so the spacing string
            // is "_12,12,12,12,_12". Count 5 gives "_0,12,12,12,12,12,_0".
            int columnWidth = 12;
            int remainder = (60 - (columnWidth * count));
            int startEnd = remainder / 2;
            string spacing = string.Format("_{0},{1},_{2}", startEnd, string.Join(",", Enumerable.Repeat(columnWidth + "", count).ToArray()), startEnd);
            nameRowController.ColumnSpacing = spacing;
            colRowController.ColumnSpacing = spacing;
        }
    }

    /// <summary>
    /// One favour condition row: a toggle and its requirement text.
    /// </summary>
    internal class RewardCondition : InterfaceComponent
    {
        public GameObject Toggle;
        public GameObject Text;

        /// <summary>
        /// base(parent) resolves the row by name from the root, not relative to any container.
        /// ExchangeAction builds its rows from "Item1", "Item2" and "Item3" this way.
        /// </summary>
        public RewardCondition(string parent) : base(parent)
        {
            Toggle = SafeInit(Container, "Toggle");
            Text = SafeInit(Container, "Favour Req");
        }
    }

    /// <summary>
    /// Campaign preview column with a background and a text, resolved under the container given by
    /// the caller.
    /// </summary>
    internal class CampaignPreview : InterfaceComponent
    {
        public GameObject Background;
        public GameObject Text;

        public CampaignPreview(GameObject parent, string myContainer) : base(parent, myContainer)
        {
            Background = SafeInit(Container, "CampaignPreview");
            Text = SafeInit(Container, "CampaignPreviewText");
        }
    }

    /// <summary>
    /// City modal with two pages, raid info and trade exchange, plus favour and raid details. The
    /// page controls sit in "Row_1".
    /// </summary>
    internal class ExchangeAction : PageableSubAction
    {
        public GameObject Add;
        public GameObject ExchangeColumn;
        public GameObject UpgradeTitle;

        //Favours
        public GameObject CityName;
        public GameObject CityNameLeft;
        public GameObject CityNameRight;
        public GameObject FavourRequirements;
        public GameObject FavourStatus;
        public List<RewardCondition> RewardConditions;
        public GameObject Rewards;

        //Raiding
        public GameObject CityRewardTitle;
        public List<CampaignPreview> PlayerCampaignContributions;
        public CampaignPreview NeutralCampaignContribution;
        public GameObject CityStrength;
        public GameObject RaidRewards;

        public GameObject Panel;

        /// <summary>
        /// Pages were built from scene pages 2 and 3, so Pages[0] is "Page2", used as the raid
        /// page, and Pages[1] is "Page3", used as the trade page.
        /// </summary>
        public GameObject TradePage => Pages[1];
        public GameObject RaidPage => Pages[0];

        internal ExchangeAction(string parent, string back = "CancelButton", string finish = "AcceptExchange") : base(parent, "Row_1",
            (x) =>
            {
                // The heading receives the page index: index 1, the trade page, shows "City
                // Exchange", and every other index shows "City Info".
                return x == 1 ? "City Exchange" : "City Info";
            }, new int[] { 2, 3 }, back, finish)
        {
            // Some children are looked up under Panel and others under Container. Panel must be
            // resolved before the reward label and the campaign columns.
            Panel = SafeInit(Container, "ExchangePanel");
            Add = SafeInit(Container, "AddResource");
            CityRewardTitle = SafeInit(Panel, "RewardsLabel");
            ExchangeColumn = SafeInit(Container, "ExchangeColumn");
            UpgradeTitle = SafeInit(Container, "UpgradeTitle");
            CityName = SafeInit(Container, "CityName");
            CityNameLeft = SafeInit(Container, "LeftNamePage");
            CityNameRight = SafeInit(Container, "RightNamePage");
            FavourRequirements = SafeInit(Container, "FavourRequirements");
            FavourStatus = SafeInit(Container, "FavourStatus");
            RewardConditions = new List<RewardCondition>() { new RewardCondition("Item1"), new RewardCondition("Item2"), new RewardCondition("Item3") };
            Rewards = SafeInit(Container, "Rewards");
            PlayerCampaignContributions = new List<CampaignPreview>();
            // PlayerCampaignContributions[i] is "Column_i" under Panel for i from 0 to 4, and
            // "Column_5" is the neutral entry, as in RaidAction.
            PlayerCampaignContributions.Add(new CampaignPreview(Panel, "Column_0"));
            PlayerCampaignContributions.Add(new CampaignPreview(Panel, "Column_1"));
            PlayerCampaignContributions.Add(new CampaignPreview(Panel, "Column_2"));
            PlayerCampaignContributions.Add(new CampaignPreview(Panel, "Column_3"));
            PlayerCampaignContributions.Add(new CampaignPreview(Panel, "Column_4"));
            NeutralCampaignContribution = new CampaignPreview(Panel, "Column_5");
            CityStrength = SafeInit(Container, "CityStrength");
            RaidRewards = SafeInit(Container, "RaidRewards");
        }
    }

    /// <summary>
    /// Two-page sub-action with the page controls placed directly in Container, since pageParent is
    /// null. The heading turns index 0 into "Page 1 of 2" and index 1 into "Page 2 of 2".
    /// </summary>
    internal class ConvertInfoAction : PageableSubAction
    {
        internal ConvertInfoAction(string parent, string back = "BackButton", string finish = "FinishButton") : base(parent, null, (x) => string.Format("Page {0} of {1}", x + 1, 2), 2, back, finish)
        {
        }
    }

    /// <summary>
    /// Sub-action whose content is split into page objects. Exactly one page is visible at a time,
    /// tracked by ActiveIndex, and left and right buttons step through the pages with wraparound.
    /// </summary>
    internal class PageableSubAction : SubAction
    {
        internal List<GameObject> Pages;
        internal GameObject PageLeft;
        internal GameObject PageRight;
        internal GameObject PageCount;
        internal GameObject PageContainer;
        public int ActiveIndex { get; private set; }
        private Func<int, string> _heading;

        /// <summary>
        /// Resolves pages "Page1" to "PageN" for N = pages. ActiveIndex is still 0 at this point,
        /// so every page except the first is hidden.
        /// </summary>
        internal PageableSubAction(string parent, string pageParent, Func<int, string> heading, int pages, string back = "BackButton", string finish = "FinishButton") : base(parent, back, finish)
        {
            Pages = new List<GameObject>();
            for (int i = 1; i <= pages; i++)
            {
                Pages.Add(SafeInit(Container, string.Format("Page{0}", i)));
                if ((i - 1) != ActiveIndex) Pages[i - 1].SetActive(false);
            }

            _heading = heading;
            Setup(pageParent);
        }

        /// <summary>
        /// With an empty or null pageParent the arrows and counter are looked up in Container.
        /// Otherwise they are looked up in the named child. Both constructors call this after Pages
        /// and _heading are set, and the click handler relies on both.
        /// </summary>
        void Setup(string pageParent)
        {
            PageContainer = string.IsNullOrEmpty(pageParent) ? Container : SafeInit(Container, pageParent);
            PageLeft = SafeInit(PageContainer, "LeftPage");
            PageRight = SafeInit(PageContainer, "RightPage");
            PageCount = SafeInit(PageContainer, "PageCounter");

            // Hides the current page, moves by change and wraps around. Example with 3 pages:
            // index 2 plus 1 becomes 0, and index 0 minus 1 becomes 2. It then shows the new page
            // and writes its heading. Until the first change or SetPage, the counter keeps its
            // scene-defined text.
            var click = new Action<int>((change) =>
            {
                Pages[ActiveIndex].SetActive(false);
                ActiveIndex += change;
                if (ActiveIndex >= Pages.Count)
                {
                    ActiveIndex = 0;
                }
                else if (ActiveIndex < 0)
                {
                    ActiveIndex = Pages.Count - 1;
                }
                Pages[ActiveIndex].SetActive(true);
                PageCount.GetComponent<TextMeshProUGUI>().text = _heading(ActiveIndex);
            });
            PageLeft.GetComponent<Button>().onClick.AddListener(() =>
            {
                click(-1);
            });
            PageRight.GetComponent<Button>().onClick.AddListener(() =>
            {
                click(1);
            });
        }

        /// <summary>
        /// Same as the count-based constructor, but page names come from the array. For example, {
        /// 2, 3 } resolves "Page2" and "Page3" as indices 0 and 1.
        /// </summary>
        internal PageableSubAction(string parent, string pageParent, Func<int, string> heading, int[] pages, string back = "BackButton", string finish = "FinishButton") : base(parent, back, finish)
        {
            Pages = new List<GameObject>();
            for (int i = 0; i < pages.Length; i++)
            {
                Pages.Add(SafeInit(Container, string.Format("Page{0}", pages[i])));
                if (i != ActiveIndex) Pages[i].SetActive(false);
            }

            _heading = heading;
            Setup(pageParent);
        }

        /// <summary>
        /// Jumps straight to page v. There is no wraparound or range check: v must be a valid index
        /// into Pages, otherwise the List indexer throws after the current page has already been
        /// hidden.
        /// </summary>
        internal void SetPage(int v)
        {
            Pages[ActiveIndex].SetActive(false);
            ActiveIndex = v;
            Pages[ActiveIndex].SetActive(true);
            PageCount.GetComponent<TextMeshProUGUI>().text = _heading(v);
        }

        /// <summary>
        /// Shows or hides the counter and both arrows together.
        /// </summary>
        internal void SetCounterVisibility(bool visible)
        {
            PageCount.SetActive(visible);
            PageLeft.SetActive(visible);
            PageRight.SetActive(visible);
        }
    }

    /// <summary>
    /// Interface component that also resolves a back and a finish button inside its Container,
    /// under names the caller can override.
    /// </summary>
    internal class SubAction : InterfaceComponent
    {
        internal GameObject BackButton;
        internal GameObject FinishButton;

        internal SubAction(string parent, string back = "BackButton", string finish = "FinishButton") : base(parent)
        {
            BackButton = SafeInit(Container, back);
            FinishButton = SafeInit(Container, finish);
        }
    }

    /// <summary>
    /// Base wrapper holding one Container object. Subclasses resolve their children relative to it.
    /// </summary>
    internal class InterfaceComponent : SettingsUiMap.SelfInitializer
    {
        internal GameObject Container;

        /// <summary>
        /// Resolves the container by name through SafeInit, without a parent object.
        /// </summary>
        internal InterfaceComponent(string parent)
        {
            Container = SafeInit(parent);
        }

        /// <summary>
        /// Resolves the container as the named child of parent.
        /// </summary>
        internal InterfaceComponent(GameObject parent, string myContainer)
        {
            Container = SafeInit(parent, myContainer);
        }

        /// <summary>
        /// Uses the given object as the container directly, with no lookup.
        /// </summary>
        internal InterfaceComponent(GameObject container)
        {
            Container = container;
        }
    }
}
