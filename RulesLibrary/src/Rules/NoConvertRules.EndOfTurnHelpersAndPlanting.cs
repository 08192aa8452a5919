/*
 * Holds end-of-turn helpers and the planting and pillage actions for the rules class. The
 * end-of-turn helpers pay out mine yields, check aqueduct support, add port-side wood, decide
 * whether a manor may gather prestige, and walk building upgrade lines. They also cover a resource
 * shortage through rival traders and prestige, compute temple and cathedral gains, award
 * school-track prestige and influence, and reset tiles and workers before the turn advances.
 * CanPlantResource both validates and, when onlyCheck is false, pays and plants;
 * GetPlantableResources calls it in check mode for each neighbouring source. PillageTile moves
 * garrison and resources from the defender to the attacker and applies prestige penalties.
 */
using HexGridStandard;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;

namespace RulesLibrary.Rules
{
    public partial class NoConvertRules : IRules
    {
        #region EndOfTurn

        #region MinesSaw
        /// <summary>
        /// Given a tile, player and slot (0=mining, otherwise housing), give the player the correct amount of material
        /// </summary>
        private void HandleMining(ITile tile, PlayerState player, int slot, bool tileHasWaterWheel, bool tileHasWaterMill)
        {
            // Slot 0 reads the main building and any other slot reads the housing building, so one
            // method serves both.
            var building = slot == 0 ? tile.BuildingType : tile.HousingType;
            var amount = 0;
            // 1 for any mountain tile whose resource is not food, else 0.
            var mountainBonus = tile.TileType == TileType.Mountain && tile.ResourceType != ResourceType.Food ? 1 : 0;
            if (building == BuildingType.Mine || building == BuildingType.WaterMine)
            {
                // Either water building adds the same single unit. Example: a mine on a mountain
                // whose resource is not food, with a water wheel, yields 1 + 1 + 1 = 3.
                amount = 1 + mountainBonus + ((tileHasWaterMill || tileHasWaterWheel) ? 1 : 0);
            }
            else if (building == BuildingType.HalfMoon)
            {
                // A water mill and a water wheel both add 2 here. Example: a half moon on a
                // non-mountain tile with a water mill yields 2 + 0 + 2 = 4.
                amount = 2 + mountainBonus + ((tileHasWaterMill || tileHasWaterWheel) ? 2 : 0);
            }
            else if (building == BuildingType.FullMoon)
            {
                // The water mill takes precedence when both are present. Example: a full moon on a
                // mountain ore tile with both yields 4 + 1 + 3 = 8.
                amount = 4 + mountainBonus + ((tileHasWaterMill) ? 3 : (tileHasWaterWheel ? 2 : 0));
            }
            // Any other building leaves amount at 0, so the increment still runs with zero and the
            // log reports zero.
            player.IncrementAmount(tile.ResourceType, amount, true);
            _logger?.LogLine($"{player.Name} got {amount} " +
                $"{tile.ResourceType.GetName(amount > 0, true)} on {tile.Name} " +
                $"at the end of the turn from {BuildingTypeHelper.GetName(building)}.", LogLevel.Off);
        }

        /// <summary>
        /// True only when the tile has an aqueduct and the aqueduct public work's main phase has
        /// completed enough stages for this building: gardens need at least 1 and an aqua tower
        /// needs at least 2. Any other building returns false.
        /// </summary>
        private bool AqueductProvides(BuildingType building, IGameState state, ITile tile)
        {
            var hasAqueduct = state.HasAqueduct(tile.coordinate);
            // && binds tighter than ||, so each building is paired only with its own stage
            // threshold.
            var stageThresholdMet = (building == BuildingType.Gardens && state.PublicWorks[PublicWorkType.Aqueduct].MainPhase.StagesCompleted >= 1) ||
                building == BuildingType.AquaTower && state.PublicWorks[PublicWorkType.Aqueduct].MainPhase.StagesCompleted >= 2;
            return hasAqueduct && stageThresholdMet;
        }
        #endregion
        /// <summary>
        /// Looks at the single neighbour in direction dir and grants 1 wood if that neighbour is a
        /// river tile holding wood; otherwise it grants 0.
        /// </summary>
        private void AdjustPortBranchFood(HexDirections dir, ITile tile, IGameState state, PlayerState player)
        {
            var forestAdjacent = 0;
            var neighbourCoordinate = new CubeCoordinate(tile.coordinate).Neighbour(dir);
            // A neighbour off the board is absent from GameTiles, so nothing is read and the grant
            // stays 0.
            if (state.GameTiles.ContainsKey(neighbourCoordinate.Position))
            {
                var neighbour = state.GameTiles[neighbourCoordinate.Position];
                if (neighbour.ResourceType == ResourceType.Wood && neighbour.TileType == TileType.River) forestAdjacent++;
            }
            player.IncrementAmount(ResourceType.Wood, forestAdjacent, true);
        }
        /// <summary>
        /// The manor may gather prestige only if the main building, the housing building and the
        /// building on every river site are all allowed; a single disallowed building returns
        /// false. A tile with no river sites depends only on the first two checks.
        /// </summary>
        private bool ManorAllowedToGatherPrestige(ITile tile, PlayerState player)
        {
            if (!DoesBuildingAllowManorPrestige(tile.BuildingType)
                || !DoesBuildingAllowManorPrestige(tile.HousingType))
                return false;
            foreach (var (dir, building) in tile.GetRiverSites())
            {
                if (!DoesBuildingAllowManorPrestige(building))
                    return false;
            }

            return true;

        }
        private bool DoesBuildingAllowManorPrestige(BuildingType building)
        {
            // None counts as allowed, so empty slots do not block a manor. Values not listed fall
            // to the default and return false.
            switch (building)
            {
                case BuildingType.None :
                case BuildingType.Farm :
                case BuildingType.Shipyard :
                case BuildingType.Shed :
                case BuildingType.Manor :
                case BuildingType.Market :
                case BuildingType.University :
                case BuildingType.Temple :
                case BuildingType.Courthouse :
                case BuildingType.Jeweller :
                case BuildingType.Theatre :
                case BuildingType.Library :
                    return true;
                case BuildingType.Mine :
                case BuildingType.Portal :
                case BuildingType.Tavern :
                case BuildingType.School :
                case BuildingType.Sculpture :
                case BuildingType.Lumberjack :
                case BuildingType.Townhall :
                case BuildingType.Chapel :
                case BuildingType.Garrison :
                case BuildingType.Fort :
                case BuildingType.Academy :
                case BuildingType.Customshouse :
                case BuildingType.StoneQuarry :
                case BuildingType.WaterMine :
                case BuildingType.Watermill :
                case BuildingType.Waterwheel :
                case BuildingType.Dam :
                case BuildingType.Statue1 :
                case BuildingType.Statue2 :
                case BuildingType.Aqueduct :
                case BuildingType.Gardens :
                case BuildingType.AquaTower :
                case BuildingType.Hospital :
                case BuildingType.HalfMoon :
                case BuildingType.FullMoon :
                case BuildingType.Park :
                case BuildingType.Tunnelworks :
                case BuildingType.Cinema :
                case BuildingType.Warehouse :
                case BuildingType.Bridge :
                    return false;
                default :
                    return false;
            }
        }

        /// <summary>
        /// True when bType equals lineType, when the pair is Mine and WaterMine in either order, or
        /// when bType appears among the buildings reachable from lineType by repeated GetUpgrades.
        /// The search runs only forward from lineType, so a building that merely upgrades into
        /// lineType is not in its line.
        /// </summary>
        private bool InLine(BuildingType bType, BuildingType lineType)
        {
            if (bType == lineType) return true;

            if (bType == BuildingType.Mine && lineType == BuildingType.WaterMine)
            {
                return true;
            }
            if (bType == BuildingType.WaterMine && lineType == BuildingType.Mine)
            {
                return true;
            }

            // The list and counter are passed by ref so the whole recursive walk fills one list
            // and shares one call counter.
            var lines = new List<BuildingType>();
            var count = 0;
            AppendUpgrades(ref lines, lineType, ref count);
            return lines.Any(x => x == bType);
        }

        /// <summary>
        /// True if bType lies in any of the given lines; with no lines passed, the loop is skipped
        /// and the result is false.
        /// </summary>
        private bool InLines(BuildingType bType, params BuildingType[] lines)
        {
            foreach (var line in lines)
            {
                if (InLine(bType, line)) return true;
            }
            return false;
        }
        /// <summary>
        /// Depth-first walk that adds a building's upgrades, then their upgrades, in turn. A
        /// building reachable by two paths is added twice. The shared count grows once per call,
        /// and the 1002nd call throws, which stops endless recursion if the upgrade data loops back
        /// on itself.
        /// </summary>
        private void AppendUpgrades(ref List<BuildingType> upgrades, BuildingType building, ref int count)
        {
            if (count > 1000) throw new OverflowException("Way too many, something is wrong");
            count++;
            var newUpgrades = GetUpgrades(building);
            // A building with no upgrades ends this branch of the recursion.
            if (newUpgrades.Count() > 0)
            {
                upgrades.AddRange(newUpgrades);
                foreach (var newU in newUpgrades) AppendUpgrades(ref upgrades, newU, ref count);
            }
        }
        /// <summary>
        /// For each rival trader, moneyLeft is the absolute turn transaction value minus the
        /// penalized purchasing limit; both come from the first item of their tuples. Example:
        /// absolute 5 and penalized 8 give -3. The per-rival values are summed and also returned as
        /// a list.
        /// </summary>
        private (int, List<(Rival, int)>) GetUnpenalizedTradeValues(IGameState state, PlayerState player, ResourceType resource)
        {
            var totalMoneyLeft = 0;
            var rivalTraders = new List<(Rival, int)>();
            
            foreach(var rivalTrader in state.City.RivalTraders)
            {
                var absoluteValue = rivalTrader.Value.GetAbsoluteTurnTranscation(resource).Item1;
                var penalizedValue = rivalTrader.Value.GetTurnPurchasingLimits(resource, player, state, rivalTrader.Key).Item1;
                var moneyLeft = absoluteValue - penalizedValue;
                totalMoneyLeft += moneyLeft;
                rivalTraders.Add((rivalTrader.Key, moneyLeft));
            }

            // Highest-prestige rivals come first, so AvoidResourceShortageWithInfluence trades
            // with them before the others.
            rivalTraders = rivalTraders.OrderByDescending(x => state.City.GetPrestige(x.Item1, this)).ToList();
            return (totalMoneyLeft, rivalTraders);
        }
        /// <summary>
        /// The order size is the absolute value of the player's current amount of the resource.
        /// Rivals with negative moneyLeft are traded with in prestige order until the order is
        /// filled. The state then covers what remains at a cost in prestige, and any ducat debt
        /// left afterwards is bought with influence.
        /// </summary>
        private void AvoidResourceShortageWithInfluence(IGameState state, PlayerState player, ResourceType resource)
        {
            var ourAmount = player.GetAmount(resource);
            var remainingOrder = Math.Abs(ourAmount);
            var outPutOrder = GetUnpenalizedTradeValues(state, player, resource);

            var penalizedFromSellers = 0;

            foreach (var item in outPutOrder.Item2)
            {
                // Stops visiting rivals once the order is filled.
                if (remainingOrder <= 0) break;
                if (item.Item2 >= 0) continue;//Buyer can't resolve immediate shortage
                // Both values are negative, so Max takes the smaller shortfall. Example: seller
                // -3, remaining order 5 trades -3, and the remaining order drops from 5 to 2.
                var transactedAmount = Math.Max(item.Item2, -remainingOrder);
                penalizedFromSellers += transactedAmount;
                // transactedAmount is zero or negative, so adding it shrinks the remaining order.
                remainingOrder += transactedAmount;
                var rivalTrader = state.City.RivalTraders[item.Item1];
                rivalTrader.Exchange(new List<(ResourceType, int)> { (resource, transactedAmount) }, player, state, null, item.Item1, false, true);
            }

            // When the total money left is not negative, the state covers what the sellers left.
            // Otherwise the figure is the total minus our (negative) amount.
            var penalizedFromState = outPutOrder.Item1 >= 0 ? remainingOrder : outPutOrder.Item1- ourAmount;
            // Prestige drops by the same count the resource rises. Example: 2 covered by the state
            // costs 2 prestige and adds 2 of the resource.
            if (penalizedFromState > 0)
            {
                state.City.SetPrestige(-penalizedFromState, player, state);
                player.IncrementAmount(resource, penalizedFromState, true);
            }

            // The ducat shortfall is passed as a positive amount; it includes any ducats lost in
            // the exchanges above.
            if (player.GetAmount(ResourceType.Ducat) < 0) BuyDucatsWithInfluence(-player.GetAmount(ResourceType.Ducat), player);
        }

        /// <summary>
        /// For each player, maySpend is the population divided by 3, rounded down. A completed
        /// Temple Duomo turns maySpend into prestige, and a completed Cathedral turns it into twice
        /// that much influence. Each of these charges maySpend ducats separately. Example:
        /// population 7 gives 2; with both works, prestige rises 2, influence rises 4 and the
        /// player pays 4 ducats.
        /// </summary>
        private (int, int) TempleTrackGain(IGameState state, PlayerState targetPlayer)
        {
            var prestigeTotal = 0;
            var influenceTotal = 0;
            foreach (var p in state.Players)
            {
                var population = p.Population();
                var maySpend = Math.FloorToInt(population / 3.0f);
                if (state.City.CompletedWorks.ContainsKey(PublicWorkType.TempleDuomo)){
                    prestigeTotal += maySpend;
                    p.IncrementAmount(ResourceType.Ducat, -maySpend, true);
                }
                if (state.City.CompletedWorks.ContainsKey(PublicWorkType.Cathedral))
                {
                    influenceTotal += 2 * maySpend;
                    p.IncrementAmount(ResourceType.Ducat, -maySpend, true);
                }
            }
            
            return (prestigeTotal, influenceTotal);
        }
        /// <summary>
        /// When the temple tile is owned, each owned neighbour within range 1 adds 1 if it shares
        /// the temple's owner and 2 otherwise; the cathedral uses 2 and 3. Unowned neighbours add
        /// nothing. Example: a temple next to two of its owner's tiles and one rival tile gives 1 +
        /// 1 + 2 = 4. A null or unowned tile gives 0, and its returned owner is null.
        /// </summary>
        private (int, int, Guid?, Guid?) TempleInfluenceGains(ITile templeTile, ITile cathTile, IGameState state)
        {
            var influenceTotal = 0;
            var secondInfluenceTotal = 0;
            if (templeTile?.Owner != null)
            {
                var nearbyTiles = templeTile.Neighbours(state.GameTiles, 1).ToList();
                foreach (var item in nearbyTiles)
                {
                    if (item.Owner != null)
                    {
                        influenceTotal += item.Owner == templeTile.Owner ? 1 : 2;
                    }
                }
            }
            if (cathTile?.Owner != null)
            {
                var nearbyTiles = cathTile.Neighbours(state.GameTiles, 1).ToList();
                foreach (var item in nearbyTiles)
                {
                    if (item.Owner != null)
                    {
                        secondInfluenceTotal += item.Owner == cathTile.Owner ? 2 : 3;
                    }
                }
            }
            return (influenceTotal, secondInfluenceTotal, templeTile?.Owner, cathTile?.Owner);
        }
        /// <summary>
        /// The temple gives 2 prestige per full 5 ducats on its tile; 12 ducats give 2 × 2 = 4. The
        /// cathedral gives its stages beyond CathedralDefaultStages plus 4 per full 5 ducats. Only
        /// a null tile yields 0, because ownership is not checked here.
        /// </summary>
        private (int, int) TemplePrestigeGains(ITile templeTile, ITile cathTile, IGameState state)
        {
            int prestigeTotal = templeTile == null ? 0 : 2 * Math.FloorToInt(templeTile.DucatsOnTile / 5f);
            int secondPrestigeTotal = cathTile == null ? 0 : ((state.PublicWorks[PublicWorkType.Cathedral].MainPhase.Stages - CathedralDefaultStages) + 4 * Math.FloorToInt(cathTile.DucatsOnTile / 5f));
            return (prestigeTotal, secondPrestigeTotal);

        }
        /// <summary>
        /// Prestige and influence are each the per-building bonus plus the Biblioteka bonus,
        /// multiplied by buildingCount. Example: 3 buildings with a prestige bonus of 1 and a
        /// Biblioteka bonus of 1 give 3 × 2 = 6 prestige. The Biblioteka bonuses are 0 unless
        /// bibliotekaFinished is set.
        /// </summary>
        private void EndOfTurnSchoolTrackCalculation(BuildingType building, int buildingCount, PlayerState player, int prestigeBonus, int influenceBonus, bool bibliotekaFinished, IGameState state)
        {

            var basicPrest = prestigeBonus;
            var bibliotekaPrest = bibliotekaFinished ? PublicWorkRules.BibliotekaPrestigeBonus(building, player) : 0;
            state.City.SetPrestige(buildingCount * (basicPrest + bibliotekaPrest), player, state);
            _logger?.LogLine($"EOT|{player.Name}'s {buildingCount} " +
                $"{BuildingTypeHelper.GetName(building, buildingCount > 1).ToLower()} " +
                $"earned {basicPrest} prestige and an extra " +
                $"{bibliotekaPrest} prestige for having the " +
                $"Biblioteka Marciana in the city.", LogLevel.Off);

            var basicInfluence = influenceBonus;
            var bibliotekaInfluence = bibliotekaFinished ? PublicWorkRules.BibliotekaInfluenceBonus(building, player) : 0;
            player.AdjustInfluence(buildingCount * (basicInfluence + bibliotekaInfluence), false);
            _logger?.LogLine($"{player.Name}'s {buildingCount} {BuildingTypeHelper.GetName(building, buildingCount > 1).ToLower()} earned {basicInfluence} influence and an extra {bibliotekaInfluence} influence for having the Biblioteka Marciana in the city at the end of the turn.", LogLevel.Off);
        }

        /// <summary>
        /// Clears the Farmed and Pillaged flags and returns each tile's used garrison to its
        /// garrison, then cycles every player's workers. It awards 2 city prestige when every
        /// player had busy workers before cycling and empty busy and resting pools after it.
        /// Finally it advances the turn and returns to the player-turn phase. A non-null workerInfo
        /// must hold every player's ID, or the dictionary lookup throws.
        /// </summary>
        private void EndTurnReset(IGameState gameState, Dictionary<Guid, (HospitalArgs, HospitalArgs, HospitalArgs)> workerInfo = null)
        {

            foreach (var tile in gameState.GameTiles.All())
            {
                tile.Farmed = false;
                // The used garrison must be read and added back before it is set to 0; in the
                // other order, those units would be lost.
                var def = tile.GetDefensiveness();
                tile.AdjustGarrison(def.UsedGarrison);
                tile.SetUsedGarrison(0);
                tile.Pillaged = false;
            }

            var assignedAll = true;
            for (int i = 0; i < gameState.Players.Count; i++)
            {
                // This pool is checked before cycling, while the check after cycling looks at both
                // pools.
                if (gameState.Players[i].busyPool == 0) assignedAll = false;
                gameState.Players[i].CycleWorkers(workerInfo == null ? (null, null, null) : workerInfo[gameState.Players[i].ID]);
                if (gameState.Players[i].busyPool != 0 || gameState.Players[i].restingPool != 0) assignedAll = false;
            }
            if (assignedAll) gameState.City.SetPrestige(2, null, gameState);
            gameState.CurrentTurn++;
            gameState.CurrentPhase =  Phase.PlayerTurn;
        }
        /// <summary>
        /// Builds a new one-ore list on each call, so a caller can change it without affecting
        /// other callers.
        /// </summary>
        private List<(ResourceType, int)> RepairCost()
        {
            var repairCost = new List<(ResourceType, int)>();
            repairCost.Add((ResourceType.Ore, 1));
            return repairCost;
        }
        #endregion

        #region Planting
        /// <summary>
        /// Checks run in a fixed order and the first failure sets the result. A null source means
        /// planting wood on a hill. With onlyCheck true no state changes; otherwise a successful
        /// check pays, plants and records the planting with the rule state manager. cost stays null
        /// unless the price stage is reached, and it may be set even when the player cannot afford
        /// it.
        /// </summary>
        public bool CanPlantResource(ITile targetTile, PlayerState currentPlayer, ITile sourceTile, bool onlyCheck, IGameState state, out ActionResult result, out List<ResourcePriceInfo> cost)
        {
            bool canPlant = false;
            cost = null;
            // A null target returns Busy at once, without logging.
            if (targetTile == null)
            {
                result = new ActionResult(PhaseActionResult.Busy, ActionWarning.NoWarning);
                return canPlant;
            }

            // Choosing the target itself as the source is treated as no source, which means wood
            // planting.
            if (targetTile?.coordinate == sourceTile?.coordinate) sourceTile = null;
            var resourceShown = sourceTile == null ? ResourceType.None : sourceTile.ResourceType;
            if (sourceTile != null && sourceTile.ResourceType == ResourceType.None)
                result = new ActionResult(PhaseActionResult.Busy, ActionWarning.NoWarning);
            else if (targetTile.Owner.HasValue && targetTile.Owner.Value != currentPlayer.ID)
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.OwnerConflict);
            else if (!targetTile.Owner.HasValue && targetTile.ResourceType != ResourceType.None)
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.PlantOverExistingResourcesWhenNotOwner);
            else if ((!targetTile.Owner.HasValue || targetTile.Owner.Value != currentPlayer.ID) && !targetTile.Neighbours(state.GameTiles, 1).Any(x => x.Owner.HasValue && x.Owner.Value == currentPlayer.ID))
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.NotAdjacentForPlanting);
            else if (sourceTile != null && targetTile.ResourceType == sourceTile.ResourceType)
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.SameResouceConflict);
            else if (sourceTile == null && targetTile.ResourceType == ResourceType.Wood)
                //Don't plant wood on wood tiles
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.SameResouceConflict);
            else if (sourceTile != null && ResourceNotPlantableInTerrain(targetTile.TileType, sourceTile.ResourceType))
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.InvalidPlantingResource);
            else if (sourceTile != null && !((targetTile.TileType == TileType.River) == (sourceTile.TileType == TileType.River)))
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.PlantingBetweenRiverAndShore);
            else
            {

                // Without a source, a hill gets wood; any other terrain gets None, whose cost is
                // null, so the result becomes InvalidPlantingResource.
                resourceShown = sourceTile == null ? (targetTile.TileType == TileType.Hill ? ResourceType.Wood : ResourceType.None) : sourceTile.ResourceType;
                cost = GetPlantingCost(resourceShown);

                if (cost == null) result = new ActionResult(PhaseActionResult.Warning, ActionWarning.InvalidPlantingResource);
                else if (!currentPlayer.CanAfford(cost))
                    result = new ActionResult(PhaseActionResult.Cancel, ActionWarning.CannotAffordPlanting);
                else
                {
                    result = new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
                    canPlant = true;
                }
            }
            
            // The player pays before the resource is planted.
            if (!onlyCheck && canPlant)
            {
                currentPlayer.Pay(cost, false);
                targetTile.PlantResource(resourceShown);
                state.RuleStateManager.PlantResource(currentPlayer);
            }
            // With no source, the log names wood even when the resource chosen was None.
            _logger?.LogLine($"{currentPlayer.Name} is trying to plant {(sourceTile == null ? ResourceType.Wood : sourceTile.ResourceType).GetName(false, true)} on {targetTile}. The returned warning is {result.Warning} ", LogLevel.Off);

            return canPlant;
        }

        /// <summary>
        /// A swamp holds no stone, as the board never places stone on one.
        /// </summary>
        private static bool ResourceNotPlantableInTerrain(TileType terrain, ResourceType resource)
        {
            return terrain == TileType.Swamp && resource == ResourceType.Stone;
        }

        /// <summary>
        /// currentTile is the target. Each tile on the ring at distance 1 around it is tried as a
        /// source in check mode, and a hill also tries wood with no source. Passing entries are
        /// added through AdjustPlantPrice. A null tile or player gives an empty list. Every board
        /// tile is tested against the ring, so the cost grows with board size.
        /// </summary>
        public List<(ResourceType, ITile, List<ResourcePriceInfo>)> GetPlantableResources(ITile currentTile, PlayerState currentPlayer, IGameState state)
        {
            var plantables = new List<(ResourceType, ITile, List<ResourcePriceInfo>)>();
            if (currentTile != null && currentPlayer != null)
            {
                var hexGrid = new HexGrid<CubeCoordinate>();
                foreach (var item in state.GameTiles.All())
                {
                    if (hexGrid.OnRing(item.coordinate, 1, currentTile.coordinate))
                    {
                        if (CanPlantResource(currentTile, currentPlayer, item, true, state, out var _, out var price) && price != null)
                            AdjustPlantPrice((item.ResourceType, item, price), ref plantables);
                    }
                }

                if (currentTile.TileType == TileType.Hill)
                {
                    if (CanPlantResource(currentTile, currentPlayer, null, true, state, out var _, out var price) && price != null)
                        AdjustPlantPrice((ResourceType.Wood, currentTile, price), ref plantables);
                }
            }
            return plantables;
        }

        /// <summary>
        /// The listed resources return null, meaning they cannot be planted; every other resource
        /// costs 1 ore, in a new list each call.
        /// </summary>
        public List<ResourcePriceInfo> GetPlantingCost(ResourceType resource)
        {
            var resourceCosts = new List<ResourcePriceInfo>();
            switch (resource)
            {
                case ResourceType.None:
                case ResourceType.Goods:
                case ResourceType.Wool:
                case ResourceType.Cloth:
                case ResourceType.Stone:
                case ResourceType.Marble:
                case ResourceType.Silk:
                case ResourceType.Ducat:
                case ResourceType.Sculpture:
                case ResourceType.Jewellery:
                    return null;
                default:
                    resourceCosts.Add(new ResourcePriceInfo(ResourceType.Ore, 1, 0));
                    return resourceCosts;
            }
        }

        #endregion

        #region Pillage (Besiege)
        /// <summary>
        /// Returns a new list with wood and food on each call.
        /// </summary>
        public List<ResourceType> PlantableResources() => new List<ResourceType> { ResourceType.Wood, ResourceType.Food };

        /// <summary>
        /// Marks the tile pillaged and removes the lost defenders. Each attacking tile loses
        /// useSpent from its garrison, and its survivors go to used garrison, which EndTurnReset
        /// returns later. Example: useSpent 4 and casualties 1 give garrison -4 and used +3.
        /// Pillaged resources move from the owner to the attacker; if the tile has no owner, the
        /// attacker still gains them.
        /// </summary>
        public void PillageTile(ITile tile, PlayerState attacker, PillageResult result, List<(ITile defTile, int useSpent, int casualties)> attackerUsedAndCasualties, List<ResourcePriceInfo> resourcesPillaged, IGameState state)
        {
            tile.Pillaged = true;
            var player = state.Players.FirstOrDefault(x => x.ID == tile.Owner);
            tile.AdjustGarrison(-result.DefendersLost);
            foreach (var person in attackerUsedAndCasualties)
            {
                var recaptureAmount = person.useSpent - person.casualties;
                person.defTile.AdjustUsedGarrison(recaptureAmount);
                person.defTile.AdjustGarrison(-person.useSpent);
            }
            foreach (var item in resourcesPillaged)
            {
                player?.IncrementAmount(item.resource, -item.amount, true);
                attacker.IncrementAmount(item.resource, item.amount, true);
            }

            if (tile.PublicWorkType == PublicWorkType.TempleDuomo && state.City.IsFinished(PublicWorkType.TempleDuomo))
            {
                // The attacker takes half the ducats, rounded down, and the rest stays on the
                // tile. Example: 7 ducats give the attacker 3 and leave 4, at a cost of 10
                // prestige; a finished Cathedral costs 20.
                var ducats = Math.FloorToInt(tile.DucatsOnTile / 2.0f);
                tile.DucatsOnTile -= ducats;
                attacker.IncrementAmount(ResourceType.Ducat, ducats, true);
                state.City.SetPrestige(-10, attacker, state);
            }
            else if (tile.PublicWorkType == PublicWorkType.Cathedral && state.City.IsFinished(PublicWorkType.Cathedral))
            {
                var ducats = Math.FloorToInt(tile.DucatsOnTile / 2.0f);
                tile.DucatsOnTile -= ducats;
                attacker.IncrementAmount(ResourceType.Ducat, ducats, true);
                state.City.SetPrestige(-20, attacker, state);
            }

            // The University and Manor penalties stack with each other and with the temple or
            // cathedral penalty above.
            if (HasBuilding(tile, BuildingType.University)) state.City.SetPrestige(-2, attacker, state);
            if (HasBuilding(tile, BuildingType.Manor)) state.City.SetPrestige(-5, attacker, state);
        }

        /// <summary>
        /// Needs at least one busy worker and at least 2 wood; this only checks and spends nothing.
        /// </summary>
        public bool CanMoveWorker(PlayerState player, IGameState state) => !(player.busyPool <= 0 || player.GetAmount(ResourceType.Wood) < 2);
        #endregion

    }
}
