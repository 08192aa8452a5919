/*
 * Drives the phase-2 action panels of a Unity scene: planting, farming, converting resources,
 * upgrading, building and garrisoning. Each start method does three things in turn. It hides the
 * main phase buttons and shows the sub-action panel. It then fills the panel from rule queries on
 * the shared game state. Finally it sets the current action. Most place buttons call the action
 * layer, send a network trigger when the game is networked, and rebuild their panel so the finish
 * and back buttons reflect what was done. Selection state lives in static fields. Most UI methods
 * read the static Manager field set in Start. After a save is loaded, ResetAfterLoad only sets a
 * flag, and Update rebuilds the matching panel on the next frame.
 */
using DalnoLix.AI;
using Assets.Extensions;
using RulesLibrary;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using Assets.MainScene.Overlay.Maps;
using HexGridStandard;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using TransportTypes;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Phase2ButtonLogic : MonoBehaviour
{
    /// <summary>
    /// Position in LastCalculatedPlants of the plant option being shown. ListPlantsInternal wraps
    /// it at both ends.
    /// </summary>
    public static int PlantScreenIndex = 0;
    /// <summary>
    /// Options from the last plant query, each holding the resource, the source tile and the price.
    /// SetupPlantUi refills it for the current tile.
    /// </summary>
    public static List<(ResourceType, ITile, List<ResourcePriceInfo>)> LastCalculatedPlants = new List<(ResourceType, ITile, List<ResourcePriceInfo>)>();
    /// <summary>
    /// RefreshPlantPrice sets this and PlantingSource from the option on screen. PlantPlaceButton
    /// sends them over the network and to the action layer.
    /// </summary>
    public static ResourceType PlantingResource = ResourceType.None;
    public static ITile PlantingSource;
    /// <summary>
    /// Running total picked for conversion per source resource, summed over every list that
    /// converts from that resource. It starts at 0 for each source that has a list.
    /// </summary>
    private static Dictionary<ResourceType, int> selectedForConversion = new Dictionary<ResourceType, int>();
    /// <summary>
    /// The conversion list objects grouped by source resource. The same source can feed several
    /// targets, and the lists in one group limit each other through selectedForConversion.
    /// </summary>
    private static Dictionary<ResourceType, List<(GameObject, ConversionInfo<int>)>> byType = new Dictionary<ResourceType, List<(GameObject, ConversionInfo<int>)>>();

    #region UI-Setups 

    /// <summary>
    /// Upgrade rows: building upgrades first, then house upgrades from UpgradeHousingIndex onward.
    /// Each row holds the type, whether it is allowed, and the price.
    /// </summary>
    private static List<(BuildingType, bool, List<ResourcePriceInfo>)> Upgrades = new List<(BuildingType, bool, List<ResourcePriceInfo>)>();
    private static int UpgradeIndex = 0;
    /// <summary>
    /// First index in Upgrades that is a house upgrade. For example, with 2 building upgrades and 1
    /// house upgrade, indexes 0 and 1 use the building slot, index 2 uses the house slot, and this
    /// field is 2.
    /// </summary>
    private static int UpgradeHousingIndex = 1;
    /// <summary>
    /// Name of the tile the upgrade list was built for. When the selected tile changes,
    /// UpgradeIndex restarts at 0.
    /// </summary>
    private static string CurrentUpgradeTileName = string.Empty;
    /// <summary>
    /// Selected upgrade site: -1 is the tile's main site, and 0 to Count-1 index GetRiverSites.
    /// </summary>
    private static int upgradeRiverSiteIndex = -1;
    private static HexDirections? CurrentHexDirection = default;
    /// <summary>
    /// Buildings that can be placed on the selected build site, with allowed flag and price,
    /// browsed by BuildIndex.
    /// </summary>
    private static List<(BuildingType, bool, List<ResourcePriceInfo>)> Buildings = new List<(BuildingType, bool, List<ResourcePriceInfo>)>();
    private static int BuildIndex = 0;
    /// <summary>
    /// Cranes chosen for the current build or upgrade. Every change of selection resets it to 0,
    /// because the allowed maximum depends on the building.
    /// </summary>
    private static int CranesUsed = 0;
    /// <summary>
    /// Build sites that can be selected: the main site first, then each river slot present on the
    /// tile, in slot order. Current() gives the one marked in the preview.
    /// </summary>
    private static CircleList<GameObject> BuildingSlots = new CircleList<GameObject>();   
    #endregion


    /// <summary>
    /// Net garrison change per tile position during the current garrison action. Cancel uses it to
    /// reverse the changes, and finish uses it to report them.
    /// </summary>
    private static readonly Dictionary<HexGridStandard.Vector3, int> Garrisons = new Dictionary<HexGridStandard.Vector3, int>();

    private static GameManager Manager;
    /// <summary>
    /// Set by ResetAfterLoad and consumed once in Update, so the panel rebuild runs in the frame
    /// loop.
    /// </summary>
    private bool needRefresh = false;

    private void Start()
    {
        // Cached in a static field. The static setup methods reached from the buttons use it, so
        // it must be set before any of them run.
        Manager = FindObjectOfType<GameManager>();
    }

    /// <summary>
    /// Swaps the main phase buttons for the sub-action panel and activates the sub-action UI for
    /// the given action.
    /// </summary>
    private void ToggleSubmenus(ActionName action)
    {
        Manager.UiMap.Phase2Buttons.SetActive(false);
        Manager.UiMap.Phase2SubActions.SetActive(true);
        EnablePhase2SubActions(Manager.UiMap.Phase2SubActions, action);
    }

    /// <summary>
    /// main thread stuff for after loading a save
    /// </summary>
    private void Update()
    {
        if (needRefresh)
        {
            // Cleared first so the rebuild happens once per ResetAfterLoad call.
            needRefresh = false;
            Debug.Log("resetafterload called");
            //setup the current phase ui
            var action = GameManager.Info.Manager.CurrentAction.Parameters.Info.Name;
            if (action == ActionName.Idle) return;

            // Only construct, upgrade, garrison and plant actions are reopened here; other actions
            // leave the panels as they are.
            if (action == ActionName.ConstructBuilding)
                BuildActionStartButton();
            else if (action == ActionName.UpgradeBuilding)
                UpgradeActionStart();
            else if (action == ActionName.Garrison)
                GarrisonActionStart();
            else if (action == ActionName.PlantResource)
                PlantFarmActionStartButton();
        }
    }

    /// <summary>
    /// Restores the main phase buttons and puts the idle action back as the current action.
    /// </summary>
    public void CancelPhase2Action()
    {
        Manager.UiMap.Phase2SubActions.SetActive(false);
        Manager.UiMap.Phase2Buttons.SetActive(true);
        GameManager.Info.Manager.CurrentAction = GameManager.Info.Manager.IdleAction;
    }

    #region Planting

    public void PlantFarmActionStartButton()
    {
        ToggleSubmenus(ActionName.PlantResource);
        SetupPlantUi();
        GameManager.Info.Manager.CurrentAction = GameManager.CreateActionState(ActionName.PlantResource);
    }

    public void FarmActionStartButton()
    {
        ToggleSubmenus(ActionName.FarmResource);
        SetupFarmUi();
        GameManager.Info.Manager.CurrentAction = GameManager.CreateActionState(ActionName.FarmResource);
    }

    public void BuildActionStartButton()
    {
        ToggleSubmenus(ActionName.ConstructBuilding);
        SetupBuildUi();
        GameManager.Info.Manager.CurrentAction = GameManager.CreateActionState(ActionName.ConstructBuilding);
    }

    public void EnablePhase2SubActions(GameObject container, ActionName action)
    {
        // Activation is delegated to ActionManager by action name alone.
        ActionManager.Activate(action);
    }

    public void PassPhase()
    {
        Manager.PassPhase();
    }

    public void ListPlants(int offset)
    {
        ListPlantsInternal(offset);
    }

    /// <summary>
    /// Moves through the plant options with wrap-around. With 3 options, offset +1 from index 2
    /// gives 0, and offset -1 from index 0 gives 2. Offset 0 just redraws.
    /// </summary>
    private static void ListPlantsInternal(int offset)
    {
        if (LastCalculatedPlants == null) return;
        PlantScreenIndex += offset;
        if (PlantScreenIndex >= LastCalculatedPlants.Count)
            PlantScreenIndex = 0;
        else if (PlantScreenIndex < 0)
            PlantScreenIndex = LastCalculatedPlants.Count - 1;
        UpdatePlantUi();
    }

    /// <summary>
    /// Shows the price of the option at PlantScreenIndex and stores its resource and source for
    /// placing. An empty list shows a refusal message, and the stored values stay as they were.
    /// </summary>
    private static void RefreshPlantPrice(List<(ResourceType resourceType, ITile, List<ResourcePriceInfo>)> plantableResources)
    {
        if (plantableResources.Count == 0)
        {
            Manager.UiMap.PlantTilePriceStatus.GetComponentInChildren<TextMeshProUGUI>().text = "Can't plant here";
            return;
        }
        var target = plantableResources[PlantScreenIndex];
        // Prices are joined with commas as amount plus name, using the plural form when the amount
        // is above 1. For example, 2 of one resource and 1 of another read "2 names,1 name".
        Manager.UiMap.PlantTilePriceStatus.GetComponentInChildren<TextMeshProUGUI>().text = "Plant " + target.Item1.GetName(false, true) + " for " + string.Join(",", target.Item3.Select(x => string.Format("{0} {1}", x.amount, x.resource.GetName(x.amount > 1, true)))) + " ";

        PlantingResource = target.Item1;
        PlantingSource = target.Item2;
    }

    private static void UpdatePlantUi()
    {
        // The price text, and with it PlantingSource, is only refreshed while a tile is selected.
        // Otherwise the text is blanked.
        if (GameManager.CurrentTile != null)
            RefreshPlantPrice(LastCalculatedPlants);
        else
            Manager.UiMap.PlantTilePriceStatus.GetComponentInChildren<TextMeshProUGUI>().text = "";

        bool showArrows = LastCalculatedPlants.Count > 1;
        Manager.UiMap.PlantLeftListButton.SetActive(showArrows);
        Manager.UiMap.PlantRightListButton.SetActive(showArrows);

        // Runs after RefreshPlantPrice, so the rule check sees the source of the option now shown.
        // It is skipped entirely when there are no options.
        bool isValid = LastCalculatedPlants.Count > 0 && GameManager.Info.Manager.Rules.CanPlantResource(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, PlantingSource,
            true,
            GameManager.Info.Manager.GameState, out ActionResult result, out List<ResourcePriceInfo> _);

        Manager.UiMap.PlantPlaceButton.GetComponent<Button>().interactable = isValid;

        // Once something has been planted this turn, going back is locked and finishing is
        // unlocked.
        bool hasPlants = GameManager.Info.Manager.GameState.RuleStateManager.PlantedTilesThisTurn(GameManager.Info.Manager.GameState.CurrentPlayer) > 0;
        Manager.UiMap.PlantBackButton.GetComponent<Button>().interactable = !hasPlants;
        Manager.UiMap.PlantFinishButton.GetComponent<Button>().interactable = hasPlants;
    }

    public static void SetupPlantUi()
    {
        // Recomputes the plant options for the selected tile. ListPlantsInternal(0) then clamps
        // the current index to the new list and redraws.
        LastCalculatedPlants = GameManager.Info.Manager.Rules.GetPlantableResources(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, GameManager.Info.Manager.GameState);
        ListPlantsInternal(0);
    }

    public static void SetupFarmUi()
    {
        // Asks the rules whether the selected tile can be farmed and what it costs in workers. The
        // price is used only when it is above -1 and farming is allowed.
        bool canFarm = GameManager.Info.Manager.Rules.CanFarmResource(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, true, GameManager.Info.Manager.GameState, out ActionResult result, out int price);

        // Unlike the other panels, these widgets are found by object name. For example, price 1
        // reads "1 worker" and price 3 reads "3 workers".
        GameObject.Find("FarmTilePriceStatus").GetComponent<Text>().text = price > -1 && canFarm ? $"{price} worker{(price == 1 ? "" : "s")}" : "Can't farm";
        GameObject.Find("FarmPlaceButton").GetComponent<Button>().interactable = GameManager.CurrentTile != null && canFarm;

        // Anything gathered in this action unlocks finish and locks back.
        bool hasfarm = GameManager.Info.Manager.GameState.RuleStateManager.ResourcesGatheredThisAction(GameManager.Info.Manager.GameState.CurrentPlayer) != 0;
        GameObject.Find("FarmFinishButton").GetComponent<Button>().interactable = hasfarm;

        GameObject.Find("GoBackButton").GetComponent<Button>().interactable = !hasfarm;
    }

    #endregion Planting

    #region Convert
    public void ConvertActionStart()
    {
        ToggleSubmenus(ActionName.ConvertResource);
        SetupConvertUi();
        GameManager.Info.Manager.CurrentAction = GameManager.CreateActionState(ActionName.ConvertResource);
    }

    public static void SetupConvertUi()
    {
        // The selection is emptied before the lists are rebuilt, so the finish button starts
        // disabled here.
        selectedForConversion.Clear();
        bool isAnySelected = selectedForConversion.Values.Sum() > 0;

        Manager.UiMap.ConvertSubMenu.FinishButton.GetComponent<Button>().interactable = isAnySelected;

        Vector2 position = new Vector2(0, 0);
        var conversions = GameManager.Info.Manager.Rules.GetConversions(GameManager.Info.Manager.GameState.CurrentPlayer, GameManager.Info.Manager.GameState);
        byType.Clear();

        // Lists from an earlier setup are removed from both pages by their "Revolver" name prefix.
        // This runs before the new lists are created, so they are not caught.
        foreach (Transform child in Manager.UiMap.ConvertSubMenu.Pages[0].transform)
        {
            if (child.name.StartsWith("Revolver"))
            {
                GameObject.Destroy(child.gameObject);
            }
        }
        foreach (Transform child in Manager.UiMap.ConvertSubMenu.Pages[1].transform)
        {
            if (child.name.StartsWith("Revolver"))
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        int index = -1;
        for (int i = 0; i < conversions.Count; i++)
        {
            // Conversions that offer only one value are not shown as a list.
            if (conversions[i].Values.Count == 1)
                continue;
            ++index;
            if (!selectedForConversion.ContainsKey(conversions[i].Resource))
            {
                selectedForConversion.Add(conversions[i].Resource, 0);
            }
            GameObject list = Instantiate(Resources.Load("Prefabs/RotatingList")) as GameObject;
            // The first four lists go on page one, the rest on page two. Each page lays out
            // columns spaced by the list width, so index 5 lands on page two in column 1, one
            // width from the origin.
            list.transform.SetParent(index < 4 ? Manager.UiMap.ConvertSubMenu.Pages[0].transform : Manager.UiMap.ConvertSubMenu.Pages[1].transform);
            var offset = new Vector2(list.GetComponent<RectTransform>().GetWidth(), 0);
            var target = position + (index % 4) * offset;
            list.GetComponent<RectTransform>().SetPositionOfPivot(target);
            list.name = string.Format("Revolver_{0}", index);
            if (!byType.ContainsKey(conversions[i].Resource))
            {
                byType[conversions[i].Resource] = new List<(GameObject, ConversionInfo<int>)>();
            }
            byType[conversions[i].Resource].Add((list, conversions[i]));
        }

        Manager.UiMap.ConvertSubMenu.Pages[0].SetActive(true);
        Manager.UiMap.ConvertSubMenu.Pages[1].SetActive(false);
        // The page counter appears only when a fifth list exists, that is, when index reached 4 or
        // more.
        Manager.UiMap.ConvertSubMenu.SetCounterVisibility(index >= 4);

        // Iterate through the dictionary's values for each ResourceType
        foreach (var resourceType in byType.Keys)
        {
            foreach (var item in byType[resourceType])
            {
                // Other lists with the same source resource. Each list has a unique name,
                // Revolver_index, so the name comparison leaves out only the list itself.
                var others = byType[resourceType].Where(x => x.Item1.name != item.Item1.name);
                item.Item1.GetComponent<CircleListComponentInt>().Setup($"{item.Item2.Resource.GetName(false, true)} - {item.Item2.Target.GetName(false, true)}",
                    item.Item2.Values, k => Display(item.Item2.Resource, k, item.Item2.Target, GameManager.Info.Manager.GameState.CurrentPlayer), (n, o) =>
                    {
                        var info = item.Item2;

                        // Removing the old value and adding the new one keeps the per-source total
                        // current. For example, moving a list from 2 to 5 while another list of
                        // the same source holds 1 changes the total from 3 to 6.
                        selectedForConversion[info.Resource] -= o;
                        selectedForConversion[info.Resource] += n;

                        //set the others to an acceptable value then
                        var playerAmount = GameManager.Info.Manager.GameState.CurrentPlayer.GetAmount(info.Resource);
                        // When the total equals what the player owns, the other lists lose values
                        // above their current one. Otherwise they may offer values up to the
                        // smaller of the player's amount and the rule's maximum for their own
                        // conversion.
                        bool haveMaximumSelected = selectedForConversion[info.Resource] == playerAmount;
                        foreach (var other in others)
                        {
                            if (haveMaximumSelected)
                            {
                                other.Item1.GetComponent<CircleListComponentInt>().RemoveHigherThanCurrent();
                            }
                            else
                            {
                                var result2 = GameManager.Info.Manager.Rules.ResourceConversion(other.Item2.Resource, other.Item2.Target, GameManager.Info.Manager.GameState.CurrentPlayer, GameManager.Info.Manager.GameState);
                                int maximumIncrement = result2.Item3;

                                other.Item1.GetComponent<CircleListComponentInt>().AddUpToMax(Math.Min(playerAmount, maximumIncrement));
                            }
                        }
                        // The finish button needs both a non-zero total and every list passing
                        // ValidateConversions.
                        bool isValid = ValidateConversions(GameManager.Info.Manager.GameState.CurrentPlayer);

                        bool isAnySelected = selectedForConversion.Values.Sum() > 0;

                        Manager.UiMap.ConvertSubMenu.FinishButton.GetComponent<Button>().interactable = isAnySelected && isValid;
                    });
            }
        }
    }

    /// <summary>
    /// Marks each list red when its amount is not a multiple of the base input rate, or when a
    /// non-zero amount converts to nothing. Otherwise the list is black. For example, with a 3:1
    /// rate, 6 passes and 4 fails because 4 % 3 = 1. Returns false if any list failed.
    /// </summary>
    private static bool ValidateConversions(PlayerState player)
    {
        bool isValid = true;
        foreach (var granular in byType)
        {
            foreach (var element in granular.Value)
            {
                var el = element.Item1.GetComponent<CircleListComponentInt>();
                var current = el.Current;
                var rate = GameManager.Info.Manager.Rules.BaseConversionRate(element.Item2.Resource, element.Item2.Target, player, GameManager.Info.Manager.GameState, BuildingType.None);

                var validate = GameManager.Info.Manager.Rules.ConversionAmount(element.Item2.Resource, current, element.Item2.Target, player, GameManager.Info.Manager.GameState);
                if (current % rate.Item1 != 0 || (validate.Item2 == 0 && current != 0))
                {
                    el.Name.GetComponent<Text>().color = Color.red;
                    isValid = false;
                }
                else
                {
                    el.Name.GetComponent<Text>().color = Color.black;
                }
            }
        }
        return isValid;
    }

    /// <summary>
    /// Label text for one list value: the first two values from ConversionAmount, then the base
    /// rate in brackets. For example, values 6 and 2 at rate 3:1 read "6 - 2(3:1)".
    /// </summary>
    private static string Display(ResourceType input, int amount, ResourceType output, PlayerState currentPlayer)
    {
        (int, int, bool) amountTransaction = GameManager.Info.Manager.Rules.ConversionAmount(input, amount, output, currentPlayer, GameManager.Info.Manager.GameState);
        (int, int) rate = GameManager.Info.Manager.Rules.BaseConversionRate(input, output, currentPlayer, GameManager.Info.Manager.GameState, BuildingType.None);
        return $"{amountTransaction.Item1} - {amountTransaction.Item2}({rate.Item1}:{rate.Item2})";
    }

    public void ConvertButton()
    {
        // Gathers one (source, target, amount) entry per list, including lists left at 0, and
        // submits them together.
        var wanted = new List<(ResourceType, ResourceType, int)>();
        foreach (var granular in byType)
        {
            foreach (var element in granular.Value)
            {                
                wanted.Add((granular.Key, element.Item2.Target, element.Item1.GetComponent<CircleListComponentInt>().Current));
            }
        }
        var result = GameManager.Info.Manager.Rules.ConvertResources(wanted, GameManager.Info.Manager.GameState.CurrentPlayer, GameManager.Info.Manager.GameState);
        if (result.Result == PhaseActionResult.Success)
        {
            if (GameManager.Info.NetworkController.IsNetworked)
            {
                // Networked peers receive the entries flattened into an int array of three values
                // each. For example, two entries give six ints in the order source, target,
                // amount, source, target, amount.
                var orig = wanted.Select(x => new int[] { (int)x.Item1, (int)x.Item2, (int)x.Item3 }).SelectMany(x => x).ToArray();
                GameManager.SendNetworkTrigger("ConvertedResources", GameManager.Info.Manager.GameState.CurrentPlayer.ID, orig, false);
            }
            FinishButton();
        }
    }

    #endregion

    #region Upgrade
    public void UpgradeActionStart()
    {
        ToggleSubmenus(ActionName.UpgradeBuilding);
        SetupUpgradeUi();
        GameManager.Info.Manager.CurrentAction = GameManager.CreateActionState(ActionName.UpgradeBuilding);
    }

    /// <summary>
    /// Upgrades the house slot when the selected row is at or past UpgradeHousingIndex, and the
    /// building slot otherwise. It uses the selected river site and crane count. After success,
    /// SetupUpgradeUi runs with no site, so the selection returns to the main site.
    /// </summary>
    public static void UpgradePlaceButton()
    {
        bool upgradeHousing = UpgradeIndex >= UpgradeHousingIndex;
        if (GameManager.Info.Manager.Actions.UpgradeBuilding(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, ConvertUpgradeIndex(), upgradeHousing ? BuildingSlot.House : BuildingSlot.Building, CranesUsed, Upgrades[UpgradeIndex].Item1).Result == PhaseActionResult.Success)
        {
            SetupUpgradeUi();
        }
    }

    public void ScrollUpgradeRiverSites(int direction)
    {
        if (GameManager.CurrentTile == null) return;
        var sites = GameManager.CurrentTile.GetRiverSites();
        if (sites.Count == 0) return;

        // upgradeRiverSiteIndex -1 stands for the tile's main site, and 0 to Count-1 are river sites. With
        // 2 sites, repeated +1 cycles -1, 0, 1, -1, and -1 from -1 jumps to 1.
        upgradeRiverSiteIndex += direction;

        if (upgradeRiverSiteIndex >= sites.Count)
        {
            upgradeRiverSiteIndex = -1;
        }
        else if (upgradeRiverSiteIndex < -1)
        {
            upgradeRiverSiteIndex = sites.Count - 1;
        }
        // The chosen direction is passed on, so SetupUpgradeUi keeps the index instead of
        // resetting it to -1.
        SetupUpgradeUi(ConvertUpgradeIndex());
    }

    /// <summary>
    /// Maps upgradeRiverSiteIndex to the river direction at that position. It returns null for the
    /// main site or when the tile has no river sites.
    /// </summary>
    private static HexDirections? ConvertUpgradeIndex()
    {
        var sites = GameManager.CurrentTile?.GetRiverSites();
        if (upgradeRiverSiteIndex == -1 || sites == null || sites.Count == 0) return default;
        return sites[upgradeRiverSiteIndex].Item1;
    }

    public static void SetupUpgradeUi(HexDirections? riverSite = default)
    {
        var api = GameManager.Info.Manager;

        // A null site means the main site, so the river index goes back to -1 to match.
        CurrentHexDirection = riverSite;
        if (riverSite == null)
        {
            upgradeRiverSiteIndex = -1;            
        }

        if (GameManager.CurrentTile != null)
        {
            Manager.UiMap.UpgradeSubMenu.Container.SetActive(true);
            Manager.UiMap.UpgradeSubMenu.TilePreview.SetActive(true);
            var sites = GameManager.CurrentTile.GetRiverSites();
            bool showRiverPaging = sites.Count > 0;
            Manager.UiMap.UpgradeSubMenu.LeftRiverPage.SetActive(showRiverPaging);
            Manager.UiMap.UpgradeSubMenu.RightRiverPage.SetActive(showRiverPaging);

            // Every river slot is hidden, and only the slot matching the chosen direction gets its
            // marker child on. The following loop then shows just the slots the tile actually has.
            for (int i = 0; i < Manager.UiMap.UpgradeSubMenu.RiverSlots.Count; i++)
            {
                Manager.UiMap.UpgradeSubMenu.RiverSlots[i].transform.GetChild(0).gameObject.SetActive(riverSite != null && riverSite.Value == UiMapHelper.RiverSiteDirectionByIndex(i));
                Manager.UiMap.UpgradeSubMenu.RiverSlots[i].SetActive(false);
            }

            foreach (var site in sites)
            {
                Manager.UiMap.UpgradeSubMenu.RiverSlots[UiMapHelper.RiverSiteIndexByDirection(site.Item1)].SetActive(true);
            }

            Manager.UiMap.UpgradeSubMenu.MainSlot.transform.GetChild(0).gameObject.SetActive(riverSite == null);

            

            // Switching to a different tile starts the list at the first upgrade. Staying on the
            // same tile keeps the current row.
            if (CurrentUpgradeTileName != GameManager.CurrentTile?.Name)
            {
                UpgradeIndex = 0;
            }
            CurrentUpgradeTileName = GameManager.CurrentTile?.Name;

            Upgrades.Clear();
            CranesUsed = 0;
            // Any upgrade made in this action unlocks finish and locks back.
            bool isBuilt = api.GameState.RuleStateManager.BuildingsUpgradedThisAction(api.GameState.CurrentPlayer) != 0;
            Manager.UiMap.UpgradeSubMenu.FinishButton.GetComponent<Button>().interactable = isBuilt;
            Manager.UiMap.UpgradeSubMenu.BackButton.GetComponent<Button>().interactable = !isBuilt;

            var tileType = GameManager.CurrentTile.BuildingType;
            if (riverSite != null)
            {
                // For a river site, the upgrades come from the building on that site, or from None
                // when the site is empty.
                tileType = GameManager.CurrentTile.RiverSiteBuilding(riverSite.Value) ?? BuildingType.None;
            }
            
            var results = GameManager.Info.Manager.Rules.GetUpgrades(tileType, api.GameState.CurrentPlayer, GameManager.CurrentTile, api.GameState);

            
            //house upgrades for later
            var upgradedHouse = riverSite == null ? GameManager.Info.Manager.Rules.GetUpgrades(GameManager.CurrentTile.HousingType, GameManager.Info.Manager.GameState.CurrentPlayer, GameManager.CurrentTile, GameManager.Info.Manager.GameState) : new List<UpgradeInfo>();

            bool showButtons = results.Count + upgradedHouse.Count > 1;
            Manager.UiMap.UpgradeSubMenu.LeftPage.SetActive(showButtons);
            Manager.UiMap.UpgradeSubMenu.RightPage.SetActive(showButtons);

            Upgrades.AddRange(results.Select(x =>
            {
                // Each row's allowed flag is computed with zero cranes. SetupUpgrade recomputes it
                // for the crane count chosen.
                var allowed = GameManager.Info.Manager.Rules.AllowedToUpgradeBuilding(x.BuildingType, GameManager.CurrentTile, BuildingSlot.Building, GameManager.Info.Manager.GameState.CurrentPlayer, GameManager.Info.Manager.GameState, riverSite, 0,
                out ActionResult status, out List<ResourcePriceInfo> prices);
                return (x.BuildingType, allowed, x.Price);
            }).ToList());
            // Recorded between the two AddRange calls, so it is the index of the first house row.
            UpgradeHousingIndex = Upgrades.Count;
            Upgrades.AddRange(upgradedHouse.Select(x =>
            {
                var allowed = GameManager.Info.Manager.Rules.AllowedToUpgradeBuilding(x.BuildingType, GameManager.CurrentTile, BuildingSlot.House, GameManager.Info.Manager.GameState.CurrentPlayer, GameManager.Info.Manager.GameState, riverSite, 0,
                out ActionResult status, out List<ResourcePriceInfo> prices);
                return (x.BuildingType, allowed, x.Price);
            }).ToList());
            
            CranesUsed = 0;
            SetupUpgrade(CurrentHexDirection);
        }
        else
        {
            Manager.UiMap.UpgradeSubMenu.Container.SetActive(false);
            Manager.UiMap.UpgradeSubMenu.TilePreview.SetActive(false);
            Manager.UiMap.UpgradeSubMenu.LeftRiverPage.SetActive(false);
            Manager.UiMap.UpgradeSubMenu.RightRiverPage.SetActive(false);
        }
    }

    /// <summary>
    /// Steps through the upgrade rows. SetupUpgrade wraps the index, and cranes reset because the
    /// allowed maximum differs per building.
    /// </summary>
    public void MoveUpgradeCounter(int i)
    {
        UpgradeIndex += i;
        CranesUsed = 0;
        SetupUpgrade(CurrentHexDirection);
    }

    /// <summary>
    /// Wraps UpgradeIndex into range, then shows the selected row or, when there are none, a "no
    /// upgrades" state. For example, with 3 rows, index 3 becomes 0 and index -1 becomes 2.
    /// </summary>
    private static void SetupUpgrade(HexDirections? riverSite)
    {
        if (UpgradeIndex >= Upgrades.Count)
        {
            UpgradeIndex = 0;
        }
        if (UpgradeIndex < 0)
        {
            UpgradeIndex = Upgrades.Count - 1;
        }
        if (Upgrades.Count > 0)
        {
            var api = GameManager.Info.Manager;
            var upgrade = Upgrades[UpgradeIndex];            
            UpdateCraneControl(Phase2PanelType.Upgrade, upgrade.Item1, CranesUsed);
            // The allowed flag is recomputed with the current crane count and the row's slot, and
            // it drives the upgrade button.
            upgrade.Item2 = api.Rules.AllowedToUpgradeBuilding(upgrade.Item1, GameManager.CurrentTile, UpgradeIndex >= UpgradeHousingIndex ? BuildingSlot.House : BuildingSlot.Building, api.GameState.CurrentPlayer, api.GameState, riverSite, CranesUsed, out ActionResult status, out List<ResourcePriceInfo> prices);

            Manager.UiMap.UpgradeSubMenu.Rules.Show(upgrade.Item1);
            Manager.UiMap.UpgradeSubMenu.WarningMessage.GetComponent<TextMeshProUGUI>().text = string.Empty;

            Manager.UiMap.UpgradeSubMenu.UpgradeButton.GetComponent<Button>().interactable = upgrade.Item2;
            
            Manager.UiMap.UpgradeSubMenu.UpgradeName.GetComponent<TextMeshProUGUI>().text = upgrade.Item1.GetName(false);
            // Each price line shows the amount paid, followed by the undiscounted amount in
            // brackets when there is a discount. For example, amount 2 with discount 1 reads
            // "2(3)" plus the resource name.
            Manager.UiMap.UpgradeSubMenu.UpgradePriceCost.GetComponent<TextMeshProUGUI>().text = string.Join(Environment.NewLine, upgrade.Item3.Select(x => $"{x.amount}{(x.discount > 0 ? $"({x.amount + x.discount})" : "")} {x.resource.GetName(x.amount > 1, true)} "));
            Manager.UiMap.UpgradeSubMenu.UpgradeImage.GetComponent<Image>().sprite = GameObject.Find("GameInstance").GetComponent<SpriteReferences>().GetSpriteByBuilding(upgrade.Item1);

            // On the main site, the tile highlights the house for house rows and the building
            // otherwise. On a river site, neither is highlighted.
            bool Highlight = UpgradeIndex >= UpgradeHousingIndex;
            GameManager.CurrentTile.HighlightHouse(Highlight && riverSite == null);
            GameManager.CurrentTile.HighlightBuilding(!Highlight && riverSite == null);
        }
        else
        {
            Manager.UiMap.UpgradeSubMenu.Rules.Show(BuildingType.None);
            Manager.UiMap.UpgradeSubMenu.WarningMessage.GetComponent<TextMeshProUGUI>().text = "No upgrades are possible";

            Manager.UiMap.UpgradeSubMenu.UpgradeButton.GetComponent<Button>().interactable = false;
            Manager.UiMap.UpgradeSubMenu.UpgradeName.GetComponent<TextMeshProUGUI>().text = string.Empty;
            Manager.UiMap.UpgradeSubMenu.UpgradePriceCost.GetComponent<TextMeshProUGUI>().text = string.Empty;
            Manager.UiMap.UpgradeSubMenu.UpgradeImage.GetComponent<Image>().sprite = GameObject.Find("GameInstance").GetComponent<SpriteReferences>().GetSpriteByBuilding(BuildingType.None);

            GameManager.CurrentTile.HighlightHouse(false);
            GameManager.CurrentTile.HighlightBuilding(false);

        }
    }

    #endregion

    #region Build
    public static void SetupBuildUi()
    {
        var api = GameManager.Info.Manager;

        // This is true once something has been built in this action. It unlocks
        // finish and locks back.
        bool hasBuilt = api.GameState.RuleStateManager.BuildingsBuiltThisAction(api.GameState.CurrentPlayer) != 0;
        Manager.UiMap.BuildFinishButton.GetComponent<Button>().interactable = hasBuilt;
        Manager.UiMap.BuildGoBackButton.GetComponent<Button>().interactable = !hasBuilt;
        if (GameManager.CurrentTile == null)
        {
            Buildings.Clear();
        }
        else
        {
            // Queried for the main site, with no river direction.
            Buildings = api.Rules.CanPlaceBuildings(GameManager.CurrentTile, null, BuildingSlot.Building, api.GameState.CurrentPlayer, api.GameState, out var hasRuleChanges);
        }
        CranesUsed = 0;
        bool showButtons = Buildings.Count > 1;
        Manager.UiMap.BuildLeftListButton.SetActive(showButtons);
        Manager.UiMap.BuildRightListButton.SetActive(showButtons);
        // The site list is rebuilt from scratch with the main site first and marked as selected,
        // so each setup starts on the main site.
        BuildingSlots.Clear();
        BuildingSlots.Add(Manager.UiMap.BuildMainSite);
        Manager.UiMap.BuildMainSite.transform.GetChild(0).gameObject.SetActive(true);

        if (GameManager.CurrentTile == null)
        {
            Manager.UiMap.BuildLeftRiverListButton.SetActive(false);
            Manager.UiMap.BuildRightRiverListButton.SetActive(false);
            Manager.UiMap.BuildTilePreview.SetActive(false);
        }
        else
        {
            var sites = GameManager.CurrentTile.GetRiverSites();
            bool showRiverPaging = sites.Count > 0;
            Manager.UiMap.BuildTilePreview.SetActive(true);
            Manager.UiMap.BuildLeftRiverListButton.SetActive(showRiverPaging);            
            Manager.UiMap.BuildRightRiverListButton.SetActive(showRiverPaging);
            
            for (int i = 0; i < Manager.UiMap.BuildRiverSlots.Count; i++)
            {
                // Adds the river slots this tile has, in slot index order, and clears their
                // selection marker.
                bool containsSite = showRiverPaging && sites.Any(x => x.Item1 == UiMapHelper.RiverSiteDirectionByIndex(i));
                Manager.UiMap.BuildRiverSlots[i].SetActive(containsSite);
                if (containsSite)
                {
                    BuildingSlots.Add(Manager.UiMap.BuildRiverSlots[i]);
                }
                Manager.UiMap.BuildRiverSlots[i].transform.GetChild(0).gameObject.SetActive(false);
            }
        }
        UpdateBuildingUiForSelection();
    }

    /// <summary>
    /// Steps the crane count for the shown building and redraws, which recomputes whether it may be
    /// placed. This needs at least one building in the list.
    /// </summary>
    public void ToggleBuildCraneControl(int increment)
    {
        UpdateCraneControl(Phase2PanelType.Build, Buildings[BuildIndex].Item1, CranesUsed + increment);
        UpdateBuildingUiForSelection();
    }

    public void ToggleUpgradeCraneControl(int increment)
    {
        UpdateCraneControl(Phase2PanelType.Upgrade, Upgrades[UpgradeIndex].Item1, CranesUsed + increment);
        SetupUpgrade(CurrentHexDirection);
    }

    /// <summary>
    /// Stores the new crane count and updates the build or upgrade crane widget. The widget is
    /// hidden when the building is None, and the count is still stored. The right arrow stays
    /// enabled only while the count is below both the player's cranes and the rule maximum. For
    /// example, with 2 cranes owned and a maximum of 3, it turns off at 2.
    /// </summary>
    private static void UpdateCraneControl(Phase2PanelType type, BuildingType building, int amountToSet)
    {
        CranesUsed = amountToSet;
        CraneControl current = type == Phase2PanelType.Build ? Manager.UiMap.BuildCraneControl : Manager.UiMap.UpgradeSubMenu.CraneControl;        
        current.Container.SetActive(building != BuildingType.None);
        if (current.Container.activeSelf)
        {
            current.Display.GetComponentInChildren<TextMeshProUGUI>().text = "Cranes";
            current.Count.GetComponentInChildren<TextMeshProUGUI>().text = CranesUsed.ToString();
            current.ToggleLeft.GetComponentInChildren<Button>().interactable = amountToSet > 0;
            var api = GameManager.Info.Manager;
            var player = api.GameState.CurrentPlayer;
            current.ToggleRight.GetComponentInChildren<Button>().interactable = amountToSet < player.GetAmount(ResourceType.Crane) && amountToSet < api.Rules.MaxAllowedCranes(building, GameManager.CurrentTile, player, api.GameState);
        }
    }

    private static void UpdateBuildingUiForSelection()
    {
        // With no buildings, the panel is blanked, placing is disabled and the crane count resets
        // to 0.
        if (Buildings.Count == 0)
        {
            Manager.UiMap.BuildImageLabel.GetComponent<Image>().sprite = GameObject.Find("GameInstance").GetComponent<SpriteReferences>().NoneSprite;
            Manager.UiMap.BuildNameLabel.GetComponentInChildren<TextMeshProUGUI>().text = string.Empty;
            Manager.UiMap.BuildPriceStatus.GetComponent<TextMeshProUGUI>().text = string.Empty;
            Manager.UiMap.BuildPlaceButton.GetComponent<Button>().interactable = false;
            UpdateCraneControl(Phase2PanelType.Build, BuildingType.None, 0);
            Manager.UiMap.BuildHelpText.Show(BuildingType.None);
            return;
        }

        if (BuildIndex >= Buildings.Count)
        {
            BuildIndex = 0;
        }
        if (BuildIndex < 0)
        {
            BuildIndex = Buildings.Count - 1;
        }
        var building = Buildings[BuildIndex];

        // The placement check uses the selected site's direction, taken from its object name, and
        // the current crane count.
        var result = GameManager.Info.Manager.Rules.AllowedToPlaceBuilding(building.Item1, GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, GameManager.Info.Manager.GameState, UiMapHelper.RiverSiteDirectionByName(BuildingSlots.Current().name), BuildingSlot.Building, CranesUsed,
            out ActionResult status, out List<ResourcePriceInfo> prices);
        building.Item2 = result;
        UpdateCraneControl(Phase2PanelType.Build, building.Item1, CranesUsed);

        Manager.UiMap.BuildPlaceButton.GetComponent<Button>().interactable = building.Item2;

        Manager.UiMap.BuildNameLabel.GetComponent<TextMeshProUGUI>().text = building.Item1.GetName(false);
        Manager.UiMap.BuildPriceStatus.GetComponent<TextMeshProUGUI>().text = string.Join(Environment.NewLine, building.Item3.Select(x => $"{x.amount}{(x.discount > 0 ? $"({x.amount + x.discount})" : "")} {x.resource.GetName(x.amount > 1, true)} "));

        Manager.UiMap.BuildImageLabel.GetComponent<Image>().sprite = GameObject.Find("GameInstance").GetComponent<SpriteReferences>().GetSpriteByBuilding(building.Item1);

        Manager.UiMap.BuildHelpText.Show(building.Item1);

    }

    /// <summary>
    /// Steps through the buildings. UpdateBuildingUiForSelection wraps the index, and cranes reset
    /// because their maximum depends on the building.
    /// </summary>
    public void ListBuildings(int direction)
    {
        BuildIndex += direction;
        CranesUsed = 0;
        UpdateBuildingUiForSelection();
    }

    public void ScrollThroughBuildSites(int direction)
    {
        // Moves the selected site by the given direction. The callback moves the marker from the
        // old slot to the new one and reloads the buildings placeable on that site.
        BuildingSlots.Increment((newItem, oldItem) =>
        {
            var api = GameManager.Info.Manager;

            oldItem.transform.GetChild(0).gameObject.SetActive(false);
            newItem.transform.GetChild(0).gameObject.SetActive(true);

            HexDirections? item = UiMapHelper.RiverSiteDirectionByName(newItem.name);
            Buildings = api.Rules.CanPlaceBuildings(GameManager.CurrentTile, item, null, api.GameState.CurrentPlayer, api.GameState, out bool hasRuleChange);
            CranesUsed = 0;
            UpdateBuildingUiForSelection();
        }, direction);
    }

    public void FinishButton()
    {
        // Ends the current action. PlantPlaceButton, ConvertButton and GarrisonFinishButton use it
        // too.
        Manager.EndAction(false);
    }

    public void PlantPlaceButton()
    {
        GameManager.Info.Manager.Actions.PlantResource(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, PlantingSource);
        Debug.Log("trying to place a plant");

        // Networked games send the tile name, player, resource and source name, where the source
        // name is null when there is no source. Local games reselect the tile instead.
        if (GameManager.Info.NetworkController.IsNetworked)
        {
            GameManager.SendNetworkTrigger("PlantedResource", GameManager.CurrentTile.name, GameManager.Info.Manager.GameState.CurrentPlayer.ID, (int)PlantingResource, PlantingSource?.Name, false);
        }
        else
        {
            GameManager.SelectTile(GameManager.CurrentTile, true);
        }
        // The options are recomputed from the first entry after each placement.
        PlantScreenIndex = 0;
        SetupPlantUi();
    }

    public void PressFarmPlaceButton()
    {
        (GameManager.Info.Manager.Actions as PhaseActions).FarmResource(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer);

        if (GameManager.Info.NetworkController.IsNetworked)
        {
            GameManager.SendNetworkTrigger("FarmedResource", GameManager.CurrentTile.name, GameManager.Info.Manager.GameState.CurrentPlayer.ID, false);
        }
        else
        {
            GameManager.SelectTile(GameManager.CurrentTile, true);
        }
        SetupFarmUi();
    }

    #endregion

    #region Garrison

    public void GarrisonActionStart()
    {
        // Clears the weapon state for this action. If that throws IndexOutOfRangeException, the
        // length of the rule manager's private tempTileWeapons array is read by reflection and
        // logged next to the tile count, and setup continues.
        try
        {
            GameManager.Info.Manager.GameState.RuleStateManager.ResetWeaponAction(GameManager.Info.Manager.GameState.CurrentPlayer, GameManager.Info.Manager.GameState);
        }
        catch (IndexOutOfRangeException)
        {
            var original = (GameManager.Info.Manager.GameState.RuleStateManager as BasicRuleStateManager);
            var storage = (original.GetType().GetField("tempTileWeapons", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(original) as Array);
            Debug.Log($"temp length is {storage.Length}, there are {GameManager.Info.Manager.GameState.GameTiles.Count} tiles");
        }
        Garrisons.Clear();
        ToggleSubmenus(ActionName.Garrison);
        SetupGarrisonUi();
        GameManager.Info.Manager.CurrentAction = GameManager.CreateActionState(ActionName.Garrison);
    }

    public void GarrisonFinishButton()
    {
        GameManager.Info.Manager.GameLogger.LogLine($"{GameManager.Info.Manager.GameState.CurrentPlayer.Name} finishing garrison action", RulesLibrary.Contracts.LogLevel.INFORMATION);

        // Payment is made before the changes are sent and recorded in history.
        GameManager.Info.Manager.Rules.PayForGarrisonAction(GameManager.Info.Manager.GameState.CurrentPlayer, false);

        if (GameManager.Info.NetworkController.IsNetworked)
        {
            // Sends the positions as three parallel coordinate lists plus a count list. Keys and
            // Values enumerate the unchanged dictionary in matching order, so index i in each list
            // describes the same tile.
            var x = Garrisons.Keys.Select(c => c.X).ToList();
            var y = Garrisons.Keys.Select(c => c.Y).ToList();
            var z = Garrisons.Keys.Select(c => c.Z).ToList();
            var count = Garrisons.Values.ToList();
            GameManager.SendNetworkTrigger("GarrisonFinished", x, y, z, count, GameManager.Info.Manager.GameState.CurrentPlayer.ID, false);
        }

        foreach (var change in Garrisons)
        {
            // The garrison already includes the change, so the earlier value is previous minus the
            // change. For example, a garrison of 5 after +2 is logged as "from 3 to 5".
            var previous = GameManager.Info.Manager.GameState.GameTiles[change.Key].GetDefensiveness().Garrison;
            GameManager.Info.Manager.GameState.History.Add(new HistoryItem(GameManager.Info.Manager.GameState.CurrentPlayer.ID, $"{GameManager.Info.Manager.GameState.CurrentPlayer.Name} " + $"changed garrison from {previous - change.Value} to {previous} on tile {GameManager.Info.Manager.GameState.GameTiles[change.Key].Name}", DateTime.Now));
        }
        
        Garrisons.Clear();
        FinishButton();
    }

    public void GarrisonCancelButton()
    {
        // Reverses every recorded change by garrisoning the negated net amount on each tile.
        foreach (var garrison in Garrisons)
        {
            (GameManager.Info.Manager.Actions as PhaseActions).Garrison(GameManager.Info.Manager.GameState.GameTiles[garrison.Key] as Tile, GameManager.Info.Manager.GameState.CurrentPlayer, -garrison.Value);
        }
        Garrisons.Clear();
        CancelPhase2Action();
    }

    private static bool HasWeaponStateChanged()
    {
        return GameManager.Info.Manager.GameState.RuleStateManager.HasWeaponStateChanged(GameManager.Info.Manager.GameState);
    }

    public static void SetupGarrisonUi()
    {

        // Checks whether the selected tile can be garrisoned at all, using an amount of 0. The
        // result decides between the details view and the warning.
        bool allowed = GameManager.Info.Manager.Rules.GarrisonTile(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, 0, true, out ActionResult actionResult);

        Manager.UiMap.GarrisonMenu.GarrisonDetails.SetActive(allowed);
        Manager.UiMap.GarrisonMenu.InfoRow.SetActive(allowed);
        Manager.UiMap.GarrisonMenu.Warning.SetActive(!allowed);
        if (allowed)
        {
            Manager.UiMap.GarrisonMenu.SupplyCount.GetComponent<TextMeshProUGUI>().text = GameManager.Info.Manager.GameState.CurrentPlayer.GetAmount(ResourceType.Weapons).ToString();
            int current = GameManager.CurrentTile.GetDefensiveness().Garrison;
            Manager.UiMap.GarrisonMenu.TileCount.GetComponent<TextMeshProUGUI>().text = current.ToString();
            // Lowering needs a garrison above 0. Raising needs at least one weapon in the player's
            // supply.
            Manager.UiMap.GarrisonMenu.TileDecrease.GetComponent<Button>().interactable = current > 0;
            Manager.UiMap.GarrisonMenu.TileIncrease.GetComponent<Button>().interactable = GameManager.Info.Manager.GameState.CurrentPlayer.GetAmount(ResourceType.Weapons) > 0;

            Manager.UiMap.GarrisonMenu.StrengthCount.GetComponent<TextMeshProUGUI>().text = GameManager.CurrentTile.GetDefensiveness().Score.ToString();
        }
        else
        {

            Manager.UiMap.GarrisonMenu.Warning.GetComponent<TextMeshProUGUI>().text = GetWarningMessage(actionResult.Warning);
        }

        // Finish is enabled only after the weapon state has changed during this action.
        bool weaponsChanged = HasWeaponStateChanged();

        Manager.UiMap.GarrisonMenu.FinishButton.GetComponent<Button>().interactable = weaponsChanged;
    }

    /// <summary>
    /// May be called outside the frame loop. It only sets a flag that Update consumes.
    /// </summary>
    public void ResetAfterLoad()
    {
        needRefresh = true;
    }

    /// <summary>
    /// Known warnings get readable text. Any other warning is shown by its enum name.
    /// </summary>
    private static string GetWarningMessage(ActionWarning warning)
    {
        switch (warning)
        {
            case ActionWarning.TileNull:
                return "Please select a tile";
            case ActionWarning.OwnerConflict:
                return "You don't own this tile";
            case ActionWarning.SwampBuildingError:
                return "Can't build this on a swamp.";
            case ActionWarning.SwampUpgradeError:
                return "Can't upgrade house on swamp";
            default:
                return warning.ToString();
        }
    }

    /// <summary>
    /// Applies the change to the tile, moves the weapons in the rule state, and adds the amount to
    /// the net change for this tile's position, so cancel and finish can use it.
    /// </summary>
    public void AdjustGarrison(int amount)
    {
        (GameManager.Info.Manager.Actions as PhaseActions).Garrison(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, amount);
        GameManager.Info.Manager.GameState.RuleStateManager.MoveWeapon(GameManager.Info.Manager.GameState.CurrentPlayer, amount);
        if (!Garrisons.ContainsKey(GameManager.CurrentTile.Coordinate.Position))
        {
            Garrisons.Add(GameManager.CurrentTile.Coordinate.Position, 0);
        }
        Garrisons[GameManager.CurrentTile.Coordinate.Position] += amount;
        SetupGarrisonUi();
    }
    #endregion

    #region Build and Upgrade
    /// <summary>
    /// BuildBuilding runs only if the action layer reports success. It uses the selected site, the
    /// crane count and the shown building.
    /// </summary>
    public void BuildPlaceButton()
    {
        if (GameManager.Info.Manager.Actions.BuildBuilding(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer,
            UiMapHelper.RiverSiteDirectionByName(BuildingSlots.Current().name), BuildingSlot.Building, CranesUsed, Buildings[BuildIndex].Item1).Result == PhaseActionResult.Success)
        {
            BuildBuilding();
        }
    }
    /// <summary>
    /// Sends the build over the network when networked, using the current selection, and records it
    /// in the rule state. SetupBuildUi then sees the built count, which flips finish and back.
    /// </summary>
    public static void BuildBuilding()
    {
        if (GameManager.Info.NetworkController.IsNetworked)
        {
            GameManager.SendNetworkTrigger("BuiltBuilding", GameManager.CurrentTile.name, GameManager.Info.Manager.GameState.CurrentPlayer.ID, (int)(Buildings[BuildIndex].Item1), UiMapHelper.RiverSiteDirectionByName(BuildingSlots.Current().name).Convert(), CranesUsed, false);
        }
        GameManager.Info.Manager.GameState.RuleStateManager.BuildBuilding(GameManager.Info.Manager.GameState.CurrentPlayer);

        SetupBuildUi();
    }
    #endregion

    /// <summary>
    /// Clears the event system's selected object when the pointer is released.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        EventSystem.current.SetSelectedGameObject(null);
    }
}
