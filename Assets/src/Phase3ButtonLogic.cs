/*
 * Drives the phase-three action menus of a Unity game: public works construction, trading,
 * pillaging a tile with loot and casualty steps, raiding rival cities by moving garrisoned weapons
 * into a campaign, and building roads and bridges. Button handlers hide the phase-three button
 * bar, show the sub-action panel, set the game manager's current action and then refresh widgets
 * from rule queries. When the game is networked, each completed step is also sent out as a named
 * network trigger. Most state is static and shared between handlers, such as the browsable public
 * work list, crane count, pillage tile tracking, loot tallies and pending campaign tiles. Every
 * action leaves through CancelPhase3Action, which unhighlights the board and restores the idle
 * action.
 */
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;
using UnityEngine;
using UnityEngine.UI;
using LocalHexDirection = Assets.Extensions.LocalHexDirection;
using Vector3 = HexGridStandard.Vector3;
using TMPro;
using Assets.MainScene.UIActions;
using HexGridStandard;
using Assets.MainScene.Overlay.Maps;
using Newtonsoft.Json;
using Assets.MainScene.ColliderScripts;
using DalnoLix.AI;

public class Phase3ButtonLogic : MonoBehaviour
{
    /// <summary>
    /// Static and assigned only in Start, yet read by the static helpers below, so those helpers
    /// work only after some instance's Start has run.
    /// </summary>
    private static GameManager Manager;
    void Start()
    {
        Manager = FindObjectOfType<GameManager>();
        // Each button's lambda captures its own enum value, so every press opens the same submenu
        // in the matching mode.
        Manager.UiMap.PublicWorksMap.AddStage.GetComponent<Button>().onClick.AddListener(() => PublicWorksSubmenu(PublicWorksSubMenu.AddStage));
        Manager.UiMap.PublicWorksMap.RemoveStage.GetComponent<Button>().onClick.AddListener(() => PublicWorksSubmenu(PublicWorksSubMenu.RemoveStage));
        Manager.UiMap.PublicWorksMap.AddFoundation.GetComponent<Button>().onClick.AddListener(() => PublicWorksSubmenu(PublicWorksSubMenu.AddFoundation));
    }


    /// <summary>
    /// Set by ResetAfterLoad and consumed on the next Update, so the menu rebuild happens on a
    /// later frame rather than inside the caller.
    /// </summary>
    bool needRefresh = false;
    private void Update()
    {
        if (needRefresh)
        {
            needRefresh = false;
            Debug.Log("resetafterload called");
            // An idle action needs no menu. Of the other actions, only BuildRoad gets its menu
            // rebuilt; any other action falls through and nothing happens.
            if(GameManager.Info.Manager.CurrentAction.Parameters.Info.Name == ActionName.Idle)
            {
                return;
            }

            if (GameManager.Info.Manager.CurrentAction.Parameters.Info.Name == ActionName.BuildRoad)
                BuildRoadStartAction();             
        }
    }

    public void ResetAfterLoad()
    {
        needRefresh = true;
    }



    public void PassPhase()
    {
        Manager.PassPhase();
    }




    /// <summary>
    /// Circular list of public works the submenu can browse, together with the number of cranes
    /// chosen for the next placement. Both are static and shared by every handler below; CranesUsed
    /// is reset to 0 after each placement, on submenu open and on scroll.
    /// </summary>
    private static CircleList<PublicWork> _publicWorks = new CircleList<PublicWork>();
    private static int CranesUsed = 0;
    public void PublicWorksPress()
    {
        ToggleSubmenus(ActionName.ConstructWonder);
        GameManager.Info.Manager.CurrentAction = GameManager.CreateActionState(ActionName.ConstructWonder);
        ResetWonderUi();
    }


    public void PublicWorksPlace()
    {
        // The work passed to the rules is looked up in the game state by the type of the list's
        // current item. The last argument tells the rules whether a new foundation is being laid
        // rather than a stage added.
        ActionResult result = GameManager.Info.Manager.Actions.BuildWonder(
            GameManager.CurrentTile, 
            GameManager.Info.Manager.GameState.CurrentPlayer, 
            GameManager.Info.Manager.GameState.PublicWorks[_publicWorks.Current().WorkType], 
            CranesUsed, 
            null,
            GameManager.PublicWorkSubAction == PublicWorksSubMenu.AddFoundation
        );

        // The name is read here, before the foundation branch calls SelectTile, and is the value
        // sent in the network trigger.
        string tilename = GameManager.CurrentTile.Name;
        
        if(GameManager.PublicWorkSubAction == PublicWorksSubMenu.AddFoundation)
            GameManager.SelectTile(GameManager.CurrentTile, true);

        // Only a successful build is sent out. A failed attempt still runs the crane reset and the
        // UI refresh below.
        if (GameManager.Info.NetworkController.IsNetworked && result.Result == PhaseActionResult.Success)
        {
            GameManager.SendNetworkTrigger("BuiltWonder", tilename, GameManager.Info.Manager.GameState.CurrentPlayer.ID, (int)_publicWorks.Current().WorkType, GameManager.PublicWorkSubAction == PublicWorksSubMenu.AddFoundation, CranesUsed, false);
        }
        // Cranes go back to 0 after every attempt. The submenu is then refreshed for the tile's
        // own work type, or with null when there is no tile, which falls back to the list's
        // current item.
        UpdateCraneControl(0);
        UpdatePublicWorkSubMenuUi(GameManager.CurrentTile?.PublicWorkType);
    }

    public static PublicWorkType CurrentWorkType => _publicWorks.Current().WorkType;

    /// <summary>
    /// Bound to the crane arrows with +1 or -1. No bounds check is made here; the range is kept
    /// only by the arrow interactability that UpdateCraneControl sets. The submenu refresh
    /// afterwards makes the price and the Finish button reflect the new crane count.
    /// </summary>
    public void ToggleCraneControl(int increment)
    {
        UpdateCraneControl(CranesUsed + increment);
        UpdatePublicWorkSubMenuUi(_publicWorks.Current().WorkType);
    }

    /// <summary>
    /// Stores the new crane count and redraws the crane widget. The left arrow is enabled above 0.
    /// The right arrow is enabled only while the count is below both the player's crane stock and
    /// the rules' maximum for the current work and tile. Example: with 2 cranes owned and a rule
    /// maximum of 3, counts 0 and 1 enable it and 2 disables it.
    /// </summary>
    private static void UpdateCraneControl(int amountToSet)
    {
        CranesUsed = amountToSet;
        var publicWorksMap = Manager.UiMap.PublicWorksMap;
        publicWorksMap.CraneControl.Container.SetActive(true);

        if (publicWorksMap.CraneControl.Container.activeSelf)
        {
            publicWorksMap.CraneControl.Display.GetComponentInChildren<TextMeshProUGUI>().text = "Cranes";
            publicWorksMap.CraneControl.Count.GetComponentInChildren<TextMeshProUGUI>().text = CranesUsed.ToString();
            publicWorksMap.CraneControl.ToggleLeft.GetComponentInChildren<Button>().interactable = amountToSet > 0;
            var gameManager = GameManager.Info.Manager;
            var player = gameManager.GameState.CurrentPlayer;
            // The Count check comes first, so with an empty list the && stops before
            // _publicWorks.Current() is called.
            publicWorksMap.CraneControl.ToggleRight.GetComponentInChildren<Button>().interactable = _publicWorks.Count != 0 && amountToSet < player.GetAmount(ResourceType.Crane) && amountToSet < gameManager.Rules.MaxAllowedCranes(_publicWorks.Current(), GameManager.CurrentTile, player, gameManager.GameState);
        }
    }

    /// <summary>
    /// Swaps the stage menu for the submenu, records the chosen mode for UpdatePublicWorkSubMenuUi
    /// to switch on, refreshes with no type, and then zeroes the cranes.
    /// </summary>
    public void PublicWorksSubmenu(PublicWorksSubMenu menu)
    {
        Manager.UiMap.PublicWorksMap.SubMenu.SetActive(true);
        Manager.UiMap.PublicWorksMap.StageMenu.SetActive(false);
        GameManager.PublicWorkSubAction = menu;
        UpdatePublicWorkSubMenuUi();

        UpdateCraneControl(0);
    }
    /// <summary>
    /// Rebuilds the submenu for the current mode. Foundation mode lists every available foundation,
    /// shows the list arrows and highlights valid tiles. Stage modes list only the work of the
    /// given type and highlight tiles that already have public works. Afterwards the chosen work's
    /// price is split into two cost columns, and Finish is enabled or disabled.
    /// </summary>
    public static void UpdatePublicWorkSubMenuUi(PublicWorkType? type = null)
    {
        PublicWork selectedWork;
        switch (GameManager.PublicWorkSubAction)
        {
            case PublicWorksSubMenu.AddFoundation:
                Manager.UiMap.PublicWorksMap.SubMenuRow1.SetActive(true);
                Manager.UiMap.PublicWorksMap.SubMenuRow2.SetActive(true);
                Manager.UiMap.PublicWorksMap.SubMenuRow3.SetActive(true);
                Manager.UiMap.PublicWorksMap.SubMenuRow3_1.SetActive(true);

                Manager.UiMap.PublicWorksMap.ListLeft.SetActive(true);
                Manager.UiMap.PublicWorksMap.ListRight.SetActive(true);
                var gameManager = GameManager.Info.Manager;
                var foundations = gameManager.Rules.AvailablePublicWorksFoundations(gameManager.GameState, gameManager.GameState.CurrentPlayer);
                // The browsable list is replaced by every foundation the current player may still
                // start.
                _publicWorks.UpdateList(foundations);
                
                // Valid foundation tiles are highlighted. An invalid tile that is currently
                // selected is selected again, handing it to the foundation menu, before it is
                // unhighlighted.
                GameManager.Info.Manager.Rules.ValidPublicWorksTiles(
                    GameManager.Info.Manager.GameState,
                    _publicWorks.Current().WorkType,
                    x => (x as Tile).Highlight(),
                    x => {
                        Tile tile = x as Tile;
                        if (tile.IsSelected) GameManager.SelectTile(tile, true);
                        tile.Unhighlight(); 
                    }
                );
                
                break;
            case PublicWorksSubMenu.RemoveStage:
            case PublicWorksSubMenu.AddStage:
                
                // A stage can only be shown for a real work type, so a null or None type hides
                // every row. In that case the list keeps its previous contents.
                bool rowIsVisible = type != null && type != PublicWorkType.None;
                Manager.UiMap.PublicWorksMap.ListLeft.SetActive(false);
                Manager.UiMap.PublicWorksMap.ListRight.SetActive(false);
                Manager.UiMap.PublicWorksMap.SubMenuRow1.SetActive(rowIsVisible);
                Manager.UiMap.PublicWorksMap.SubMenuRow2.SetActive(rowIsVisible);
                Manager.UiMap.PublicWorksMap.SubMenuRow3.SetActive(rowIsVisible);
                Manager.UiMap.PublicWorksMap.SubMenuRow3_1.SetActive(rowIsVisible);

                if (rowIsVisible)
                {
                    // The list holds exactly one entry here, so the index is pinned to 0.
                    _publicWorks.UpdateList(new[] { GameManager.Info.Manager.GameState.PublicWorks[type.Value] });
                    _publicWorks.Index = 0;
                }
                GameManager.TilesWithPublicWorks(x => x.Highlight(), x => x.Unhighlight());
                break;
        }

        // With a type given, the list cycles to the matching entry. Without one, the current entry
        // is used, or null when the list is empty, which leads to the cleared display below.
        selectedWork = type != null ? _publicWorks.CycleTo(x => type.Value == x.WorkType) :  _publicWorks.Count > 0 ? _publicWorks.Current() : null;
        if (selectedWork != null)
        {
            var price = selectedWork.GetPrice(GameManager.Info.Manager.Rules, GameManager.Info.Manager.GameState.CurrentPlayer, GameManager.CurrentTile, GameManager.Info.Manager.GameState);
            // Integer halving splits the price between the columns. Example: 5 price entries give
            // 2 on the left and 3 on the right. Zero-amount entries are dropped only after the
            // split, so the columns can end up uneven.
            int halfway = price.Count() / 2;
            var left = price.Take(halfway);
            var right = price.Skip(halfway);

            // Each line shows the amount payable and, when a discount applies, the undiscounted
            // amount in brackets. Example: amount 3 with discount 2 gives "3(5)" followed by the
            // resource name, plural when the amount is above 1.
            Manager.UiMap.PublicWorksMap.CostLeft.GetComponent<TextMeshProUGUI>().text = string.Join(
                Environment.NewLine,
                left.Where(x => x.amount > 0).Select(x => $"{x.amount}{(x.discount > 0 ? $"({x.amount + x.discount})" : "")} {ResourceTypeHelper.GetName(x.resource, x.amount > 1)}")
            );

            Manager.UiMap.PublicWorksMap.CostRight.GetComponent<TextMeshProUGUI>().text = string.Join(
                Environment.NewLine,
                right.Where(x => x.amount > 0).Select(x => $"{x.amount}{(x.discount > 0 ? $"({x.amount + x.discount})" : "")} {ResourceTypeHelper.GetName(x.resource, x.amount > 1)}")
            );
            Manager.UiMap.PublicWorksMap.RuleText.Show(selectedWork.WorkType);
            Manager.UiMap.PublicWorksMap.Name.GetComponent<TextMeshProUGUI>().text = selectedWork.WorkType.GetName();
            // Finish requires an unfinished work, a price the player can afford using the current
            // crane count, and a selected tile.
            Manager.UiMap.PublicWorksMap.Finish.GetComponent<Button>().interactable = !selectedWork.Finished && GameManager.Info.Manager.GameState.CurrentPlayer.CanAfford(price, CranesUsed) && GameManager.CurrentTile != null;
        }
        else
        {
            // With no work to show, the rule text falls back to None and Finish is disabled.
            Manager.UiMap.PublicWorksMap.RuleText.Show(PublicWorkType.None);
            Manager.UiMap.PublicWorksMap.CostLeft.GetComponent<TextMeshProUGUI>().text = string.Empty;
            Manager.UiMap.PublicWorksMap.Name.GetComponent<TextMeshProUGUI>().text = string.Empty;
            Manager.UiMap.PublicWorksMap.Finish.GetComponent<Button>().interactable = false;
        }
    }

    public void EndAction()
    {
        Manager.EndAction();
    }


    /// <summary>
    /// Moves the list by the given amount and hands over a callback that refreshes the submenu with
    /// no type, so the display follows the list's current entry. Cranes are reset because their
    /// maximum depends on the work.
    /// </summary>
    public void PWScroll(int amount)
    {
        _publicWorks.Increment((x,y) => UpdatePublicWorkSubMenuUi(), amount);
        UpdateCraneControl(0);
    }

    /// <summary>
    /// Leaves the submenu for the stage menu and clears the mode, so later refreshes take no mode
    /// branch.
    /// </summary>
    public void CancelPWSubMenu()
    {
        Manager.UiMap.PublicWorksMap.SubMenu.SetActive(false);
        Manager.UiMap.PublicWorksMap.StageMenu.SetActive(true);
        GameManager.PublicWorkSubAction = PublicWorksSubMenu.None;
        ResetWonderUi();
    }
    
    /// <summary>
    /// Redraws the stage menu: every tile is unhighlighted, the current tile is selected again and
    /// the submenu is hidden. Once any wonder part has been built in this action, Place is enabled
    /// and going back is disabled, so the action must then be finished. Add Stage needs at least
    /// one started work and Add Foundation at least one unstarted one; Remove Stage is always
    /// disabled here.
    /// </summary>
    private void ResetWonderUi()
    {
        foreach (var tile in GameManager.Info.Manager.GameState.GameTiles.All())
            (tile as Tile).Unhighlight();

        GameManager.SelectTile(GameManager.CurrentTile, true);
        Manager.UiMap.PublicWorksMap.StageMenu.SetActive(true);
        Manager.UiMap.PublicWorksMap.SubMenu.SetActive(false);
        Manager.UiMap.PublicWorksMap.SubMenuPlace.GetComponent<Button>().interactable = GameManager.Info.Manager.GameState.RuleStateManager.WonderPartsBuiltInThisAction(GameManager.Info.Manager.GameState.CurrentPlayer) > 0;
        Manager.UiMap.PublicWorksMap.GoBackFromStageMenu.GetComponent<Button>().interactable = GameManager.Info.Manager.GameState.RuleStateManager.WonderPartsBuiltInThisAction(GameManager.Info.Manager.GameState.CurrentPlayer) == 0;

        var anyStarted = GameManager.Info.Manager.GameState.PublicWorks.Any(x => x.Value.Started);
        var anyNotStarted = GameManager.Info.Manager.GameState.PublicWorks.Any(x => x.Value.Started == false);
        
        Manager.UiMap.PublicWorksMap.AddStage.GetComponent<Button>().interactable = anyStarted;
        Manager.UiMap.PublicWorksMap.RemoveStage.GetComponent<Button>().interactable = false;
        Manager.UiMap.PublicWorksMap.AddFoundation.GetComponent<Button>().interactable = anyNotStarted;
    }


    /// <summary>
    /// The UI and the current action are put back to idle first, and only then is the action ended
    /// on the manager.
    /// </summary>
    public void BuildRoadFinish()
    {
        CancelPhase3Action();
        EndAction();
    }

    


    /// <summary>
    /// Unlike the other start handlers, this one creates no action state here; trade setup is
    /// handed to the trade modal's logic.
    /// </summary>
    public void TradeActionPress()
    {
        ToggleSubmenus(ActionName.Trade);
        Manager.UiMap.TradeModal.GetComponent<TradeModalLogic>().SetupTradeUi();
    }


    /// <summary>
    /// Shared entry step for every sub-action: the phase-three button bar is hidden, the sub-action
    /// panel shown, and the action's own panel activated.
    /// </summary>
    private void ToggleSubmenus(ActionName action)
    {
        Manager.UiMap.Phase3Buttons.SetActive(false);
        Manager.UiMap.Phase3SubActions.SetActive(true);
        EnablePhase3SubActions(Manager.UiMap.Phase3SubActions, action);
    }


    /// <summary>
    /// Activation goes through ActionManager, keyed only by the action.
    /// </summary>
    public void EnablePhase3SubActions(GameObject container, ActionName action)
    {
        ActionManager.Activate(action);
    }

    /// <summary>
    /// Common exit for all phase-three actions, also called by the finish handlers before
    /// EndAction. It restores the player status and button bar, unhighlights every tile, selects
    /// the current tile again and sets the idle action.
    /// </summary>
    public void CancelPhase3Action()
    {
        Manager.UiMap.CurrentPlayerStatus.SetActive(true);
        Manager.UiMap.Phase3SubActions.SetActive(false);
        Manager.UiMap.Phase3Buttons.SetActive(true);
        foreach (var tile in GameManager.Info.Manager.GameState.GameTiles.All())
            (tile as Tile).Unhighlight();

        GameManager.SelectTile(GameManager.CurrentTile, true);
        GameManager.Info.Manager.CurrentAction = GameManager.Info.Manager.IdleAction;
    }

    /// <summary>
    /// Pillage state shared by the static helpers. AttackCount totals the weapons committed from
    /// neighbouring tiles. Attacks and Defense hold the building bonuses computed in step two.
    /// Pillage is rebuilt whenever the commitment changes, and Loot holds the amount chosen per
    /// resource.
    /// </summary>
    private static int AttackCount = 0;
    private static PillageValues Attacks = null;
    private static PillageValues Defense = null;
    private static PillageResult Pillage = null;
    private static Dictionary<ResourceType, int> Loot = new Dictionary<ResourceType, int>();

    /// <summary>
    /// Loot, tile tracking and the previous result are cleared before the UI reset, so nothing from
    /// an earlier pillage carries over.
    /// </summary>
    public void PillageStartAction()
    {
        ToggleSubmenus(ActionName.Pillage);
        GameManager.Info.Manager.CurrentAction = GameManager.CreateActionState(ActionName.Pillage);
        Loot.Clear();
        Tiles.Clear();
        Pillage = null;
        ResetPillageUi();
    }
    /// <summary>
    /// Each raid starts at the first rival city, and pending contributions are reimbursed by
    /// ResetRaidUI.
    /// </summary>
    public void RaidStartAction()
    {
        ToggleSubmenus(ActionName.RaidCity);
        GameManager.Info.Manager.CurrentAction = GameManager.CreateActionState(ActionName.RaidCity);
        ResetRaidUI(true);
    }

    /// <summary>
    /// Number of attacker losses placed on tiles in the casualty step. Accept is enabled only when
    /// it equals Pillage.AttackersLost.
    /// </summary>
    private static int CasualtiesAssigned = 0;
    /// <summary>
    /// One entry per hex direction around the pillage target: the step-two widget, the casualty
    /// widget, the neighbouring Tile (null when the attack information is not a Tile) and its
    /// weapon counters.
    /// </summary>
    private static Dictionary<LocalHexDirection, (UiMap.PillageTile, UiMap.PillageTile, Tile, PillageTileInfo)> Tiles = new Dictionary<LocalHexDirection, (UiMap.PillageTile, UiMap.PillageTile, Tile, PillageTileInfo)>();

    /// <summary>
    /// Weapons moved into the campaign during this action. They reach the city state only in
    /// FinishRaid; until then they can be reimbursed through the tiles tracked by coordinate below.
    /// </summary>
    private static int TempCampaignContributions = 0;
    private static Dictionary<Vector3, Tile> CampaigningTiles = new Dictionary<Vector3, Tile>();

    /// <summary>
    /// Index into the rival list of the city. Unlike the other raid state it is an instance field.
    /// </summary>
    private int RaidCityIndex = 0;
    
    /// <summary>
    /// Every call reimburses pending contributions, so switching rival cities returns any weapons
    /// moved for the previous city. The detail rows are first shown only when a tile is selected,
    /// and SelectRaidTile then decides again from the rules' verdict.
    /// </summary>
    private void ResetRaidUI(bool resetIndex)
    {
        if(resetIndex) 
            RaidCityIndex = 0;

        Manager.UiMap.RaidSubMenu.CityName.GetComponent<TextMeshProUGUI>().text = GameManager.Info.Manager.GameState.City.Rivals[RaidCityIndex].Name;
        ClearAndResetTilesAfterRaid(true);
        UpdateCampaignContributions();
        bool container = GameManager.CurrentTile != null;
        Manager.UiMap.RaidSubMenu.CityDetails.SetActive(true);
        Manager.UiMap.RaidSubMenu.InfoRow.SetActive(container);
        Manager.UiMap.RaidSubMenu.RaidDetails.SetActive(container);
        Manager.UiMap.RaidSubMenu.Warning.SetActive(container);
        if (container)
        {
            SelectRaidTile(GameManager.CurrentTile);
            ResetRaidTileControls();
        }
        
    }

    /// <summary>
    /// Needs a selected tile, since its coordinate is read. An untracked tile shows 0 and allows
    /// only increase, with no garrison check. A tracked tile allows decrease while it has a
    /// commitment and increase while its garrison remains.
    /// </summary>
    private static void ResetRaidTileControls()
    {
        if (!CampaigningTiles.ContainsKey(GameManager.CurrentTile.coordinate))
        {
            Manager.UiMap.RaidSubMenu.TileDecrease.GetComponent<Button>().interactable = false;
            Manager.UiMap.RaidSubMenu.TileIncrease.GetComponent<Button>().interactable = true;
            Manager.UiMap.RaidSubMenu.TileCount.GetComponent<TextMeshProUGUI>().text = "0";
            return;
        }

        Tile tile = CampaigningTiles[GameManager.CurrentTile.coordinate];
        Manager.UiMap.RaidSubMenu.TileDecrease.GetComponent<Button>().interactable = tile.CampaignCommitment > 0;
        Manager.UiMap.RaidSubMenu.TileIncrease.GetComponent<Button>().interactable = tile.GetDefensiveness().Garrison > 0;
        Manager.UiMap.RaidSubMenu.TileCount.GetComponent<TextMeshProUGUI>().text = tile.CampaignCommitment.ToString();
    }

    /// <summary>
    /// With reimburse, each tile gets its commitment back in garrison. Example: garrison 3 with 2
    /// committed stands at 1 and returns to 3. Without it, as after FinishRaid, the garrison stays
    /// lowered because the weapons went to the campaign.
    /// </summary>
    private void ClearAndResetTilesAfterRaid(bool reimburse)
    {
        TempCampaignContributions = 0;
        foreach (KeyValuePair<Vector3, Tile> entry in CampaigningTiles)
        {
            if(reimburse)
                entry.Value.AdjustGarrison(entry.Value.CampaignCommitment);
            
            entry.Value.CampaignCommitment = 0;
        }
        CampaigningTiles.Clear();
    }

    public void CancelRaidAction()
    {
        ClearAndResetTilesAfterRaid(true);
        CancelPhase3Action();
    }

    /// <summary>
    /// Total strength is the neutral value plus each player's value, with the current player's
    /// pending contributions added to their own value. Example: neutral 4, another player at 2 and
    /// the current player at 3 with 1 pending give a total of 10. Only five slots exist, and any
    /// slot past the player count is hidden.
    /// </summary>
    private void UpdateCampaignContributions()
    {
        var gameState = GameManager.Info.Manager.GameState;
        var rival = gameState.City.Rivals[RaidCityIndex];
        var totalRaidStrength = 0;

        Manager.UiMap.RaidSubMenu.NeutralCampaignContribution.Container.SetActive(true);
        var neutralValue = gameState.City.GetNeutralCampaignValue(rival);
        Manager.UiMap.RaidSubMenu.NeutralCampaignContribution.Text.GetComponent<TextMeshProUGUI>().text = neutralValue.ToString();

        totalRaidStrength += neutralValue;
        for (var i = 0; i < 5; i++)
        {
            var campaignPreview = Manager.UiMap.RaidSubMenu.PlayerCampaignContributions[i];
            if (i < gameState.NumberOfPlayers)
            {
                campaignPreview.Container.SetActive(true);
                campaignPreview.Background.GetComponent<Image>().color = (gameState.Players[i] as Player).colour;
                var playerValue = gameState.City.GetPlayerCampaignValue(rival, gameState.Players[i].ID);
                var tempValue = gameState.CurrentPlayer.ID == gameState.Players[i].ID ? playerValue + TempCampaignContributions : playerValue;
                totalRaidStrength += tempValue;
                campaignPreview.Text.GetComponent<TextMeshProUGUI>().text = tempValue.ToString();
            }
            else
            {
                campaignPreview.Container.SetActive(false);
            }
        }
        Manager.UiMap.RaidSubMenu.ExtraAddedThisTurnCount.GetComponent<TextMeshProUGUI>().text = TempCampaignContributions.ToString();
        Manager.UiMap.RaidSubMenu.TotalCampaignStrength.GetComponent<TextMeshProUGUI>().text = totalRaidStrength.ToString();
        // Finish needs at least one weapon moved in this action.
        Manager.UiMap.RaidSubMenu.FinishButton.GetComponent<Button>().interactable = TempCampaignContributions > 0;
    }

    /// <summary>
    /// The city name is set, and ResetRaidUI(false) keeps the new index while still reimbursing the
    /// tiles moved for the old city.
    /// </summary>
    public void ScrollRaidCity(int direction)
    {
        AdjustCityIndex(direction, ref RaidCityIndex);

        Manager.UiMap.RaidSubMenu.CityName.GetComponent<TextMeshProUGUI>().text = GameManager.Info.Manager.GameState.City.Rivals[RaidCityIndex].Name;
        ResetRaidUI(false);
    }

    /// <summary>
    /// Wraps the index at both ends. Example: with 3 rivals, index 0 minus 1 becomes 2 and index 2
    /// plus 1 becomes 0. Any overshoot past the end resets to 0, whatever its size.
    /// </summary>
    private void AdjustCityIndex(int increment, ref int index)
    {
        index += increment;
        if (index < 0)
        {
            index = GameManager.Info.Manager.GameState.City.Rivals.Count - 1;
        }
        else if (index >= GameManager.Info.Manager.GameState.City.Rivals.Count)
        {
            index = 0;
        }
    }


    /// <summary>
    /// The pending total is committed to the chosen rival. The network payload lists each tracked
    /// tile as "X;Y;Z;garrison" and is built before tracking is cleared, because clearing empties
    /// CampaigningTiles. Tiles are then cleared without reimbursement, and the action is closed.
    /// </summary>
    public void FinishRaid()
    {
        var gameState = GameManager.Info.Manager.GameState;
        var rival = gameState.City.Rivals[RaidCityIndex];

        gameState.City.AdjustPlayerCampaignValue(rival, gameState.CurrentPlayer.ID, TempCampaignContributions);
        if (GameManager.Info.NetworkController.IsNetworked)
        {
            GameManager.SendNetworkTrigger("FinishRaid", gameState.CurrentPlayer.ID, CampaigningTiles.Select(kv => $"{kv.Key.X};{kv.Key.Y};{kv.Key.Z};{kv.Value.GetDefensiveness().Garrison}").ToArray() , rival.Name, TempCampaignContributions, false);
        }

        ClearAndResetTilesAfterRaid(false);
        CancelPhase3Action();
        EndAction();
     }
    /// <summary>
    /// Moves one weapon per call between the selected tile's garrison and the campaign: +1 lowers
    /// the garrison and raises the commitment, -1 does the reverse. The tile is tracked before the
    /// change and dropped once its commitment is back to 0. No bounds are checked here; they rely
    /// on the buttons that ResetRaidTileControls enables.
    /// </summary>
    public void AdjustTileRaidContribution(int direction)
    {
        var gameState = GameManager.Info.Manager.GameState;
        var rival = gameState.City.Rivals[RaidCityIndex];

        if (!CampaigningTiles.ContainsKey(GameManager.CurrentTile.coordinate))
            CampaigningTiles.Add(GameManager.CurrentTile.coordinate, GameManager.CurrentTile);

        Tile tile = CampaigningTiles[GameManager.CurrentTile.coordinate];
        tile.AdjustGarrison(-direction);
        tile.CampaignCommitment += direction;
        TempCampaignContributions += direction;


        if (GameManager.Info.NetworkController.IsNetworked)
        {
            // The coordinates are joined with commas here, unlike the semicolons in FinishRaid's
            // payload.
            GameManager.SendNetworkTrigger("AdjustRaid", gameState.CurrentPlayer.ID, $"{tile.coordinate.X},{tile.coordinate.Y},{tile.coordinate.Z}", direction, rival.Name, TempCampaignContributions, false);
        }

        if (tile.CampaignCommitment == 0)
        {
            CampaigningTiles.Remove(tile.coordinate);
        }
        ResetRaidTileControls();
        UpdateCampaignContributions();
    }

    /// <summary>
    /// Asks the rules whether one weapon could be taken from this tile and writes a warning
    /// matching the result. The detail rows are shown only on success and the warning only
    /// otherwise. A null tile hides the details and leaves the earlier warning text in place.
    /// </summary>
    public static void SelectRaidTile(ITile tile)
    {
        var rulingState = GameManager.Info.Manager.GameState;
        bool container = false;

        if (tile != null) {
            ActionResult result;
            GameManager.Info.Manager.Rules.CanSelectCampaignWeaponsHere(tile, rulingState.CurrentPlayer, rulingState, 1, out result);

            if (result.Warning == ActionWarning.CantSelectOpponentTile)
            {
                Manager.UiMap.RaidSubMenu.Warning.GetComponent<TextMeshProUGUI>().text = "Can't select from tile you don't own";
            }
            else if(result.Warning == ActionWarning.NotEnoughWeapons)
            {
                Manager.UiMap.RaidSubMenu.Warning.GetComponent<TextMeshProUGUI>().text = "Not enough garrisoned weapons to select from.";
            }
            else if(result.Result == PhaseActionResult.Success)
            {
                Manager.UiMap.RaidSubMenu.Warning.GetComponent<TextMeshProUGUI>().text = "Select troops to send on campaign.";
            }
            container = result.Result == PhaseActionResult.Success;
        }

        Manager.UiMap.RaidSubMenu.InfoRow.SetActive(container);
        Manager.UiMap.RaidSubMenu.RaidDetails.SetActive(container);
        Manager.UiMap.RaidSubMenu.Warning.SetActive(!container);


        if(container)
            ResetRaidTileControls();
    }


    /// <summary>
    /// Road mode is the default, so the bridge toggle is enabled and the road toggle is not. With
    /// no road built yet in this action, the player may go back but not finish; after one, only
    /// finishing is possible.
    /// </summary>
    public void BuildRoadStartAction()
    {
        ToggleSubmenus(ActionName.BuildRoad);
        GameManager.Info.Manager.CurrentAction = GameManager.CreateActionState(ActionName.BuildRoad);

        Manager.UiMap.BuildRoadMenu.BridgeToggle.GetComponent<Button>().interactable = true;
        Manager.UiMap.BuildRoadMenu.RoadToggle.GetComponent<Button>().interactable = false;
        Manager.UiMap.BuildRoadMenu.Warning.GetComponent<TextMeshProUGUI>().text = "";
       if (  GameManager.Info.Manager.GameState.RuleStateManager.GetRoadCountThisAction(GameManager.Info.Manager.GameState.CurrentPlayer) == 0)
        {
            Manager.UiMap.BuildRoadMenu.BackButton.GetComponent<Button>().interactable = true;
            Manager.UiMap.BuildRoadMenu.FinishButton.GetComponent<Button>().interactable = false;
        }
        else
        {
            Manager.UiMap.BuildRoadMenu.BackButton.GetComponent<Button>().interactable = false;
            Manager.UiMap.BuildRoadMenu.FinishButton.GetComponent<Button>().interactable = true;
        }
    }



    /// <summary>
    /// Both end tiles are highlighted, and the road price is listed one resource per line.
    /// </summary>
    internal static void UpdateRoadUI(Tile tile, Tile tile2)
    {
        tile.Highlight();
        tile2.Highlight();
        var manager = GameManager.Info.Manager;

        Manager.UiMap.BuildRoadMenu.Warning.GetComponent<TextMeshProUGUI>().text = "";
        Manager.UiMap.BuildRoadMenu.Info.GetComponent<TextMeshProUGUI>().text = string.Join(
            Environment.NewLine,
            manager.Rules.GetRoadPrice(tile, tile2, manager.GameState.CurrentPlayer, manager.GameState).Select(x => $"{x.amount} {ResourceTypeHelper.GetName(x.resource, x.amount > 1)}")
        );

    }

    /// <summary>
    /// Switches the current action to bridge building and swaps which toggle can be pressed;
    /// ToggleRoad does the reverse.
    /// </summary>
    public void ToggleBridge()
    {
        Manager.UiMap.BuildRoadMenu.Warning.GetComponent<TextMeshProUGUI>().text = "";
        Manager.UiMap.BuildRoadMenu.Info.GetComponent<TextMeshProUGUI>().text = "";
        GameManager.Info.Manager.CurrentAction = GameManager.CreateActionState(ActionName.BuildBridge);
        Manager.UiMap.BuildRoadMenu.BridgeToggle.GetComponent<Button>().interactable = false;
        Manager.UiMap.BuildRoadMenu.RoadToggle.GetComponent<Button>().interactable = true;
    }

    public void ToggleRoad()
    {
        Manager.UiMap.BuildRoadMenu.Warning.GetComponent<TextMeshProUGUI>().text = "";
        Manager.UiMap.BuildRoadMenu.Info.GetComponent<TextMeshProUGUI>().text = "";
        GameManager.Info.Manager.CurrentAction = GameManager.CreateActionState(ActionName.BuildRoad);
        Manager.UiMap.BuildRoadMenu.BridgeToggle.GetComponent<Button>().interactable = true;
        Manager.UiMap.BuildRoadMenu.RoadToggle.GetComponent<Button>().interactable = false;
    }

    /// <summary>
    /// Exactly two selected tiles are needed. On success the rules return the bridge's real
    /// endpoints. The road UI is drawn between the two selected tiles, but the network message
    /// carries the returned endpoints. After a build, going back is disabled and finishing is
    /// enabled.
    /// </summary>
    public static void BuildBridge()
    {
        var tiles = UnityEngine.Object.FindObjectOfType<GameBoardColliderDetector>().GetSelected();
        if (tiles.Count != 2)
        {
            Manager.UiMap.BuildRoadMenu.Info.GetComponent<TextMeshProUGUI>().text = "A bridge needs to start from the shore.";
            return;
        }

        var tile1 = tiles[0].GetComponent<Tile>();
        var tile2 = tiles[1].GetComponent<Tile>();
        var gameState = GameManager.Info.Manager.GameState;
        
        
        
        if (GameManager.Info.Manager.Rules.BuildBridge(tile1, tile2, gameState.CurrentPlayer, gameState, out var bridgeEndpoints, out var result))
        {
            tile1.ClearBridgePreviewUI(null);
            tile1.EnableRoadUi(tile2);
            tile2.ClearBridgePreviewUI(null);
            tile2.EnableRoadUi(tile1);

            Manager.UiMap.BuildRoadMenu.Info.GetComponent<TextMeshProUGUI>().text = "";
            var realtile1 = bridgeEndpoints.Item1;
            var realtile2 = bridgeEndpoints.Item2;

            if (GameManager.Info.NetworkController.IsNetworked)
            {
                GameManager.SendNetworkTrigger("BuildBridge", $"{realtile1.coordinate.X},{realtile1.coordinate.Y},{realtile1.coordinate.Z}", $"{realtile2.coordinate.X},{realtile2.coordinate.Y},{realtile2.coordinate.Z}", false);
            }
            Manager.UiMap.BuildRoadMenu.BackButton.GetComponent<Button>().interactable = false;
            Manager.UiMap.BuildRoadMenu.FinishButton.GetComponent<Button>().interactable = true;
        }
        else
        {
            if(result.Warning == ActionWarning.CantBuildRoadOverRiver)
            {
                Manager.UiMap.BuildRoadMenu.Info.GetComponent<TextMeshProUGUI>().text = "Can't build bridge between two rivers";
            }
            else
            {
                Manager.UiMap.BuildRoadMenu.Info.GetComponent<TextMeshProUGUI>().text = "Building road failed. " + result.Warning.ToString();
            }
        }
    }

    /// <summary>
    /// Same flow as BuildBridge without endpoint resolution: the road links the two selected tiles,
    /// whose coordinates are sent as "X,Y,Z".
    /// </summary>
    public static void BuildRoad()
    {
        var tiles = GameObject.FindObjectOfType<GameBoardColliderDetector>().GetSelected();
        if (tiles.Count != 2)
        {
            Manager.UiMap.BuildRoadMenu.Info.GetComponent<TextMeshProUGUI>().text = "Not enough tiles selected to build a road.";
            return;
        }

        var tile1 = tiles[0].GetComponent<Tile>();
        var tile2 = tiles[1].GetComponent<Tile>();
        var gameState = GameManager.Info.Manager.GameState;
        ActionResult result;
        List<ResourcePriceInfo> price;

        if (GameManager.Info.Manager.Rules.BuildRoad(tile1, tile2, gameState.CurrentPlayer, gameState, out price, out result))
        {
            tile1.EnableRoadUi(tile2);
            tile2.EnableRoadUi(tile1);
            Manager.UiMap.BuildRoadMenu.Info.GetComponent<TextMeshProUGUI>().text = "";

            if (GameManager.Info.NetworkController.IsNetworked)
            {
                GameManager.SendNetworkTrigger("BuildRoad", $"{tile1.coordinate.X},{tile1.coordinate.Y},{tile1.coordinate.Z}", $"{tile2.coordinate.X},{tile2.coordinate.Y},{tile2.coordinate.Z}", false);
            }
            Manager.UiMap.BuildRoadMenu.BackButton.GetComponent<Button>().interactable = false;
            Manager.UiMap.BuildRoadMenu.FinishButton.GetComponent<Button>().interactable = true;
        }
        else
        {
            if (result.Warning == ActionWarning.CantBuildRoadOverRiver)
                Manager.UiMap.BuildRoadMenu.Info.GetComponent<TextMeshProUGUI>().text = "Can't build over river";
            else
                Manager.UiMap.BuildRoadMenu.Info.GetComponent<TextMeshProUGUI>().text = "Building road failed. " + result.Warning.ToString();
        }
    }
    
    /// <summary>
    /// Attack information is queried for each of the six neighbours of the current tile.
    /// AttackCount is zeroed before the six StartAtMax calls, which receive it by ref and so may
    /// update it, and the tracking table is rebuilt from scratch.
    /// </summary>
    private static void InitTileTracking()
    {
        var topLeftTile = GameManager.Info.Manager.Rules.GetAttackInformation(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, Assets.Extensions.Utils.Convert(LocalHexDirection.TopLeft), GameManager.Info.Manager.GameState);
        var bottomLeftTile = GameManager.Info.Manager.Rules.GetAttackInformation(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, Assets.Extensions.Utils.Convert(LocalHexDirection.BottomLeft), GameManager.Info.Manager.GameState);
        var topRightTile = GameManager.Info.Manager.Rules.GetAttackInformation(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, Assets.Extensions.Utils.Convert(LocalHexDirection.TopRight), GameManager.Info.Manager.GameState);
        var topTile = GameManager.Info.Manager.Rules.GetAttackInformation(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, Assets.Extensions.Utils.Convert(LocalHexDirection.Top), GameManager.Info.Manager.GameState);
        var bottomRightTile = GameManager.Info.Manager.Rules.GetAttackInformation(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, Assets.Extensions.Utils.Convert(LocalHexDirection.BottomRight), GameManager.Info.Manager.GameState);
        var bottomTile = GameManager.Info.Manager.Rules.GetAttackInformation(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, Assets.Extensions.Utils.Convert(LocalHexDirection.Bottom), GameManager.Info.Manager.GameState);

        Tiles.Clear();
        var ui = Manager.UiMap.PillageMenu;
        var uiCasualty = Manager.UiMap.PillageCasualties;
        AttackCount = 0;

        Tiles.Add(LocalHexDirection.TopLeft, (ui.TopLeft, uiCasualty.TopLeft, topLeftTile as Tile, PillageTileInfo.StartAtMax(topLeftTile, ref AttackCount)));
        Tiles.Add(LocalHexDirection.BottomLeft, (ui.BottomLeft, uiCasualty.BottomLeft, bottomLeftTile as Tile, PillageTileInfo.StartAtMax(bottomLeftTile, ref AttackCount)));
        Tiles.Add(LocalHexDirection.TopRight, (ui.TopRight, uiCasualty.TopRight, topRightTile as Tile, PillageTileInfo.StartAtMax(topRightTile, ref AttackCount)));
        Tiles.Add(LocalHexDirection.Top, (ui.Top, uiCasualty.Top, topTile as Tile, PillageTileInfo.StartAtMax(topTile, ref AttackCount)));
        Tiles.Add(LocalHexDirection.BottomRight, (ui.BottomRight, uiCasualty.BottomRight, bottomRightTile as Tile, PillageTileInfo.StartAtMax(bottomRightTile, ref AttackCount)));
        Tiles.Add(LocalHexDirection.Bottom, (ui.Bottom, uiCasualty.Bottom, bottomTile as Tile, PillageTileInfo.StartAtMax(bottomTile, ref AttackCount)));
    }

    /// <summary>
    /// Without a selected tile the menu returns to step one. Otherwise Attacks and Defense are
    /// computed before the preview loop, because increase reads them. increase also parses
    /// AttackTotal's text, so that text must already hold an integer. The lines after the loop then
    /// overwrite every figure.
    /// </summary>
    public static void SetupPillageStep2()
    {
        var ui = Manager.UiMap.PillageMenu;
        if (GameManager.CurrentTile == null)
        {
            //reset to step 1.
            ui.Step1.SetActive(true);
            ui.Step2.SetActive(false);
            ui.Instructions.GetComponent<TextMeshProUGUI>().text = "Select a tile to pillage";
            return;
        }        
        
        InitTileTracking();
        ui.Step1.SetActive(false);
        ui.Step2.SetActive(true);
        Attacks = GameManager.Info.Manager.Rules.GetAttackValues(GameManager.Info.Manager.GameState.CurrentPlayer, GameManager.CurrentTile, GameManager.Info.Manager.GameState);
        Defense = GameManager.Info.Manager.Rules.GetDefendValues(GameManager.GetPlayer(GameManager.CurrentTile.Owner), GameManager.CurrentTile, GameManager.Info.Manager.GameState);

        foreach (var entry in Tiles)
        {
            UpdatePreviewTile(entry.Value, false);
        }

        ui.TargetTile.GetComponentInChildren<TextMeshProUGUI>().text = GameManager.CurrentTile.GetDefensiveness().Garrison.ToString();
        int garrison = GameManager.CurrentTile.GetDefensiveness().Garrison;
        // The result is built from the bonus totals, the committed weapons and the target's
        // garrison. Attack total is bonuses plus weapons and defence total is bonuses plus
        // garrison. Example: arsenal 2 with a bonus of 1 displays "+3(1)".
        Pillage = new PillageResult(Attacks.Total, Defense.Total, AttackCount, garrison);
        ui.AttackBonus0.GetComponent<TextMeshProUGUI>().text = $"{AttackCount}";
        ui.AttackBonus1.GetComponent<TextMeshProUGUI>().text = $"+{Attacks.Barracks}";
        ui.AttackBonus2.GetComponent<TextMeshProUGUI>().text = $"+{Attacks.Stables}";
        ui.AttackBonus3.GetComponent<TextMeshProUGUI>().text = $"+{Attacks.Arsenal + Attacks.ArsenalBonus}({Attacks.ArsenalBonus})";
        ui.AttackTotal.GetComponent<TextMeshProUGUI>().text = $"{Attacks.Total + AttackCount}";

        ui.DefenseBonus0.GetComponent<TextMeshProUGUI>().text = $"{garrison}";
        ui.DefenseBonus1.GetComponent<TextMeshProUGUI>().text = $"+{Defense.Barracks}";
        ui.DefenseBonus2.GetComponent<TextMeshProUGUI>().text = $"+{Defense.Forts}";
        ui.DefenseBonus3.GetComponent<TextMeshProUGUI>().text = $"+{Defense.Castle + Defense.CastleBonus}({Defense.CastleBonus})";
        ui.DefenseTotalBonus.GetComponent<TextMeshProUGUI>().text = $"{Defense.Total +  garrison}";
        
        ui.AttackersDead.GetComponent<TextMeshProUGUI>().text = $"{Pillage.AttackersLost}";
        ui.DefendersDead.GetComponent<TextMeshProUGUI>().text = $"{Pillage.DefendersLost}";
        ui.ResourcesLooted.GetComponent<TextMeshProUGUI>().text = $"{Pillage.RaidScore}";
        ui.PillageTokens.GetComponent<TextMeshProUGUI>().text = $"{GameManager.Info.Manager.Rules.GetPillageTokenCount(Pillage.RaidScore)}";
        // Finish requires at least one committed weapon and a result that allows the pillage.
        var pillageCanBeDone = AttackCount > 0 && Pillage.CanPillage;
        ui.FinishButton.GetComponent<Button>().interactable = pillageCanBeDone;
        
    }

    public void DoPillage()
    {
        // The loot page is shown only when the defending owner has something to take. Otherwise
        // the pillage goes straight on to the casualty step or finishes.
        if (GameManager.GetPlayer(GameManager.CurrentTile.Owner).GetTradingAmounts(GameManager.Info.Manager.Rules).Sum(x => x.Item2) > 0)
        {
            SetupLootPage();
            return;
        }

        AcceptPillage();
    }
    
    /// <summary>
    /// Starts at the raid score and is reduced as loot rows are incremented.
    /// </summary>
    private static int LeftToLoot = 0;
    /// <summary>
    /// Each of the twelve resource rows is drawn with increment 0 and gets its handlers attached,
    /// so the rows begin at zero loot against the defender's stock.
    /// </summary>
    private static void SetupLootPage()
    {
        LeftToLoot = Pillage.RaidScore;
        var ui = Manager.UiMap.Loot;
        ui.Container.SetActive(true);
        ui.ResourceCounter.GetComponent<TextMeshProUGUI>().text = $"Resources to loot: {Pillage.RaidScore} left";
        UpdateLootRow(ui.Wheat, ui.Rows, 0, ResourceType.Wheat, true);
        UpdateLootRow(ui.Stone, ui.Rows, 0, ResourceType.Stone, true);
        UpdateLootRow(ui.Timber, ui.Rows, 0, ResourceType.Timber, true);
        UpdateLootRow(ui.Gold, ui.Rows, 0, ResourceType.Gold, true);
        UpdateLootRow(ui.Iron, ui.Rows, 0, ResourceType.Iron, true);
        UpdateLootRow(ui.Artifacts, ui.Rows, 0, ResourceType.Artifact, true);
        UpdateLootRow(ui.Ducats, ui.Rows, 0, ResourceType.Ducat, true);
        UpdateLootRow(ui.Sculpture, ui.Rows, 0, ResourceType.Sculpture, true);
        UpdateLootRow(ui.Planks, ui.Rows, 0, ResourceType.Planks, true);
        UpdateLootRow(ui.Scaffolds, ui.Rows, 0, ResourceType.Scaffolds, true);
        UpdateLootRow(ui.Tools, ui.Rows, 0, ResourceType.Tools, true);
        UpdateLootRow(ui.Weapons, ui.Rows, 0, ResourceType.Weapons, true);
    }

    /// <summary>
    /// The counter is reset, and the casualty widget is shown for every tile that had weapons
    /// involved.
    /// </summary>
    public void SetupLootCasualties()
    {
        Manager.UiMap.PillageCasualties.Container.SetActive(true);
        CasualtiesAssigned = 0;
        foreach (var entry in Tiles)
        {
            UpdatePreviewTile(entry.Value, true);
        }
    }

    /// <summary>
    /// The first entry in the coordinate lists is the target tile, with its defender losses and -1
    /// as a marker in place of an involved count. Neighbour entries are appended only in networked
    /// games, while the ids list passed to the rules gets every non-null neighbour either way.
    /// </summary>
    public void FinishPillage()
    {
        List<int> x = new List<int>();
        List<int> y = new List<int>();
        List<int> z = new List<int>();

        List<int> defendersLost = new List<int>(); defendersLost.Add(Pillage.DefendersLost);
        List<int> attackersInvolved = new List<int>(); attackersInvolved.Add(-1);
        x.Add(GameManager.CurrentTile.Coordinate.Position.X); y.Add(GameManager.CurrentTile.Coordinate.Position.Y); z.Add(GameManager.CurrentTile.Coordinate.Position.Z);

        List<(ITile,int,int)> ids = new List<(ITile, int, int)>();

        foreach (var entry in Tiles)
        {
            if (entry.Value.Item3 == null)
                continue;
            
            ids.Add((entry.Value.Item3, entry.Value.Item4.InvolvedCount, entry.Value.Item4.Casualties));

            if (GameManager.Info.NetworkController.IsNetworked)
            {
                //for networked games
                x.Add(entry.Value.Item3.Coordinate.Position.X); y.Add(entry.Value.Item3.Coordinate.Position.Y); z.Add(entry.Value.Item3.Coordinate.Position.Z);
                defendersLost.Add(entry.Value.Item4.Casualties);
                attackersInvolved.Add(entry.Value.Item4.InvolvedCount);
            }
        }

        
        GameManager.Info.Manager.Rules.PillageTile(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, Pillage, ids, Loot.Select(x => new ResourcePriceInfo(x.Key, x.Value, 0)).ToList(),  GameManager.Info.Manager.GameState);
        GameManager.Info.Manager.Rules.AdjustScoresAfterPillage(Pillage.RaidScore, GameManager.Info.Manager.GameState.CurrentPlayer, GameManager.GetPlayer(GameManager.CurrentTile.Owner), GameManager.Info.Manager.GameState);
        // Only resources with positive loot appear in the history line, each with its singular
        // name. Example: "Ann pillaged X for 2 Stone, 1 Gold".
        GameManager.Info.Manager.GameState.History.Add(new HistoryItem(GameManager.Info.Manager.GameState.CurrentPlayer.ID, GameManager.Info.Manager.GameState.CurrentPlayer.Name + " pillaged " + GameManager.CurrentTile.Name + " for " + string.Join(", ", Loot.Where(y => y.Value > 0).Select(x => $"{x.Value} {ResourceTypeHelper.GetName(x.Key, false)}")), DateTime.Now));

        if (GameManager.Info.NetworkController.IsNetworked)
        {
            // Loot goes out as two parallel lists, resource enum values and counts. These can
            // include zero counts, because GetLoot adds an entry for every row it reads.
            List<int> lootIndexes = new List<int>();
            List<int> lootCounts = new List<int>();
            foreach(var entry in Loot)
            {
                lootIndexes.Add((int)entry.Key);
                lootCounts.Add(entry.Value);
            }

            GameManager.SendNetworkTrigger("PillageFinished", x, y, z, attackersInvolved, defendersLost, lootIndexes, lootCounts, Pillage.RaidScore, GameManager.Info.Manager.GameState.CurrentPlayer.ID, false);
        }

        Manager.UiMap.PillageCasualties.Container.SetActive(false);
        CancelPhase3Action();
        EndAction();
    }

    /// <summary>
    /// The casualty step runs only when attackers were lost; otherwise the pillage finishes at
    /// once.
    /// </summary>
    public void AcceptPillage()
    {
        Manager.UiMap.Loot.Container.SetActive(false);
        
        if(Pillage.AttackersLost > 0)
        {
            SetupLootCasualties();
        }
        else
        {
            FinishPillage();
        }
    }

    /// <summary>
    /// The maximum is the defending owner's amount, read via IncrementAmount with 0. The increment
    /// adjusts both this row's loot and LeftToLoot. Every row's Add is then recomputed, so it is
    /// enabled only while that resource is below the owner's stock and loot is left. Example: with
    /// a score of 3 and 2 stone owned, two adds show "2/2", leave 1 to loot and disable Stone's
    /// Add.
    /// </summary>
    private static void UpdateLootRow(TradeItemRow row, List<TradeItemRow> rows, int increment, ResourceType resource, bool addHandlers)
    {
        var modal = Manager.UiMap.Loot;
        var max = GameManager.GetPlayer(GameManager.CurrentTile.Owner).IncrementAmount(resource, 0, false);

        LeftToLoot -= increment;
        modal.ResourceCounter.GetComponent<TextMeshProUGUI>().text = $"Resources to loot: {LeftToLoot} left";

        int count = GetLoot(resource, increment);
        row.Count.text = $"{count}/{max}";
        row.Add.interactable = count < max;
        row.Remove.interactable = count > 0;
        foreach (var other in rows)
        {
            other.Add.interactable = GetLoot(other.Resource, 0) < GameManager.GetPlayer(GameManager.CurrentTile.Owner).IncrementAmount(other.Resource, 0, false) && LeftToLoot > 0;
        }

        if (addHandlers)
        {
            // Listeners are cleared before being added so that rows reused across pillages do not
            // stack handlers. The new handlers pass false, so clicks never re-add them.
            row.Add.onClick.RemoveAllListeners();
            row.Add.onClick.AddListener(() => UpdateLootRow(row, rows, 1, resource, false));
            row.Remove.onClick.RemoveAllListeners();
            row.Remove.onClick.AddListener(() => UpdateLootRow(row, rows, -1, resource, false));
        }
    }


    /// <summary>
    /// Lazily creates a zero entry. An increment of 0 makes this a plain read; any other value
    /// changes the stored loot before it is returned.
    /// </summary>
    private static int GetLoot(ResourceType resource, int preIncrement = 0)
    {
        if (!Loot.ContainsKey(resource))
        {
            Loot.Add(resource, 0);
        }

        Loot[resource] += preIncrement;
        return Loot[resource];
    }


    /// <summary>
    /// Picks the step-two or casualty widget. The tile is shown when it has weapons, or, in the
    /// casualty step, when any were involved. The draw call with increment 0 fills in values, and
    /// then the up and down listeners are replaced.
    /// </summary>
    private static void UpdatePreviewTile((UiMap.PillageTile, UiMap.PillageTile, Tile, PillageTileInfo) tileInfo, bool casualties)
    {
        var ui = casualties ? tileInfo.Item2 : tileInfo.Item1;
        var enabled = (casualties ? tileInfo.Item4.InvolvedCount : tileInfo.Item4.TotalCount) > 0;
        ui.Container.SetActive(enabled);

        if (enabled)
        {
            AttackCount += casualties ? tileInfo.Item4.TotalCount : 0;
            if (casualties)
            {
                increaseCasualties(tileInfo);
            }
            else
            {
                increase(tileInfo);
            }
            
            var upButton = ui.Up.GetComponent<Button>();
            var downButton = ui.Down.GetComponent<Button>();
            upButton.onClick.RemoveAllListeners();
            downButton.onClick.RemoveAllListeners();

            if (casualties)
            {

                upButton.onClick.AddListener(() => increaseCasualties(tileInfo, 1));
                downButton.onClick.AddListener(() => increaseCasualties(tileInfo, -1));
                return;
            }

            upButton.onClick.AddListener(() => increase(tileInfo, 1));
            downButton.onClick.AddListener(() => increase(tileInfo, -1));
        }
    }



    /// <summary>
    /// Accept is enabled only when assigned losses equal AttackersLost exactly. Every tracked
    /// tile's up button stays enabled while that tile has fewer casualties than involved weapons
    /// and losses remain. Example: 2 losses over two tiles with 1 involved each gives Accept after
    /// one loss on each, with both up buttons disabled.
    /// </summary>
    private static void increaseCasualties((UiMap.PillageTile, UiMap.PillageTile, Tile, PillageTileInfo) tileInfo, int increment = 0)
    {
        var total = tileInfo.Item4.InvolvedCount;
        tileInfo.Item4.Casualties += increment;

        CasualtiesAssigned += increment;

        tileInfo.Item2.WeaponDisplay.GetComponent<TextMeshProUGUI>().text = $"{tileInfo.Item4.Casualties}/{total}";
        tileInfo.Item2.Down.GetComponent<Button>().interactable = tileInfo.Item4.Casualties > 0;
        Manager.UiMap.PillageCasualties.Instructions.GetComponent<TextMeshProUGUI>().text =  $"Place casualties from attack: {Pillage.AttackersLost - CasualtiesAssigned} left";
        Manager.UiMap.PillageCasualties.Accept.GetComponent<Button>().interactable = CasualtiesAssigned == Pillage.AttackersLost;


        foreach (var entry in Tiles)
        {
            if (entry.Value.Item3 != null)
                entry.Value.Item2.Up.GetComponent<Button>().interactable = entry.Value.Item4.Casualties < entry.Value.Item4.InvolvedCount && CasualtiesAssigned < Pillage.AttackersLost;
        }
    }

    /// <summary>
    /// Changes one tile's involved weapons and the running AttackCount. The result is rebuilt on
    /// every call, so the losses, loot and token previews follow. The displayed attack total is
    /// parsed and moved by the same increment.
    /// </summary>
    private static void increase((UiMap.PillageTile, UiMap.PillageTile, Tile, PillageTileInfo) tileInfo, int increment = 0)
    {
        var total = tileInfo.Item4.TotalCount;
        UiMap.PillageTile ui = tileInfo.Item1;
        tileInfo.Item4.InvolvedCount += increment;
        AttackCount += increment;
        

        ui.WeaponDisplay.GetComponent<TextMeshProUGUI>().text = $"{tileInfo.Item4.InvolvedCount}/{total}";
        ui.Up.GetComponent<Button>().interactable = tileInfo.Item4.InvolvedCount < total;
        ui.Down.GetComponent<Button>().interactable = tileInfo.Item4.InvolvedCount > 0;

        var pillageMenu = Manager.UiMap.PillageMenu;
        var current = int.Parse(pillageMenu.AttackTotal.GetComponent<TextMeshProUGUI>().text);
        pillageMenu.AttackBonus0.GetComponent<TextMeshProUGUI>().text = $"{AttackCount}";
        pillageMenu.AttackTotal.GetComponent<TextMeshProUGUI>().text = $"{current += increment}";

        int garrison = GameManager.CurrentTile.GetDefensiveness().Garrison;
        Pillage = new PillageResult(Attacks.Total, Defense.Total, AttackCount, garrison);
        pillageMenu.AttackersDead.GetComponent<TextMeshProUGUI>().text = $"{Pillage.AttackersLost}";
        pillageMenu.DefendersDead.GetComponent<TextMeshProUGUI>().text = $"{Pillage.DefendersLost}";
        pillageMenu.ResourcesLooted.GetComponent<TextMeshProUGUI>().text = $"{Pillage.RaidScore}";
        pillageMenu.PillageTokens.GetComponent<TextMeshProUGUI>().text = $"{GameManager.Info.Manager.Rules.GetPillageTokenCount(Pillage.RaidScore)}";

        var pillageCanBeDone = AttackCount > 0 && Pillage.CanPillage;
        pillageMenu.FinishButton.GetComponent<Button>().interactable = pillageCanBeDone;
    }


    /// <summary>
    /// Returns to step one and hides the player status. The set of valid targets is recomputed,
    /// with the rules calling back to highlight or unhighlight each tile.
    /// </summary>
    public void ResetPillageUi()
    {
        Manager.UiMap.CurrentPlayerStatus.SetActive(false);
        var ui = Manager.UiMap.PillageMenu;
        ui.Step1.SetActive(true);
        ui.Step2.SetActive(false);

        ValidPillageTargets = GameManager.Info.Manager.Rules.ValidPillageTargets(
                GameManager.Info.Manager.GameState.CurrentPlayer, 
                GameManager.Info.Manager.GameState, 
                x => (x as Tile).Highlight(), 
                x => (x as Tile).Unhighlight());

        ui.Instructions.GetComponent<TextMeshProUGUI>().text = ValidPillageTargets.Count > 0 ? "Select a tile to attack" : "No tiles can be attacked (do you have any weapons)?";
    }

    /// <summary>
    /// Public and replaced on every ResetPillageUi, so it reflects only the latest target query.
    /// </summary>
    public static HashSet<Vector3> ValidPillageTargets = new HashSet<Vector3>();
}
