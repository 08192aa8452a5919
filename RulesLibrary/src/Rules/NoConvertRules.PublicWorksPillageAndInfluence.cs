/*
 * Supplies part of the NoConvertRules rule set: the starting table of public works, the attack and
 * defence tallies used when pillaging, the checks for where pillage and public-work foundations
 * are allowed, and trades between influence and ducats. Attack and defence tallies both scan the
 * target tile and its radius-1 neighbours. They sum per-building points from GetAttackPoints or
 * GetDefensePoints into a PillageValues passed by ref through private helpers. Several helpers
 * treat a tile's building slot, housing slot and river sites as one pool of buildings. Influence
 * trades change PlayerState directly, log the trade, then report the influence and ducat changes
 * to an optional network callback.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using HexGridStandard;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations.Builders;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using TransportTypes.GameTypes;

namespace RulesLibrary.Rules
{
    public partial class NoConvertRules  : IRules
    {
        /// <summary>
        /// Builds a new dictionary on every call, so each caller gets fresh PublicWork objects
        /// rather than shared ones. Each entry combines a chief component, a masons component and,
        /// for some works, a peons component, all made with WorkComponentBuilder. Dictionary.Add
        /// throws on a repeated key, so the keys cast from BankSellsSculptureAt and
        /// BankSellsJewelleryAt must differ from each other and from every named PublicWorkType
        /// added here.
        /// </summary>
        public Dictionary<PublicWorkType, PublicWork> ResetPublicWorks() {
            Dictionary<PublicWorkType, PublicWork> works = new Dictionary<PublicWorkType, PublicWork>();

            // Kronborg
            WorkComponent chiefAssembliperKronborg = new WorkComponentBuilder(1).AddCosts(6, 2).AddFarmed(0, 3).AddMined(2, 0, 2).AddGoods(0, 0, 1, 0, 0).Build();
            WorkComponent masonsKronborg = new WorkComponentBuilder(4).AddCosts(2, 1).AddMined(0, 0, 3).AddGoods(0, 1, 0, 0, 0).AddGoods(0,0,0,1,0).Build();
            WorkComponent peonsKronborg = new WorkComponentBuilder(1).AddCosts(1, 0).AddFarmed(0, 1).AddMined(0, 0, 1).Build();
            works.Add(PublicWorkType.Kronborg, new PublicWork(PublicWorkType.Kronborg, 2, 2, 4, 0, 8, chiefAssembliperKronborg, masonsKronborg, peonsKronborg));

            // Harlem Lighthouse
            WorkComponent chiefAssembliperHarlemLighthouse = new WorkComponentBuilder(1).AddCosts(4, 2).AddFarmed(0, 2).AddMined(0, 0, 2).Build();
            WorkComponent masonsHarlemLighthouse = new WorkComponentBuilder(4).AddCosts(2, 1).AddFarmed(0, 1).AddMined(0, 0, 4).AddGoods(0, 1, 0, 0, 0).AddGoods(0, 0, 1, 0, 0).Build();
            WorkComponent peonsHarlemLighthouse = new WorkComponentBuilder(1).AddCosts(4, 0).AddMined(0, 0, 1).Build();
            works.Add(PublicWorkType.HarlemLighthouse, new PublicWork(PublicWorkType.HarlemLighthouse, 2, 5, 0, 0, 4, chiefAssembliperHarlemLighthouse, masonsHarlemLighthouse, peonsHarlemLighthouse));

            // Ningpo Hospital
            WorkComponent chiefAssembliperNingpoHospital = new WorkComponentBuilder(1).AddCosts(4, 3).AddFarmed(0, 2).AddMined(0, 0, 4).AddGoods(0, 0, 0, 0, 1).Build();
            WorkComponent masonsNingpoHospital = new WorkComponentBuilder(3).AddCosts(0, 1).AddFarmed(0, 1).AddMined(0, 0, 1).AddGoods(1, 0, 0, 0, 0).Build();
            // The peons component calls no Add methods, so the only value set on it here is the
            // builder's constructor argument of 1.
            WorkComponent peonsNingpoHospital = new WorkComponentBuilder(1).Build();
            works.Add(PublicWorkType.NingpoHospital, new PublicWork(PublicWorkType.NingpoHospital, 1, 2, 2, 0, 2, chiefAssembliperNingpoHospital, masonsNingpoHospital, peonsNingpoHospital));

            // Opera House
            WorkComponent chiefAssembliperOperaHouse = new WorkComponentBuilder(1).AddCosts(4, 4).AddFarmed(0, 4).AddMined(0, 0, 4).Build();
            WorkComponent masonsOperaHouse = new WorkComponentBuilder(4).AddCosts(4, 2).AddMined(0, 0, 2).AddFarmed(0, 4).AddGoods(0, 1, 0, 0, 0).Build();
            WorkComponent peonsOperaHouse = new WorkComponentBuilder(1).AddCosts(4, 0).AddMined(0, 0, 1).Build();
            works.Add(PublicWorkType.OperaHouse, new PublicWork(PublicWorkType.OperaHouse, 1, 2, 3, 2, 4, chiefAssembliperOperaHouse, masonsOperaHouse, peonsOperaHouse));

            // Saint Lazarus
            WorkComponent chiefAssembliperSaintLazarus = new WorkComponentBuilder(1).AddCosts(4, 2).AddFarmed(0, 2).AddGoods(2,0,0,0,2).AddMined(0, 0, 4).Build();
            WorkComponent masonsSaintLazarus = new WorkComponentBuilder(4).AddCosts(4, 2).AddMined(0, 0, 2).AddGoods(0, 1, 0, 0, 0).Build();
            // Saint Lazarus and every work added after it pass null for the peons component, so
            // code reading a PublicWork must allow that third component to be missing.
            works.Add(PublicWorkType.SaintLazarus, new PublicWork(PublicWorkType.SaintLazarus, 3, 2, 6, 0, 6, chiefAssembliperSaintLazarus, masonsSaintLazarus, null));

            // Palais Royale
            WorkComponent chiefAssembliperPalaisRoyale = new WorkComponentBuilder(1).AddCosts(8, 4).AddGoods(0, 0, 2, 0, 0).Build();
            WorkComponent masonsPalaisRoyale = new WorkComponentBuilder(3).AddCosts(4, 2).AddFarmed(0, 2).AddGoods(0, 1, 1, 0, 0).Build();
            works.Add(PublicWorkType.PalaisRoyale, new PublicWork(PublicWorkType.PalaisRoyale, 1, 1, 0, 0, 0, chiefAssembliperPalaisRoyale, masonsPalaisRoyale, null));

            // Castello
            WorkComponent chiefAssembliperCastello = new WorkComponentBuilder(1).AddCosts(4, 3).AddMined(0, 1, 0).AddGoods(0, 0, 1, 0, 0).Build();
            WorkComponent masonsCastello = new WorkComponentBuilder(4).AddCosts(2, 1).AddFarmed(0, 2).AddGoods(0, 1, 1, 0, 0).Build();
            works.Add(PublicWorkType.Castello, new PublicWork(PublicWorkType.Castello, 1, 1, 10, 2, 4, chiefAssembliperCastello, masonsCastello, null));

            // Louvre
            WorkComponent chiefAssembliperLouvre = new WorkComponentBuilder(1).AddCosts(6, 5).AddGoods(0, 0, 2, 0, 0).Build();
            WorkComponent masonsLouvre = new WorkComponentBuilder(6).AddCosts(4, 3).AddFarmed(0, 2).AddMined(0, 1, 0).AddGoods(0, 1, 1, 0, 1).Build();
            works.Add(PublicWorkType.Louvre, new PublicWork(PublicWorkType.Louvre, 1, 1, 15, 4, 8, chiefAssembliperLouvre, masonsLouvre, null));

            // Temple Arch
            WorkComponent chiefAssembliperTempleArch = new WorkComponentBuilder(1).AddCosts(4, 3).AddMined(0, 0, 4).Build();
            WorkComponent masonsTempleArch = new WorkComponentBuilder(3).AddCosts(2, 2).AddFarmed(0, 3).AddGoods(0, 0, 0, 0, 1).Build();
            works.Add(PublicWorkType.TempleArch, new PublicWork(PublicWorkType.TempleArch, 1, 1, 0, 2, 4, chiefAssembliperTempleArch, masonsTempleArch, null));

            // Cathedral: its stage count starts at the default and follows the population until
            // it is started (UpdateCathedralStages).
            WorkComponent chiefAssembliperCathedral = new WorkComponentBuilder(1).AddCosts(4, 3).AddMined(0, 0, 4).Build();
            WorkComponent masonsCathedral = new WorkComponentBuilder(CathedralDefaultStages).AddCosts(2, 2).AddFarmed(0, 3).Build();
            works.Add(PublicWorkType.Cathedral, new PublicWork(PublicWorkType.Cathedral, 1, 1, 0, 2, 4, chiefAssembliperCathedral, masonsCathedral, null));

            // StGrand Bank
            WorkComponent chiefAssembliperStGrandBank = new WorkComponentBuilder(1).AddCosts(4, 4).AddMined(1, 0, 3).AddGoods(0, 2, 0, 0, 1).Build();
            WorkComponent masonsStGrandBank = new WorkComponentBuilder(4).AddCosts(4, 2).AddMined(0, 0, 2).AddGoods(0, 0, 0, 0, 1).Build();
            WorkComponent peonsStGrandBank = new WorkComponentBuilder(1).AddCosts(1, 0).AddFarmed(0, 1).AddMined(0, 0, 1).Build();
            works.Add(PublicWorkType.StGrandBank, new PublicWork(PublicWorkType.StGrandBank, 0, 2, 4, 1, 4, chiefAssembliperStGrandBank, masonsStGrandBank, peonsStGrandBank));

            // Plantation, no actual foundation
            WorkComponent chiefAssembliperPlantationNoFoundation = new WorkComponentBuilder(1).AddCosts(0, 4).AddFarmed(0, 3).AddMined(0, 0, 2).Build();
            WorkComponent masonsPlantationNoFoundation = new WorkComponentBuilder(2).AddCosts(2, 2).AddMined(0, 0, 2).AddGoods(0, 1, 0, 0, 0).Build();
            // The key is BankSellsSculptureAt cast to PublicWorkType, not a named member;
            // CanBuildFoundationHere compares against the same cast to apply its adjacent-mountain
            // rule.
            works.Add((PublicWorkType)BankSellsSculptureAt, new PublicWork((PublicWorkType)BankSellsSculptureAt, 0, 0, 0, 0, 0, chiefAssembliperPlantationNoFoundation, masonsPlantationNoFoundation, null));

            // JewelShop, no actual foundation
            WorkComponent chiefAssembliperJewelShopNoFoundation = new WorkComponentBuilder(1).AddCosts(0, 2).AddMined(0, 0, 2).AddGoods(0, 1, 0, 0, 0).Build();
            WorkComponent masonsJewelShopNoFoundation = new WorkComponentBuilder(0).Build();
            // The key is BankSellsJewelleryAt cast to PublicWorkType; CanBuildFoundationHere
            // treats this same key as the aqueduct and applies its chain-placement rules. Its
            // masons builder is given 0.
            works.Add((PublicWorkType)BankSellsJewelleryAt, new PublicWork((PublicWorkType)BankSellsJewelleryAt, 0, 0, 0, 0, 0, chiefAssembliperJewelShopNoFoundation, masonsJewelShopNoFoundation, null));

            return works;
        }

        /// <summary>
        /// Steps one hex from the target in the given direction with CubeCoordinate.Neighbour. It
        /// returns that tile only if the tile exists in state.GameTiles and belongs to player.
        /// Off-map positions and tiles with any other owner, including unowned tiles, give null.
        /// </summary>
        public ITile GetAttackInformation(ITile targetTile, PlayerState player, HexDirections direction, IGameState state) {
            CubeCoordinate cc = CubeCoordinate.Neighbour(targetTile.coordinate, direction);
            if (state.GameTiles.ContainsKey(cc.Position)) {
                ITile attackingTile = state.GameTiles[cc.Position];
                if(attackingTile.Owner != player.ID) return null;
                return attackingTile;
            }
            return null;
        }

        /// <summary>
        /// Adds the building's attack points to Total and to the matching category field.
        /// GetAttackPoints scores only Barracks (1), Stable (2) and Arsenal (4); any other type
        /// gives 0 and leaves result unchanged.
        /// </summary>
        private void AdjustAttackPoints(ref PillageValues result, BuildingType building) {
            int points = GetAttackPoints(building);
            if (points != 0) {
                result.Total += points;
                if (building == BuildingType.Barracks) result.Barracks += points;
                else if (building == BuildingType.Stable) result.Stables += points;
                else if (building == BuildingType.Arsenal) result.Arsenal += points;
                else if (building == BuildingType.Castle) result.Castle += points;
                else if (building == BuildingType.Fort) result.Forts += points;
            }
        }

        /// <summary>
        /// Returns an empty PillageValues when the target is unowned or already the attacker's.
        /// Otherwise it sums attack points from the housing and building slots of every
        /// attacker-owned tile in range; river sites are not counted. Example: one owned neighbour
        /// with a Stable and another with Barracks give Total 3, Stables 2 and Barracks 1.
        /// </summary>
        public PillageValues GetAttackValues(PlayerState attacker, ITile targetTile, IGameState state) {
            PillageValues result = new PillageValues();
            
            if (targetTile.Owner == null || attacker.ID == targetTile.Owner) return result;

            List<ITile> adjacent = targetTile.Neighbours(state.GameTiles, 1);
            List<ITile> list = new List<ITile>();
            list.Add(targetTile);
            foreach (ITile t in adjacent.Concat(list)) {
                if (t.Owner == attacker.ID) {
                    AdjustAttackPoints(ref result, t.HousingType);
                    AdjustAttackPoints(ref result, t.BuildingType);
                }
            }
            // If no Arsenal was scored around the target but the attacker owns at least one
            // Arsenal anywhere, a flat +1 goes to Total and ArsenalBonus records it. An Arsenal in
            // range scores 4 instead, and then this bonus is skipped.
            if (result.Arsenal == 0 && attacker.Buildings.Count(BuildingType.Arsenal) > 0) { result.Total++; result.ArsenalBonus = 1; }
            return result;
        }

        /// <summary>
        /// Scores one building of tile t for the defender; riverSite is true when the building
        /// stands on one of t's river sites. Only the base points from GetDefensePoints reach
        /// Total, while the extra bonuses below raise only the category field. Example: a Castle on
        /// a river site with a Fort on a neighbouring tile adds 4 to Total and 4 + 2 + 4 = 10 to
        /// Castle.
        /// </summary>
        private void DefendValuesForSite(ref PillageValues result, PlayerState defender, ITile t, BuildingType building, IGameState state, bool riverSite) {
            int points = GetDefensePoints(building);
            if (points != 0) {
                result.Total += points;
                if (building == BuildingType.Barracks) {
                    result.Barracks += points;
                    if (riverSite) result.Barracks += 1;
                }
                else if (building == BuildingType.Stable) result.Stables += points;
                else if (building == BuildingType.Arsenal) result.Arsenal += points;
                else if (building == BuildingType.Castle) {
                    result.Castle += points;
                    // The neighbouring-Fort bonus is at most +2, however many adjacent tiles hold
                    // a Fort, because the loop stops at the first match.
                    foreach (ITile adjacent in t.Neighbours(state.GameTiles, 1)) {
                        if (HasBuilding(adjacent, BuildingType.Fort)) {
                            result.Castle += 2;
                            break;
                        }
                    }
                    if (riverSite) result.Castle += 4;
                } else if (HasBuilding(t, BuildingType.Fort)) {
                    result.Forts += points;
                    // Adds +1 once when a neighbouring tile (t itself excluded) holds a Fort in
                    // any slot, or when both t's building and housing slots hold Forts, even if
                    // both conditions hold.
                    if (AdjacentToAnyTileWithBuilding(t, BuildingType.Fort, state, false) || (t.BuildingType == BuildingType.Fort && t.HousingType == BuildingType.Fort))
                        result.Forts += 1;
                    if (riverSite)
                        result.Forts += 2;
                }
            }
        }

        /// <summary>
        /// Gets t's adjacent tiles, including t only when includeSelf is true, and returns true at
        /// the first one that holds the building in any slot. An empty adjacency list gives false.
        /// </summary>
        private bool AdjacentToAnyTileWithBuilding(ITile t, BuildingType building, IGameState state, bool includeSelf) {
            List<ITile> adjacent = t.Adjacents(state.GameTiles, includeSelf);

            foreach(ITile at in adjacent) if (HasBuilding(at, building)) return true;
            
            return false;
        }

        /// <summary>
        /// True when the tile holds a Farm, Mine, Woodsman or FishingWharf in its building slot,
        /// housing slot or any river site.
        /// </summary>
        private bool IsHarvesting(ITile t) {
            return HasBuilding(t, BuildingType.Farm) || HasBuilding(t, BuildingType.Mine) || HasBuilding(t, BuildingType.Woodsman) || HasBuilding(t, BuildingType.FishingWharf);
        }

        /// <summary>
        /// Collects every map tile whose resource matches and which holds a harvesting building. It
        /// then asks state.AreConnected whether any of them links to t, passing GetPillaged(state)
        /// as the third argument. Returns false when no tile harvests that resource. Work grows
        /// with the number of harvesting tiles times the cost of each connectivity check.
        /// </summary>
        private bool ConnectedToAnyTileWithHarvestedResource(ITile t, ResourceType resource, IGameState state) {
            List<ITile> tilesHarvestingResource = state.GameTiles.All().Where(x => x.ResourceType == resource && IsHarvesting(x)).ToList();

            foreach (ITile other in tilesHarvestingResource) {
                if (state.AreConnected(other.coordinate, t.coordinate, GetPillaged(state)))
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// Note, this method doesn't care which a TILE has a building on, just that it has it
        /// </summary>
        private bool HasBuilding(ITile t, BuildingType building) {
            // Checks three places in turn: the building slot, the housing slot, then
            // RiverSiteBuilding for each HexDirections value. Directions with no river-site
            // building return null and are skipped.
            if (t.BuildingType == building) return true;
            if (t.HousingType == building) return true;

            foreach (HexDirections direction in System.Enum.GetValues(typeof(HexDirections))) {
                BuildingType? temp = t.RiverSiteBuilding(direction);
                if (temp.HasValue && temp.Value == building)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Calls p once for each direction whose river site holds the building, in the order
        /// Enum.GetValues yields the HexDirections values. If none match, p is never called.
        /// </summary>
        private void DirectionsOfRiverTileBuilding(ITile t, BuildingType building, Action<HexDirections> p) {
            foreach (HexDirections direction in System.Enum.GetValues(typeof(HexDirections))) {
                BuildingType? temp = t.RiverSiteBuilding(direction);
                if (temp.HasValue && temp.Value == building)
                    p(direction);
            }
        }

        /// <summary>
        /// Note: This method doesn't care which kind of tile is producing current resource, it only cares that THIS tile is located on a RESOURCE tile of the correct
        /// type.
        /// </summary>
        public bool IsGatheringAResource(ITile t, ResourceType resource) {
            // A tile on another resource fails at once. Otherwise the building and housing slots
            // are each tested against Mine through InLine; river sites are not consulted.
            if (t.ResourceType != resource) 
                return false;
            return (InLine(t.BuildingType, BuildingType.Mine) || InLine(t.HousingType, BuildingType.Mine)); 
        }

        /// <summary>
        /// Returns one bool per requested type, in the same order as buildings, true when that type
        /// is in the building slot, the housing slot or any river site. None is never added to the
        /// set, so asking for None gives false. Example: a Farm building and a Fort river site,
        /// asked for (Fort, Mine), give [true, false]. An empty argument list gives an empty array.
        /// </summary>
        private bool[] HasBuildings(ITile t, params BuildingType[] buildings) {
            bool[] result = new bool[buildings.Length];
            HashSet<BuildingType> contains = new HashSet<BuildingType>();
            foreach((HexDirections _, BuildingType type) in t.GetRiverSites()) 
                if(type != BuildingType.None && !contains.Contains(type))
                    contains.Add(type);
            if (t.BuildingType != BuildingType.None && !contains.Contains(t.BuildingType))
                contains.Add(t.BuildingType);
            if (t.HousingType != BuildingType.None && !contains.Contains(t.HousingType))
                contains.Add(t.HousingType);

            for(int i = 0; i < buildings.Length; i++) result[i] = contains.Contains(buildings[i]);
            return result;
        }
        
        /// <summary>
        /// Unlike HasBuilding, this counts every slot that holds the building. Example: a Fort in
        /// the housing slot and on two river sites gives 3.
        /// </summary>
        private int BuildingCount(ITile t, BuildingType building) {
            int result = 0;
            foreach((HexDirections _, BuildingType type) in t.GetRiverSites()) 
                if(type == building) result++;
            if (t.BuildingType == building) result++;
            if (t.HousingType == building) result++;
            return result;
        }

        /// <summary>
        /// Returns empty values unless defender owns the target. For each defender-owned tile among
        /// the target and its radius-1 neighbours, it scores the building slot and housing slot
        /// with the river flag false, and each non-None river site with the flag true. The Kronborg
        /// bonus is checked for every tile in range, whoever owns it.
        /// </summary>
        public PillageValues GetDefendValues(PlayerState defender, ITile targetTile, IGameState state) {
            PillageValues result = new PillageValues();

            if (targetTile.Owner == null || targetTile.Owner != defender.ID) return result;

            List<ITile> adjacentTiles = targetTile.Neighbours(state.GameTiles, 1);
            List<ITile> list = new List<ITile>();
            list.Add(targetTile);
            foreach (ITile t in adjacentTiles.Concat(list)) {
                // Check if on krogborg, but only if it's finished. If it's not, no bonus, not even under construciton
                if (t.PublicWorkType == PublicWorkType.Kronborg && state.City.CompletedWorks.ContainsKey(PublicWorkType.Kronborg)) {
                    // An unowned Kronborg tile gives the neutral bonus and a defender-owned one
                    // gives the player bonus, both from PublicWorkRules. A Kronborg tile owned by
                    // another player adds nothing. Each Kronborg tile in range adds its own bonus.
                    if (t.Owner == null) result.Total += PublicWorkRules.KronborgNeutralDefenseBonus(defender);
                    else if (t.Owner == defender.ID)     result.Total += PublicWorkRules.KronborgPlayerDefenseBonus(defender); 
                }
                if (t.Owner == defender.ID) {
                    DefendValuesForSite(ref result, defender, t, t.BuildingType, state, false);
                    DefendValuesForSite(ref result, defender, t, t.HousingType, state, false);
                    foreach((HexDirections _, BuildingType type) in t.GetRiverSites()) {
                        if (type != BuildingType.None) 
                            DefendValuesForSite(ref result, defender, t, type, state, true);
                    }
                }
            }
            // This mirrors the arsenal rule: if no Castle was scored in range but the defender
            // owns a Castle anywhere, Total gets +1 and CastleBonus is set to 1.
            if (result.Castle == 0 && defender.Buildings.Count(BuildingType.Castle) > 0) { result.Total++; result.CastleBonus = 1; }
            return result;
        }

        public int GetAttackPoints(BuildingType building) {
            switch (building) {
                case BuildingType.Stable: return 2;
                case BuildingType.Arsenal: return 4;
                case BuildingType.Barracks: return 1;
                default: return 0;
            }
        }

        /// <summary>
        /// Castle 4, Fort 2, Barracks 1; every other type gives 0, which makes DefendValuesForSite
        /// ignore it.
        /// </summary>
        public int GetDefensePoints(BuildingType building) {
            switch (building) {
                case BuildingType.Fort: return 2;
                case BuildingType.Castle: return 4;
                case BuildingType.Barracks: return 1;
                default: return 0;
            }
        }

        /// <summary>
        /// Tests every map tile with CanPillageThisTile and calls successAction or failureAction
        /// for each tile; either callback may be null. Returns the coordinates of the tiles that
        /// passed and discards the troop count.
        /// </summary>
        public HashSet<Vector3> ValidPillageTargets(PlayerState currentPlayer, IGameState state, Action<ITile> successAction = null, Action<ITile> failureAction = null) {
            HashSet<Vector3> validTargets = new HashSet<Vector3>();
            foreach(ITile t in state.GameTiles.All()) {
                if (CanPillageThisTile(currentPlayer, t, state, out int _)) {
                    successAction?.Invoke(t);
                    validTargets.Add(t.coordinate);
                } else {
                    failureAction?.Invoke(t);
                }
            }
            return validTargets;
        }

        /// <summary>
        /// Follows the same scan-and-callback pattern with CanBuildFoundationHere. A null
        /// publicWork applies only the general placement checks.
        /// </summary>
        public HashSet<Vector3> ValidPublicWorksTiles(IGameState state, PublicWorkType? publicWork = null, Action<ITile> successAction = null, Action<ITile> failureAction = null) {
            HashSet<Vector3> valid = new HashSet<Vector3>();            
            foreach(ITile t in state.GameTiles.All()) {
                if (CanBuildFoundationHere(publicWork, t, state)) {
                    successAction?.Invoke(t);
                    valid.Add(t.coordinate);
                } else {
                    failureAction?.Invoke(t);
                }
            }
            return valid;
        }

        /// <summary>
        /// Unowned tiles, the player's own tiles and tiles already pillaged are refused, with
        /// availableTroops left at 0. Otherwise availableTroops is the sum of Garrison from
        /// GetDefensiveness over the player's radius-1 neighbours of the tile. Example: owned
        /// neighbours with garrisons 2 and 0 give 2, so pillage is allowed.
        /// </summary>
        public bool CanPillageThisTile(PlayerState player, ITile tile, IGameState state, out int availableTroops) {
            availableTroops = 0;
            if (tile.Owner == null || tile.Owner == player.ID || tile.Pillaged) return false;
            
            availableTroops = tile.Neighbours(state.GameTiles, 1).Where(x => x.Owner == player.ID).Sum(x => x.GetDefensiveness().Garrison);
            return availableTroops > 0;
        }

        public bool CanBuildFoundationHere(PublicWorkType? publicWork, ITile tile, IGameState state) {
            // This grid is used only for the OnRing test in the aqueduct branch.
            HexGrid<CubeCoordinate> hexGrid = new HexGrid<CubeCoordinate>();
            bool isAqueduct = publicWork.HasValue && publicWork.Value == (PublicWorkType)BankSellsJewelleryAt;
            if (tile.TileType == TileType.Mountain)        return false;
            if(publicWork.HasValue) {
                // Mountain tiles are refused for every work; Palais Royale also needs the tile
                // itself to be a River tile.
                if(publicWork.Value == PublicWorkType.PalaisRoyale && tile.TileType != TileType.River) return false;
                if(publicWork.Value == (PublicWorkType)BankSellsSculptureAt) {
                    bool isOnMountainSite = false;
                    // The work keyed by BankSellsSculptureAt needs at least one Mountain tile
                    // among the adjacent tiles.
                    foreach(ITile t in tile.Adjacents(state.GameTiles, false)) {
                        if(t.TileType == TileType.Mountain) {
                            isOnMountainSite = true;
                            break;
                        }
                    }
                    if(isOnMountainSite == false) return false;
                } else if(isAqueduct) {
                    // Aqueduct chain rules, in order: refuse a tile that already has an aqueduct,
                    // and require a last aqueduct position. The tile must lie on the radius-1 ring
                    // around that position, and a River tile may only follow an aqueduct that is
                    // itself on a River tile. With no aqueduct placed yet, every tile is refused.
                    if(state.HasAqueduct(tile.coordinate)) return false;
                    Vector3? aqueductPos = state.LastAqueductPosition();
                    
                    if(!aqueductPos.HasValue) return false;
                    if(!hexGrid.OnRing(aqueductPos.Value, 1, tile.coordinate)) return false;
                    ITile previousAqueduct = state.GameTiles[aqueductPos.Value];
                    
                    if(tile.TileType == TileType.River && previousAqueduct.TileType != TileType.River)
                        return false;
                }
            }
            
            bool hasAdjacentSettlement = false;
            // Every work, and a null publicWork, needs the tile to be owned by someone or to touch
            // a tile that has an owner.
            foreach(ITile adj in tile.Adjacents(state.GameTiles, false)) {
                if (adj.Owner != null) {
                    hasAdjacentSettlement = true;
                    break;
                }
            }

            if (tile.Owner == null && !hasAdjacentSettlement) return false;
            
            // Other foundations need the tile free of both a building and a public work. The
            // aqueduct skips this check and relies on the HasAqueduct test above.
            if (!isAqueduct && (tile.BuildingType != BuildingType.None || tile.PublicWorkType != PublicWorkType.None)) return false;
            
            return true;
        }

        /// <summary>
        /// Converts influence to ducats one for one, but only when player.influence covers the
        /// amount; otherwise nothing changes and false is returned. Example: selling 4 lowers
        /// influence by 4, adds 4 ducats and calls back with (-4, 4).
        /// </summary>
        public bool SellInfluenceForGold(int influence, PlayerState player, Action<int, int> networkCallBack) {
            int ducatsObtained = influence;
            if (player.influence >= influence) {
                player.AdjustInfluence(-influence, false);
                player.IncrementAmount(ResourceType.Ducat, ducatsObtained);
                
                _logger.LogLine($"{player.Name} sold {influence} influence for {ducatsObtained} ducats.");
                networkCallBack?.Invoke(-influence, ducatsObtained);
                return true;
            }

            return false;
        }

        private void BuyDucatsWithInfluence(int ducatsNeeded, PlayerState player) {
            // For ordinary values, dividing by 1.0 and flooring leaves ducatsNeeded unchanged, so
            // 5 ducats cost 5 influence. The true flag passed to AdjustInfluence differs from the
            // false used by the public trades.
            int influenceNeeded = (int)Math.Floor(ducatsNeeded / 1.0f);
            player.AdjustInfluence(-influenceNeeded, true);
            player.IncrementAmount(ResourceType.Ducat, ducatsNeeded);
        }

        /// <summary>
        /// Matches the factor of 2 that InfluenceRate applies when buying; for example, 3 influence
        /// costs 6 ducats.
        /// </summary>
        public int DucatsToBuyOneInflunce => 2;

        /// <summary>
        /// Passes the influence negated, so InfluenceRate returns the ducat change as a negative
        /// number and checks the player's ducats. Example: influence 3 gives a price of -6; with at
        /// least 6 ducats, ducats drop by 6, influence rises by 3, and the callback gets (3, -6).
        /// If the player cannot afford it, nothing changes and false is returned.
        /// </summary>
        public bool BuyInfluenceWithGold(int influence, PlayerState player, Action<int, int> networkCallBack) {
            List<ResourcePriceInfo> price = new List<ResourcePriceInfo>() {
                new ResourcePriceInfo(ResourceType.Ducat, InfluenceRate(-influence, out bool affordable, player))
            };

            if (affordable) {
                player.IncrementAmount(ResourceType.Ducat, price[0].amount);
                player.AdjustInfluence(influence, false);

                _logger.LogLine($"{player.Name} bought {influence} influence for {-price[0].amount} ducats.");
                networkCallBack?.Invoke(influence, -price[0].amount);
            }
            return affordable;
        }
        
        /// <summary>
        /// The sign picks the direction. Zero or positive means selling at one ducat per influence,
        /// affordable when the player holds that much influence. Negative means buying at two
        /// ducats per influence, affordable when ducats cover the absolute result. Zero gives 0 and
        /// canAfford true.
        /// </summary>
        public int InfluenceRate(int influence, out bool canAfford, PlayerState player) {
            int ducats = influence >= 0 ? influence * 1 : influence * 2;
            canAfford = influence >= 0 ? player.influence >= influence : player.GetAmount(ResourceType.Ducat) >= Math.Abs(ducats);
            
            return ducats;
        }
    }
}
