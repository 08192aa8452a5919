/*
 * Routes the player's board interactions to the UI panel of whichever action is in progress, and
 * keeps those panels in a registry keyed by action name. Init fills the registry by finding scene
 * objects by name, and Activate shows one panel and hides the rest. MapAction handles clicks,
 * hovers and unhovers while an action is selected and picks a handler from the current action's
 * name. RefreshActions rebuilds the same panels for the tile that is already selected, without
 * selecting it again. Most handlers select the tile through GameManager and then ask
 * Phase2ButtonLogic or Phase3ButtonLogic to rebuild their UI, but the purchase handler writes its
 * button label, owner text and price text itself. All state is static, so Init must run before
 * Activate, GetOtherUiObjectsInPhase or MapActionToUiGameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HexGridStandard;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.UI;
using Coordinate = HexGridStandard.Coordinate;

/// <summary>
///     Provides utilities to manage what actions the player can currently perform.
/// </summary>
public class ActionManager
{
    // Available during Restoration Phase
    // Buy a tile
    private static GameObject BuySubMenu;

    /// <summary>
    /// Like the other panel fields, this is assigned only in Init, alongside its registry entry.
    /// </summary>
    private static GameObject FarmSubMenu;

    private static GameObject PlantSubMenu;

    private static GameObject PillageSubMenu;

    private static GameObject BuildSubMenu;

    private static GameObject UpgradeSubMenu;

    private static GameObject TradeSubMenu;

    // Public works
    private static GameObject PublicWorksMenu;

    private static GameObject ConvertSubMenu;
    private static GameObject GarrisonSubMenu;
    private static GameObject BuildRoadSubMenu;
    private static GameObject RaidSubMenu;

    /// <summary>
    /// Filled only by Init. BuyTile maps to the "BuyTileInfo" panel and ConstructWonder maps to
    /// "PublicWorksInfo". BuildBridge has no entry.
    /// </summary>
    private static Dictionary<ActionName, GameObject>
        _actionMenus = new Dictionary<ActionName, GameObject>();

    /// <summary>
    /// Guards Init, because Dictionary.Add throws on a duplicate key and a second unguarded pass
    /// would add every action again.
    /// </summary>
    private static bool _initialized;

    /// <summary>
    ///     Tries to determine what action is being performed and updates the manager accordingly
    /// </summary>
    public static void RefreshActions()
    {
        // Built from the current selection and player. Interaction and Tile2 keep their defaults,
        // because none of the handlers called here reads them.
        var actionParameters = new ActionParameters
        {
            Tile = GameManager.CurrentTile,
            Player = GameManager.Info.Manager.GameState.CurrentPlayer,
            GameState = GameManager.Info.Manager.GameState
        };

        // Runs before the null-tile return, because the purchase handler has its own branch for no
        // selection (Pass/Select button) that must still refresh.
        if (GameManager.Info.Manager.GameState.CurrentPhase == GamePhases.Restoration)
            SelectTileAndUpdatePurchaseMenu(actionParameters, false);

        // Every handler below needs a tile. Passing false keeps the existing selection instead of
        // selecting it again.
        if (GameManager.CurrentTile == null) return;

        // Only seven actions are refreshed here. BuildRoad, BuildBridge and RaidCity have no
        // refresh path, and this chain runs in every phase, including after the purchase refresh
        // above.
        if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name, ActionName.FarmResource))
            SelectTileAndUpdateFarmMenu(actionParameters, false);
        else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name, ActionName.PlantResource))
            SelectTileAndUpdatePlantMenu(actionParameters, false);
        else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name, ActionName.ConstructBuilding))
            SelectTileAndUpdateBuildMenu(actionParameters, false);
        else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name, ActionName.ConstructWonder))
            SelectTileAndUpdateWonderMenu(actionParameters, false);
        else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name, ActionName.UpgradeBuilding))
            SelectTileAndUpdateUpgradeMenu(actionParameters, false);
        else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name, ActionName.Garrison))
            SelectTileAndUpdateGarrisonMenu(actionParameters, false);
        else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name, ActionName.Pillage))
            SelectTileAndUpdatePillageMenu(actionParameters, false);
    }

    /// <summary>
    ///     Tries to determine what action is being performed and updates the manager accordingly
    /// </summary>
    /// <param name="parameters"></param>
    public static void MapAction(ActionParameters parameters)
    {
        // While draw mode is on, every board interaction is ignored and nothing is selected.
        if (GameBoardDrawings.drawMode)
            return;
        // If the player has selected an action
        if (GameManager.Info.Manager.CurrentAction != null)
            switch (parameters.Interaction)
            {
                // All three click kinds share one path. The Restoration check comes first, so in
                // that phase any click goes to the purchase menu whatever the current action is.
                case InteractionType.ClickTile:
                case InteractionType.ClickResource:
                case InteractionType.ClickBuilding:
                    if (GameManager.Info.Manager.GameState.CurrentPhase == GamePhases.Restoration)
                        SelectTileAndUpdatePurchaseMenu(parameters);
                    else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name,
                        ActionName.FarmResource))
                        SelectTileAndUpdateFarmMenu(parameters);
                    else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name,
                        ActionName.PlantResource))
                        SelectTileAndUpdatePlantMenu(parameters);
                    else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name,
                        ActionName.ConstructBuilding))
                        SelectTileAndUpdateBuildMenu(parameters);
                    else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name,
                        ActionName.ConstructWonder))
                        SelectTileAndUpdateWonderMenu(parameters);
                    else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name,
                        ActionName.UpgradeBuilding))
                        SelectTileAndUpdateUpgradeMenu(parameters);
                    else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name,
                        ActionName.Garrison))
                        SelectTileAndUpdateGarrisonMenu(parameters);
                    else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name,
                        ActionName.Pillage))
                        SelectTileAndUpdatePillageMenu(parameters);
                    else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name,
                        ActionName.BuildRoad))
                        BuildRoadBetweenTwoTiles(parameters);
                    else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name,
                        ActionName.BuildBridge))
                    {
                        // A bridge is built only from tile or resource clicks. Clicking a building
                        // while building a bridge does nothing.
                        if (parameters.Interaction != InteractionType.ClickBuilding) BuildBridge(parameters);
                    }
                    else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name, ActionName.RaidCity))
                        SelectTileAndUpdateRaidMenu(parameters);

                    break;
                // Hovering gives a preview only. For wonders any hovered tile is selected, roads
                // highlight a path from Tile to Tile2, and pillage highlights only tiles listed as
                // valid targets.
                case InteractionType.Hover:
                    if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name,
                        ActionName.ConstructWonder))
                        parameters.Tile?.Select();
                    else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name, ActionName.BuildRoad))
                        HighlightTilesForRoad(parameters);
                    else if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name, ActionName.Pillage) &&
                             parameters.Tile != null &&
                             Phase3ButtonLogic.ValidPillageTargets.Contains(parameters.Tile.Coordinate.Position))
                        parameters.Tile.Select();

                    break;
                // Clears the hover highlight for wonders and pillage, but leaves the committed
                // current tile selected, so moving off it does not lose the real selection.
                case InteractionType.Unhover:
                    if (Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name,
                        ActionName.ConstructWonder) || Equals(GameManager.Info.Manager.CurrentAction.Parameters?.Info.Name, ActionName.Pillage))
                        if (GameManager.CurrentTile == null || GameManager.CurrentTile != parameters.Tile)
                            parameters.Tile?.Deselect();

                    break;
                // Recognised, but no work is done for it here.
                case InteractionType.TryBuyTile:
                    break;
                // Returning here has the same effect as break, since nothing follows the switch.
                default:
                    return;
            }
    }

    /// <summary>
    /// A click on a tile that is not a valid pillage target is ignored: no selection and no move to
    /// step 2. selectTile is false only when called from RefreshActions.
    /// </summary>
    private static void SelectTileAndUpdatePillageMenu(ActionParameters parameters, bool selectTile = true)
    {
        if (parameters.Tile != null && Phase3ButtonLogic.ValidPillageTargets.Contains(parameters.Tile.Coordinate.Position))
        {
            // select the tile without triggering a game event, because this method is called from MapAction within the handler for tile selection
            if (selectTile)
            {
                GameManager.SelectTile(parameters.Tile, false);
            }
            Phase3ButtonLogic.SetupPillageStep2();
        }
    }

    /// <summary>
    /// Always selects with the default SelectTile call, and there is no refresh variant. The raid
    /// logic then receives GameManager.CurrentTile, which is whatever SelectTile left as current,
    /// rather than parameters.Tile.
    /// </summary>
    private static void SelectTileAndUpdateRaidMenu(ActionParameters parameters)
    {
        if (parameters.Tile != null)
        {
            GameManager.SelectTile(parameters.Tile);
            Phase3ButtonLogic.SelectRaidTile(GameManager.CurrentTile);
        }
    }

    /// <summary>
    /// Both road endpoints are required. Tile2 is only ever read here, so the hover caller must set
    /// it.
    /// </summary>
    private static void HighlightTilesForRoad(ActionParameters parameters)
    {
        if (parameters.Tile != null && parameters.Tile2 != null) Phase3ButtonLogic.UpdateRoadUI(parameters.Tile, parameters.Tile2);
    }

    /// <summary>
    /// The tile is only null-checked. Phase3ButtonLogic.BuildRoad takes no arguments, so the road's
    /// endpoints come from that class's own state, not from this click.
    /// </summary>
    private static void BuildRoadBetweenTwoTiles(ActionParameters parameters)
    {
        if (parameters.Tile != null) Phase3ButtonLogic.BuildRoad();
    }

    /// <summary>
    /// Same pattern as the road: the clicked tile gates the call but is not passed on.
    /// </summary>
    private static void BuildBridge(ActionParameters parameters)
    {
        if (parameters.Tile != null) Phase3ButtonLogic.BuildBridge();
    }

    /// <summary>
    /// Garrison, upgrade, plant, farm and build all follow one pattern. They optionally select with
    /// the default SelectTile call, then rebuild their panel unconditionally, whether or not the
    /// tile is valid for the action.
    /// </summary>
    private static void SelectTileAndUpdateGarrisonMenu(ActionParameters parameters, bool selectTile = true)
    {
        if (selectTile) GameManager.SelectTile(parameters.Tile);
        Phase2ButtonLogic.SetupGarrisonUi();
    }

    private static void SelectTileAndUpdateUpgradeMenu(ActionParameters parameters, bool selectTile = true)
    {
        if (selectTile) GameManager.SelectTile(parameters.Tile);
        Phase2ButtonLogic.SetupUpgradeUi();
    }

    /// <summary>
    /// Behaviour depends on the public-works sub-action. For AddFoundation, the tile must be among
    /// the rule-approved tiles for Phase3ButtonLogic.CurrentWorkType. For AddStage and RemoveStage,
    /// it must already hold a public work. Any other sub-action does nothing.
    /// </summary>
    private static void SelectTileAndUpdateWonderMenu(ActionParameters parameters, bool selectTile = true)
    {
        if (GameManager.PublicWorkSubAction == PublicWorksSubMenu.AddFoundation)
        {
            if (GameManager.Info.Manager.Rules
                .ValidPublicWorksTiles(parameters.GameState, Phase3ButtonLogic.CurrentWorkType)
                .Contains(parameters.Tile.Coordinate.Position))
            {
                // select the tile without triggering a game event, because this method is called from MapAction within the handler for tile selection
                if (selectTile) GameManager.SelectTile(parameters.Tile, false);
                Phase3ButtonLogic.UpdatePublicWorkSubMenuUi();
            }
        }
        else
        {
            // The stage branches pass the tile's own PublicWorkType, so the submenu shows the
            // existing work rather than the chosen work type.
            if (GameManager.PublicWorkSubAction == PublicWorksSubMenu.AddStage ||
                GameManager.PublicWorkSubAction == PublicWorksSubMenu.RemoveStage)
            {
                if (GameManager.TilesWithPublicWorks().Contains(parameters.Tile.Coordinate.Position))
                {
                    // select the tile without triggering a game event, because this method is called from MapAction within the handler for tile selection
                    if (selectTile) GameManager.SelectTile(parameters.Tile, false);
                    Phase3ButtonLogic.UpdatePublicWorkSubMenuUi(parameters.Tile.PublicWorkType);
                }
            }
        }
    }

    private static void SelectTileAndUpdatePlantMenu(ActionParameters parameters, bool selectTile = true)
    {
        if (selectTile) GameManager.SelectTile(parameters.Tile);
        Phase2ButtonLogic.SetupPlantUi();
    }

    private static void SelectTileAndUpdateFarmMenu(ActionParameters parameters, bool selectTile = true)
    {
        if (selectTile) GameManager.SelectTile(parameters.Tile);
        Phase2ButtonLogic.SetupFarmUi();
    }

    private static void SelectTileAndUpdateBuildMenu(ActionParameters parameters, bool selectTile = true)
    {
        if (selectTile) GameManager.SelectTile(parameters.Tile);
        Phase2ButtonLogic.SetupBuildUi();
    }

    /// <summary>
    /// Chooses between two layouts based on GameManager.CurrentTile, read after the optional
    /// selection. The tile-selected branch prices and checks parameters.Tile.
    /// </summary>
    private static void SelectTileAndUpdatePurchaseMenu(ActionParameters parameters, bool selectTile = true)
    {
        if (selectTile) GameManager.SelectTile(parameters.Tile);
        // GameObject.Find returns null when the button is missing or inactive. In that case the
        // method stops before touching any text, so the labels keep their previous values.
        var buttonObject = GameObject.Find("BuyTileButton");
        if (buttonObject == null) return;
        var button = buttonObject.GetComponent<Button>();
        if (GameManager.CurrentTile != null)
        {
            buttonObject.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = "Buy";
            var cost = GameManager.Info.Manager.Rules.GetPurchasePrice(parameters.Tile, parameters.Player);
            // Only the ActionWarning in result is used below, to explain a refusal. The first out
            // value is discarded.
            var canBuyTile = GameManager.Info.Manager.Rules.CanPurchaseTile(parameters.Tile, parameters.Player, true,
                parameters.GameState, out _, out var result);
            // Info about this tile
            var statusText = GameObject.Find("BuyTileOwnerStatus").GetComponentInChildren<TMPro.TextMeshProUGUI>();
            // A null owner shows "Vacant". An owner whose player lookup returns null shows "Owned
            // by " with no name.
            statusText.text = parameters.Tile.Owner == null
                ? "Vacant"
                : $"Owned by {GameManager.GetPlayer(parameters.Tile.Owner)?.Name}";
            // Price for this tile
            var priceText = GameObject.Find("BuyTilePriceStatus").GetComponentInChildren<TMPro.TextMeshProUGUI>();
            // On an AI turn the price line is blanked and, below, the button is disabled, so a
            // human cannot act during the AI's purchase.
            if (!GameManager.Info.Manager.AiTurn)
            {
                if (canBuyTile)
                {
                    // First throws if the cost has no Ducat entry, so a purchasable tile must
                    // always be priced in currency.
                    var price = cost.First(x => x.resource == ResourceType.Ducat).amount;
                    // Pluralises the unit, for example a price of 1 gives "1 ducat" and a price of
                    // 3 gives "3 ducats".
                    priceText.text = $"{price} ducat{(price == 1 ? "" : "s")}";
                    // Switches the button's behaviour to buying. The no-tile branch may switch it
                    // to Pass, so the two states share this one component.
                    buttonObject.GetComponent<BuyButtonLogic>().CurrentAction = BuyAction.Buy;
                }
                else
                {
                    // Only two warnings get specific text. Any other warning, including none,
                    // falls back to "Can't buy".
                    switch (result.Warning)
                    {
                        case ActionWarning.CurseTilePurchaseLimitReached:
                            priceText.text = "Can't buy - too many tiles.";
                            break;
                        case ActionWarning.CantBuyRivers:
                            priceText.text = "Can't buy river tiles.";
                            break;
                        default:
                            priceText.text = "Can't buy";
                            break;
                    }
                }
            }
            else
            {
                priceText.text = "";
            }

            // Enabled only for a purchasable tile on a human turn. The label is "Buy" either way.
            button.interactable = canBuyTile && !GameManager.Info.Manager.AiTurn;
        }
        else
        {
            GameObject.Find("BuyTileOwnerStatus").GetComponentInChildren<TMPro.TextMeshProUGUI>().text =
                ""; // Info about this tile
            GameObject.Find("BuyTilePriceStatus").GetComponentInChildren<TMPro.TextMeshProUGUI>().text =
                ""; // Price for this tile
            // With no tile selected, both info lines are blanked and the button instead offers to
            // end purchasing, if the rules allow it.
            var couldPass = GameManager.Info.Manager.Rules.CanPassTilePurchasing(parameters.Player);
            if (couldPass)
            {
                buttonObject.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = "Pass";
                buttonObject.GetComponent<BuyButtonLogic>().CurrentAction = BuyAction.Pass;
            }
            else
            {
                // Only the label changes here. BuyButtonLogic.CurrentAction keeps whatever value
                // it last had.
                buttonObject.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = "Select";
            }

            // Passing is enabled only if the player bought at least one tile this turn or made no
            // exchange this action. For example, an exchange with zero purchases disables Pass.
            var stateManager = GameManager.Info.Manager.GameState.RuleStateManager;
            var madeExchange = stateManager.MadeExchangeThisAction(GameManager.Info.Manager.GameState.CurrentPlayer);
            var purchasedTile = stateManager.PurchasedTilesThisTurn(GameManager.Info.Manager.GameState.CurrentPlayer) > 0;
            buttonObject.GetComponent<Button>().interactable =
                couldPass && !GameManager.Info.Manager.AiTurn && (purchasedTile || !madeExchange);
        }
    }

    /// <summary>
    ///     Activates the modal of the given ActionName and hides any visible modals.
    /// </summary>
    /// <param name="phase"></param>
    public static void Activate(ActionName phase)
    {
        
        // Matches on Name, not on key equality, so any ActionName with the same name activates the
        // panel. An action with no registered panel, such as BuildBridge, hides every panel.
        foreach (var subMenu in _actionMenus) subMenu.Value.SetActive(subMenu.Key.Name == phase.Name);
    }

    /// <summary>
    /// Unlike Activate, this compares keys with !=, and returns every registered panel except the
    /// one for the given action.
    /// </summary>
    public static List<GameObject> GetOtherUiObjectsInPhase(ActionName phase)
    {
        return _actionMenus.Where(x => x.Key != phase).Select(x => x.Value).ToList();
    }

    /// <summary>
    ///     Inidializes the UI panels, initializing the action to UI mappings
    /// </summary>
    public static void Init(bool reset= false)
    {
        // Resetting clears the registry and the guard, so the lookups below run again against the
        // current scene.
        if (reset)
        {
            _initialized = false;
            _actionMenus.Clear();
        }
        if (!_initialized)
        {
            // Create a map from action names/current phase to their respective UI panels
            BuySubMenu = GameObject.Find("BuyTileInfo");
            // GameObject.Find only returns active objects, so each panel must be active in the
            // scene when Init runs, or its entry is stored as null.
            _actionMenus.Add(ActionName.BuyTile, BuySubMenu);
            FarmSubMenu = GameObject.Find("FarmResourceInfo");
            _actionMenus.Add(ActionName.FarmResource, FarmSubMenu);
            PlantSubMenu = GameObject.Find("PlantResourceInfo");
            _actionMenus.Add(ActionName.PlantResource, PlantSubMenu);
            PillageSubMenu = GameObject.Find("PillageInfo");
            _actionMenus.Add(ActionName.Pillage, PillageSubMenu);
            BuildSubMenu = GameObject.Find("BuildResourceInfo");
            _actionMenus.Add(ActionName.ConstructBuilding, BuildSubMenu);
            TradeSubMenu = GameObject.Find("TradeModal");
            _actionMenus.Add(ActionName.Trade, TradeSubMenu);
            PublicWorksMenu = GameObject.Find("PublicWorksInfo");
            _actionMenus.Add(ActionName.ConstructWonder, PublicWorksMenu);
            ConvertSubMenu = GameObject.Find("ConvertResourceInfo");
            _actionMenus.Add(ActionName.ConvertResource, ConvertSubMenu);
            GarrisonSubMenu = GameObject.Find("GarrisonInfo");
            _actionMenus.Add(ActionName.Garrison, GarrisonSubMenu);
            BuildRoadSubMenu = GameObject.Find("BuildRoadInfo");
            _actionMenus.Add(ActionName.BuildRoad, BuildRoadSubMenu);
            RaidSubMenu = GameObject.Find("RaidCityInfo");
            _actionMenus.Add(ActionName.RaidCity, RaidSubMenu);
            UpgradeSubMenu = GameObject.Find("UpgradeResourceInfo");
            _actionMenus.Add(ActionName.UpgradeBuilding, UpgradeSubMenu);

            // Set only after every panel has been added, so a later call without reset skips the
            // lookups.
            _initialized = true;
        }
    }

    /// <summary>
    ///     Gets the UI GameObject associated with the given ActionName
    /// </summary>
    /// <param name="phase"></param>
    /// <returns></returns>
    public static GameObject MapActionToUiGameObject(ActionName phase) => _actionMenus[phase];
}

/// <summary>
/// Carries one interaction to the handlers. Interaction is read only by MapAction, and Tile2 only
/// by the road highlight.
/// </summary>
public class ActionParameters
{
    public PlayerState Player { get; set; }
    public Tile Tile { get; set; }
    public Tile Tile2 { get; set; }
    public InteractionType Interaction { get; set; }
    public IGameState GameState { get; set; }
}
