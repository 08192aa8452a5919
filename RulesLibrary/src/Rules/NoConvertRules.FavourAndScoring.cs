/*
 * Applies rule effects for building placement, rival favour, bank trades, resource exchanges,
 * end-of-turn mansion influence, end-of-game scoring and the La Rotonda bonus. Most methods read
 * or write state through IGameState.City and PlayerState rather than keeping their own data. The
 * shared _rivals table, _logger, NaturalResources and Goods collections are used across methods.
 * Favour is always kept within the bounds from MaxFavour and MinFavour. Exchanges and end-of-game
 * conversion move value between resources, ducats, influence and city prestige.
 */
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using TransportTypes;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;

namespace RulesLibrary.Rules
{
    public partial class NoConvertRules : IRules
    {
        public void ResolveBuildingPlacement(PlayerState player, IGameState state, ITile tile, BuildingType building, BuildingType oldBuilding, ResourceType market, ExchangeType e)
        {

            var isNowAHouse = InLine(building, BuildingType.SilverHouse);
            var wasAHouse = InLine(oldBuilding, BuildingType.SilverHouse);



            // A house replacing a non-house on an occupied tile activates the house worker, and a
            // non-house replacing a house or empty tile deactivates it; placing a house on an
            // empty tile or a house on a house changes nothing.
            if((wasAHouse || oldBuilding==BuildingType.None) && !isNowAHouse)
            {
                player.DeactivateWorker(WorkerPosition.House);
            }
            else if(isNowAHouse && oldBuilding!=BuildingType.None && !wasAHouse)
            {
                player.ActivateWorker(WorkerPosition.House);
            }

            // Harbour, chamber and proscenium join the tile to the river network, River and Sewers
            // remove it, and any other building leaves membership unchanged.
            if(building == BuildingType.RiverHarbour
                || building == BuildingType.ResonanceChamber
                || building == BuildingType.Proscenium)
            {
                state.AddToRiverNetwork(tile.coordinate);
            }

            else if(building == BuildingType.River || building == BuildingType.Sewers)
            {
                state.RemoveFromRiverNetwork(tile.coordinate);
            }
        }

        public int VictoryPrestige(IGameState state)
        {
            return state.City.MaxPrestige(this);
        }


        /// <summary>
        /// Bounds are read before the update; the sum is then clamped, e.g. favour 4 plus 3 gives
        /// 7, stored and returned as 5.
        /// </summary>
        public int IncrementFavour(Rival rival, int increment, IGameState state)
        {
            var max = MaxFavour(rival, state);
            var min = MinFavour(rival, state);
            state.City.RivalFavour[rival] += increment;

            if (state.City.RivalFavour[rival] > max)
                state.City.RivalFavour[rival] = max;
            else if (state.City.RivalFavour[rival] < min)
                state.City.RivalFavour[rival] = min;

            return state.City.RivalFavour[rival];
        }

        /// <summary>
        /// Fixed bounds of -5 to 5, independent of rival and state.
        /// </summary>
        public int MaxFavour(Rival rival, IGameState state)
        {
            return 5;
        }

        public int MinFavour(Rival rival, IGameState state)
        {
            return - 5;
        }

        public RivalInfo GetRivalInfo(Rival rival)
        {
            return _rivals[rival];
        }

        /// <summary>
        /// Trading depends only on city favour being zero or higher; the player is not consulted.
        /// </summary>
        public bool AllowedToTrade(Rival rival, PlayerState player, IGameState state)
        {
            return state.City.GetFavour(rival) >= 0;
        }

        public void ExchangeResources(IEnumerable<(ResourceType, int)> resources, PlayerState player, Action<Guid, bool, List<ExchangeResourceInfo>, string> networkCallback, IGameState state)
        {
            // Always throws, so callers must not route exchanges through this method.
            throw new NotImplementedException("we no longer support this");

        }

        public int BankTradeModifier(ResourceType resource, int netTraded)
        {
            // Zero returns early, which also keeps the later division by absNetTraded from ever
            // seeing zero.
            if(netTraded == 0)
            {
                return 0;

            }
            else if (NaturalResources.Contains(resource))
            {
                // Integer division truncates toward zero, so 3 gives 0, 7 gives 1, and -9 gives -2
                // after the cap of plus or minus 2.
                var netTradedAdjusted = netTraded / 4;
                return netTraded > 0 ? Math.Min(2, netTradedAdjusted) : Math.Max(-2, netTradedAdjusted);
            }
            else
            {
                var absNetTraded = Math.Abs(netTraded);

                // Any non-natural trade of 1 to 4 units gives a flat plus or minus 2.
                if (absNetTraded <= 4)
                    return netTraded / absNetTraded * 2;

                // Beyond 4 units the step is 2 per five units plus 2, e.g. 5 or 9 give 4, 10 gives
                // 6, and -12 is capped at -6.
                var netTradedAdjusted = ((absNetTraded / 5) + 1) * 2;
                var result = netTraded > 0 ? Math.Min(6, netTradedAdjusted) : Math.Max(-6, -netTradedAdjusted);

                _logger?.Log(result.ToString(), LogLevel.Off);
                return  result;
            }

        }

        /// <summary>
        /// Sets city prestige for the player, removes the traded amount of the resource, adds the
        /// ducats and adjusts influence, using the values already computed in the item.
        /// </summary>
        public void AdjustBasedOnResourceExchange(ExchangeResourceInfo item, PlayerState player, IGameState state)
        {
            state.City.SetPrestige(item.Prestige, player, state);
            player.IncrementAmount((ResourceType)item.Resource, -item.Amount, true);
            player.IncrementAmount(ResourceType.Ducat, item.Ducats, true);
            player.AdjustInfluence(item.Influence, false);

        }

        public int EndOfTurnBuildingInfluence(PlayerState player, ITile tile, IGameState state)
        {
            var hasCurtainMansion = HasBuilding(tile, BuildingType.CurtainMansion);
            var hasDiningMansion = HasBuilding(tile, BuildingType.DiningMansion);
            var hasStorageMansion = HasBuilding(tile, BuildingType.StorageMansion);
            var hasCentralPark = HasBuilding(tile, BuildingType.CentralPark);

            
                
            if (!hasCurtainMansion && !hasDiningMansion && !hasStorageMansion && !hasCentralPark)
            {
                return 0;
            }
            else
            {
                // Curtain mansion wins over dining when both are present; storage mansion or
                // central park alone give 1 per owner.
                var housesPerPlayer = hasCurtainMansion ? 2 : hasDiningMansion ? 3 : 1;
                var neighbours = tile.Neighbours(state.GameTiles, 1);
                // Owners are counted once each, so a dining mansion beside tiles owned by A, A and
                // B yields 3 times 2 = 6; unowned neighbours add nothing.
                var owners = new HashSet<Guid>();
                foreach (var neighbour in neighbours)
                {
                    if (neighbour.Owner.HasValue && !owners.Contains(neighbour.Owner.Value))
                        owners.Add(neighbour.Owner.Value);
                }

                return housesPerPlayer * owners.Count;
            }
        }
        
        private PlayerState Player(IGameState state, Guid id)
        {
            // First throws when no player has this ID.
            return state.Players.First(x => x.ID == id);
        }

        private void AdjustDoubleHouses(BuildingType building, BuildingType otherBuilding, ref int influence, ref int prestige)
        {
            // Silver, gold and marble houses add 1 influence; a palace quarter adds 2 influence
            // and 2 prestige only when paired with another palace quarter.
            switch (building)
            {
                case BuildingType.SilverHouse:
                    influence += 1;
                    break;
                case BuildingType.GoldHouse:
                    influence += 1;
                    break;
                case BuildingType.MarbleHouse:
                    influence += 1;
                    break;
                case BuildingType.PalaceQuarter:
                    if(otherBuilding == BuildingType.PalaceQuarter)
                    {
                        influence += 2;
                        prestige += 2;
                    }

                    break;
                default:
                    break;
            }
        }



        public void EndOfGameTriggers(IGameState state, IGameLogicLogger logger)
        {

            foreach (var player in state.Players)
            {
                // Integer division drops leftover ducats; the count logged below is this computed
                // value.
                var convertable = player.GetAmount(ResourceType.Ducat) / DucatsToBuyOneInflunce;
                BuyInfluenceWithGold(convertable, player, null);
                logger.LogLine($"{player.Name} got {convertable} influence for converting ducats at the end of the game", LogLevel.Warning);

                // Each natural resource unit is worth 1 influence and each good 2, so 3 wood and 2
                // goods add 7.
                foreach (var resource in NaturalResources)
                {
                    player.AdjustInfluence(player.GetAmount(resource), false);
                }

                foreach (var resource in Goods)
                {
                    player.AdjustInfluence(2 * player.GetAmount(resource), false);
                }

            }

            var accountingComplete = state.City.IsFinished(PublicWorkType.Accounting);
            var taxLawComplete = state.City.IsFinished(PublicWorkType.TaxLaw);

            // The penalty is applied once per matching tile, so two unfinished Accounting tiles
            // cost 300 prestige; it is charged to the city with no player.
            foreach(var tile in state.GameTiles.All())
            {
                if(tile.PublicWorkType == PublicWorkType.Accounting && 
                    !accountingComplete)
                {
                    state.City.SetPrestige(-150,null,state);
                }
                else if(tile.PublicWorkType == PublicWorkType.TaxLaw && !taxLawComplete)
                {
                    state.City.SetPrestige(-100, null, state);
                }
            }
        }


        private void CalculateLaRotonda(PlayerState player, ITile tile, IGameState state, bool tileHasWaterMill, bool tileHasWaterWheel)
        {
            // The player's own bonus and its log line are skipped when player is null, but
            // neighbours are still processed.
            player?.AdjustInfluence(PublicWorkRules.LaRotondaInfluenceBonus(player), false);
            if(player != null)
            {
                _logger?.LogLine($"EOT|{player.Name} got {PublicWorkRules.LaRotondaInfluenceBonus(player)} influence from La Rotonda.", LogLevel.Off);

            }
            var adjacents = tile.Adjacents(state.GameTiles, true);

            foreach (var neighbour in adjacents)
            {
                // Owner is a nullable Guid, so an unowned tile matches no player and is skipped
                // below.
                var neighbouringPlayer = state.Players.FirstOrDefault(x => x.ID == neighbour.Owner);

                // Only owned tiles that carry a resource and are not wasteland, water or mountain
                // receive the gathering bonus.
                if (neighbouringPlayer == null || neighbour.ResourceType == ResourceType.None || neighbour.TileType == TileType.Wasteland || neighbour.TileType == TileType.Water || neighbour.TileType == TileType.Mountain)
                    continue;

                var increment = PublicWorkRules.LaRotondaGatheringBonus(neighbouringPlayer);
                neighbouringPlayer.IncrementAmount(neighbour.ResourceType, increment, true);

                if(neighbour.ResourceType == ResourceType.Wood)
                {
                    if (InLine(neighbour.HousingType, BuildingType.WoodHouse))
                    {
                        // The water mill bonus takes precedence over the water wheel bonus; this
                        // check uses the housing type and the next uses the building type, so both
                        // can add the extra wood.
                        var x = tileHasWaterMill ? PublicWorkRules.LaRotondaWaterMillBonus(null) : tileHasWaterWheel ? PublicWorkRules.LaRotondaWaterWheelBonus(null) : 0;
                        if (x > 0) neighbouringPlayer.IncrementAmount(neighbour.ResourceType, x, true);
                    }
                    
                    if (InLine(neighbour.BuildingType, BuildingType.WoodHouse))
                    {
                        var x = tileHasWaterMill ? PublicWorkRules.LaRotondaWaterMillBonus(null) : tileHasWaterWheel ? PublicWorkRules.LaRotondaWaterWheelBonus(null) : 0;
                        if (x > 0) neighbouringPlayer.IncrementAmount(neighbour.ResourceType, x, true);
                    }
                }
                _logger?.LogLine($"EOT|{neighbouringPlayer.Name} got {increment} {ResourceTypeHelper.GetName(neighbour.ResourceType,increment!=0, true)} from being adjacent to La Rotonda.", LogLevel.Off);
            }
        }
    }
}
