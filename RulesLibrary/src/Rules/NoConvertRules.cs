/*
 * Supplies the fixed numbers and price rules for one game rule set through the IRules contract:
 * worker pools, phase count, harvest sizes, starting influence and resources, and bank prices. The
 * constructor stores the injected logger, Math abstraction and rule text, seeds four rivals with
 * their prestige, and fills Downgrades from the upgrade list of each building type, which
 * GetDowngradeChain then walks. Most other methods keep no state of their own. They read the
 * PlayerState and IGameState they are given and either return a value (prices, bank limits, rates)
 * or change the player, city or RuleStateManager (housing workers, pillage scores).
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

namespace RulesLibrary.Rules
{
    public partial class NoConvertRules : IRules
    {
        #region basic fields
        private IGameLogicLogger _logger;
        public int ReadyPoolAtStart => readyPoolAtStart;
        public int NumberOfPhases => numberOfPhases;
        public int WorkersForFarming => workersForFarming;
        public int ExpertPloughmenReq => expertPloughmenReq;
        public int FertilityRitesHarvest => fertilityRitesHarvest;
        public int BusyPoolAtStart => busyPoolAtStart;
        public int RestingPoolAtStart => restingPoolAtStart;
        public int RegularHarvest => RuleConstants.RegularHarvest;

        public IRuleText RuleText { get; set; }

        /// <summary>
        /// The phase list built in Build holds two phases, which matches this value.
        /// </summary>
        private const int numberOfPhases = 2;
        private const int workersForFarming = 1;
        private const int expertPloughmenReq = 0;
        // this bonus is added on top of the base 1 (i.e. 2 + 1 = 3 harvested tiles)
        private const int fertilityRitesHarvest = 2;
        private const int readyPoolAtStart = 3;
        private const int busyPoolAtStart = 0;
        private const int restingPoolAtStart = 0;
        private const bool BlockNonGatheringUpgradesOnSwamp = false;
        private const bool BlockNonGatheringBuildingsOnSwamp = false;

        /// <summary>
        /// Because this member is named Math, every Math.Max call inside the class goes to this
        /// injected abstraction and not to System.Math.
        /// </summary>
        public IMathAbstraction Math;

        private const int BankBuysJewelleryAt = 8;
        private const int BankSellsJewelleryAt = 12;
        private const int BankBuysSculptureAt = 7;
        private const int BankSellsSculptureAt = 11;

        private const int BankBuysGoldAt = 4;
        private const int BankSellsGoldAt = 6;

        private const int BankBuysNaturalResourcesAt = 2;

        private const int BankBuysGoodsAt = 5;

        //Extra influence charged when the bank sells natural resources
        private const int BankProfitOnNaturalResources = 2;

        //Extra influence charged when the bank sells any other resources
        private const int BankProfitOnGoods = 3;

        //Rate of conversion when converting friendly favour to affluence
        private const int DucatsForOneInfluence = 1;

        //Hospital values per building type
        private const int HospitalHouseValue = 1;
        private const int HospitalTenementValue = 2;
        private const int HospitalApartmentValue = 3;

        /// <summary>
        /// Maps each building that can be reached by an upgrade to the building it upgrades from.
        /// The constructor fills it, and GetDowngradeChain walks it back to the root.
        /// </summary>
        private Dictionary<BuildingType, BuildingType> Downgrades;


        private const int CathedralDefaultStages = 5;
        #endregion basic fields

        #region list of phases to send to UI
        public List<PhaseInfo> Phases { get; } = _phases;

        /// <summary>
        /// Order numbers start at zero. A Cost of one Ducat is given as a single key/value pair,
        /// and Pillage and ConstructFoundation get empty cost lists.
        /// </summary>
        private static List<PhaseInfo> Build()
        {
            var phase1 = new PhaseInfo { Name = "Phase 1: Expansion", Order = 0, Actions = new List<ActionInfo> {
                new ActionInfo{ Name = ActionName.BuyTile},


            }
            };

            var phase2 = new PhaseInfo
            {
                Name = "Phase 2: Development",
                Order = 1,
                Actions = new List<ActionInfo> {
                    new ActionInfo{ Name = ActionName.FarmResource},
                    new ActionInfo { Name = ActionName.Garrison },
                    new ActionInfo { Name = ActionName.PlantResource, ExecuteOnClick = true },
                    new ActionInfo { Name = ActionName.ConstructBuilding, Cost = new List<KeyValuePair<ResourceType, int>>{ new KeyValuePair<ResourceType, int>(ResourceType.Ducat, 1) }, ExecuteOnClick = true },
                    new ActionInfo { Name = ActionName.UpgradeBuilding, Cost = new List<KeyValuePair<ResourceType, int>> { new KeyValuePair<ResourceType, int>(ResourceType.Ducat, 1) }, ExecuteOnClick = true },
                    new ActionInfo { Name = ActionName.Trade, Cost = new List<KeyValuePair<ResourceType, int>> { new KeyValuePair<ResourceType, int>(ResourceType.Ducat, 1) }, Action = null },
                    new ActionInfo { Name = ActionName.AttackNeighbour, Cost = new List<KeyValuePair<ResourceType, int>> { new KeyValuePair<ResourceType, int>(ResourceType.Ducat, 1) }, Action = null },
                    new ActionInfo { Name = ActionName.ConstructWonder, Cost = new List<KeyValuePair<ResourceType, int>> { new KeyValuePair<ResourceType, int>(ResourceType.Ducat, 1) }, ExecuteOnClick = true },
                    new ActionInfo { Name = ActionName.Pillage, Cost = new List<KeyValuePair<ResourceType, int>>(), Action = null },
                    new ActionInfo { Name = ActionName.ConstructFoundation, Cost = new List<KeyValuePair<ResourceType, int>>(), Action = null },

                }
            };


            var phase3 = new PhaseInfo
            {
                Name = "Phase 3: Interaction",
                Order = 2,
                Actions = new List<ActionInfo> {
                    new ActionInfo { Name = ActionName.Trade, Cost = new List<KeyValuePair<ResourceType, int>> { new KeyValuePair<ResourceType, int>(ResourceType.Ducat, 1) }, Action = null },
                    new ActionInfo { Name = ActionName.AttackNeighbour, Cost = new List<KeyValuePair<ResourceType, int>> { new KeyValuePair<ResourceType, int>(ResourceType.Ducat, 1) }, Action = null },
                    new ActionInfo { Name = ActionName.ConstructWonder, Cost = new List<KeyValuePair<ResourceType, int>> { new KeyValuePair<ResourceType, int>(ResourceType.Ducat, 1) }, ExecuteOnClick = true },
                    new ActionInfo { Name = ActionName.Pillage, Cost = new List<KeyValuePair<ResourceType, int>>(), Action = null },
                    new ActionInfo { Name = ActionName.ConstructFoundation, Cost = new List<KeyValuePair<ResourceType, int>>(), Action = null },
                }
            };

            // Only Expansion and Development go back to the UI, in Order 0 then 1.
            return new List<PhaseInfo> { phase1, phase2 };
        }
        #endregion list of phases to send to UI

        #region constructor        

        public NoConvertRules(IGameLogicLogger logger, IMathAbstraction math, IRuleText text)
        {
            _logger = logger;
            Math = math;
            RuleText = text;

            // _rivals is created by its field initializer, which runs before this body, so it is
            // already empty and ready here. Each instance seeds its own dictionary.
            _rivals.Add(Rival.Rome, new RivalInfo { Prestige = 140 });
            _rivals.Add(Rival.Milan, new RivalInfo { Prestige = 110 });
            _rivals.Add(Rival.Florence, new RivalInfo { Prestige = 100 });
            _rivals.Add(Rival.Genoa, new RivalInfo { Prestige = 90 });

            //work out building hierarchy

            this.Downgrades = new Dictionary<BuildingType, BuildingType>();
            // Every enum value except Business is checked, including None, and gets a parent entry
            // for each upgrade it lists.
            foreach(BuildingType t in Enum.GetValues(typeof(BuildingType)))
            {
                if (t == BuildingType.Business) continue;
                var u = this.GetUpgrades(t);

                if( u.Length > 0)
                {
                    foreach(var up in u)
                    {
                        // When two buildings list the same upgrade, the first in enum order wins
                        // as the recorded parent. A building listed among its own upgrades is not
                        // its own parent.
                        if (up != t && !this.Downgrades.ContainsKey(up))
                            this.Downgrades.Add(up, t);
                    }
                }

            }

        }

        /// <summary>
        /// Each lookup puts the parent at the front, so the result runs from the root down to the
        /// immediate parent, starts with None and leaves out the building itself. For example, with
        /// House→Cottage and Tenement→House recorded, Tenement gives [None, Cottage, House], and a
        /// building with no parent gives just [None].
        /// </summary>
        private List<BuildingType> GetDowngradeChain(BuildingType building)
        {
            var chain = new List<BuildingType>();
            var next = building;
            while(this.Downgrades.ContainsKey(next))
            {
                var d = this.Downgrades[next];
                chain.Insert(0, d);
                next = d;
            }

            chain.Insert(0, BuildingType.None);
            return chain;
        }

        /// <summary>
        /// Builds a new list of the seeded rivals on every call.
        /// </summary>
        public List<Rival> Rivals => _rivals.Keys.ToList();

        private Dictionary<Rival, RivalInfo> _rivals = new Dictionary<Rival, RivalInfo>();

        public PublicWorkRules PublicWorkRules = new PublicWorkRules();

        /// <summary>
        /// Housing groups by level: Cottage, then House, then Apartment and Tenement together at
        /// level 3.
        /// </summary>
        private List<BuildingType> _allHousing = new List<BuildingType>() { BuildingType.Cottage, BuildingType.House, BuildingType.Apartment, BuildingType.Tenement };
        private List<BuildingType> _level1Housing = new List<BuildingType>() { BuildingType.Cottage };
        private List<BuildingType> _level2Housing = new List<BuildingType>() { BuildingType.House };
        private List<BuildingType> _level3Housing = new List<BuildingType>() { BuildingType.Apartment, BuildingType.Tenement };

        private BuildingType[] _apothecaryUpgrade = new BuildingType[] { BuildingType.Apothecary };
        private BuildingType[] _waterwheelUpgrade = new BuildingType[] { BuildingType.Waterwheel };
        /// <summary>
        /// Arrays with two entries offer a choice of two upgrades from one building. Dock is paired
        /// with Shipyard, and so on.
        /// </summary>
        private BuildingType[] _dockUpgrade = new BuildingType[] { BuildingType.Dock, BuildingType.Shipyard };
        private BuildingType[] _portUpgrade = new BuildingType[] { BuildingType.Port };
        private BuildingType[] _quayUpgrade = new BuildingType[] { BuildingType.Quay };
        private BuildingType[] _collegeUpgrade = new BuildingType[] { BuildingType.College };
        private BuildingType[] _houseUpgrade = new BuildingType[] { BuildingType.House };
        private BuildingType[] _stableUpgrade = new BuildingType[] { BuildingType.Stable };
        private BuildingType[] _fortUpgrade = new BuildingType[] { BuildingType.Fort };
        private BuildingType[] _forgeUpgrade = new BuildingType[] { BuildingType.Forge };
        private BuildingType[] _smelterUpgrade = new BuildingType[] { BuildingType.Smelter };
        private BuildingType[] _studioUpgrade = new BuildingType[] { BuildingType.Studio };
        private BuildingType[] _mintUpgrade = new BuildingType[] { BuildingType.Mint };
        private BuildingType[] _stonemasonUpgrade = new BuildingType[] { BuildingType.Stonemason };
        private BuildingType[] _carpenterUpgrade = new BuildingType[] { BuildingType.Carpenter };
        private BuildingType[] _level1HarvestUpgrade = new BuildingType[] { BuildingType.Farm };
        private BuildingType[] _gatheringUpgrade = new BuildingType[] { BuildingType.GatheringHut };
        private BuildingType[] _tenementUpgrade = new BuildingType[] { BuildingType.Apartment, BuildingType.Tenement };
        private BuildingType[] _barracksUpgrade = new BuildingType[] { BuildingType.Barracks, BuildingType.TrainingGround };
        private BuildingType[] _blacksmithUpgrade = new BuildingType[] { BuildingType.Blacksmith, BuildingType.Armourer };
        private BuildingType[] _goldsmithUpgrade = new BuildingType[] { BuildingType.Goldsmith, BuildingType.Jeweller };
        private BuildingType[] _schoolUpgrade = new BuildingType[] { BuildingType.School, BuildingType.Academy };
        private BuildingType[] _workshopUpgrade = new BuildingType[] { BuildingType.Workshop, BuildingType.Joinery };
        #endregion constructor

        #region Board Setup
        //This is the list of tiles that can be present on the board at game start.  This is used (among other things) in resource rolls
        public IEnumerable<ResourceType> BoardResources()
        {
            // Returns a new list on each call, so callers may change it without affecting later
            // calls.
            return new List<ResourceType>
            {
                ResourceType.Metal,
                ResourceType.Stone,
                ResourceType.Wine,
                ResourceType.Wool,
                ResourceType.Iron
            };
        }

        #endregion Board Setup

        #region Building Rules

        public void UpgradeHousing(PlayerState currentPlayer, IGameState state, BuildingType newbuilding, BuildingType oldbuilding)
        {

            // The worker change is the new building's housing value minus the old one's. Apartment
            // is worth 3+2+1=6, Tenement 2+2+1=5, House 1+2=3 and Cottage 1. For example, going
            // from House to Apartment gives 6-3=+3 workers.
            var delta = 0;
            // A building type with no case here adds nothing. Building a Cottage where there was
            // None gives +1, and replacing a House with a non-housing building gives -3.
            switch (newbuilding)
            {
                case BuildingType.Apartment:
                    delta += HospitalApartmentValue;
                    delta += 2;
                    delta += 1;
                    break;
                case BuildingType.House:
                    delta += HospitalHouseValue;
                    delta += 2;
                    break;
                case BuildingType.Cottage:
                    delta += 1;
                    break;
                case BuildingType.Tenement:
                    delta += HospitalTenementValue;
                    delta += 2;
                    delta += 1;
                    break;
            }

            switch (oldbuilding)
            {
                case BuildingType.Apartment:
                    delta -= HospitalApartmentValue;
                    delta -= 2;
                    delta -= 1;
                    break;
                case BuildingType.House:
                    delta -= HospitalHouseValue;
                    delta -= 2;
                    break;
                case BuildingType.Cottage:
                    delta -= 1;
                    break;
                case BuildingType.Tenement:
                    delta -= HospitalTenementValue;
                    delta -= 2;
                    delta -= 1;
                    break;
            }

            // On a downgrade delta is negative, and it is passed as it is.
            state.RuleStateManager.IncrementWorker(currentPlayer, delta);
        }

        public ResourcePriceInfo AdjustPrice(ResourceType resource, int amount, PlayerState player, ITile targetTile, IGameState state)
        {
            // With no player the price is left unchanged and the saving is 0.
            if (player == null)
                return new ResourcePriceInfo(resource, amount, 0);

            var result = amount;
            var discount = 0;
            switch (resource)
            {
                case ResourceType.Wine:
                case ResourceType.Wool:

                    // The Wine/Wool discount adds one for each Scaffold, Joinery or Carpenter, two
                    // for each Workshop, and the larger of two Stonemason counts, one of them
                    // tripled.
                    discount =
                      (player.Buildings.Count(new BuildingType[] { BuildingType.Scaffold, BuildingType.Joinery, BuildingType.Carpenter })) +
                      (2 * (player.Buildings.Count(new BuildingType[] { BuildingType.Workshop })))
                      + (Math.Max((3 * BuildingCount(player, BuildingType.Stonemason, state)),
                            (BuildingCount(player, BuildingType.Stonemason, state, player))
                        )
                        );

                    // Floored at 1. For example, amount 5 with discount 7 gives a price of 1 and a
                    // saving of 4.
                    result = Math.Max(1, amount - discount);
                    break;

                // Gold with no target tile keeps its amount, apart from the floor of 1.
                case ResourceType.Gold:
                    if (targetTile != null)
                    {
                        // Terrain surcharge: Forest adds 3, Mountain adds 1, any other type adds
                        // 0.
                        result += targetTile.TileType == TileType.Forest ? 3 :
                        targetTile.TileType == TileType.Mountain ? 1 :
                        0;

                        var adjacents = targetTile.Adjacents(state.GameTiles);

                        // A Stonemason or Carpenter anywhere on the ring at distance 2 from the
                        // target gives the top discount of 3 right away. Ring positions with no
                        // tile on the board are skipped.
                        var g = new HexGrid<CubeCoordinate>().Ring(2, new CubeCoordinate(targetTile.coordinate));
                        var disc = 0;
                        foreach (var c in g)
                        {
                            if (!state.GameTiles.ContainsKey(c.Position)) continue;
                            var t = state.GameTiles[c.Position];
                            if (HasBuilding(t, BuildingType.Stonemason) || HasBuilding(t, BuildingType.Carpenter))
                            {
                                disc = 3;
                                break;
                            }
                        }

                        // Only if the ring found nothing are the adjacent tiles checked. The best
                        // building found there sets disc: Stonemason or Carpenter 3, Workshop or
                        // Joinery 2, Scaffold 1. A lower find never replaces a higher one.
                        if (disc != 3)

                            foreach (var t in adjacents)
                            {

                                if (disc <= 2 && (HasBuilding(t, BuildingType.Stonemason) || HasBuilding(t, BuildingType.Carpenter)))
                                {
                                    disc = 3;
                                    break;
                                }
                                if (disc <= 1 && (HasBuilding(t, BuildingType.Workshop) || HasBuilding(t, BuildingType.Joinery)))
                                    disc = 2;
                                if (disc == 0 && HasBuilding(t, BuildingType.Scaffold))
                                    disc = 1;
                            }

                        // Example: a Forest tile at amount 6 with an adjacent Workshop gives 6 + 3
                        // - 2 = 7, so the saving is -1.
                        discount += disc;

                    }

                    // Floored at 1, like the other discounted resources.
                    result = Math.Max(1, result - discount);
                    break;

                // Weapons and Jewellery get no discount, only the floor of 1. Resources with no
                // case keep their amount with a saving of 0.
                case ResourceType.Weapons:
                case ResourceType.Jewellery:
                    discount = 0;
                    result = Math.Max(1, amount - discount);
                    break;

            }


            // The third value is the saving. It is amount minus result, so it is zero when nothing
            // changed and negative when a surcharge or the floor raised the price.
            return new ResourcePriceInfo(resource, result, amount - result);
        }

        public int FavourRequiredForRewards(Rival rival, IGameState state)
        {
            // Gives the same value, 1, whatever the rival and state.
            return DucatsForOneInfluence;
        }
        #endregion Building Rules

        #region Resource Rolls, Start Positions

        public void GetStartingInfluence(PlayerState player)
        {
            // Each player starts with 5 influence added to what they already have.
            player.AdjustInfluence(5);
        }

        public void GetStartingResources(PlayerState player)
        {
            // Starting stock is 10 Gold and 3 each of the four other board resources except Iron.
            player.IncrementAmount(ResourceType.Gold, 10, true);
            player.IncrementAmount(ResourceType.Wool, 3, true);
            player.IncrementAmount(ResourceType.Metal, 3, true);
            player.IncrementAmount(ResourceType.Wine, 3, true);
            player.IncrementAmount(ResourceType.Stone, 3, true);
        }



        #endregion Resource Rolls, Start Positions

        #region trade
        /// <summary>
        /// Natural resources are the five board resources. In GetBankRate this list picks the
        /// smaller bank profit on withdrawals.
        /// </summary>
        public List<ResourceType> NaturalResources { get; set; } = new List<ResourceType>() { ResourceType.Iron, ResourceType.Stone, ResourceType.Wine, ResourceType.Wool, ResourceType.Metal };

        public List<ResourceType> Goods { get; set; } = new List<ResourceType>() { ResourceType.Sculpture, ResourceType.Jewellery, ResourceType.Silver, ResourceType.Weapons, ResourceType.Cloth };

        public List<ResourceType> TradeableResources { get; set; } = new List<ResourceType>() { ResourceType.Sculpture, ResourceType.Jewellery, ResourceType.Gold, ResourceType.Iron, ResourceType.Stone, ResourceType.Silver, ResourceType.Weapons, ResourceType.Wine, ResourceType.Wool, ResourceType.Cloth, ResourceType.Metal, ResourceType.Gem };

        /// <summary>
        /// Prestige changes by half the raid score, with integer division that truncates toward
        /// zero: a raid score of 7 gives -3. The attacker gains the full score in influence and the
        /// defender loses the same amount.
        /// </summary>
        public void AdjustScoresAfterPillage(int raidScore, PlayerState attacker, PlayerState defender, IGameState state)
        {

            state.City.SetPrestige(-raidScore / 2, attacker, state);
            attacker.AdjustInfluence(raidScore);
            defender.AdjustInfluence(-raidScore);

            // The attacker gains the full token count, but the defender's tokens stop at 0. If the
            // defender holds 1 token and 3 are taken, the attacker gains 3 and the defender ends
            // with 0.
            var tokens = GetPillageTokenCount(raidScore);
            attacker.RaidTokens += tokens;
            defender.RaidTokens = Math.Max(0, defender.RaidTokens - tokens);
        }

        public (bool IsValid, int originalAmount, int finalTotal, int playerHas, int playerCost, int bankCost) GetMarketConversion(ResourceType resource, int amount, PlayerState player, ExchangeType tradeType)
        {
            throw new NotImplementedException("We no longer support this");
        }

        #endregion trade

        /// <summary>
        /// Gets the min and max amount the bank will buy a resource for, according to the player's buildings, rival rewards and the rival being traded with
        /// </summary>
        /// <param name="resource">The resource the bank is buying</param>
        /// <param name="player">The player selling it</param>
        /// <returns>A max and min buy, both as integers</returns>
        public (int, int) GetBankLimit(ResourceType resource, PlayerState player, IGameState state, Rival rival)
        {
            // This depends on the rival being traded with. The +4 further down depends instead on
            // whether Rome qualifies for rewards.
            bool isRomeJewellery = (rival == Rival.Rome) && resource == ResourceType.Jewellery;

            // Each Dock adds 1 and each Port adds 2 to both limits. For example, one Dock and one
            // Port make both limits 5 + 3 = 8, and the maximum is 10 when Milan qualifies.
            int dockAndPortBonus = player.Buildings.Count(new[] { BuildingType.Dock })
                                    + (2 * (player.Buildings.Count(new[] { BuildingType.Port })));
            int milanRewardBonus = state.RuleStateManager.DoesCityQualifyForRewards(Rival.Milan.Name) ? 2 : 0;
            int minbuy = dockAndPortBonus + 5;
            int maxbuy = dockAndPortBonus + 5 + milanRewardBonus;

            // The studio owner is the first player in state.Players who holds a Studio. If there
            // is one, both limits rise by the player count, and by 2 more for the owner
            // themselves.
            var studioOwner = state.Players.FirstOrDefault(x => x.Buildings.Count(new BuildingType[] { BuildingType.Studio }) > 0);

            if(studioOwner != null)
            {
                minbuy += state.Players.Count;
                maxbuy += state.Players.Count;

                if (studioOwner.ID == player.ID)
                {
                    minbuy += 2;
                    maxbuy += 2;
                }
            }

            // This comes after the studio additions, so trading Jewellery with Rome always has a
            // minimum of 0 whatever the bonuses.
            if (isRomeJewellery) minbuy = 0;

            if (state.RuleStateManager.DoesCityQualifyForRewards(Rival.Rome.Name) && resource == ResourceType.Jewellery)
                maxbuy += 4;


            return (minbuy, maxbuy);
        }

        /// <summary>
        /// Gets the rate at which the bank buys/sells a resource
        /// </summary>
        /// <param name="resource">The resource the bank is trading</param>
        /// <param name="player">The player trading with the bank</param>
        /// <param name="givingResourcesToBank">True if the player came to the bank with resources, false if the player is withdrawing resources from the bank</param>
        /// <param name="currentSellRate">The current sell rate</param>
        /// <returns>The rate at which the bank trades</returns>
        public int GetBankRate(ResourceType resource, PlayerState player, IGameState state, bool givingResourcesToBank, int currentSellRate, int resourcesSoldThisTurn)
        {
            // Milan's bonus applies only to Goods and only when a state is given and Milan
            // qualifies for rewards.
            bool hasMilanGoodsBonus = state == null ? false : state.RuleStateManager.DoesCityQualifyForRewards(Rival.Milan.Name) && Goods.Contains(resource) ? true : false;
            // When nobody owns a Studio the ?.ID gives null, the comparison is false, and the
            // player is not treated as the owner.
            bool isFirstStudioOwner = (player == null) ? false : player.ID == state.Players.FirstOrDefault(x => x.Buildings.Count(new BuildingType[] { BuildingType.Studio }) > 0)?.ID ? true : false;


            // Every rate is returned as a negative number. Gem ignores the direction: -3 with a
            // Carpenter, otherwise -4 with a Stonemason, otherwise -5.
            if (resource == ResourceType.Gem)
                return (player.Buildings.Count(new BuildingType[] { BuildingType.Carpenter }) > 0) ? -3 : ((BuildingCount(player, BuildingType.Stonemason, state, player) > 0) ? -4 : -5);
            else if (resource == ResourceType.Silver)
                return givingResourcesToBank ? -8 + (isFirstStudioOwner ? -1 : 0) + (hasMilanGoodsBonus ? -1 : 0) : -12;
            else if (resource == ResourceType.Jewellery)
                return givingResourcesToBank ? -7 + (isFirstStudioOwner ? -1 : 0) + (hasMilanGoodsBonus ? -1 : 0) : -11;
            else if (resource == ResourceType.Iron)
                return givingResourcesToBank ? -4 + (isFirstStudioOwner ? -1 : 0) : -6;
            else
                return givingResourcesToBank ? -currentSellRate + (isFirstStudioOwner ? -1 : 0) + (hasMilanGoodsBonus ? -1 : 0) : -(currentSellRate + (NaturalResources.Contains(resource) ? BankProfitOnNaturalResources : BankProfitOnGoods));


        }

        /// <summary>
        /// Gets the bank's initial sell rate for a given resource.
        /// </summary>
        public int BankInitialSellRate(ResourceType resource)
        {
            // Resources not listed, such as Gold and Gem, throw an ArgumentException.
            switch (resource)
            {
                case ResourceType.Iron:
                    return 4;
                case ResourceType.Silver:
                    return 8;
                case ResourceType.Stone:
                case ResourceType.Wool:
                case ResourceType.Wine:
                case ResourceType.Metal:
                    return 2;
                case ResourceType.Cloth:
                case ResourceType.Bricks:
                case ResourceType.Weapons:
                case ResourceType.Sculpture:
                    return 5;
                case ResourceType.Jewellery:
                    return 7;
                default:
                    throw new ArgumentException("Wrong value in resource: " + resource.ToString());
            }
        }

        /// <summary>
        /// Gets the bank's initial stock for a given resource.  150 for gold, 50 for everything else.
        /// </summary>
        public int BankGetInitialAmount(ResourceType resource, int playerCount)
        {

            if (resource == ResourceType.Gold)
                return 150;

            return 50;
        }
    }
}
