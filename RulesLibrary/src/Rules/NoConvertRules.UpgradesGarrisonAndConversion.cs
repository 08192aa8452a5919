/*
 * Part of the NoConvertRules rule set. It prices tile purchases in ducats from the distance to the
 * buyer's nearest tile, places weapons into a tile's garrison in exchange for a worker, and moves
 * garrison strength into a player's campaign value against a rival. It also screens tiles before
 * handing the final farming check to FarmResource, keeps the cheapest planting price per resource,
 * and works out a Blacksmith-only conversion rate. Upgrade options come in two forms: a plain
 * lookup of stored arrays, and a list of UpgradeInfo in which each top-tier building is offered
 * only while no player owns one. Three conversion queries throw NotImplementedException.
 */
using System.Collections.Generic;
using System.Linq;
using HexGridStandard;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using TransportTypes.GameTypes;

namespace RulesLibrary.Rules
{
    public partial class NoConvertRules : IRules
    {
        /// <summary>
        /// Price is in ducats only. A player with no tiles gets any tile free. Otherwise the price
        /// is the distance to their nearest owned tile, plus the tile type cost, plus 15 when the
        /// tile has a public work.
        /// </summary>
        public List<ResourcePriceInfo> GetPurchasePrice(ITile tile, PlayerState player)
        {
            // ExtendedLand tiles add 2 to the price and every other tile type adds 1.
            var effectiveCost = tile.TileType == TileType.ExtendedLand ? 2 : 1;
            var prices = new List<ResourcePriceInfo>();
            // A player with no tiles yet pays nothing, whatever the tile type or public work.
            if (player.OwnedTiles.Count == 0)
            {
                prices.Add(new ResourcePriceInfo(ResourceType.Ducat, 0));
            }
            else
            {
                // Starting value for the minimum; because OwnedTiles is not empty in this branch,
                // the first owned tile always replaces it.
                double minDistance = 1000;
                foreach (var t in player.OwnedTiles)
                {
                    // Distance is measured from every owned tile, so the price uses the closest
                    // one, even if several tiles lie at the same distance.
                    var distance = Coordinate.Distance(t.coordinate, tile.coordinate);
                    minDistance = System.Math.Min(minDistance, distance);
                }

                // The cast drops any fractional part of the distance. For example, a nearest owned
                // tile 3 away, an ExtendedLand tile and a public work give 3 + 2 + 15 = 20 ducats.
                var price = (int)minDistance + effectiveCost + (tile.PublicWorkType == PublicWorkType.None ? 0 : 15);
                prices.Add(new ResourcePriceInfo(ResourceType.Ducat, price));
            }

            // The list always holds exactly one Ducat entry.
            return prices;
        }

        public bool PayForGarrisonAction(PlayerState currentPlayer, bool justCheck = false)
        {
            // When justCheck is true, Pay is asked only whether the player can afford the price;
            // when it is false, the price is charged.
            return currentPlayer.Pay(GetGarrisonPrice(currentPlayer), justCheck);
        }

        public List<ResourcePriceInfo> GetGarrisonPrice(PlayerState currentPlayer)
        {
            // Every garrison action costs exactly one Workers.
            return new List<ResourcePriceInfo>{new ResourcePriceInfo(ResourceType.Workers,1)};
        }

        public bool GarrisonTile(ITile currentTile, PlayerState currentPlayer, int amount, bool onlyCheck, out ActionResult result, bool payForAction = false)
        {
            // An empty garrison is rejected only when it would really run; a check with amount 0
            // passes on to the other tests.
            if(amount == 0 && onlyCheck == false)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.IllegalEmptyAction);
                return false;
            }
            else if(currentPlayer==null)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.PlayerNull);
                return false;
            }
            else if(currentTile==null)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.TileNull);
                return false;
            }
            else if(!currentTile.Owner.HasValue || currentTile.Owner.Value!=currentPlayer.ID)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.GarrisonOwnerConflict);
                return false;
            }
            else if(!currentPlayer.CanAfford(new List<ResourcePriceInfo>{new ResourcePriceInfo(ResourceType.Weapons,amount)}))
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.NotEnoughWeapons);
                return false;
            }
            else if(!PayForGarrisonAction(currentPlayer, !payForAction))
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.NotEnoughWorkers);
                return false;
            }

            //here is the execution of the action
            if (!onlyCheck)
            {
                // The weapons leave the player's stock and are added to the tile's garrison as the
                // same amount, so one weapon becomes one unit of garrison.
                currentPlayer.IncrementAmount(ResourceType.Weapons,-amount, true);
                currentTile.AdjustGarrison(amount);
            }
                

            result = new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
            return true;
        }

        public bool ContributeToRaid(IGameState state, PlayerState p1, ITile tile, int amount, Rival target, out ActionResult result)
        {
            // The raid may draw only on strength already stationed on this tile; the shortfall is
            // reported with the same warning as missing weapons.
            if(tile.GetDefensiveness().Garrison < amount)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.NotEnoughWeapons);
                return false;
            }

            //here is the execution of the action
            tile.AdjustGarrison(-amount);
            // Garrison taken from the tile is added one for one to p1's campaign value against the
            // chosen rival in the city.
            state.City.AdjustPlayerCampaignValue(target, p1.ID, amount);

            result = new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
            return true;
        }

        //this method checks if the tile given can be farmed successfully by the player given
        public bool CanFarmResource(ITile tileToFarm, PlayerState player, bool onlyCheck, IGameState state, out ActionResult result, out int price)
        {
            // Stays -1 on every early refusal; only the call to FarmResource below sets a real
            // price.
            price = -1;

            if (tileToFarm == null)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.TileNull);
                return false;
            }

            if (tileToFarm.ResourceType == ResourceType.None)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.InvalidFarmingResource);
                return false;
            }

            // A tile with no owner, or a call with a null player, passes this test; only a tile
            // owned by a different player is refused.
            if (tileToFarm.Owner.HasValue && player != null && tileToFarm.Owner.Value != player.ID)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.OwnerConflict);
                return false;
            }

            // A tile can be farmed once until its Farmed flag is cleared elsewhere, and pillaged
            // tiles are refused after that.
            if (tileToFarm.Farmed)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.MultipleFarmAttempts);
                return false;
            }

            if (tileToFarm.Pillaged)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.FarmingPillagedTile);
                return false;
            }

            // Once the tile passes the checks above, FarmResource makes the final decision and
            // supplies the price, called with its boolean argument set to true.
            if (FarmResource(tileToFarm, player, true, state, out price))
            {
                result = new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
                return true;
            }

            // Failing at this stage is always reported as NoResources.
            result = new ActionResult(PhaseActionResult.Warning, ActionWarning.NoResources);
            return false;
        }

        //adjusts planting price to cheapest
        public void AdjustPlantPrice((ResourceType, ITile, List<ResourcePriceInfo>) target, ref List<(ResourceType, ITile, List<ResourcePriceInfo>)> resourceCosts)
        {
            // Entries are keyed by the resource in Item1; the first entry with the same resource
            // is the only one compared.
            for (var i = 0; i < resourceCosts.Count; i++)
            {
                if (resourceCosts[i].Item1 == target.Item1)
                {
                    // ComparablePrice(target, existing) gives -1 only when the target costs less
                    // in at least one resource and more in none.
                    var comp = ComparablePrice(target.Item3, resourceCosts[i].Item3);
                    // A matching entry that is equal, dearer, mixed or not comparable is left as
                    // it is, and the target is dropped.
                    if (comp.distinct != null && comp.distinct == -1)
                        resourceCosts[i] = target;
                    // Returning here means the target is never added as a second entry for a
                    // resource already in the list.
                    return;
                }
            }
            // A resource not in the list yet is appended along with its tile and price.
            resourceCosts.Add(target);
        }

        //this method wil show which resource among a and b can fetch more of the other
        //if all resources for a and b are the same amount, then 0 (netural) is returned
        private (bool comparable, int? distinct) ComparablePrice(List<ResourcePriceInfo> a, List<ResourcePriceInfo> b)
        {
            int comp1 = 0; //0 is equal for all, -1 is a <b and 1 is a>b
            if (a.Count != b.Count)
                return (false, null);

            foreach (var x in a)
            {
                var match = false;
                // Each resource of a is looked up in b, so the order of entries does not matter.
                foreach (var y in b)
                {
                    if (x.resource == y.resource)
                    {
                        match = true;
                        int comp2 = x.amount > y.amount ? 1 : x.amount == y.amount ? 0 : -1;
                        // An equal amount gives no direction, so the search goes on to the rest of
                        // b; a later entry in b with the same resource can still set the
                        // direction.
                        if (comp2 == 0)
                            continue;
                        // The first unequal resource sets the direction, and any later resource
                        // pointing the other way makes the result mixed. For example, a = [Ducat
                        // 2, Wood 1] against b = [Ducat 3, Wood 1] gives (true, -1), while a =
                        // [Ducat 2, Wood 3] against b = [Ducat 3, Wood 1] gives (true, null).
                        if (comp1 == 0)
                            comp1 = comp2;
                        else if (comp2 != comp1)
                            return (true, null);
                        break;
                    }
                }

                if (!match)
                    return (false, null);
            }
            return (true, comp1);
        }


        public (int amountForOutput, int amountForInput) BaseConversionRate(ResourceType input, ResourceType output, PlayerState player, IGameState state, BuildingType building = BuildingType.Throne)
        {
            // Only the Blacksmith has a rate; every other building, including the Throne default,
            // gives (0, 0), which callers treat as no conversion.
            switch (building)
            {
                case BuildingType.Blacksmith:
                    // Any input except Wood can become Weapons or Marble. The rate is 1 output
                    // step for 1 + bonus input.
                    if (input != ResourceType.Wood && (output == ResourceType.Weapons || output == ResourceType.Marble))
                        return (1, 1 + (player.Buildings.Count(BuildingType.Foundry) == 1 ? 2 : (state.Players.Sum(x => x.Buildings.Count(BuildingType.Foundry)) > 0 ? 1 : 0)));
                    break;
            }

            return (0, 0);
        }

        //Returns Amount Of Input to Generate Amount of Output + Whether this rounds inefficiently
        public (int amountIn, int amountOut, bool roundsInefficiently) ConversionAmount(ResourceType input, int amount, ResourceType output, PlayerState player, IGameState state)
        {
            // No building is passed, so the Throne default applies and BaseConversionRate returns
            // (0, 0) here.
            var baseConversionRate = BaseConversionRate(input, output, player, state);
            if (baseConversionRate.amountForOutput == 0)
                return (amount, 0, amount != 0);
            // amountForInput is used as the multiplier here: with a rate of (1, 3) and amount 4,
            // amountOut is 3 * 4 / 1 = 12.
            var amountOut = baseConversionRate.amountForInput * amount / baseConversionRate.amountForOutput;
            // Rounding is inefficient when the input is not a whole multiple of amountForOutput,
            // or when a non-zero input yields nothing.
            var roundsInefficiently = (amount % baseConversionRate.amountForOutput != 0) || (amountOut == 0 && amount != 0);
            return (amount, amountOut, roundsInefficiently);
        }

        public List<ConversionInfo<int>> GetConversions(PlayerState currentPlayer, IGameState state)
        {
            throw new System.NotImplementedException("This portion of the API is unsupported by NoConvertRules class");
        }

        public (ResourceType, ResourceType, int) ResourceConversion(ResourceType input, ResourceType output, PlayerState player, IGameState state)
        {
            throw new System.NotImplementedException("This portion of the API is unsupported by NoConvertRules class");
        }

        public List<(ResourceType, ResourceType, int)> ResourceConversions(PlayerState player, IGameState state)
        {
            throw new System.NotImplementedException("This portion of the API is unsupported by NoConvertRules class");
        }

        public BuildingType[] GetUpgrades(BuildingType existingBuilding)
        {
            // Returns the stored array for each listed building; Hamlet and Plow share one array,
            // and any other building gets an empty array.
            switch (existingBuilding)
            {
                case BuildingType.Apothecary:
                    return _apothecaryUpgrade;
                case BuildingType.College:
                    return _collegeUpgrade;
                case BuildingType.House:
                    return _houseUpgrade;
                case BuildingType.Tenement:
                    return _tenementUpgrade;
                case BuildingType.Barracks:
                    return _barracksUpgrade;
                case BuildingType.Stable:
                    return _stableUpgrade;
                case BuildingType.Fort:
                    return _fortUpgrade;
                case BuildingType.Blacksmith:
                    return _blacksmithUpgrade;
                case BuildingType.Goldsmith:
                    return _goldsmithUpgrade;
                case BuildingType.Smelter:
                    return _smelterUpgrade;
                case BuildingType.Forge:
                    return _forgeUpgrade;
                case BuildingType.Hamlet:
                case BuildingType.Plow:
                    return _level1HarvestUpgrade;
                case BuildingType.Woodsman:
                    return _gatheringUpgrade;
                case BuildingType.Studio:
                    return _studioUpgrade;
                case BuildingType.Mint:
                    return _mintUpgrade;
                case BuildingType.School:
                    return _schoolUpgrade;
                case BuildingType.Workshop:
                    return _workshopUpgrade;
                case BuildingType.Stonemason:
                    return _stonemasonUpgrade;
                case BuildingType.Carpenter:
                    return _carpenterUpgrade;
                case BuildingType.Waterwheel:
                    return _waterwheelUpgrade;
                case BuildingType.Dock:
                    return _dockUpgrade;
                case BuildingType.Port:
                    return _portUpgrade;
                case BuildingType.Quay:
                    return _quayUpgrade;
                default:
                    return new BuildingType[0];
            }
        }

        public List<UpgradeInfo> GetUpgrades(BuildingType existingBuilding, PlayerState player, ITile tile, IGameState state)
        {
            // Builds UpgradeInfo entries through GetUpgradeInfo. Targets such as Wonder,
            // University, Citadel, Fortress, Foundry, Armory, CoiningPress, Bank, Builder, Joiner,
            // Fleet and Navy are offered only while no player in state owns one; once one exists,
            // the list comes back empty.
            switch (existingBuilding)
            {
                case BuildingType.Apothecary:
                    // All is true for an empty player list, so with no players the upgrade is
                    // offered.
                    if (!state.Players.All(x => x.Buildings.Count(BuildingType.Wonder) == 0))
                        return new List<UpgradeInfo>();
                    else
                    {
                        var returnedUpgradeInfos = new List<UpgradeInfo>();
                        returnedUpgradeInfos.Add(GetUpgradeInfo(BuildingType.Wonder, player, tile, state));
                        return returnedUpgradeInfos;
                    }
                case BuildingType.College:
                    if (!state.Players.All(x => x.Buildings.Count(BuildingType.University) == 0))
                        return new List<UpgradeInfo>();
                    else
                    {
                        var returnedUpgradeInfos = new List<UpgradeInfo>();
                        returnedUpgradeInfos.Add(GetUpgradeInfo(BuildingType.University, player, tile, state));
                        return returnedUpgradeInfos;
                    }

                case BuildingType.House:
                    return new List<UpgradeInfo>{GetUpgradeInfo(BuildingType.Tenement, player, tile, state)};

                // A Tenement has two options, and their order in the list matches the order of the
                // GetUpgradeInfo calls.
                case BuildingType.Tenement:
                    return new List<UpgradeInfo>
                    {
                        GetUpgradeInfo(BuildingType.TenementBlock, player, tile, state),
                        GetUpgradeInfo(BuildingType.Library, player, tile, state)
                    };

                case BuildingType.Barracks:
                    return new List<UpgradeInfo>
                    {
                        GetUpgradeInfo(BuildingType.Stable, player, tile, state),
                        GetUpgradeInfo(BuildingType.Fort, player, tile, state)
                    };

                case BuildingType.Stable:
                    if (!state.Players.All(x => x.Buildings.Count(BuildingType.Citadel) == 0))
                        return new List<UpgradeInfo>();
                    else
                    {
                        var returnedUpgradeInfos = new List<UpgradeInfo>();
                        returnedUpgradeInfos.Add(GetUpgradeInfo(BuildingType.Citadel, player, tile, state));
                        return returnedUpgradeInfos;
                    }

                case BuildingType.Fort:
                    if (!state.Players.All(x => x.Buildings.Count(BuildingType.Fortress) == 0))
                        return new List<UpgradeInfo>();
                    else
                    {
                        var returnedUpgradeInfos = new List<UpgradeInfo>();
                        returnedUpgradeInfos.Add(GetUpgradeInfo(BuildingType.Fortress, player, tile, state));
                        return returnedUpgradeInfos;
                    }

                case BuildingType.Blacksmith:
                    // Concat onto a new empty list only copies the two entries, so the result is
                    // the same as a plain two-item list.
                    return new List<UpgradeInfo>().Concat(new List<UpgradeInfo>
                    {
                        GetUpgradeInfo(BuildingType.Smelter, player, tile, state),
                        GetUpgradeInfo(BuildingType.Forge, player, tile, state)
                    }).ToList();


                case BuildingType.Goldsmith:
                    return new List<UpgradeInfo>()
                        .Concat(new List<UpgradeInfo>
                        {
                            GetUpgradeInfo(BuildingType.Mint, player, tile, state),
                            GetUpgradeInfo(BuildingType.Studio, player, tile, state)
                        }).ToList();

                case BuildingType.Smelter:
                    if (!state.Players.All(x => x.Buildings.Count(BuildingType.Foundry) == 0))
                        return new List<UpgradeInfo>();
                    else
                    {
                        var returnedUpgradeInfos = new List<UpgradeInfo>();
                        returnedUpgradeInfos.Add(GetUpgradeInfo(BuildingType.Foundry, player, tile, state));
                        return returnedUpgradeInfos;
                    }

                case BuildingType.Forge:
                    if (!state.Players.All(x => x.Buildings.Count(BuildingType.Armory) == 0))
                        return new List<UpgradeInfo>();
                    else
                    {
                        var returnedUpgradeInfos = new List<UpgradeInfo>();
                        returnedUpgradeInfos.Add(GetUpgradeInfo(BuildingType.Armory, player, tile, state));
                        return returnedUpgradeInfos;
                    }

                // Hamlet and Plow share the single Woodsman upgrade.
                case BuildingType.Hamlet:
                case BuildingType.Plow:
                    return new List<UpgradeInfo>()
                        .Concat(new List<UpgradeInfo>
                        {
                            GetUpgradeInfo(BuildingType.Woodsman, player, tile, state)
                        }).ToList();

                case BuildingType.Woodsman:
                    return new List<UpgradeInfo>()
                        .Concat(new List<UpgradeInfo>
                        {
                            GetUpgradeInfo(BuildingType.Farm, player, tile, state)
                        }).ToList();

                // Same single-owner rule as the cases above, written with an early return instead
                // of an else block.
                case BuildingType.Studio:
                    if (!state.Players.All(x => x.Buildings.Count(BuildingType.CoiningPress) == 0))
                        return new List<UpgradeInfo>();
                    var returnedUpgradeInfosStudio = new List<UpgradeInfo>();
                    returnedUpgradeInfosStudio.Add(GetUpgradeInfo(BuildingType.CoiningPress, player, tile, state));
                    return returnedUpgradeInfosStudio;


                case BuildingType.Mint:
                    if (!state.Players.All(x => x.Buildings.Count(BuildingType.Bank) == 0))
                        return new List<UpgradeInfo>();
                    var returnedUpgradeInfosMint = new List<UpgradeInfo>();
                    returnedUpgradeInfosMint.Add(GetUpgradeInfo(BuildingType.Bank, player, tile, state));
                    return returnedUpgradeInfosMint;

                case BuildingType.School:
                    return new List<UpgradeInfo>()
                        .Concat(new List<UpgradeInfo>
                        {
                            GetUpgradeInfo(BuildingType.Apothecary, player, tile, state),
                            GetUpgradeInfo(BuildingType.College, player, tile, state)
                        }).ToList();

                case BuildingType.Workshop:
                    return new List<UpgradeInfo>()
                        .Concat(new List<UpgradeInfo>
                        {
                            GetUpgradeInfo(BuildingType.Stonemason, player, tile, state),
                            GetUpgradeInfo(BuildingType.Carpenter, player, tile, state)
                        }).ToList();

                case BuildingType.Stonemason:
                    if (!state.Players.All(x => x.Buildings.Count(BuildingType.Builder) == 0))
                        return new List<UpgradeInfo>();
                    var returnedUpgradeInfosStonemason = new List<UpgradeInfo>();
                    returnedUpgradeInfosStonemason.Add(GetUpgradeInfo(BuildingType.Builder, player, tile, state));
                    return returnedUpgradeInfosStonemason;

                case BuildingType.Carpenter:
                    if (!state.Players.All(x => x.Buildings.Count(BuildingType.Joiner) == 0))
                        return new List<UpgradeInfo>();
                    var returnedUpgradeInfosCarpenter = new List<UpgradeInfo>();
                    returnedUpgradeInfosCarpenter.Add(GetUpgradeInfo(BuildingType.Joiner, player, tile, state));
                    return returnedUpgradeInfosCarpenter;

                case BuildingType.Waterwheel:
                    return new List<UpgradeInfo>()
                        .Concat(new List<UpgradeInfo>
                        {
                            GetUpgradeInfo(BuildingType.PaperMill, player, tile, state)
                        }).ToList();

                case BuildingType.Dock:
                    return new List<UpgradeInfo>()
                        .Concat(new List<UpgradeInfo>
                        {
                            GetUpgradeInfo(BuildingType.Port, player, tile, state),
                            GetUpgradeInfo(BuildingType.Quay, player, tile, state)
                        }).ToList();

                case BuildingType.Port:
                    if (!state.Players.All(x => x.Buildings.Count(BuildingType.Fleet) == 0))
                        return new List<UpgradeInfo>();
                    var returnedUpgradeInfosPort = new List<UpgradeInfo>();
                    returnedUpgradeInfosPort.Add(GetUpgradeInfo(BuildingType.Fleet, player, tile, state));
                    return returnedUpgradeInfosPort;

                case BuildingType.Quay:
                    if (!state.Players.All(x => x.Buildings.Count(BuildingType.Navy) == 0))
                        return new List<UpgradeInfo>();
                    var returnedUpgradeInfosQuay = new List<UpgradeInfo>();
                    returnedUpgradeInfosQuay.Add(GetUpgradeInfo(BuildingType.Navy, player, tile, state));
                    return returnedUpgradeInfosQuay;



                // Buildings not listed, including every top-tier target, have no upgrades and get
                // an empty list.
                default:
                    return new List<UpgradeInfo>();

            }
        }
    }
}
