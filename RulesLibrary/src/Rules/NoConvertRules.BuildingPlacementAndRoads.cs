/*
 * Decides whether a player may place, upgrade or downgrade a building on a tile and prices each of
 * those actions; it also checks, prices and builds roads and bridges between two tiles and answers
 * whether two tiles are linked. Most validation methods follow one pattern: build a price list,
 * run ordered checks that may each replace an ActionResult, and return true only when the final
 * result is Success. Crane use lowers the Labor entry of a price list and appends a Crane entry of
 * the same size. BuildRoad and BuildBridge call their Can- check first and only then pay, extend
 * the road network, notify the rule state manager and record history. Link queries pass the
 * coordinates of pillaged tiles to the game state's connectivity test.
 */
using HexGridStandard;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;

namespace RulesLibrary.Rules {

    public partial class NoConvertRules : IRules {

        /// <summary>
        /// Returns one DowngradeInfo per entry of GetDowngradeChain(building), in chain order, so
        /// index i of the result targets chain[i]; BuildingType.None returns an empty list before
        /// the chain is fetched.
        /// </summary>
        public List<DowngradeInfo> GetDowngradeInfo(BuildingType building, PlayerState player, ITile tile, IGameState state, int cranesUsed = 0) {
            var result = new List<DowngradeInfo>();
            if( building == BuildingType.None ) {
                return result;
            }
            var chain = GetDowngradeChain(building);
            int[] baseUpgradeCosts = new int[] { 5, 15, 40 };

            for(int i = 0; i < chain.Count; i++) {
                DowngradeInfo info = new DowngradeInfo();
                // Gold is the negated sum of baseUpgradeCosts from index i, taking chain.Count - i
                // values. For a chain of 3, i=0 gives -(5+15+40) = -60, i=1 gives -55 and i=2
                // gives -40. With a chain of 4, Skip/Take stop at the array's end, so i=3 sums
                // nothing and gives 0.
                info.Price = new List<ResourcePriceInfo> {
                    new ResourcePriceInfo( ResourceType.Gold, -baseUpgradeCosts.Skip( i ).Take( chain.Count - i ).Sum(), discount: 0 ),
                    
                    new ResourcePriceInfo( ResourceType.Labor, amount: 1, discount: 0 )
                };
                info.TargetBuilding = chain[ i ];
                info.SourceBuilding = building;
                // cranesUsed goes to CanAfford, but unlike GetUpgradeInfo the price list itself is
                // not crane-adjusted.
                info.CanAfford = player.CanAfford( info.Price, cranesUsed );
                result.Add( info );
            }
            return result;

        }

        /// <summary>
        /// Shortages are computed on the unadjusted price, with cranesUsed passed to GetShortages,
        /// before AdjustPriceForCranes runs. AdjustPriceForCranes edits and returns the same list,
        /// so Price ends up crane-adjusted. CanAfford is true exactly when there are no shortages.
        /// </summary>
        private UpgradeInfo GetUpgradeInfo(BuildingType building, PlayerState player, ITile tile, IGameState state, int cranesUsed = 0) {
            UpgradeInfo info = new UpgradeInfo();
            info.Price = GetPrice( building, player, tile, state );
            info.PriceDifference = player.GetShortages( info.Price, cranesUsed );
            info.Price = AdjustPriceForCranes( info.Price, cranesUsed, player, tile, state );
            info.Name = building.GetName( false );
            info.CanAfford = info.PriceDifference.Count == 0;
            info.BuildingType = building;
            return info;
        }

        /// <summary>
        /// Tries each level-one building type except None with the largest crane count allowed for
        /// it. canPlaceSomething is set once any type passes. The returned price is the one
        /// produced by AllowedToPlaceBuilding, so it is crane-adjusted only for types that passed
        /// affordability with cranes.
        /// </summary>
        public List<(BuildingType, bool, List<ResourcePriceInfo>)> CanPlaceBuildings(ITile tile, HexDirections? riverSite, BuildingSlot? slot, PlayerState player, IGameState state, out bool canPlaceSomething) {

            canPlaceSomething = false;
            List<(BuildingType type, bool canPlace, List<ResourcePriceInfo> minPrice)> result = new List<(BuildingType, bool, List<ResourcePriceInfo>)>();
            foreach( BuildingType type in Buildings( BuildingLevel.One ) ) {
                if( type == BuildingType.None ) {
                    continue;
                }
                bool canPlace = AllowedToPlaceBuilding( type, tile, player, state, riverSite, slot, MaxAllowedCranes( type, tile, player, state ), out ActionResult action, out var price );
                if( canPlace && !canPlaceSomething ) {
                    canPlaceSomething = true;
                }
                // Types rejected only for the kind of site (main versus river) are left out
                // entirely. The list therefore holds just the types that fit the chosen site, each
                // flagged with whether it can be placed now.
                if( action.Warning != ActionWarning.MainSiteBuildingError && action.Warning != ActionWarning.RiverBuildingError ) {
                    result.Add( (type, canPlace, price) );

                }
            }
            return result;
        }

        /// <summary>
        /// When cranesUsed &gt; 0, only the first Labor entry is replaced, keeping its discount;
        /// then a Crane entry is appended. Example: Labor 3 with 2 cranes becomes Labor 1 plus
        /// Crane 2. The list passed in is edited and returned. With zero or negative cranes it
        /// comes back unchanged. If there is no Labor entry, only the Crane entry is added.
        /// </summary>
        public List<ResourcePriceInfo> AdjustPriceForCranes(List<ResourcePriceInfo> price, int cranesUsed, PlayerState player, ITile tile, IGameState state) {
            if( cranesUsed > 0 ) {
                for( int i = 0; i < price.Count; i++ ) {
                    if( price[ i ].resource == ResourceType.Labor ) {
                        price[ i ] = new ResourcePriceInfo( price[ i ].resource, price[ i ].amount - cranesUsed, price[ i ].discount );
                        break;
                    }
                }
                price.Add( new ResourcePriceInfo( ResourceType.Crane, cranesUsed, 0 ) );
            }
            return price;

        }

        /// <summary>
        /// The crane limit comes from the building's unadjusted price via MaxCranesFromPrice.
        /// </summary>
        public int MaxAllowedCranes(BuildingType building, ITile tile, PlayerState player, IGameState state) {

            var price = GetPrice( building, player, tile, state );
            return MaxCranesFromPrice( price, player );
        }

        /// <summary>
        /// Same limit as the building overload, but the price comes from the public work's own
        /// GetPrice.
        /// </summary>
        public int MaxAllowedCranes(PublicWork publicWork, ITile tile, PlayerState player, IGameState state) {

            var price = publicWork.GetPrice( this, player, tile, state );
            return MaxCranesFromPrice( price, player );
        }

        private int MaxCranesFromPrice(List<ResourcePriceInfo> price, PlayerState player) {
            // One less than the first Labor amount, so at least one Labor stays unpaid by cranes.
            // A price with no Labor entry yields null from FirstOrDefault and falls back to 0.
            int max = ( price.FirstOrDefault( x => x.resource == ResourceType.Labor )?.amount - 1 ) ?? 0;
            // Without a player the Labor-based limit is returned uncapped. Otherwise it is capped
            // by the player's cranes: Labor 3 and 1 crane gives min(2, 1) = 1.
            if( player == null ) {
                return max;
            } else {
                return Math.Min(max, player.GetAmount(ResourceType.Crane));
            }
        }

        /// <summary>
        /// Together with AllowedToPlaceInMainSites, this means Mill, Bridge and Port fit both site
        /// kinds. The seven types from CattleRanch to Aerodrome fit river sites only, and every
        /// other type fits main sites only.
        /// </summary>
        private bool AllowedToPlaceInRiverSites(BuildingType type) {
            switch( type ) {
                case BuildingType.Mill:
                case BuildingType.Bridge:
                case BuildingType.Port:
                case BuildingType.CattleRanch:
                case BuildingType.PlantationRanch:
                case BuildingType.GrainMixer:
                case BuildingType.Foundry:
                case BuildingType.Factory:
                case BuildingType.TechAcademy:
                case BuildingType.Aerodrome:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false for exactly the seven river-only types listed in
        /// AllowedToPlaceInRiverSites.
        /// </summary>
        private bool AllowedToPlaceInMainSites(BuildingType type) {
            switch( type ) {
                case BuildingType.CattleRanch:
                case BuildingType.PlantationRanch:
                case BuildingType.GrainMixer:
                case BuildingType.Foundry:
                case BuildingType.Factory:
                case BuildingType.TechAcademy:
                case BuildingType.Aerodrome:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Checks run in stages, and later stages overwrite the action. Stage one covers ownership,
        /// then affordability. Stage two covers the site kind and slot. Stage three adds the mine
        /// rules. The final action therefore reflects the last failing check, e.g. an ownership
        /// warning is replaced by RiverBuildingError. Success survives only if no later stage
        /// fires.
        /// </summary>
        public bool AllowedToPlaceBuilding(BuildingType type, ITile targetTile, PlayerState currentPlayer, IGameState state, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed, out ActionResult action, out List<ResourcePriceInfo> price) {
            price = GetPrice( type, currentPlayer, targetTile, state );
            // A tile with no owner counts as owned by someone else.
            if( targetTile.Owner == null || targetTile.Owner.Value != currentPlayer.ID ) {
                action = new ActionResult( PhaseActionResult.Warning, ActionWarning.OwnerConflict );
            } else if( !currentPlayer.CanAfford( price, cranesUsed ) ) {
                action = new ActionResult( PhaseActionResult.Cancel, ActionWarning.NoResources );
            } else {
                action = new ActionResult( PhaseActionResult.Success, ActionWarning.NoWarning );
                // Performs the same in-place crane adjustment as AdjustPriceForCranes, only on the
                // affordable branch. The adjusted price stays in the out list even if a later site
                // check turns the action into a warning.
                if( cranesUsed > 0 ) {
                    for( int i = 0; i < price.Count; i++ ) {
                        if( price[ i ].resource == ResourceType.Labor ) {
                            price[ i ] = new ResourcePriceInfo( price[ i ].resource, price[ i ].amount - cranesUsed, price[ i ].discount );
                            break;
                        }
                    }
                    price.Add( new ResourcePriceInfo( ResourceType.Crane, cranesUsed, 0 ) );
                }
            }
            if( riverSite != null ) {
                // A null from RiverSiteBuilding for that direction yields InvalidRiverSite. A
                // non-null value lets only river-capable types pass.
                if( targetTile.RiverSiteBuilding( riverSite.Value ) != null ) {
                    if( !AllowedToPlaceInRiverSites( type ) ) {
                        action = new ActionResult( PhaseActionResult.Warning, ActionWarning.RiverBuildingError );
                    }
                } else {
                    action = new ActionResult( PhaseActionResult.Warning, ActionWarning.InvalidRiverSite );
                }
            } else if( !AllowedToPlaceInMainSites( type ) ) {
                action = new ActionResult( PhaseActionResult.Warning, ActionWarning.MainSiteBuildingError );
            } else {
                if( slot == null ) {
                    throw new ArgumentException( "Both parameters slot and riverSite can't be null at the same time" );
                }
                // A Building slot is compared with the tile's BuildingType and a House slot with
                // its HousingType. A different type over an existing one is not rejected here.
                bool isBuildingSlot = slot.Value == BuildingSlot.Building;
                var existingBuilding = isBuildingSlot ? targetTile.BuildingType : targetTile.HousingType;

                // In the Building slot, any public work blocks placement, as does building the
                // same type that already occupies the slot.
                if( ( isBuildingSlot && targetTile.PublicWorkType != PublicWorkType.None ) || type == existingBuilding ) {
                    action = new ActionResult( PhaseActionResult.Warning, ActionWarning.BuildOverExistingBuilding );
                }

            }
            if( action == null || ( action.Warning != ActionWarning.MainSiteBuildingError && action.Warning != ActionWarning.RiverBuildingError ) ) {
                // Mine rules are skipped for types already rejected for the site kind. When a mine
                // fails both rules, MiningResourceConflict wins because it is assigned last.
                if( type == BuildingType.Mine ) {
                    if( targetTile.TileType != TileType.Mountain ) {
                        action = new ActionResult( PhaseActionResult.Warning, ActionWarning.MinePlacement );
                    }
                    if( !MineableResources().Contains( targetTile.ResourceType ) ) {
                        action = new ActionResult( PhaseActionResult.Warning, ActionWarning.MiningResourceConflict );
                    }
                }
            }
            // Written at LogLevel.Off. The null-conditional call makes logging optional.
            _logger?.LogLine( $"{currentPlayer.Name} inquiring to place {type.GetName()} on {targetTile}, outcome: {action.Warning} ", LogLevel.Off );
            return action.Result == PhaseActionResult.Success;
        }

        public bool CreateRiverSite(ITile targetTile, HexDirections riverSite, ITile neighbour) {
            // Only a Mountain target is refused. The direction and the neighbour tile are not
            // consulted.
            if( targetTile.TileType == TileType.Mountain ) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Steps run in order: null tile, then resolving the existing building from the river site
        /// or the slot, then ownership and empty-slot checks, then the chain and affordability
        /// check. The last step runs only while no warning is set. A null type skips it and returns
        /// Success with an empty price when the slot holds an owned building.
        /// </summary>
        public bool AllowedToDowngradeBuilding(BuildingType? type, ITile targetTile, BuildingSlot? slot, PlayerState currentPlayer, 
            IGameState state, HexDirections? riverSite, int cranesUsed, out ActionResult action, out List<ResourcePriceInfo> price) {

            action = null;
            price = new List<ResourcePriceInfo>();
            if( targetTile == null ) {
                action = new ActionResult( PhaseActionResult.Warning, ActionWarning.TileNull );
            }
            BuildingType existingBuilding = BuildingType.None;
            if( action == null ) {
                if( riverSite != null ) {
                    var building = targetTile.RiverSiteBuilding( riverSite.Value );
                    if( building != null ) {
                        existingBuilding = building.Value;
                    } else {
                        action = new ActionResult( PhaseActionResult.Warning, ActionWarning.InvalidRiverSite );
                    }
                } else if( slot != null ) {
                    // BuildingSlot.House reads HousingType; any other slot reads BuildingType.
                    existingBuilding = slot == BuildingSlot.House ? targetTile.HousingType : targetTile.BuildingType;
                } else {
                    throw new ArgumentException( "AllowedToDowngradeBuilding: Both riverSite and slot parameters can't be empty" );
                }
                if( targetTile.Owner == null || targetTile.Owner != currentPlayer.ID ) {
                    action = new ActionResult( PhaseActionResult.Warning, ActionWarning.OwnerConflict );
                } else if( existingBuilding == BuildingType.None ) {
                    action = new ActionResult( PhaseActionResult.Warning, ActionWarning.NoBuilding );
                }
            }
            if( action == null && type != null ) {
                // The requested target must be one of the DowngradeInfo entries for the existing
                // building; otherwise the result is WrongChain. The entry's price and CanAfford,
                // computed with cranesUsed, decide the rest.
                var downgradePrice = GetDowngradeInfo( existingBuilding, currentPlayer, targetTile, state, cranesUsed ).FirstOrDefault( x => x.TargetBuilding == type );
                if( downgradePrice != null ) {
                    price = downgradePrice.Price;
                }
                if( downgradePrice == null ) {
                    action = new ActionResult( PhaseActionResult.Warning, ActionWarning.WrongChain );
                } else if( !downgradePrice.CanAfford ) {
                    action = new ActionResult( PhaseActionResult.Cancel, ActionWarning.NoResources );
                }
            }
            if( action == null ) {
                action = new ActionResult( PhaseActionResult.Success, ActionWarning.NoWarning );
            }
            _logger?.LogLine( $"{currentPlayer.Name} tried downgrading to {type} on {targetTile}, with warning: {action.Warning} ", LogLevel.Off );

            return action.Result == PhaseActionResult.Success;
        }

        /// <summary>
        /// Resolves the existing building exactly as AllowedToDowngradeBuilding does. With a
        /// non-null type, it then requires that type among GetUpgrades of the existing building and
        /// that the player can afford it.
        /// </summary>
        public bool AllowedToUpgradeBuilding(BuildingType? type, ITile targetTile, BuildingSlot? slot, PlayerState currentPlayer, 
            IGameState state, HexDirections? riverSite, int cranesUsed, out ActionResult action, out List<ResourcePriceInfo> price) {

            action = null;
            price = new List<ResourcePriceInfo>();
            if( targetTile == null ) {
                action = new ActionResult( PhaseActionResult.Warning, ActionWarning.TileNull );
            }
            BuildingType existingBuilding = BuildingType.None;
            if( action == null ) {
                if( riverSite != null ) {
                    var building = targetTile.RiverSiteBuilding( riverSite.Value );
                    if( building != null ) {
                        existingBuilding = building.Value;
                    } else {
                        action = new ActionResult( PhaseActionResult.Warning, ActionWarning.InvalidRiverSite );
                    }
                } else if( slot != null ) {
                    existingBuilding = slot == BuildingSlot.House ? targetTile.HousingType : targetTile.BuildingType;
                } else {
                    throw new ArgumentException( "AllowedToUpgradeBuilding: Both riverSite and slot parameters can't be empty" );
                }
                if( targetTile.Owner == null || targetTile.Owner != currentPlayer.ID ) {
                    action = new ActionResult( PhaseActionResult.Warning, ActionWarning.OwnerConflict );
                } else if( existingBuilding == BuildingType.None ) {
                    action = new ActionResult( PhaseActionResult.Warning, ActionWarning.NoBuilding );
                }
            }
            if( action == null && type != null ) {
                // The price comes from GetUpgradeInfo, so it is already crane-adjusted. It is
                // assigned to the out parameter before the chain check, so a WrongChain result
                // still returns that price.
                UpgradeInfo upgradePrice = GetUpgradeInfo( type.Value, currentPlayer, targetTile, state, cranesUsed );
                price = upgradePrice.Price;
                if( GetUpgrades(existingBuilding, currentPlayer, targetTile, state).All(x => x.BuildingType != type )) {
                    action = new ActionResult( PhaseActionResult.Warning, ActionWarning.WrongChain );
                } else if( !upgradePrice.CanAfford ) {
                    action = new ActionResult( PhaseActionResult.Cancel, ActionWarning.NoResources );
                }
            }
            if( action == null ) {
                action = new ActionResult( PhaseActionResult.Success, ActionWarning.NoWarning );
            }
            _logger?.LogLine( $"{currentPlayer.Name} tried upgrading to {type} on {targetTile}, with warning: {action.Warning} ", LogLevel.Off );

            return action.Result == PhaseActionResult.Success;
        }

        /// <summary>
        /// Checks in order: affordability with no cranes, a River tile at either end, neither tile
        /// owned by the player, then an existing connection. The first failing check sets the
        /// result.
        /// </summary>
        public bool CanBuildRoad(ITile tile1, ITile tile2, PlayerState player, IGameState state, out List<ResourcePriceInfo> price, out ActionResult result) {
            price = GetRoadPrice( tile1, tile2, player, state );
            if( !player.CanAfford( price, 0 ) ) {
                result = new ActionResult( PhaseActionResult.Warning, ActionWarning.NoResources );
            } else if( tile1.TileType == TileType.River || tile2.TileType == TileType.River ) {
                result = new ActionResult( PhaseActionResult.Warning, ActionWarning.RiverBuildingError );
            } else if( tile2.Owner != player.ID && tile1.Owner != player.ID ) {
                result = new ActionResult( PhaseActionResult.Warning, ActionWarning.OwnerConflict );
            } else if( state.RoadConnections.ContainsKey( tile1.coordinate ) && state.RoadConnections[ tile1.coordinate ].Contains( tile2.coordinate ) ) {
                result = new ActionResult( PhaseActionResult.Warning, ActionWarning.BuildOverExistingBuilding );
            } else {
                result = new ActionResult( PhaseActionResult.Success, ActionWarning.NoWarning );
            }
            return result.Result == PhaseActionResult.Success;
        }

        /// <summary>
        /// Only Hex and Mountain tiles are counted; any other tile type adds to neither count.
        /// </summary>
        public List<ResourcePriceInfo> GetRoadPrice(ITile tile1, ITile tile2, PlayerState player, IGameState state) {
            int hexes = 0;
            int mountains = 0;
            switch( tile1.TileType ) {
                case TileType.Mountain:
                    mountains++;
                    break;
                case TileType.Hex:
                    hexes++;
                    break;
            }
            switch( tile2.TileType ) {
                case TileType.Mountain:
                    mountains++;
                    break;
                case TileType.Hex:
                    hexes++;
                    break;
            }
            // Owning any RoadCamp makes the road's gold cost 0. Each RoadCamp owned by other
            // players lowers the gold cost by one.
            int ownRoadCamps = player.Buildings.Count( BuildingType.RoadCamp );
            int rivalRoadCamps = state.Players.Where( x => x.ID != player.ID ).Sum( x => x.Buildings.Count( BuildingType.RoadCamp ) );


            // Neighbours of both tiles are searched. Any TrainStation among them gives a flat
            // discount of 1 no matter how many there are, and the loop stops at the first one.
            List<ITile> neighbours = tile1.Neighbours( state.GameTiles ).Concat( tile2.Neighbours( state.GameTiles ) ).ToList();
            int trainStation = 0;
            foreach( var item in neighbours ) {
                if( HasBuilding( item, BuildingType.TrainStation ) ) {
                    trainStation = 1;
                    break;
                }
            }
            // Example: a Hex and a Mountain, no own RoadCamp, one rival RoadCamp and a nearby
            // TrainStation give max(0, 1 + 1 + 3 - 1 - 1) = 3 gold. Labor is 1 + mountains = 2.
            // The gold cost never goes below 0.
            int golds = ownRoadCamps > 0 ? 0 : Math.Max( 0, 1 + hexes + mountains * 3 - rivalRoadCamps - trainStation );

            return new List<ResourcePriceInfo> {
                new ResourcePriceInfo( ResourceType.Gold, golds, discount: 0 ),
                new ResourcePriceInfo( ResourceType.Labor, 1 + mountains, discount: 0 )
            };
        }

        public bool BuildRoad(ITile tile1, ITile tile2, PlayerState player, IGameState state, out List<ResourcePriceInfo> price, out ActionResult result) {
            // Effects happen only after the check succeeds. The price paid is the one the check
            // computed, with no crane adjustment.
            bool success = CanBuildRoad( tile1, tile2, player, state, out price, out result );
            if( success ) {
                player.Pay( price );
                // The road is added to the network, counted for the player through AddRoad, and
                // logged in history with the local time.
                state.AddToRoadNetwork( tile1.coordinate, tile2.coordinate );
                state.RuleStateManager.AddRoad( player );
                state.History.Add( new HistoryItem( player.ID, (player.Name + " built road between " + tile1.Name + " and " + tile2.Name + "."), DateTime.Now ) );
            }
            return success;
        }

        /// <summary>
        /// Note that building bridges costs 1 development action, which is not handled by this method
        /// </summary>
        public List<ResourcePriceInfo> GetBridgePrice(ITile tile1, ITile tile2, PlayerState player, IGameState state) {
            // A fixed cost that ignores both tiles, the player and the state.
            return new List<ResourcePriceInfo> {
                new ResourcePriceInfo( ResourceType.Labor, 1, discount: 0 ),
                new ResourcePriceInfo( ResourceType.Tools, 1, discount: 0),
                new ResourcePriceInfo( ResourceType.Cloth, 1, discount: 0)
            };
        }

        /// <summary>
        /// Note that building bridges costs 1 development action, which is not handled by this method
        /// </summary>
        /// <param name="sortedTiles">First param is the river tile</param>
        public bool CanBuildBridge(ITile tile1, ITile tile2, PlayerState player, IGameState state, out (ITile river, ITile other) sortedTiles, out ActionResult result) {
            // sortedTiles keeps the input order unless tile2 is the river. result starts as
            // Success, but the return value is possible. A pair with no River tile, or whose other
            // tile is a Mountain, returns false while result still reads Success, so callers must
            // use the return value.
            sortedTiles = (tile1, tile2);
            result = new ActionResult( PhaseActionResult.Success, ActionWarning.NoWarning );
            bool possible = false;
            if( !player.CanAfford( GetBridgePrice( tile1, tile2, player, state ), 0) ) {
                result = new ActionResult( PhaseActionResult.Warning, ActionWarning.NoResources );
            } else if( state.RoadConnections.ContainsKey( tile1.coordinate ) && state.RoadConnections[ tile1.coordinate ].Contains( tile2.coordinate ) ) {
                result = new ActionResult( PhaseActionResult.Warning, ActionWarning.BuildOverExistingBuilding );
            } else {
                // When tile1 is the river, tile2 must be owned by the player and be neither River
                // nor Mountain. When only tile2 is the river, tile1 must be owned and not a
                // Mountain, and the pair is swapped so that the river comes first.
                if( tile1.TileType == TileType.River ) {
                    if( tile2.Owner == null || tile2.Owner.Value != player.ID ) {
                        result = new ActionResult( PhaseActionResult.Warning, ActionWarning.OwnerConflict );
                    } else if( tile2.TileType != TileType.River && tile2.TileType != TileType.Mountain) {
                        possible = true;
                    }
                } else if( tile2.TileType == TileType.River ) {
                    if( tile1.Owner == null || tile1.Owner.Value != player.ID ) {
                        result = new ActionResult( PhaseActionResult.Warning, ActionWarning.OwnerConflict );
                    } else if( tile1.TileType != TileType.Mountain ) {
                        possible = true;
                        sortedTiles = (tile2, tile1);
                    }
                }
            }
            return possible;
        }

        public bool BuildBridge(ITile tile1, ITile tile2, PlayerState player, IGameState state, out (ITile river, ITile other) sortedTiles, out ActionResult result) {
            bool success = CanBuildBridge( tile1, tile2, player, state, out sortedTiles, out result );
            if( success ) {
                // The bridge price is recomputed here rather than reused from the check. The
                // network link uses the original tile order, not sortedTiles.
                player.Pay( GetBridgePrice( tile1, tile2, player, state ) );
                state.AddToRoadNetwork( tile1.coordinate, tile2.coordinate );
                state.RuleStateManager.AddRoad( player );
                state.History.Add( new HistoryItem( player.ID, (player.Name + " built bridge between " + tile1.Name + " and " + tile2.Name + "."), DateTime.Now ) );
            }
            return success;
        }

        /// <summary>
        /// False at point where tile1 and tile2 are adjacent but not connected by road, unless at least one is water
        /// player Output is not really used at the moment
        /// </summary>
        public bool AreLinked(ITile tile1, ITile tile2, PlayerState player, IGameState state) {
            // True when the state finds a road connection with pillaged coordinates passed in, or
            // when ArePhysicallyAdjacent holds for the two tiles. Road connection is tested first.
            return state.AreConnected( tile1.coordinate, tile2.coordinate, GetPillaged( state ) ) || ArePhysicallyAdjacent( tile1, tile2, state );
        }

        /// <summary>
        /// Rebuilt on every call by scanning all game tiles, so the set always reflects the current
        /// Pillaged flags.
        /// </summary>
        private HashSet<Vector3> GetPillaged(IGameState state) {
            HashSet<Vector3> pillaged = new HashSet<Vector3>();
            foreach( var item in state.GameTiles.All() ) {
                if( item.Pillaged ) {
                    pillaged.Add( item.coordinate );
                }
            }
            return pillaged;
        }

        /// <summary>
        /// Note that we're looking for both physical adjacency and road connectivity between the tiles,
        /// meaning that AreLinked(x,y) == true * AreConnected(x,y) == true. This is so that territory is projected over
        /// roads only.
        /// </summary>
        public bool AreConnected(ITile tile1, ITile tile2, PlayerState player, IGameState state) {
            // Requires both a road connection, with pillaged coordinates passed in, and physical
            // adjacency. Adjacency is evaluated only when the road connection holds.
            bool connected = state.AreConnected( tile1.coordinate, tile2.coordinate, GetPillaged( state ) );
            bool isLink = false;
            if( connected ) {
                isLink = ArePhysicallyAdjacent( tile1, tile2, state );
            }
            return connected && isLink;

        }
    }
}
