using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using System;
using TransportTypes.GameTypes;
using System.Linq;
using HexGridStandard;
using System.Collections.Generic;
using TransportTypes.Helpers;

namespace RulesLibrary.Implementations
{
    /// <summary>
    /// Provides the base behaviour for actions to be applied inside a game.
    /// This class can be extended to provide customized unity behaviours.
    /// To support unity hooks, add an Action paramater to the methods here.
    /// <see cref="PhaseActionsHuman"/> and <seealso cref="PhaseActions"/> for examples.
    /// </summary>
    public class PhaseActionsBase : IActionExecution
    {
        public INetworkController _network;
        IRules _rules;
        IGameState _state;
        IGameLogicLogger _logger;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="logger">The Logger.</param>
        /// <param name="state">The game state.</param>
        /// <param name="rules">The ruleset.</param>
        /// <param name="network">The network.</param>
        public PhaseActionsBase(IGameLogicLogger logger, IGameState state, IRules rules, INetworkController network)
        {
            _rules = rules;
            _network = network;
            _logger = logger;
            _state = state;
        }

        /// <summary>
        /// Farm the Resources from the given tile.
        /// Add price - unless you want the tile to be free.
        /// </summary>
        /// <param name="tileToFarm">The tile to farm the resources from.</param>
        /// <param name="currentPlayer">The player who is trying to farm the resources from tileToFarm.</param>
        /// <param name="unityHook">Called after this method completes</param>
        /// <returns>State of this action</returns>
        public ActionResult FarmResource(ITile tileToFarm, PlayerState currentPlayer, Action<ITile> unityHook)
        {
            // A farm the rules refuse calls no hook and reports NoResources, as CanFarmResource
            // does; the price is discarded.
            if (!_rules.FarmResource(tileToFarm, currentPlayer, false, _state, out _))
                return new ActionResult(PhaseActionResult.Warning, ActionWarning.NoResources);
            unityHook?.Invoke(tileToFarm);
            return new ActionResult(PhaseActionResult.Success);
        }

        /// <summary>
        /// Garrison a tile so that extra Military is required to capture it.
        /// Each military can only garrison one tile.
        /// </summary>
        /// <param name="tile">The Tile to garrison Military on.</param>
        /// <param name="currentPlayer">The current player performing the garrison.</param>
        /// <param name="amount">The amount of military to place on the tile.</param>
        /// <returns></returns>
        public ActionResult Garrison(ITile tile, PlayerState currentPlayer, int amount = 0)
        {
            _rules.GarrisonTile(tile, currentPlayer, amount, false, out ActionResult result, false);
            // Only AI players get a history entry for garrison changes.
            if (currentPlayer.AI != null)
                _state.History?.Add(new HistoryItem(currentPlayer.ID, currentPlayer.Name + " changed garrison to " + amount + " on tile " + tile, DateTime.Now));
            return result;
        }

        /// <summary>
        /// Garrisons each tile of the orders for the current player; the last result is returned.
        /// </summary>
        public ActionResult Garrison(List<(ITile, int)> orders)
        {
            var result = new ActionResult(PhaseActionResult.Success);
            foreach (var (tile, amount) in orders)
                result = Garrison(tile, _state.CurrentPlayer, amount);
            return result;
        }

        /// <summary>
        /// The same actions against another game manager's state and rules.
        /// </summary>
        public IActionExecution Clone(IGameManager newManager, IRules newRules)
        {
            return new PhaseActionsBase(_logger, newManager.GameState, newRules, _network);
        }

        /// <summary>
        /// Sells the amount of influence for gold, or with isInfluence false buys that much
        /// influence with gold.
        /// </summary>
        public ActionResult ExchangeInfluenceAndGold(PlayerState currentPlayer, int amount, bool isInfluence)
        {
            var done = isInfluence
                ? _rules.SellInfluenceForGold(amount, currentPlayer, null)
                : _rules.BuyInfluenceWithGold(amount, currentPlayer, null);
            return new ActionResult(done ? PhaseActionResult.Success : PhaseActionResult.Cancel);
        }

        /// <summary>
        /// Planting allows resources to be planted on a tile so that it may be farmed to create resources
        /// and maintain tile health. In addtion planting can exchange a forrest resource for any resource.
        /// It is always possible to plant a forrest resource on the tile, but you may not necessarily yield
        /// anything in resources.
        /// - NOTE: You MUST have a Worker available to plant.
        /// - NOTE: You cannot plant on your own tile.
        /// - NOTE: You cannot plant on a tile with another player's worker on it.
        /// </summary>
        /// <param name="targetTile">The tile to plant on.</param>
        /// <param name="currentPlayer">The player trying to plant.</param>
        /// <param name="sourceTile">The tile to grab the resource from, can be null, then no exchange takes place.</param>
        /// <returns>Returns the state of this action</returns>
        public ActionResult PlantResource(ITile targetTile, PlayerState currentPlayer, ITile sourceTile)
        {
            // The history line is written whatever the plant check returned. With no source tile
            // the entry records a forest planting.
            _rules.CanPlantResource(targetTile, currentPlayer, sourceTile, false, _state, out ActionResult result, out _);

            _state.History?.Add(new HistoryItem(currentPlayer.ID, currentPlayer.Name + " planted " + (sourceTile == null ? ResourceType.Forest : sourceTile.ResourceType).GetName() + " on tile " + targetTile, DateTime.Now));
            return result;
        }

        /// <summary>
        /// Purchase unowned land - called when the player wants to use an action for that.
        /// If the player wants to buy a tile, then purchase it, otherwise skip them.
        /// </summary>
        /// <param name="tileToBuy">The tile to attempt to buy.</param>
        /// <param name="currentPlayer">The player who is attempting to buy the tile.</param>
        /// <param name="advancePhaseHook">This method gets called after action was performed</param>
        /// <returns>Returns the state of this action</returns>
        public ActionResult BuyTile(ITile tileToBuy, PlayerState currentPlayer, Action<bool, int, PlayerState> advancePhaseHook)
        {
            // The outcome of the purchase check is returned as it is. The history entry and the
            // phase advance below happen whatever that outcome is.
            _rules.CanPurchaseTile(tileToBuy, currentPlayer, false, _state, out _, out ActionResult result);

            // set off network code
            _state.History.Add(new HistoryItem(currentPlayer.ID, currentPlayer.Name + " bought tile " + tileToBuy, DateTime.Now));
            _logger?.LogLine(currentPlayer.Name + " bought tile " + tileToBuy, LogLevel.Off);
            // In a networked game the network call takes over, and the phase is not advanced here.
            // Offline, the phase advances at once.
            if (_network != null && _network.IsNetworked)
                _network.BuyTileNetworkCall(tileToBuy, currentPlayer);
            else
                AdvancePhase(advancePhaseHook);

            return result;
        }

        /// <summary>
        /// Advances the phase to the next player. Use this after an action has been performed,
        /// but you are not ending the turn.
        /// </summary>
        void AdvancePhase(Action<bool, int, PlayerState> advancePhaseHook)
        {
            // end the action
            _state.RuleStateManager.EndAction(_state.CurrentPlayer);
            // The old index is saved so the hook can report who just acted after
            // CurrentPlayerIndex moves on.
            int oldIndex = _state.CurrentPlayerIndex;
            // The next player depends on whether the ruleset uses snake order.
            _state.CurrentPlayerIndex = _state.RuleStateManager.Next(oldIndex, _rules.IsSnakeOrder(_state));
            advancePhaseHook?.Invoke(_state.CurrentPlayer.AI != null, _state.CurrentPlayerIndex, _state.Players[oldIndex]);
        }

        /// <summary>
        /// Ends the current players action. Only required by some rulesets.
        /// </summary>
        public void EndAction(PlayerState player, Action<bool, int, PlayerState> advancePhaseHook)
        {
            _state.History?.Add(new HistoryItem(_state.CurrentPlayer.ID, _state.CurrentPlayer.Name + " ended action", DateTime.Now));
            AdvancePhase(advancePhaseHook);
        }

        /// <summary>
        /// Pillaging allows the removal of resources from a tile for any resource,
        /// but the pillaging player MUST be of higher military strength than the tile owner. In addition, the tile being pillaged can be defended by the tile owner and provide defence bonuses and negate pillage advantage. This must be taken into consideration. 
        /// 
        /// The return of this action is a state that tells the player whether the pillage was successful or not.
        /// If the pillage was successful the resource MUST be then added to the current players resource depot, use AddResource in PlayerState.
        /// If the method returned <see cref="PhaseActionResult.Continue"/> a dialog should be presented to the player of how successful the pillage was.
        /// </summary>
        /// <param name="tileToPillage">The tile to pillage.</param>
        /// <param name="owner">The current owner of the tile.</param>
        /// <param name="currentPlayer">The current player initiating the action.</param>
        /// <param name="attackers">The number of attackers.</param>
        /// <param name="casualties">Defence casualties. The Tile, The player ID, The amount of military lost.</param>
        /// <param name="resources">The resource list. Will be populated by the returned resources when returns PhaseActionResult.Continue. Take the information and populate player depot for the user.</param>
        /// <param name="unityHook">Called after this method completes</param>
        /// <returns>A state representing the success or failure of the action. See remarks for more information on what it means to return <seealso cref="PhaseActionResult.Continue"/></returns>
        public ActionResult Pillage(ITile tileToPillage, PlayerState owner, PlayerState currentPlayer, int attackers, List<(ITile tile, int id, int amt)> casualties, List<ResourcePriceInfo> resources, Action unityHook)
        {
            // pre-conditions
            if (tileToPillage.Owner == null) return new ActionResult(PhaseActionResult.Warning, ActionWarning.PillageNoOwner);
            // These early warnings stop the action before any attack or defence values are
            // computed and before resources or casualties change.
            if (tileToPillage.Owner == currentPlayer.ID) return new ActionResult(PhaseActionResult.Warning, ActionWarning.PillageSelf);
            if (tileToPillage.ResourceType == ResourceType.Nothing) return new ActionResult(PhaseActionResult.Warning, ActionWarning.PillageNoResources);
            if (tileToPillage.Pillaged) return new ActionResult(PhaseActionResult.Warning, ActionWarning.PillagePillagedTile);

            PillageValues attackValues = _rules.GetAttackValues(currentPlayer, tileToPillage, _state);
            PillageValues defendValues = _rules.GetDefendValues(owner, tileToPillage, _state);

            // The tile's garrison is passed as extra defence. Attack and defence totals come from
            // the rules so that bonuses are included.
            PillageResult pillageResult = new PillageResult(attackValues.Total, defendValues.Total, attackers, tileToPillage.GetDefensiveness().Garrison);
            _rules.PillageTile(tileToPillage, currentPlayer, pillageResult, casualties, resources, _state);

            // Only resources with a positive amount are listed. An empty list leaves the text
            // ending in "for ".
            _state.History?.Add(new HistoryItem(currentPlayer.ID, currentPlayer.Name + " pillaged " + tileToPillage.ToString() + " for " + string.Join(", ", resources.Where(y => y.amount > 0).Select(x => $"{x.amount} {x.resource.GetName()}")), DateTime.Now));

            // For human players the hook shows the result and the action reports Busy. AI players
            // get Continue and no hook call.
            if (currentPlayer.AI == null)
            {
                unityHook?.Invoke();
                return new ActionResult(PhaseActionResult.Busy);
            }
            else
            {
                return new ActionResult(PhaseActionResult.Continue);
            }
        }

        /// <summary>
        /// Build Public Work on tile.
        /// 1. Check if a PublicWork is being built (not null, not finished)
        /// 2. If a PublicWork is being built, building phase 1 must be started this turn.
        /// 3. For building Phase 2-4 one dedicated (non-extra worker) is required.
        /// 4. Chosen amount of workers EXCLUDING extraworkers must be 9 minimum.
        /// 5. If player cannot afford the price - see method GetPrice() - break.
        /// 6. Add worker - either dedicated or extra - to this PublicWork.
        ///    i.e. (Extra workers = WorkersInUse - 9). Non-extra workers = 9 exactly.
        /// 7. Advance the PublicWork.
        /// </summary>
        /// <param name="tileToBuy">The tile to build the Public Work on.</param>
        /// <param name="currentPlayer">The player assigning the workers, and paying the resources.</param>
        /// <param name="work">THe Public Work.</param>
        /// <param name="cranesUsed">The amount of cranes used to speedup construction</param>
        /// <param name="unityHook">Called after this method completes</param>
        /// <returns>A state representing the success or failure of this action.</returns>
        public ActionResult BuildWonder(ITile tileToBuy, PlayerState currentPlayer, PublicWork work, int cranesUsed, Action<ITile, ITile> unityHook, bool buildFoundation = false)
        {
            // Both arguments are checked before pricing, so nothing is paid when either is
            // missing.
            if (tileToBuy == null) throw new ArgumentNullException(nameof(tileToBuy), "We can't have this be null");
            if (work == null) throw new ArgumentNullException(nameof(work), "We can't have this be null");

            // The price is adjusted for cranes before payment. A failed payment is reported as
            // NotEnoughWorkers, and nothing is built.
            List<ResourcePriceInfo> price = work.GetPrice(_rules, currentPlayer, tileToBuy, _state);
            price = _rules.AdjustPriceForCranes(price, cranesUsed, currentPlayer, tileToBuy, _state);

            if (currentPlayer.Pay(price))
            {
                // Aqueducts are not advanced here. They are also not placed on or completed on the
                // tile below.
                if (work.WorkType != PublicWorkType.Aqueduct)
                    work.Advance(_state.City, currentPlayer, true);

                // The goldsmith line is resolved against the price actually paid.
                _rules.ResolveGoldsmithLine(_state, currentPlayer, price);
                _state.RuleStateManager.BuildWonderComponent(currentPlayer, work.WorkType, _state);

                _rules.OnPublicWorkStage(work, buildFoundation, _state, tileToBuy, currentPlayer);

                if (buildFoundation)
                {
                    if (work.WorkType != PublicWorkType.Aqueduct)
                    {
                        // A harbour foundation joins the aqueduct network.
                        if (work.WorkType == PublicWorkType.Harbour)
                            _state.AddToAqueductNetwork(tileToBuy.coordinate);
                        tileToBuy.PlacePublicWork(work.WorkType);
                    }
                    else
                    {
                        // An aqueduct foundation links to the last aqueduct position. If there is
                        // none, nothing is added to the network and the hook is not called.
                        Vector3? lastAqueductPosition = _state.LastAqueductPosition();
                        if (lastAqueductPosition != null)
                        {
                            unityHook?.Invoke(tileToBuy, _state.GameTiles[lastAqueductPosition.Value]);
                            _state.AddToAqueductNetwork(tileToBuy.coordinate);
                        }
                    }
                }
                else
                {
                    // A non-foundation build advances the public work stage on the tile itself.
                    tileToBuy.AdvancePublicWork(work);
                }

                // Completion is checked after this stage, so the stage that finishes the work also
                // triggers the completion rules.
                if (work.Finished)
                {
                    if (work.WorkType != PublicWorkType.Aqueduct)
                        tileToBuy.CompletePublicWork(work);
                    _rules.OnPublicWorkCompletion(work, _state, tileToBuy, currentPlayer);
                }

                _state.History?.Add(new HistoryItem(currentPlayer.ID, currentPlayer.Name + " built " + (buildFoundation ? "the foundation" : "a stage of") + " " + work.WorkType + " on tile " + tileToBuy, DateTime.Now));

                return new ActionResult(PhaseActionResult.Success);
            }
            else
            {
                return new ActionResult(PhaseActionResult.Warning, ActionWarning.NotEnoughWorkers);
            }
        }

        /// <summary>
        /// Build this building on the given tile.
        /// Check if you are allowed to first with "AllowedToPlaceBuilding".
        /// 1. Place the building.
        /// 2. Deactivate the worker for the next turn.
        /// </summary>
        /// <param name="targetTile">The tile to place the building on.</param>
        /// <param name="currentPlayer">Building type to place.</param>
        /// <param name="riverSite">River Site to place the building on. Only required for river buildings.</param>
        /// <param name="slot">Building Slot to place the building on. Only required for non-river buildings.</param>
        /// <param name="cranesUsed">The amount of cranes used to speedup construction</param>
        /// <returns>A state representing the success or failure of this action.</returns>
        public ActionResult BuildBuilding(ITile targetTile, PlayerState currentPlayer, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed, BuildingType type = BuildingType.None)
        {

            // A missing building type is reported as an argument exception before any state
            // changes.
            if (type == BuildingType.None) throw new ArgumentNullException(nameof(targetTile));

            if (!_rules.AllowedToPlaceBuilding(type, targetTile, currentPlayer, _state, riverSite, slot, cranesUsed, out ActionResult failResult, out List<ResourcePriceInfo> price))
                return failResult;

            // The ghost camp defence changes happen only once placement is allowed.
            if (type == BuildingType.GhostCamp)
            {
                // Each owned neighbour gains one adjacency defence, and the camp tile's building
                // defence is set to 1.
                foreach (var neigh in targetTile.Neighbours(_state.GameTiles).Where(x => x.Owner == currentPlayer.ID))
                    neigh.GetDefensiveness().Adjacency++;
                targetTile.GetDefensiveness().Building = 1;
            }

            return PlaceBuildingTailEnd(targetTile, currentPlayer, type, riverSite, slot, price);
        }

        internal ActionResult PlaceBuildingTailEnd(ITile targetTile, PlayerState currentPlayer, BuildingType type, HexDirections? riverSite, BuildingSlot? slot, List<ResourcePriceInfo> price)
        {
            // The price comes from the placement check, so a failed payment here is treated as an
            // impossible state.
            if (!currentPlayer.Pay(price)) throw new Exception("We should have been able to afford this!");
            BuildingType sourcetype = BuildingType.None;
            if (riverSite.HasValue)
            {
                // If the river site already has a building, the new one is recorded as an upgrade
                // from it. Otherwise it is a plain placement with source None.
                BuildingType? st = targetTile.RiverSiteBuilding(riverSite.Value);
                if (st != null)
                {
                    sourcetype = st.Value;
                    currentPlayer.Buildings.Upgrade(sourcetype, type);
                }
                targetTile.PlaceBuilding(type, riverSite);
            }
            else if (slot != null)
            {
                // The house slot upgrades from the tile's housing type. Any other slot upgrades
                // from its building type.
                if (slot == BuildingSlot.House)
                {
                    sourcetype = targetTile.HousingType;
                    currentPlayer.Buildings.Upgrade(targetTile.HousingType, type);
                    targetTile.PlaceHouse(currentPlayer.ID, type);
                }
                else
                {
                    sourcetype = targetTile.BuildingType;
                    currentPlayer.Buildings.Upgrade(targetTile.BuildingType, type);
                    targetTile.PlaceBuilding(type);
                }
                // Housing upgrades are resolved only for slot placements, not for river sites.
                _rules.UpgradeHousing(currentPlayer, _state, type, sourcetype);
            }
            else
                throw new ArgumentException("PlaceBuildingTailEnd: Both riverSite and slot can't be null");

            _rules.ResolveBuildingPlacement(currentPlayer, _state, targetTile, type, sourcetype, ResourceType.None, ExchangeType.None);
            _rules.ResolveGoldsmithLine(_state, currentPlayer, price);
            _state.History.Add(new HistoryItem(currentPlayer.ID, currentPlayer.Name + " built " + type.GetName() + " on tile " + targetTile, DateTime.Now));

            return new ActionResult(PhaseActionResult.Success);
        }

        /// <summary>
        /// Upgrade the given building on the given tile.
        /// 1. Check if you are allowed to first with "AllowedToUpgradeBuilding".
        /// Upgrade the building.
        /// 2. Deactivate the worker for the next turn.
        /// </summary>
        /// <param name="targetTile">The tile to place the building on.</param>
        /// <param name="currentPlayer">Building type to upgrade to.</param>
        /// <param name="riverSite">River Site to place the building on. Only required for river buildings.</param>
        /// <param name="slot">Building Slot to place the building on. Only required for non-river buildings.</param>
        /// <param name="cranesUsed">The amount of cranes used to speedup construction</param>
        /// <returns>A state representing the success or failure of this action.</returns>
        public ActionResult UpgradeBuilding(ITile targetTile, PlayerState currentPlayer, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed, BuildingType type = BuildingType.None)
        {
            // With no target type, the upgrade reports Busy instead of failing.
            if (type == BuildingType.None)
                return new ActionResult(PhaseActionResult.Busy);

            if (!_rules.AllowedToUpgradeBuilding(type, targetTile, slot, currentPlayer, _state, riverSite, cranesUsed, out ActionResult failResult, out List<ResourcePriceInfo> price))
                return failResult;

            return UpgradeBuildingTailEnd(targetTile, riverSite, currentPlayer, type, slot, cranesUsed, price);
        }

        internal ActionResult UpgradeBuildingTailEnd(ITile targetTile, HexDirections? riverSite, PlayerState currentPlayer, BuildingType type, BuildingSlot? slot, int cranesUsed, List<ResourcePriceInfo> price)
        {
            BuildingType sourcetype = BuildingType.None;
            // The payment result is ignored, because the upgrade check has already confirmed that
            // the player can afford the price.
            _ = currentPlayer.Pay(price);
            _rules.ResolveGoldsmithLine(_state, currentPlayer, price);

            if (riverSite.HasValue)
            {
                BuildingType? st = targetTile.RiverSiteBuilding(riverSite.Value);
                if (st == null)
                    throw new ArgumentException("UpgradeBuildingTailEnd: Didn't find river site building to upgrade");
                sourcetype = st.Value;
                currentPlayer.Buildings.Upgrade(sourcetype, type);
                targetTile.PlaceBuilding(type, riverSite);
            }
            else if (slot.HasValue)
            {
                if (slot == BuildingSlot.House)
                {
                    sourcetype = targetTile.HousingType;
                    targetTile.PlaceHouse(currentPlayer.ID, type);
                }
                else
                {
                    sourcetype = targetTile.BuildingType;
                    targetTile.PlaceBuilding(type);
                }

                currentPlayer.Buildings.Upgrade(sourcetype, type);
                _rules.UpgradeHousing(currentPlayer, _state, type, sourcetype);
            }
            else
                throw new ArgumentException("UpgradeBuildingTailEnd: Both riverSite and slot can't be null");

            // Upgrading away from a stock or market counts as an education upgrade. Upgrading away
            // from a ghost camp, barracks or fort counts as a military upgrade.
            if (sourcetype == BuildingType.Stock || sourcetype == BuildingType.Market)
                _state.RuleStateManager.UpgradeEducationBuilding = true;

            if (sourcetype == BuildingType.GhostCamp || sourcetype == BuildingType.Barracks || sourcetype == BuildingType.Fort)
                _state.RuleStateManager.UpgradeMilitaryBuilding = true;

            _state.History?.Add(new HistoryItem(currentPlayer.ID, currentPlayer.Name + $" upgraded {sourcetype.GetName()} to {type.GetName()} on tile {targetTile}", DateTime.Now));
            // The upgrade is counted against the state's current player, not the currentPlayer
            // parameter.
            _state.RuleStateManager.UpgradeBuilding(_state.CurrentPlayer);
            _network?.UpgradeBuildingNetworkCall(targetTile, currentPlayer, type, riverSite, slot, cranesUsed);
            return new ActionResult(PhaseActionResult.Success);
        }

        /// <summary>
        /// Downgrade the given building on the given tile.
        /// 1. Check if you are allowed to first with "AllowedToDowngradeBuilding".
        /// Upgrade the building.
        /// 2. Deactivate the worker for the next turn.
        /// </summary>
        /// <param name="targetTile">The tile to place the building on.</param>
        /// <param name="currentPlayer">Building type to upgrade to.</param>
        /// <param name="riverSite">River Site to place the building on. Only required for river buildings.</param>
        /// <param name="slot">Building Slot to place the building on. Only required for non-river buildings.</param>
        /// <param name="cranesUsed">The amount of cranes used to speedup construction</param>
        /// <returns>A state representing the success or failure of this action.</returns>
        public ActionResult DowngradeBuilding(ITile targetTile, PlayerState currentPlayer, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed, BuildingType type = BuildingType.None)
        {
            
            if (!_rules.AllowedToDowngradeBuilding(type, targetTile, slot, currentPlayer, _state, riverSite, cranesUsed, out ActionResult failResult, out List<ResourcePriceInfo> price))
                return failResult;
            return DowngradeBuildingTailEnd(targetTile, riverSite, currentPlayer, type, slot, cranesUsed, price);
        }

        internal ActionResult DowngradeBuildingTailEnd(ITile targetTile, HexDirections? riverSite, PlayerState currentPlayer, BuildingType type, BuildingSlot? slot, int cranesUsed, List<ResourcePriceInfo> price)
        {
            BuildingType sourcetype = BuildingType.None;
            // The payment result is ignored, because the downgrade check has already supplied an
            // affordable price.
            _ = currentPlayer.Pay(price);

            if (riverSite.HasValue)
            {
                BuildingType? st = targetTile.RiverSiteBuilding(riverSite.Value);
                if (st == null)
                    throw new ArgumentException("DowngradeBuildingTailEnd: Didn't find river site building to upgrade");
                sourcetype = st.Value;
                // Downgrades reuse Upgrade to move the player's building record from the source
                // type to the new type.
                currentPlayer.Buildings.Upgrade(sourcetype, type);
                targetTile.PlaceBuilding(type, riverSite);
            }
            else if (slot.HasValue)
            {
                if (slot == BuildingSlot.House)
                {
                    sourcetype = targetTile.HousingType;
                    targetTile.PlaceHouse(currentPlayer.ID, type);
                }
                else
                {
                    sourcetype = targetTile.BuildingType;
                    targetTile.PlaceBuilding(type);
                }

                currentPlayer.Buildings.Upgrade(sourcetype, type);
                _rules.UpgradeHousing(currentPlayer, _state, type, sourcetype);
            }
            else
                throw new ArgumentException("DowngradeBuildingTailEnd: Both riverSite and slot can't be null");

            // Downgrading to None frees a building, so one worker is reactivated.
            if (type == BuildingType.None)
                currentPlayer.ActivateWorker(1);

            _state.History?.Add(new HistoryItem(currentPlayer.ID, currentPlayer.Name + $" downgraded {sourcetype.GetName()} to {type.GetName()} on tile {targetTile}", DateTime.Now));
            _state.RuleStateManager.DowngradeBuilding(_state.CurrentPlayer);
            _network?.DowngradeBuildingNetworkCall(targetTile, currentPlayer, type, riverSite, slot, cranesUsed);
            return new ActionResult(PhaseActionResult.Success);
        }

        /// <summary>
        /// Processes the pass action of the current player, and advances to
        /// the next player, pass is still called if earlyExit is true.
        /// </summary>
        /// <param name="player">The current player.</param>
        /// <param name="advancePhaseHook">The network advance phase hook.</param>
        /// <param name="earlyExit">If this is true, the round is being prepared for a early exit.</param>
        /// <param name="unityHook">Called after this method completes</param>
        /// <returns>A state representing the success or failure of this action.</returns>
        public ActionResult PassPhase(PlayerState player, Action<bool, int, PlayerState> advancePhaseHook, bool earlyExit, Action<EndTurnArgs> unityHook)
        {
            // During the own-tile phase a player who may not pass tile purchasing is stopped with
            // a warning.
            if (!_rules.CanPassTilePurchasing(player) && _state.CurrentPhase == Phase.OwnTile)
                return new ActionResult(PhaseActionResult.Warning, ActionWarning.TileNull);

            _state.History?.Add(new HistoryItem(_state.CurrentPlayer.ID, _state.CurrentPlayer.Name + " passed the phase", DateTime.Now));
            PassPhase(advancePhaseHook, earlyExit, unityHook);

            return new ActionResult(PhaseActionResult.Success);
        }

        void PassPhase(Action<bool, int, PlayerState> advancePhaseHook, bool earlyExit, Action<EndTurnArgs> unityHook)
        {
            // The index is captured before passing or ending the phase, because both can change
            // CurrentPlayerIndex and the hook needs the player who acted.
            int oldIndex = _state.CurrentPlayerIndex;
            // Pass returns the index the turn order continues from. That index, not the current
            // one, is given to Next so that snake order carries on from the passing player.
            int old = _state.RuleStateManager.Pass(_state.CurrentPlayer);
            int next = _state.RuleStateManager.Next(old, _rules.IsSnakeOrder(_state));
            if (next == -1)
            {
                EndPhase(advancePhaseHook, earlyExit, unityHook);
            }
            else
            {
                _state.CurrentPlayerIndex = next;
                advancePhaseHook?.Invoke(_state.CurrentPlayer.AI != null, _state.CurrentPlayerIndex, _state.Players[oldIndex]);
            }
        }

        /// <summary>
        /// End the current phase. The game rules will then be asked if the turn can be ended.
        /// If it can, the round will continue to proceed, by calling EndTurn. If it can't the game is over.
        /// </summary>
        public void EndPhase(Action<bool, int, PlayerState> advancePhaseHook, bool earlyExit, Action<EndTurnArgs> unityHook)
        {
            // The next phase's first player is read before EndPhase runs, because EndPhase may
            // reset the rule state that holds it.
            Guid? firstToStartNextPhase = _state.RuleStateManager.FirstPlayerForNextPhase;
            _state.RuleStateManager.EndPhase();
            // The phase number goes up before the turn-end check below. When it reaches
            // NumberOfPhases, the turn ends.
            _state.CurrentPhase++;

            foreach (PlayerState player in _state.Players)
                player.AI?.SetupPhase();

            int oldIndex = _state.CurrentPlayerIndex;
            // If the ID matches no player, GetFirstIndex returns -1 and that becomes
            // CurrentPlayerIndex. With no first player set, play starts again at index 0.
            if (firstToStartNextPhase != null)
                _state.CurrentPlayerIndex = GetFirstIndex(_state.Players, x => x.ID == firstToStartNextPhase.Value);
            else
                _state.CurrentPlayerIndex = 0;

            // EndTurn runs before the hook. Listeners therefore see the state after end-of-turn
            // processing. CurrentPhase is not reset here.
            if (_state.CurrentPhase >= _rules.NumberOfPhases)
                EndTurn(earlyExit, unityHook);

            // The hook receives the previous player by their old index, taken before the index was
            // reassigned above.
            advancePhaseHook?.Invoke(_state.CurrentPlayer.AI != null, _state.CurrentPlayerIndex, _state.Players[oldIndex]);
        }

        /// <summary>
        /// Passed the given someone's turn.
        /// </summary>
        /// <param name="earlyExit"></param>
        /// <param name="unityHook"></param>
        public void EndTurn(bool earlyExit, Action<EndTurnArgs> unityHook)
        {
            // Player snapshots are taken before the early-exit check and before the rules resolve
            // the turn, so oldStates holds pre-turn values.
            PlayerState[] oldStates = GetPlayerStates();

            // On an early exit the end-of-turn rules and the hook are skipped entirely. The
            // snapshots above are then discarded.
            if (earlyExit)
                return;

            (IGameState originalState, IGameState postTriggersState, IGameState postRaidState, IGameState postFavourState) = _rules.EndTurn(_state, true);

            PlayerState[] newStates = GetPlayerStates();
            // The final state is a copy, so later changes to the live state do not alter what the
            // hook receives.
            IGameState finalState = _state.Copy(_rules);
            EndTurnArgs args = new EndTurnArgs
            {
                oldStates = oldStates,
                newStates = newStates,
                originalState = originalState,
                finalState = finalState,
                postFavourState = postFavourState,
                postRaidState = postRaidState,
                postTriggersState = postTriggersState
            };
            unityHook?.Invoke(args);
        }

        PlayerState[] GetPlayerStates()
        {
            PlayerState[] playerStates = new PlayerState[_state.Players.Count];
            for (int i = 0; i < playerStates.Length; i++)
                playerStates[i] = _state.Players[i].Copy(null);
            return playerStates;
        }

        static int GetFirstIndex<T>(IEnumerable<T> items, Func<T, bool> predicate)
        {
            List<T> list = items.ToList();
            for (int i = 0; i < list.Count; i++)
                if (predicate(list[i]))
                    return i;
            // -1 means no item matched. Callers that use the result as an index must handle this.
            return -1;
        }
    }
}
