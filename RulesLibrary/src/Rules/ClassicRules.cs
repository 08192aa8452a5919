/*
 * Encodes one complete rule set for a tile-and-building game. It covers the three turn phases and
 * their action costs, building prices with discount buildings applied, and tile purchase,
 * planting, farming and garrisoning checks. It also covers pillage scoring, the rival and bank
 * exchange arithmetic, resource conversion rates and the end-of-turn payouts. Game data lives in
 * the PlayerState, ITile and IGameState objects passed to each method; the class itself holds only
 * the injected resolver, logger and math abstraction, RuleText, the phase list, a PublicWorkRules
 * instance and fixed resource lists. Many check methods take an onlyCheck-style flag so the same
 * code can validate without changing state and then apply. EndTurn drives the turn change: it
 * resets exchange counters and cycles workers, then runs EndOfTurnTriggers, then clears the farmed
 * and pillaged flags before the next turn starts at phase 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Implementations.Builders;
using TransportTypes;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;
using HexGridStandard;
using BuildingType = TransportTypes.GameTypes.BuildingType;
using ExchangeType = TransportTypes.GameTypes.ExchangeType;
using PublicWorkType = TransportTypes.GameTypes.PublicWorkType;
using Math = System.Math;
using PhaseActionResult = RulesLibrary.Implementations.PhaseActionResult;
using ResourceType = TransportTypes.GameTypes.ResourceType;
using Vector3 = HexGridStandard.Vector3;

namespace RulesLibrary.Rules
{
    public class ClassicRules : IRules
    {
        /// <summary>
        /// Creates the ActionResult values for CanPlantResource and ConvertResources; the other
        /// check methods build ActionResult objects directly with new, so swapping the resolver
        /// changes only those two paths.
        /// </summary>
        private IActionResultResolver _actionCreator;

        /// <summary>
        /// Every use goes through ?. so a null logger is tolerated; all the messages in this class
        /// are written with LogLevel.Off.
        /// </summary>
        private IGameLogicLogger _logger;
        /// <summary>
        /// Inside this class the unqualified name Math binds to this field rather than to the
        /// System.Math alias, because member lookup comes before using aliases. So every plain
        /// Math.Max or Math.Min call below runs through the injected IMathAbstraction, while calls
        /// written as System.Math.Max, System.Math.Ceiling or System.Math.Abs bypass it.
        /// </summary>
        public IMathAbstraction Math;
        /// <summary>
        /// Matches the three PhaseInfo objects that Build returns, whose Order values run from 0 to
        /// 2.
        /// </summary>
        private const int numberOfPhases = 3;
        /// <summary>
        /// These read-only properties expose the constants below through IRules; the pool sizes
        /// give 5 ready, 0 busy and 5 resting workers at the start.
        /// </summary>
        public int ReadyPoolAtStart { get => readyPoolAtStart; }
        public int NumberOfPhases { get => numberOfPhases; }
        public int WorkersForFarming { get => workersForFarming; }
        public int ExpertPloughmenReq { get => expertPloughmenReq; }
        public int FertilityRitesHarvest { get => fertilityRitesHarvest; }
        public int BusyPoolAtStart { get => busyPoolAtStart; }
        public int RestingPoolAtStart { get => restingPoolAtStart; }
        public int RegularHarvest { get => regularHarvest; }

        public IRuleText RuleText { get; set; }
        /// <summary>
        /// Assigned once in the constructor from Build; with no setter, the list object cannot be
        /// replaced after construction.
        /// </summary>
        public List<PhaseInfo> Phases { get; }

        /// <summary>
        /// One worker is the price FarmResource charges for each farm action.
        /// </summary>
        const int workersForFarming = 1;
        const int expertPloughmenReq = 0;
        const int fertilityRitesHarvest = 2;
        const int readyPoolAtStart = 5;
        const int busyPoolAtStart = 0;
        const int restingPoolAtStart = 5;
        /// <summary>
        /// Base yield of a resource tile; FarmResource and the end-of-turn harvest in
        /// EndOfTurnTriggers both start from this value of 1 and add the building bonus.
        /// </summary>
        const int regularHarvest = 1;

        /// <summary>
        /// Builds the three phases in play order. Each ActionInfo names an action and may set a
        /// cost and ExecuteOnClick; where Cost is omitted the ActionInfo's own default applies.
        /// Every cost listed in this method is either one Influence or an empty list.
        /// </summary>
        private List<PhaseInfo> Build()
        {
            // The expansion phase offers only tile buying, with no cost or click flag set here.
            var expansion = new PhaseInfo()
            {
                Name = "Phase 1: Expansion",
                Order = 0,
                Actions = new List<ActionInfo>()
                {
                    new ActionInfo()
                    {
                        Name = Implementations.Base.ActionName.BuyTile
                    }
                }
            };
            var build = new PhaseInfo()
            {
                Name = "Phase 2: Development",
                Order = 1,
                Actions = new List<ActionInfo>()
                {
                    new ActionInfo()
                    {
                        // FarmResource and Garrison set neither Cost nor ExecuteOnClick; their
                        // real prices come from FarmResource (workers) and GarrisonTile (weapons
                        // plus a worker check). PlantResource sets only ExecuteOnClick, its price
                        // coming from GetPlantingCost, and the last three actions cost one
                        // Influence and execute on click.
                        Name = Implementations.Base.ActionName.FarmResource 
                    },
                    new ActionInfo()
                    {
                        Name = Implementations.Base.ActionName.Garrison,
                    },
                    new ActionInfo()
                    {
                        Name = Implementations.Base.ActionName.PlantResource,
                        ExecuteOnClick = true
                    },
                    new ActionInfo()
                    {
                        Name = Implementations.Base.ActionName.ConstructBuilding,
                        Cost = new List<KeyValuePair<ResourceType, int>>(){new KeyValuePair<ResourceType, int>(ResourceType.Influence, 1)},
                        ExecuteOnClick = true
                    },
                    new ActionInfo()
                    {
                        Name = Implementations.Base.ActionName.UpgradeBuilding,
                        Cost = new List<KeyValuePair<ResourceType, int>>(){new KeyValuePair<ResourceType, int>(ResourceType.Influence, 1)},
                        ExecuteOnClick = true
                    },
                    new ActionInfo()
                    {
                        Name = Implementations.Base.ActionName.ConvertResource,
                        Cost = new List<KeyValuePair<ResourceType, int>>(){new KeyValuePair<ResourceType, int>(ResourceType.Influence, 1)},
                        ExecuteOnClick = true
                    },
                }
            };
            var interaction = new PhaseInfo()
            {
                Name ="Phase 3: Interaction",
                Order = 2,
                Actions = new List<ActionInfo>()
                {
                    new ActionInfo()
                    {
                        // Trade, AttackNeighbour and ConstructWonder cost one Influence; Pillage
                        // and ConstructFoundation get explicit empty cost lists. Four of the five
                        // entries set Action to null explicitly, and only ConstructWonder sets
                        // ExecuteOnClick.
                        Name = Implementations.Base.ActionName.Trade,
                        Cost = new List<KeyValuePair<ResourceType, int>>(){new KeyValuePair<ResourceType, int>(ResourceType.Influence, 1)},
                        Action = null
                    },
                    new ActionInfo()
                    {
                        Name = Implementations.Base.ActionName.AttackNeighbour,
                        Cost = new List<KeyValuePair<ResourceType, int>>(){new KeyValuePair<ResourceType, int>(ResourceType.Influence, 1)},
                        Action =null
                    },
                    new ActionInfo()
                    {
                        Name = Implementations.Base.ActionName.ConstructWonder,
                        Cost = new List<KeyValuePair<ResourceType, int>>(){new KeyValuePair<ResourceType, int>(ResourceType.Influence, 1)},
                        ExecuteOnClick = true
                    },
                    new ActionInfo()
                    {
                        Name = Implementations.Base.ActionName.Pillage,
                        Cost = new List<KeyValuePair<ResourceType, int>>(),
                        Action = null
                    },
                    new ActionInfo()
                    {
                        Name = Implementations.Base.ActionName.ConstructFoundation,
                        Cost = new List<KeyValuePair<ResourceType, int>>(),
                        Action = null
                    },
                }
            };
        // The list order matches the Order values 0, 1 and 2.
        return new List<PhaseInfo>(){expansion, build,interaction};
        }
        /// <summary>
        /// Supplies the per-work bonus and fee numbers used by GetDefendValues, EndOfTurnTriggers,
        /// EndOfTurnSchoolTrackCalculation and the ObservationTower and KnowledgeCollege prices. It
        /// is a public field, so callers can replace the instance.
        /// </summary>
        public PublicWorkRules PublicWorkRules = new PublicWorkRules();

        /// <summary>
        /// Stores the injected services and builds Phases; the logger may be null because every use
        /// of it is null-conditional.
        /// </summary>
        public ClassicRules(IActionResultResolver resolver, IGameLogicLogger logger, IMathAbstraction math)
        {
            _logger = logger;
            _actionCreator = resolver;
            Math = math;
            Phases = Build();
        }

        /// <summary>
        /// Twelve resource types, Ducats among them, marked as tradeable.
        /// </summary>
        public List<ResourceType> TradeableResources { get; set; } = new List<ResourceType>()
        {
            ResourceType.Tools,
            ResourceType.Fabric,
            ResourceType.Ducats,
            ResourceType.Stone,
            ResourceType.Ore,
            ResourceType.Wine,
            ResourceType.Vegetables,
            ResourceType.Bread,
            ResourceType.Wood,
            ResourceType.Meat,
            ResourceType.Weapons,
            ResourceType.Fish
        };
        /// <summary>
        /// The five raw resources. GetBankRate adds a surcharge of 2 instead of 6 for these,
        /// BankTradeModifier uses its /4 step for them, and EndOfTurnTriggers pays Piazza and
        /// shared trade income into each of them.
        /// </summary>
        public List<ResourceType> NaturalResources { get; set; } = new List<ResourceType>()
        { ResourceType.Stone, ResourceType.Ore, ResourceType.Wood, ResourceType.Meat, ResourceType.Fish };

        /// <summary>
        /// The six processed goods; EndOfTurnTriggers adds the shared trade income (sharedRich) to
        /// each of these once per turn.
        /// </summary>
        public List<ResourceType> Goods { get; set; } = new List<ResourceType>()
        {
            ResourceType.Tools,
            ResourceType.Fabric,
            ResourceType.Wine,
            ResourceType.Vegetables,
            ResourceType.Bread,
            ResourceType.Weapons
        };

        /// <summary>
        /// Buying one influence costs 3 ducats, while SellInfluenceForGold and InfluenceRate pay
        /// only 2 ducats per influence sold, so a buy-then-sell round trip loses 1 ducat per
        /// influence.
        /// </summary>
        public int DucatsToBuyOneInflunce { get; } = 3;

        /// <summary>
        /// Holds the same five types as NaturalResources in a different order, returned as a new
        /// list on each call so callers may modify it.
        /// </summary>
        public IEnumerable<ResourceType> BoardResources() => new List<ResourceType>()
        {
            ResourceType.Fish, ResourceType.Ore, ResourceType.Wood, ResourceType.Meat, ResourceType.Stone
        };

        /// <summary>
        /// Adds ready workers when housing is upgraded: 1 for WorkingClassTenements and 3 for
        /// PatricianLodgings, nothing for any other type. The count depends only on the target
        /// building, not on the housing it replaces.
        /// </summary>
        public void UpgradeHousing(PlayerState currentPlayer, BuildingType building)
        {
           if(building == BuildingType.WorkingClassTenements) currentPlayer.AddWorkers(1, ResourceType.ReadyPool, false);
           if (building == BuildingType.PatricianLodgings) currentPlayer.AddWorkers(3, ResourceType.ReadyPool, false);
        }

        /// <summary>
        /// Performs no state change; finished-work bonuses are recomputed each turn in
        /// EndOfTurnTriggers from state.City.IsFinished, so nothing has to be recorded at
        /// completion time.
        /// </summary>
        public void OnPublicWorkCompletion(PublicWorkType workType, IGameState state, ITile tile, PlayerState currentPlayer)
        {
            // prestige will be given at the end-of-turn phase
        }

        /// <summary>
        /// Returns the price of one resource line after building discounts. Only Bread, Fabric,
        /// Wood and Vegetables are reduced; every other resource keeps its amount and reports 0
        /// saved, and reduced prices are clamped with Math.Max(1, …). A null player gets the
        /// unadjusted amount from the two-argument ResourcePriceInfo constructor. Other players'
        /// discount buildings also help: the larger of twice your own count and the other players'
        /// total is used.
        /// </summary>
        public ResourcePriceInfo AdjustPrice(ResourceType resource, int amount, PlayerState player, IGameState state)
        {
            if (player == null) return new ResourcePriceInfo(resource, amount);
            var priceArg = amount;
            int resourcesSaved = 0;
            switch (resource)
            {
                // Bread example: 1 Fowlery, 1 own DominicanMonastery and 3 monasteries among other
                // players give saved = 1 + Max(2, 3) = 4, so an amount of 10 costs 6 and an amount
                // of 3 costs 1.
                case ResourceType.Bread:
                    resourcesSaved =  player.Buildings.Count(BuildingType.Fowlery) +
                                     Math.Max(2 * BuildingCount(player, BuildingType.DominicanMonastery, state),
                                     BuildingCount(player, BuildingType.DominicanMonastery, state, player));
                    priceArg = Math.Max(1, amount - resourcesSaved);
                    break;
                // Fabric uses the same formula with Foundry and AugustinianForge in place of
                // Fowlery and DominicanMonastery.
                case ResourceType.Fabric:
                    resourcesSaved = player.Buildings.Count(BuildingType.Foundry) +
                                     Math.Max(2 * BuildingCount(player, BuildingType.AugustinianForge, state),
                                         BuildingCount(player, BuildingType.AugustinianForge, state, player));
                    priceArg = Math.Max(1, amount - resourcesSaved);
                    break;
                // Wood counts foundries twice: 2 per Foundry plus, per Foundry, the forge term.
                // Example: 1 Quay, 2 Foundries, 1 own AugustinianForge and none elsewhere give 1 +
                // 4 + 2 * Max(2, 0) = 9 saved, so 10 Wood costs 1 and 4 Wood also costs 1.
                case ResourceType.Wood:
                    var foundries = player.Buildings.Count(BuildingType.Foundry);
                    resourcesSaved = player.Buildings.Count(BuildingType.Quay) +
                                     foundries * 2 +
                                     foundries * Math.Max(2 * BuildingCount(player, BuildingType.AugustinianForge, state),BuildingCount(player, BuildingType.AugustinianForge, state, player));
                    priceArg = Math.Max(1, amount - resourcesSaved);
                    break;
                // Vegetables mirror the Wood case with Fowlery and DominicanMonastery, with Quay
                // counting for both. Example: 1 Fowlery, no Quay and no monasteries anywhere give
                // 0 + 2 + 1 * 0 = 2 saved, so 6 Vegetables cost 4.
                case ResourceType.Vegetables:
                    var fowleries = player.Buildings.Count(BuildingType.Fowlery);
                    resourcesSaved = player.Buildings.Count(BuildingType.Quay) +
                                     fowleries * 2 +
                                     fowleries * Math.Max(2*BuildingCount(player,BuildingType.DominicanMonastery,state),BuildingCount(player, BuildingType.DominicanMonastery, state, player));
                    priceArg = Math.Max(1, amount - resourcesSaved);
                    break;
                // Ducats and Tools take no discount, exactly like the resources that match no case
                // at all.
                case ResourceType.Ducats:
                    break;
                case ResourceType.Tools:
                    break;
            }
            // resourcesSaved is the raw discount, not the amount actually removed; when the floor
            // of 1 applies, the reported saving exceeds amount minus price, as in the 4 Wood
            // example saving 9.
            return new ResourcePriceInfo(resource, priceArg, resourcesSaved);
        }

        /// <summary>
        /// Every player starts with 5 influence, applied through AdjustInfluence.
        /// </summary>
        public void GetStartingInfluence(PlayerState player)
        {
            player.AdjustInfluence(5);
        }
        /// <summary>
        /// Starting stock is 5 each of Ducats, Meat, Fish, Wood and Ore; Stone and all goods are
        /// not touched here.
        /// </summary>
        public void GetStartingResources(PlayerState player)
        {
            player.IncrementAmount(ResourceType.Ducats,5);
            player.IncrementAmount(ResourceType.Meat,5);
            player.IncrementAmount(ResourceType.Fish,5);
            player.IncrementAmount(ResourceType.Wood,5);
            player.IncrementAmount(ResourceType.Ore,5);
        }

        /// <summary>
        /// Applies the result of a raid. SetPrestige is called for the attacker with minus half the
        /// raid score, using integer division that truncates toward zero, so a score of 7 gives -3.
        /// The full score moves as influence from defender to attacker. Tokens from
        /// GetPillageTokenCount are added to the attacker and removed from the defender, whose
        /// count is floored at 0 through Math.Max; the attacker's gain is not limited by what the
        /// defender held.
        /// </summary>
        public void AdjustScoresAfterPillage(int raidScore, PlayerState attacker, PlayerState defender, IGameState state)
        {
            state.City.SetPrestige(-raidScore / 2, attacker, state);
            attacker.AdjustInfluence(raidScore);
            defender.AdjustInfluence(-raidScore);
            var pillageTokens = GetPillageTokenCount(raidScore);
            attacker.RaidTokens += pillageTokens;
            defender.RaidTokens = Math.Max(0, defender.RaidTokens - pillageTokens);
        }

        /// <summary>
        /// Computes, without changing anything, the outcome of trading amount units of a resource
        /// with the rival. It returns success, the ducat change (negative means ducats leave the
        /// player in AdjustBasedOnResourceExchange), prestige, influence (always 0), the resource
        /// amount and the steps counted against the rival limit. An amount of 0 succeeds with all
        /// zeros before the rates are read. Prestige is the per-unit prestige for the trade type
        /// times the full amount, and it is returned even when success is false.
        /// </summary>
        public (bool success, int ducats, int prestige, int influence, int resourceAmount, int transactionAmount) GetMarketConversion(ResourceType resource, int amount,
            PlayerState player, ExchangeType tradeType)
        {
            if (amount == 0) return (true, 0, 0, 0, 0, 0);
            // Rate gives the player's current sell and buy rates for this resource; the two
            // branches below use them in opposite roles.
            var (sellRate, buyRate) = player.ExchangeRates.Rate(resource);
            var prestige = player.ExchangeRates.Prestige(tradeType) * amount;
            int transactionAmount = amount;
            double calc = 0;
            bool ? success;
            int ducats;
            // Selling branch: calc = ceiling(amount / buyRate) steps, each priced at sellRate
            // ducats. Example: amount 5, buyRate 2 and sellRate 3 give calc 3, ducats -9 and
            // resource amount -3; it succeeds only if the player holds at least 9 ducats and 3
            // steps fit in the remaining rival limit.
            if (tradeType == ExchangeType.Selling)
            {
                // The float cast makes the division fractional so Ceiling counts a partial step as
                // a whole one; with integer division the quotient would already be truncated and
                // Ceiling would change nothing.
                calc = System.Math.Ceiling((float)amount / buyRate);
                ducats = -(int)(calc * sellRate);
                // The remaining limit is GetRivalLimit minus ExchangeRates.ActionCount for this
                // resource; GetRivalLimit computes its value from the player's buildings, so the
                // null rival passed here is not dereferenced.
                success = player.GetAmount(ResourceType.Ducats) >= System.Math.Abs(ducats) && calc <= (GetRivalLimit(null, resource, player) - player.ExchangeRates.ActionCount(resource));
                transactionAmount = -(int)calc;
            }
            else
            {
                 // Buying branch: units = amount / sellRate whole units, each paid buyRate ducats.
                 // Example: amount 7, sellRate 3 and buyRate 2 give units 2, calc 3 and ducats 4,
                 // the returned resource amount is the full 7, and the limit check uses 3. An
                 // amount below sellRate gives units 0 and fails.
                 int units = amount / sellRate;
                 calc = System.Math.Ceiling((float)amount / sellRate);
                success =  units > 0 &&  calc <= (GetRivalLimit(null, resource, player) - player.ExchangeRates.ActionCount(resource));
                ducats = units * buyRate;
            }

            // Both branches assign success, so reading .Value here does not meet a null.
            return (success.Value, ducats, prestige, 0, transactionAmount,(int)calc);
        }

        /// <summary>
        /// Returns the bank's per-unit rate as a negative number. The current sell rate is shifted
        /// by BankTradeModifier for this turn's net trade and clamped with Math.Max(1, …); giving
        /// to the bank uses that rate, while taking from it adds 2 for natural resources or 6
        /// otherwise. Example: Wood at rate 2 with 8 sold gives 4, so -4 to give and -6 to take;
        /// Wine at 4 with 3 sold gives 6, so -6 and -12.
        /// </summary>
        public int GetBankRate(ResourceType resource, bool givingResourcesToBank, int currentSellRate, int resourcesSoldThisTurn)
        {
            var modifiedRate = currentSellRate + BankTradeModifier(resource, resourcesSoldThisTurn);
            modifiedRate = Math.Max(1, modifiedRate);
            return givingResourcesToBank ? -modifiedRate : -(modifiedRate + (NaturalResources.Contains(resource) ? 2 : 6));
        }

        /// <summary>
        /// Starting sell rate is 2 for the five natural resources and 4 for the six goods. Any
        /// other value, such as Ducats or Workers, throws ArgumentException, so callers must pass
        /// only these eleven types.
        /// </summary>
        public int BankInitialSellRate(ResourceType resource)
        {
            switch (resource)
            {
                case ResourceType.Stone:
                case ResourceType.Ore:
                case ResourceType.Wood:
                case ResourceType.Meat:
                case ResourceType.Fish:
                    return 2;

                case ResourceType.Wine:
                case ResourceType.Fabric:
                case ResourceType.Bread:
                case ResourceType.Weapons:
                case ResourceType.Vegetables:
                case ResourceType.Tools:
                    return 4;

                default:
                    throw new ArgumentException("Wrong value in resource: " + resource.ToString());
            }
        }

        /// <summary>
        /// Bank stock scales with players: 30 ducats or 10 of any other resource per player, so 4
        /// players start the bank with 120 ducats and 40 of each other type.
        /// </summary>
        public int BankGetInitialAmount(ResourceType resource, int playerCount)
        {
            if (resource == ResourceType.Ducats) return 30 * playerCount;
            else return 10 * playerCount;
        }

        /// <summary>
        /// Creates a new dictionary of four public works on each call, so callers never share
        /// PublicWork objects between calls. Each work receives three components from
        /// WorkComponentBuilder in chain, arb, mast order, with numbers whose meaning is defined by
        /// the builder. The variable prefixes do not follow the keys: the bib components go to
        /// CityHall and the lr components to BibliotekaMarciana, and the key passed to works.Add is
        /// what other code looks up.
        /// </summary>
        public Dictionary<PublicWorkType, PublicWork> ResetPublicWorks()
        {
            var works = new Dictionary<PublicWorkType, PublicWork>();
            var durChain = new WorkComponentBuilder(1).AddCosts(8, 2).AddGoods(0, 0, 4, 0,0).AddMined(0, 0, 8).Build();
            var durArb = new WorkComponentBuilder(6).AddCosts(0, 1).AddGoods(0, 0, 2, 0,0).AddMined(0, 0, 4).Build();
            var durMast = new WorkComponentBuilder(1).AddCosts(1, 0).AddGoods(0, 0, 1, 0,0).AddMined(0, 0, 1).Build();
            works.Add(PublicWorkType.Kronborg, new PublicWork(PublicWorkType.Kronborg, 3, 2, 4, durChain, durArb, durMast));

            var bibChain = new WorkComponentBuilder(1).AddCosts(10, 2).AddGoods(0, 0, 3, 0,0).AddMined(0, 0, 4).Build();
            var bibArb = new WorkComponentBuilder(4).AddCosts(0, 0).AddGoods(0, 0, 1, 0,0).AddMined(0, 0, 4).Build();
            var bibMast = new WorkComponentBuilder(1).AddCosts(4, 0).AddMined(0, 0, 1).Build();
            works.Add(PublicWorkType.CityHall, new PublicWork(PublicWorkType.CityHall, 2, 5, 3, bibChain, bibArb, bibMast));

            var sizChain = new WorkComponentBuilder(1).AddCosts(6, 1).AddGoods(0, 0, 2, 0,0).AddMined(0, 0, 2).Build();
            var sizArb = new WorkComponentBuilder(3).AddCosts(0, 1).AddMined(0, 0, 1).Build();
            // The LaRotonda mast component gets no costs, goods or mined amounts added.
            var sizMast = new WorkComponentBuilder(1).Build();
            works.Add(PublicWorkType.LaRotonda, new PublicWork(PublicWorkType.LaRotonda, 1, 2, 1, sizChain, sizArb, sizMast));

            var lrChain = new WorkComponentBuilder(1).AddCosts(14, 4).AddGoods(0, 0, 4, 0,0).AddMined(0, 0, 10).Build();
            var lrArb = new WorkComponentBuilder(7).AddCosts(3, 2).AddMined(0, 0, 2).AddGoods(0, 0, 1, 0,0).Build();
            var lrMast = new WorkComponentBuilder(1).AddCosts(4, 0).AddMined(0, 0, 1).Build();
            works.Add(PublicWorkType.BibliotekaMarciana, new PublicWork(PublicWorkType.BibliotekaMarciana, 1, 2, 1, lrChain, lrArb, lrMast));
            return works;
        }

        /// <summary>
        /// Steps once from targetTile in the given direction and returns that neighbour only when
        /// it is on the board and owned by player. Off-board, unowned and foreign tiles all give
        /// null, so a non-null result is always one of the player's own tiles next to the target.
        /// </summary>
        public ITile GetAttackInformation(ITile targetTile, PlayerState player, HexGridStandard.HexDirections direction, IGameState state)
        {
            var neighborCoordinates = new CubeCoordinate(targetTile.coordinate).Neighbour(direction);
            if (state.GameTiles.ContainsKey(neighborCoordinates.Position))
            {
                var neighborTile = state.GameTiles[neighborCoordinates.Position];
                if (neighborTile.Owner == null || neighborTile.Owner != player.ID) return null;
                else
                    return neighborTile;
            }
            else return null;
        }

        /// <summary>
        /// Sums attack strength from the attacker's own tiles among the target and its neighbours.
        /// Each such tile adds GetAttackPoints for its building to Total and to the matching
        /// per-type field, and owning any Arsenal anywhere adds 1 more as ArsenalBonus. Example:
        /// attacker-owned Stables and Barracks next to the target plus an Arsenal elsewhere give
        /// Total 2 + 1 + 1 = 4.
        /// </summary>
        public PillageValues GetAttackValues(PlayerState attacker, ITile targetTile, IGameState state)
        {
            var pillageCalc = new PillageValues();
            var neighbors = targetTile.Neighbours(state.GameTiles);
            // The target is appended to its own neighbours, so a target tile owned by the attacker
            // would count too.
            var listOfTilesToCheck = neighbors.Concat(new List<ITile>() { targetTile }).ToList();
            foreach (var x in listOfTilesToCheck)
            {
                if (x.Owner == attacker.ID)
                {
                    // GetAttackPoints returns 0 for Castle and EntrenchedFort, so the d != 0 gate
                    // keeps the Castle and Forts fields at 0 in attack results; only Stables,
                    // Arsenal and Barracks contribute.
                    var d = GetAttackPoints(x.BuildingType);
                    if (d != 0)
                    {
                        pillageCalc.Total += d;
                        if (x.BuildingType == BuildingType.Barracks) pillageCalc.Barracks += d;
                        else if (x.BuildingType == BuildingType.Stables) pillageCalc.Stables += d;
                        else if (x.BuildingType == BuildingType.Arsenal) pillageCalc.Arsenal += d;
                        else if (x.BuildingType == BuildingType.Castle) pillageCalc.Castle += d;
                        else if (x.BuildingType == BuildingType.EntrenchedFort) pillageCalc.Forts += d;
                    }
                }
            }
            if (attacker.Buildings.Count(BuildingType.Arsenal) > 0)
            {
                pillageCalc.Total += 1;
                pillageCalc.ArsenalBonus = 1;
            }

            return pillageCalc;
        }

        /// <summary>
        /// Mirrors GetAttackValues for the defender. It uses defence points from the defender's own
        /// tiles in the target area, a Kronborg bonus for each such tile carrying a completed
        /// Kronborg, and +1 CastleBonus if the defender owns any Castle. Example: the target tile
        /// holding the defender's Castle (4), an adjacent defender Barracks (1) and the castle
        /// bonus give Total 6.
        /// </summary>
        public PillageValues GetDefendValues(PlayerState defender, ITile targetTile, IGameState state)
        {
            var pillageCalc = new PillageValues();
            var neighbors = targetTile.Neighbours(state.GameTiles);
            var listOfTilesToCheck = neighbors.Concat(new List<ITile>() { targetTile }).ToList();
            foreach (var x in listOfTilesToCheck)
            {
                if (x.Owner == defender.ID)
                {
                    // The Kronborg bonus goes only into Total, not into a per-type field, and is
                    // added before the building lookup, so it counts even on tiles whose building
                    // scores 0. Completion is read from CompletedWorks here, while
                    // EndOfTurnTriggers uses City.IsFinished.
                    if(x.PublicWorkType == PublicWorkType.Kronborg && state.City.CompletedWorks.ContainsKey(PublicWorkType.Kronborg)) pillageCalc.Total += PublicWorkRules.KronborgDefenseBonus(defender);
                    var d = GetDefensePoints(x.BuildingType);
                    if (d != 0)
                    {
                        pillageCalc.Total += d;
                        if (x.BuildingType == BuildingType.Barracks) pillageCalc.Barracks += d;
                        else if (x.BuildingType == BuildingType.Stables)
                        {
                            pillageCalc.Stables += d;
                        }
                        else if (x.BuildingType == BuildingType.Arsenal) pillageCalc.Arsenal += d;
                        else if (x.BuildingType == BuildingType.Castle) pillageCalc.Castle += d;
                        else if (x.BuildingType == BuildingType.EntrenchedFort) pillageCalc.Forts += d;
                    }
                }
            }
            if (defender.Buildings.Count(BuildingType.Castle) > 0)
            {
                pillageCalc.Total += 1;
                pillageCalc.CastleBonus = 1;
            }

            return pillageCalc;
        }

        /// <summary>
        /// Attack strength per building: Arsenal 4, Stables 2, Barracks 1, anything else 0.
        /// </summary>
        public int GetAttackPoints(BuildingType building)
        {
            switch (building)
            {
                case BuildingType.Stables:
                    return 2;
                case BuildingType.Arsenal:
                    return 4;
                case BuildingType.Barracks:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Defence strength per building: Castle 4, EntrenchedFort 2, Barracks 1, anything else 0;
        /// Barracks is the only type that scores on both sides.
        /// </summary>
        public int GetDefensePoints(BuildingType building)
        {
            switch (building)
            {
                case BuildingType.EntrenchedFort:
                    return 2;
                case BuildingType.Castle:
                    return 4;
                case BuildingType.Barracks:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Scans every board tile and collects the coordinates CanPillageThisTile accepts. The
        /// optional callbacks run once per tile, the success one before the coordinate is added,
        /// and the troop count from the check is discarded.
        /// </summary>
        public HashSet<Vector3> ValidPillageTargets(PlayerState currentPlayer, IGameState state, Action<ITile> successAction = null, Action<ITile> failureAction = null)
        {
            var pillageTargets = new HashSet<Vector3>();
            foreach (var tile in state.GameTiles.All())
            {
                if (CanPillageThisTile(currentPlayer, tile, state, out var available))
                {
                    successAction?.Invoke(tile);
                    pillageTargets.Add(tile.coordinate);
                }
                else
                {
                    if (failureAction == null) continue;
                    failureAction(tile);
                }
            }
            return pillageTargets;
        }
        
        /// <summary>
        /// Same scan as ValidPillageTargets but with CanBuildFoundationHere; that check loops over
        /// every tile itself, so one scan costs time proportional to the square of the tile count.
        /// </summary>
        public HashSet<Vector3> ValidPublicWorksTiles(IGameState state, PublicWorkType? publicWork = null, Action<ITile> successAction = null, Action<ITile> failureAction = null)
        {
            var validPublicWorksTiles = new HashSet<Vector3>();
            foreach (var tile in state.GameTiles.All())
            {
                if (CanBuildFoundationHere(publicWork,tile,state))
                {
                    successAction?.Invoke(tile);
                    validPublicWorksTiles.Add(tile.coordinate);
                }
                else
                {
                    if (failureAction == null) continue;
                    failureAction(tile);
                }
            }
            return validPublicWorksTiles;
        }


        /// <summary>
        /// A tile can be pillaged when another player owns it and the caller's own neighbouring
        /// tiles hold a total garrison above zero; availableTroops is that sum. Example: own
        /// neighbours with garrisons 2 and 0 give 2 and true, while an unowned or own tile returns
        /// false with 0 troops.
        /// </summary>
        public bool CanPillageThisTile(PlayerState player, ITile tile, IGameState state, out int availableTroops)
        {
            availableTroops = 0;
            if (tile.Owner == null || tile.Owner == player.ID) return false;
            availableTroops = tile.Neighbours(state.GameTiles).Where(x => x.Owner == player.ID)
                .Sum(x => x.GetDefensiveness().Garrison);
            return availableTroops > 0;
        }

        /// <summary>
        /// A foundation may go on a Grassland tile with no public work that is either owned or lies
        /// on the radius-1 ring of some owned tile, and ownership by any player counts in both
        /// tests. Example: an unowned Grassland tile next to another player's tile passes, while an
        /// unowned tile with no owned neighbour, or any tile with a building, fails.
        /// </summary>
        public bool CanBuildFoundationHere(PublicWorkType? publicWork, ITile tile, IGameState state)
        {
            HexGrid<CubeCoordinate> grid = new HexGrid<CubeCoordinate>();

            bool onRing = false;
            // The loop stops at the first owned tile whose radius-1 ring contains the candidate;
            // owned candidates pass the ownership test below whatever onRing holds.
            foreach (var mt in state.GameTiles.All())
            {
                if (mt.Owner.HasValue)
                {
                    if (grid.OnRing(new CubeCoordinate(mt.coordinate), 1, new CubeCoordinate(tile.coordinate)))
                    {
                        onRing = true; break;
                    }

                }
            }

            if (tile.Owner == null && !onRing) return false;
            if ((tile.BuildingType != BuildingType.Grassland ||
                 tile.PublicWorkType != PublicWorkType.Empty))
                return false;

            return true;
        }

        /// <summary>
        /// Converts influence to 2 ducats each when the player holds at least that much influence;
        /// otherwise nothing changes and false is returned. Example: selling 3 influence adds 6
        /// ducats and calls the optional callback with (-3, 6).
        /// </summary>
        public bool SellInfluenceForGold(int influence, PlayerState player, Action<int, int> networkCallBack)
        {
            var ducats = influence * 2;
            if (!(player.influence < influence))
            {
                player.AdjustInfluence(-influence);
                player.IncrementAmount(ResourceType.Ducats, ducats);
                networkCallBack?.Invoke(-influence, ducats);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Charges influence * 3 ducats through CanAfford and Pay and grants the influence.
        /// Example: buying 2 influence costs 6 ducats and the callback receives (2, -6); nothing
        /// changes when the player cannot afford it.
        /// </summary>
        public bool BuyInfluenceWithGold(int influence, PlayerState player, Action<int, int> networkCallBack)
        {
            var price = new List<ResourcePriceInfo>() { new ResourcePriceInfo(ResourceType.Ducats, influence * DucatsToBuyOneInflunce) };
            var success = player.CanAfford(price);
            if (success)
            {
                player.Pay(price);
                player.AdjustInfluence(influence);
                networkCallBack?.Invoke(influence, -price[0].amount);
            }
            return success;
        }
        /// <summary>
        /// Quotes an influence trade without applying it. Zero or positive influence is a sale at 2
        /// ducats each, affordable if the player holds that influence; a negative value is a
        /// purchase at 3 each, giving a negative rate that the ducats must cover. Example: -2 gives
        /// rate -6 and needs 6 ducats; 4 gives 8 and needs 4 influence.
        /// </summary>
        public int InfluenceRate(int influence, out bool canAfford, PlayerState player)
        {
            var rate = influence * (influence >= 0 ? 2 : DucatsToBuyOneInflunce);
            canAfford = influence >= 0 ? player.influence >= influence : player.Ducats >= Math.Abs(rate);
            return rate;
        }

        /// <summary>
        /// Applies the placement effects of the trade buildings. A Piazza adjusts the rate for the
        /// chosen market resource by 1, a Dogana adjusts the rate for exchange type e by 1, and
        /// other buildings ignore both arguments.
        /// </summary>
        public void ResolveBuildingPlacement(PlayerState player, BuildingType building, ResourceType market, ExchangeType e)
        {
            switch (building)
            {
                case BuildingType.Piazza:
                    player.ExchangeRates.Adjust(market, 1);
                    break;
                case BuildingType.Dogana:
                    player.ExchangeRates.Adjust(e, 1);
                    break;
            }
        }

        /// <summary>
        /// Runs a batch of rival trades in list order. Each item is priced by GetMarketConversion,
        /// recorded with ExchangeRates.Trade, applied by AdjustBasedOnResourceExchange and written
        /// to history. A null list returns without calling the callback; otherwise the callback
        /// runs once at the end with true and the infos of the items that went through, which may
        /// be none.
        /// </summary>
        public void ExchangeResources(IEnumerable<(ResourceType resource, int amount)> resources, PlayerState player,
            Action<Guid, bool, List<ExchangeResourceInfo>> networkCallback, IGameState state)
        {
            if (resources == null) return;
            // Materialising the list means the input sequence is enumerated only once.
            var toSell = resources.ToList();
            var infoList = new List<ExchangeResourceInfo>();
            foreach (var item in toSell)
            {
                // The direction comes from whether the rival buys this resource.
                // An item whose GetMarketConversion fails is skipped and nothing is applied.
                var actionType = state.City.Rival.RivalBuysItems.ContainsKey(item.resource)
                    ? ExchangeType.Buying
                    : ExchangeType.Selling;
                var (success, ducats, prestige, influence, resourceAmount, transactionAmount) =
                    GetMarketConversion(item.resource, item.amount, player, actionType);
                if (!success) continue;
                // The trade is recorded before the next item is priced, so a later item of the
                // same resource is priced against whatever ExchangeRates state this call leaves.
                player.ExchangeRates.Trade(item.resource, transactionAmount);
                var info = new ExchangeResourceInfo((int)item.resource, prestige, ducats, influence, resourceAmount);
                AdjustBasedOnResourceExchange(info, player, state);
                infoList.Add(info);

                // History entries are stamped with local time from DateTime.Now, and the bought or
                // sold wording follows the direction chosen above.
                state.History.Add(new HistoryItem(player.ID,
                    $"{player.Name} {(actionType == ExchangeType.Buying ? "bought" : "sold")} {resourceAmount} {ResourceTypeHelper.GetName(item.resource,false)} {(actionType == ExchangeType.Buying ? "from" : "to")} rival",
                    DateTime.Now));
            }

            networkCallback?.Invoke(player.ID, true, infoList);
        }

        /// <summary>
        /// Shifts bank rates by how much of a resource was traded this turn. For natural resources
        /// the shift is netTraded / 4, truncated and capped at ±2: 9 gives 2, 3 gives 0, -5 gives
        /// -1. For other resources up to 4 units shift by ±2, and larger trades give (units / 5 +
        /// 1) * 2 capped at ±6: 5 and 9 give 4, 10 gives 6, -12 gives -6.
        /// </summary>
        public int BankTradeModifier(ResourceType resource, int netTraded)
        {
            // The zero case must return early, since the later netTraded / units would otherwise
            // divide by zero.
            if (netTraded == 0) return 0;
            if (NaturalResources.Contains(resource))
            {
                var returnValue = netTraded / 4;
                return netTraded > 0 ? Math.Min(2, returnValue) : Math.Max(-2, returnValue);
            }

            var units = Math.Abs(netTraded);
            // netTraded / units is +1 or -1 here, so the result is exactly 2 or -2.
            if (units <= 4) return netTraded / units *2;
            var count = (units / 5 + 1) * 2;
            var result = netTraded > 0 ? Math.Min(6, count) : Math.Max(-6, -count);
            _logger?.Log(result.ToString(),LogLevel.Off);
            
            return result;
        }

        /// <summary>
        /// Applies one exchange: prestige through the city for the player, then the resource falls
        /// by Amount (a negative Amount adds stock), ducats change by the signed Ducats value and
        /// influence by Influence. No balance is checked here; GetMarketConversion has already
        /// decided success.
        /// </summary>
        public void AdjustBasedOnResourceExchange(ExchangeResourceInfo item, PlayerState player, IGameState state)
        {
            state.City.SetPrestige(item.Prestige, player, state);
            player.IncrementAmount((ResourceType)item.Resource, -item.Amount);
            player.IncrementAmount(ResourceType.Ducats, item.Ducats);
            player.AdjustInfluence(item.Influence);
        }

        /// <summary>
        /// Only EntrenchedFort (2), Castle (3), Stables (1) and Arsenal (1) earn anything; every
        /// other building returns 0. The reward is multiplied by the number of distinct owners
        /// among the neighbouring tiles, which can include the tile's own owner, while the tile
        /// itself is not counted. Example: a Castle with neighbours owned by its owner and two
        /// other players returns 3 * 3 = 9.
        /// </summary>
        public int EndOfTurnBuildingInfluence(PlayerState player, ITile tile, IGameState state)
        { // this is the count of how many different players' cities are connected to this fortification
            if (tile.BuildingType != BuildingType.EntrenchedFort && tile.BuildingType != BuildingType.Castle && tile.BuildingType != BuildingType.Stables && tile.BuildingType != BuildingType.Arsenal) return 0;
            var reward = tile.BuildingType == BuildingType.EntrenchedFort ? 2 : tile.BuildingType == BuildingType.Castle ? 3 : 1;
            var neighbors = tile.Neighbours(state.GameTiles);
            var visited = new HashSet<Guid>();
            foreach (var neighbor in neighbors)
            {
                // The set keeps each owner once, so several neighbours of one player add a single
                // multiple of the reward.
                if(neighbor.Owner.HasValue && !visited.Contains(neighbor.Owner.Value)) visited.Add(neighbor.Owner.Value);
            }

            return reward * visited.Count;
        }

        /// <summary>
        /// Pays all end-of-turn income, and the order matters. The finished-work flags and the
        /// Hansekontor owner are read once, then the city-wide prestige from Kronborg and La
        /// Rotonda is applied, then each player is processed in list order. After that come the
        /// IncessantHeartOffice majority bonus, hospitals and the pharmacy holder, unowned
        /// Biblioteka Marciana tiles, and finally the neutral City Hall payout. Because players are
        /// processed one at a time, a City Hall owner later in the list collects from ducats the
        /// earlier players just earned.
        /// </summary>
        public void EndOfTurnTriggers(IGameState state)
        {
            // Only the first player in list order who owns a HansekontorFaktorie is used for the
            // trade income below.
            var factorierekontor = state.Players.FirstOrDefault(x => x.Buildings.Count(BuildingType.HansekontorFaktorie) > 0);
            // Set only when some player owns a tile carrying a finished City Hall; it decides
            // whether the neutral payout at the end runs.
            bool cityHallTaken = false;
            var kronborgFinished = state.City.IsFinished(PublicWorkType.Kronborg);
            var bibliotekaMarcianaFinished = state.City.IsFinished(PublicWorkType.BibliotekaMarciana);
            var laRotondaFinished = state.City.IsFinished(PublicWorkType.LaRotonda);
            var cityHallFinished = state.City.IsFinished(PublicWorkType.CityHall);
            // These two city-wide grants pass a null player to SetPrestige, unlike the per-player
            // prestige calls further down.
            if (kronborgFinished)
            {
                state.City.SetPrestige(PublicWorkRules.KronborgPrestigeBonus(), null, state);
                _logger?.LogLine($"EOT|City got {PublicWorkRules.KronborgPrestigeBonus()} prestige from Kronborg.", LogLevel.Off);
            }
            if (laRotondaFinished)
            {
                state.City.SetPrestige(PublicWorkRules.LaRotondaPrestigeBonus(), null, state);
                _logger?.LogLine($"EOT|City got {PublicWorkRules.LaRotondaPrestigeBonus()} prestige from La Rotonda.", LogLevel.Off);
            }

            foreach (var player in state.Players)
            {
                // Each DominicanMonastery and AugustinianForge gives 4 influence, so one of each
                // gives 8.
                player.AdjustInfluence(4 * (player.Buildings.Count(BuildingType.DominicanMonastery) + player.Buildings.Count(BuildingType.AugustinianForge)));

                // Raid tokens pay 1 influence each every turn; they are not removed here, so they
                // keep paying until AdjustScoresAfterPillage lowers them.
                player.AdjustInfluence(player.RaidTokens);
                _logger?.LogLine($"EOT|{player.Name} got {player.RaidTokens} influence from raiding.",LogLevel.Off);

                // Each owned tile triggers at most one public work through the else-if chain and
                // is then checked for a harvest; the non-short-circuit & evaluates both operands
                // but yields the same result as &&.
                foreach (var ownedTile in player.OwnedTiles)
                {
                    if (ownedTile.PublicWorkType == PublicWorkType.CityHall & cityHallFinished)
                    {
                        cityHallTaken = true;
                        foreach (var payingPlayer in state.Players)
                        {
                            if (payingPlayer.ID == player.ID) continue;
                            // The fee is capped by the paying player's ducats (Max against
                            // -payingPlayer.Ducats). The sign of the fee decides who pays. With one
                            // player this loop does nothing but still marks the hall as taken.
                            var ducatTaken = System.Math.Max(-payingPlayer.Ducats, PublicWorkRules.CityHallCollectionFee(player, false));
                            payingPlayer.IncrementAmount(ResourceType.Ducats, ducatTaken);
                            // The owner gains exactly the negation of what the payer lost, so
                            // ducats are conserved between the two.
                            player.IncrementAmount(ResourceType.Ducats, -ducatTaken);
                            _logger?.LogLine($"EOT| {player.Name} took {-ducatTaken} ducats from {payingPlayer.Name} because they own the City Hall.", LogLevel.Off);
                        }
                    }
                    else if (ownedTile.PublicWorkType == PublicWorkType.LaRotonda & laRotondaFinished)
                    {
                        // The owner gets the La Rotonda influence bonus once per La Rotonda tile,
                        // then every owned tile in the work's area, whoever owns it, earns the
                        // gathering bonus in its own resource; tiles with no resource or on
                        // mountains are skipped.
                        player.AdjustInfluence(PublicWorkRules.LaRotondaInfluenceBonus(player));
                        _logger?.LogLine($"EOT|{player.Name} got {PublicWorkRules.LaRotondaInfluenceBonus(player)} influence from La Rotonda.", LogLevel.Off);
                        foreach (var tile in ownedTile.Neighbours(state.GameTiles).Concat(new List<ITile>(){ ownedTile }))
                        {
                            var playerToAdjust = state.Players.FirstOrDefault(x => x.ID == tile.Owner);
                            if(playerToAdjust == null || tile.ResourceType   == ResourceType.None || tile.TileType == TileType.Mountain) continue;
                            var amount = PublicWorkRules.LaRotondaGatheringBonus(playerToAdjust);
                            playerToAdjust?.IncrementAmount(tile.ResourceType, amount);
                            _logger?.LogLine($"EOT|{playerToAdjust.Name} got {amount} {ResourceTypeHelper.GetName(tile.ResourceType, amount != 0)} from being adjacent to La Rotonda.",
                                LogLevel.Off);
                        }
                    }
                    else if (ownedTile.PublicWorkType == PublicWorkType.Kronborg & kronborgFinished)
                    {
                        // Kronborg gives its owner an influence bonus per owned Kronborg tile; its
                        // defence effect is applied separately in GetDefendValues.
                        player.AdjustInfluence(PublicWorkRules.KronborgInfluenceBonus(player));
                        _logger?.LogLine($"EOT|{player.Name} got {PublicWorkRules.KronborgInfluenceBonus(player)} influence from Kronborg.",LogLevel.Off);
                    }
                    else if (ownedTile.PublicWorkType == PublicWorkType.BibliotekaMarciana & bibliotekaMarcianaFinished)
                    {
                        // The owner of a finished Biblioteka Marciana gets its own influence
                        // bonus, and every owned tile in its area, the work tile included, pays
                        // its owner influence and prestige chosen by that tile's building; zero
                        // rewards are skipped so they neither apply nor log.
                        player.AdjustInfluence(PublicWorkRules.BibliotekaMarcianaTileOwnerInfluenceBonus(player));
                        _logger?.LogLine($"EOT|{player.Name} got {PublicWorkRules.BibliotekaMarcianaTileOwnerInfluenceBonus(player)} influence from owning a finished Biblioteka Marciana.",LogLevel.Off);
                        foreach (var tile in ownedTile.Neighbours(state.GameTiles).Concat(new List<ITile>() { ownedTile }))
                        {
                            if(tile.Owner == null) continue;
                            var playerToAdjust = state.Players.First(x => tile.Owner.HasValue && x.ID == tile.Owner.Value);
                            var influenceReward = PublicWorkRules.BibliotekaMarcianaAdjacencyInfluenceBonus(tile.BuildingType, playerToAdjust);
                            var prestigeReward = PublicWorkRules.BibliotekaMarcianaAdjacencyPrestigeBonus(tile.BuildingType, playerToAdjust);
                            if (influenceReward != 0)
                            {
                                playerToAdjust.AdjustInfluence(influenceReward);
                                _logger?.LogLine($"EOT|{playerToAdjust.Name} got {influenceReward} influence from a {BuildingTypeHelper.GetName(tile.BuildingType, false)} adjacent to a finished Biblioteka Marciana.",LogLevel.Off);
                            }

                            if (prestigeReward != 0)
                            {
                                state.City.SetPrestige(prestigeReward, playerToAdjust, state);
                                _logger?.LogLine($"EOT|{playerToAdjust.Name} got {prestigeReward} prestige from a {BuildingTypeHelper.GetName(tile.BuildingType, false)} adjacent to a finished Biblioteka Marciana.",LogLevel.Off);
                            }

                        }
                    }

                    // Harvest applies only to tiles with a resource, so EndOfTurnBuildingInfluence
                    // below is reached only for those tiles; a fortification on a tile without a
                    // resource earns no influence here.
                    if (ownedTile.ResourceType == ResourceType.None) continue;
                    // Uses the same yield table as FarmResource: base 1, +1 for Mine or
                    // FilmScorningFractionists, +2 for HighTechTrials, +3 for
                    // RationalizedAlterarium. Example: a Meat tile with HighTechTrials yields 3
                    // Meat.
                    var harvest = RegularHarvest;
                    if (ownedTile.BuildingType == BuildingType.Mine || ownedTile.BuildingType == BuildingType.FilmScorningFractionists) harvest += 1;
                    else if (ownedTile.BuildingType == BuildingType.HighTechTrials) harvest += 2;
                    else if (ownedTile.BuildingType == BuildingType.RationalizedAlterarium) harvest += 3;
                    player.IncrementAmount(ownedTile.ResourceType, harvest);
                    player.AdjustInfluence(EndOfTurnBuildingInfluence(player, ownedTile, state));
                    _logger?.LogLine($"{player.Name} got {harvest} {ResourceTypeHelper.GetName(ownedTile.ResourceType, harvest > 0)} on {ownedTile.Name} at the end of the turn.",
                        LogLevel.Off);

                }
                // Each owned tile also pays 1 ducat, resource or not, so 6 tiles give 6 ducats.
                player.IncrementAmount(ResourceType.Ducats, player.OwnedTiles.Count);
                // Each IncessantHeartOffice gives 2 influence and 3 prestige.
                var charityPower = player.Buildings.Count(BuildingType.IncessantHeartOffice);
                player.AdjustInfluence(2 * charityPower);
                state.City.SetPrestige(3 * charityPower, player, state);

                // School track rates per building: GrammarSchool 2 prestige and 0 influence,
                // ObservationTower 4 and 4, KnowledgeCollege 6 and 8, plus the Biblioteka Marciana
                // extras once that work is finished.
                EndOfTurnSchoolTrackCalculation(BuildingType.GrammarSchool, player, 2, 0, bibliotekaMarcianaFinished, state);
                EndOfTurnSchoolTrackCalculation(BuildingType.ObservationTower, player, 4, 4, bibliotekaMarcianaFinished, state);
                EndOfTurnSchoolTrackCalculation(BuildingType.KnowledgeCollege, player, 6, 8, bibliotekaMarcianaFinished, state);

                var merchantHouses = player.Buildings.Count(BuildingType.Piazza);
                var duaneOffices = player.Buildings.Count(BuildingType.Dogana);
                
                // Dogana influence is paid before the trade-income check below, so it is kept even
                // when the loop continues.
                player.AdjustInfluence(2 * duaneOffices);

                // Players without Piazza or Dogana skip trade income only while nobody owns a
                // HansekontorFaktorie; once one exists, every player has a sharedRich of at least
                // 1.
                if (factorierekontor == null && merchantHouses + duaneOffices == 0) continue;
                if (factorierekontor != null && factorierekontor.ID == player.ID) player.AdjustInfluence(3);
                // sharedRich is the Dogana count plus 2 for the Hansekontor owner or 1 for
                // everyone else while it exists. Example: 1 Piazza, 1 Dogana and another player's
                // Hansekontor give sharedRich 2, so each natural resource grows by 1 + 4 = 5 and
                // each good by 2.
                var sharedRich = duaneOffices + (factorierekontor == null ? 0 : factorierekontor.ID == player.ID ? 2 : 1);
                foreach (var natRes in NaturalResources)
                    player.IncrementAmount(natRes, merchantHouses + 2 * sharedRich);
                foreach (var gds in Goods)
                    player.IncrementAmount(gds, sharedRich);
            }

            // The player with strictly the most IncessantHeartOffice buildings gets 5 influence. A
            // tie for first, or a single-player game, gives no one the bonus; the sort is stable,
            // but the inequality check rejects any tie.
            var ordered = state.Players.OrderByDescending(x => x.Buildings.Count(BuildingType.IncessantHeartOffice)).ToList();
            if (ordered.Count > 1 && (ordered[0].Buildings.Count(BuildingType.IncessantHeartOffice) != ordered[1].Buildings.Count(BuildingType.IncessantHeartOffice)))
                ordered[0].AdjustInfluence(5);

            // influences accumulates every player's owned tile count, because the addition happens
            // before the hospital check; it feeds the pharmacy payout below.
            var influences = 0;
            PlayerState greatestNumberOfInfluences = null;
            foreach (var player in state.Players)
            {
                var hospitals = player.Buildings.Count(BuildingType.OrphanageAndHospital);
                var pharmacies = player.Buildings.Count(BuildingType.Pharmacy);
                influences += player.OwnedTiles.Count;
                if(hospitals == 0) continue;
                // The pharmacy holder is the last player in list order who owns both an
                // OrphanageAndHospital and a Pharmacy, so an earlier match is overwritten.
                // Hospital owners without a pharmacy get hospitals * (tiles / 2) ducats instead,
                // e.g. 2 hospitals and 5 tiles give 4.
                if (pharmacies > 0) greatestNumberOfInfluences = player;
                else player.IncrementAmount(ResourceType.Ducats, hospitals * (player.OwnedTiles.Count / 2));
                // Every hospital owner, the pharmacy holder included, gets hospitals * (ready +
                // resting + busy workers) / 2 influence, multiplied before the integer division: 1
                // hospital with 5 + 4 + 0 workers gives 4. EndTurn has already cycled the worker
                // pools when this runs.
                var bonusInfluence = hospitals * (player.readyPool + player.restingPool + player.busyPool)  / 2;
                player.AdjustInfluence(bonusInfluence);
                _logger?.LogLine($"EOT|{player.Name} got {bonusInfluence} influence from temples.",LogLevel.Off);
            }

            if (greatestNumberOfInfluences != null)
            {
                // The pharmacy holder gets (1 + hospitals) * (own tiles / 2) ducats plus half of
                // all players' tiles, and influence equal to every player's worker pools combined.
                // Example: 1 hospital, 5 own tiles and 12 tiles in total give 2 * 2 + 6 = 10
                // ducats.
                greatestNumberOfInfluences.IncrementAmount(ResourceType.Ducats,(1+greatestNumberOfInfluences.Buildings.Count(BuildingType.OrphanageAndHospital)) * (greatestNumberOfInfluences.OwnedTiles.Count / 2) +
                                                                      influences / 2);
                var influenceBonus = state.Players.Sum(x => x.readyPool + x.restingPool + x.busyPool);
                greatestNumberOfInfluences.AdjustInfluence(influenceBonus);
                _logger?.LogLine($"EOT|{greatestNumberOfInfluences.Name} got {influenceBonus} influence from Cathedral.",LogLevel.Off);
            }


            // Unowned Biblioteka Marciana tiles still reward the owned tiles around them; owned
            // ones were handled in the player loop, so owned tiles are skipped here to avoid
            // paying twice.
            foreach (var tile in state.GameTiles.All())
            {
                if(tile.Owner.HasValue) continue;
                if (tile.PublicWorkType == PublicWorkType.BibliotekaMarciana && bibliotekaMarcianaFinished)
                {
                    foreach (var t in tile.Neighbours(state.GameTiles).Concat(new List<ITile>() { tile }))
                    {
                        // The work tile itself is unowned and is skipped, so only owned neighbours
                        // pay out.
                        if (t.Owner == null) continue;
                        var playerToAdjust =
                            state.Players.First(x => t.Owner.HasValue && x.ID == t.Owner.Value);
                        var influenceReward = PublicWorkRules.BibliotekaMarcianaAdjacencyInfluenceBonus(t.BuildingType, playerToAdjust);
                        var prestigeReward = PublicWorkRules.BibliotekaMarcianaAdjacencyPrestigeBonus(t.BuildingType, playerToAdjust);
                        if (influenceReward != 0)
                        {
                            playerToAdjust.AdjustInfluence(influenceReward);
                            _logger?.LogLine($"{playerToAdjust.Name} got {influenceReward} influence from a {BuildingTypeHelper.GetName(t.BuildingType, false)} adjacent to a finished Biblioteka Marciana at the end of the turn.", LogLevel.Off);
                        }
                        if (prestigeReward != 0)
                        {
                            state.City.SetPrestige(prestigeReward, playerToAdjust, state);
                            _logger?.LogLine($"{playerToAdjust.Name} got {prestigeReward} prestige from a {BuildingTypeHelper.GetName(t.BuildingType, false)} adjacent to a finished Biblioteka Marciana at the end of the turn.", LogLevel.Off);
                        }
                    }
                }
            }
            // cityHallTaken stays false whenever no owned tile carries a finished City Hall,
            // including while the hall is unfinished, and then every player collects
            // CityHallCollectionFee with the neutral flag set.
            if (!cityHallTaken)
            {
                foreach (var player in state.Players)
                {
                    var collectAmount = PublicWorkRules.CityHallCollectionFee(player, true);
                    player.IncrementAmount(ResourceType.Ducats, collectAmount);
                    _logger?.LogLine($"EOT| {player.Name} earned {collectAmount} ducats from a neutral City Hall.",LogLevel.Off);
                }
            }
        }

        /// <summary>
        /// Pays one school track for one player: count * prestigeBonus plus count times the
        /// Biblioteka Marciana prestige bonus once that work is finished, then the same pattern for
        /// influence. SetPrestige and AdjustInfluence run even when the count is 0. Example: 2
        /// ObservationTowers and no finished library give 8 prestige and 8 influence.
        /// </summary>
        private void EndOfTurnSchoolTrackCalculation(BuildingType building,
            PlayerState player, int prestigeBonus, int influenceBonus, bool bibliotekaFinished, IGameState state)
        {
            var count = player.Buildings.Count(building);
            var prestige = count * prestigeBonus;
            var bonus = count * (bibliotekaFinished ? PublicWorkRules.BibliotekaMarcianaPrestigeBonus(building, player) : 0);
            state.City.SetPrestige(prestige + bonus, player, state);
            _logger?.LogLine(
                $"EOT|{player.Name}'s {BuildingTypeHelper.GetName(building,count!=1).ToLower()} earned {prestige} prestige and an extra {bonus} prestige for having the Biblioteka Marciana in the city.",
                LogLevel.Off);
            var influence = count * influenceBonus;
            var bonus2 = count * (bibliotekaFinished ? PublicWorkRules.BibliotekaMarcianaInfluenceBonus(building, player) : 0);
            player.AdjustInfluence(influence + bonus2);
            _logger?.LogLine(
                $"{player.Name}'s {BuildingTypeHelper.GetName(building, count != 1).ToLower()} earned {influence} influence and an extra {bonus2} influence for having the Biblioteka Marciana in the city at the end of the turn.",
                LogLevel.Off);
        }

        /// <summary>
        /// Clears the per-turn Farmed and Pillaged flags that CanFarmResource checks; EndTurn calls
        /// it after EndOfTurnTriggers, so the triggers still see this turn's flags.
        /// </summary>
        public void EndTurnReset(IGameState gameState)
        {
            foreach (var tile in gameState.GameTiles.All())
            {
                tile.Farmed = false;
                tile.Pillaged = false;
            }
        }

        /// <summary>
        /// Validates planting targetResource on targetTile and, unless onlyCheck is set, performs
        /// it. Checks run in order and the first failure sets result: missing tile or None resource
        /// (Busy), a foreign owner, an unowned tile that already has a resource, the same resource
        /// already there, no planting cost, and then affordability. Unowned empty tiles may be
        /// planted. On success with onlyCheck false the cost is paid, the tile planted and
        /// RuleStateManager informed; cost stays null after the early failures.
        /// </summary>
        public bool CanPlantResource(ITile targetTile, PlayerState currentPlayer, ResourceType targetResource, bool onlyCheck, IGameState state, out ActionResult result, out List<ResourcePriceInfo> cost)
        {
            var canPlant = false;
            cost = null;
            if (targetTile == null || targetResource == ResourceType.None)
                result = _actionCreator.Create(PhaseActionResult.Busy, ActionWarning.NoWarning);
            else if (targetTile.Owner.HasValue && targetTile.Owner.Value != currentPlayer.ID)
                result = _actionCreator.Create(PhaseActionResult.Warning, ActionWarning.OwnerConflict);
            else if (!targetTile.Owner.HasValue && targetTile.ResourceType != ResourceType.None)
                result = _actionCreator.Create(PhaseActionResult.Warning, ActionWarning.PlantOverExistingResourcesWhenNotOwner);
            else if (targetTile.ResourceType == targetResource)
                result = _actionCreator.Create(PhaseActionResult.Warning, ActionWarning.SameResouceConflict);
            else
            {
                cost = GetPlantingCost(targetResource);
                if (cost == null)
                    result = _actionCreator.Create(PhaseActionResult.Warning, ActionWarning.InvalidPlantingResource);
                else if (!currentPlayer.CanAfford(cost))
                    result = _actionCreator.Create(PhaseActionResult.Cancel, ActionWarning.CannotAffordPlanting);
                else
                {
                    result = _actionCreator.Create(PhaseActionResult.Success, ActionWarning.NoWarning);
                    canPlant = true;
                }
            }

            if (!onlyCheck && canPlant)
            {
                currentPlayer.Pay(cost);
                targetTile.PlantResource(targetResource);
                state.RuleStateManager.PlantResource(currentPlayer);
            }
            // This log line is written on every call, check-only calls included.
            _logger?.LogLine($"{currentPlayer.Name} is trying to plant {ResourceTypeHelper.GetName(targetResource, false)} on {targetTile}. The returned warning is {result.Warning} ", LogLevel.Off);
            return canPlant;
        }

        /// <summary>
        /// Lists what the current tile could be planted with. For each tile on the radius-1 ring
        /// around currentTile, it asks CanPlantResource in check mode whether currentTile could
        /// take that neighbour's resource. Accepted options are merged by AdjustPlantPrice, so each
        /// resource appears once with the cheaper price, and a null tile or player returns an empty
        /// list.
        /// </summary>
        public List<(ResourceType, List<ResourcePriceInfo>)> GetPlantableResources(ITile currentTile, PlayerState currentPlayer, IGameState state)
        {
            var plantable = new List<(ResourceType, List<ResourcePriceInfo>)>();
            if (currentTile != null && currentPlayer != null)
            {
                var grid = new HexGrid<CubeCoordinate>();
                foreach (var tile in state.GameTiles.All())
                {
                    if (!grid.OnRing(new CubeCoordinate(tile.coordinate), 1, new CubeCoordinate(currentTile.coordinate))) continue;
                    if (CanPlantResource(currentTile, currentPlayer, tile.ResourceType, true, state, out _, out var cost) && cost != null)
                        AdjustPlantPrice((tile.ResourceType, cost), ref plantable);
                }
            }
            return plantable;
        }

        /// <summary>
        /// The listed types, among them None, Stone, Ore, Wood and the goods named here, have no
        /// planting price and return null, which CanPlantResource reports as
        /// InvalidPlantingResource. Every other type costs one Workers unit in a new list.
        /// </summary>
        public List<ResourcePriceInfo> GetPlantingCost(ResourceType resource)
        {
            var cost = new List<ResourcePriceInfo>();
            switch (resource)
            {
                case ResourceType.None:
                case ResourceType.Stone:
                case ResourceType.Ore:
                case ResourceType.Wood:
                case ResourceType.Weapons:
                case ResourceType.Wine:
                case ResourceType.Vegetables:
                case ResourceType.Ducats:
                case ResourceType.Tools:
                case ResourceType.Fabric:
                    return null;
                default:
                    cost.Add(new ResourcePriceInfo(ResourceType.Workers, 1));
                    return cost;
            }
        }

        /// <summary>
        /// Fish and Meat, as a new list on each call.
        /// </summary>
        public List<ResourceType> PlantableResources()
        {
            return new List<ResourceType>() { ResourceType.Fish, ResourceType.Meat };
        }

        /// <summary>
        /// Applies a resolved pillage. It marks the tile Pillaged, which blocks farming it until
        /// EndTurnReset, cuts the tile's garrison by DefendersLost and cuts each attacking tile's
        /// garrison by its third tuple value. It then moves each pillaged amount from the defender,
        /// the player whose ID owns the tile, to the attacker. Stocks are not checked here; the
        /// amounts come from the caller.
        /// </summary>
        public void PillageTile(ITile tile, PlayerState attacker, PillageResult result, List<(ITile, int, int)> attackerUsedAndCasualties, List<ResourcePriceInfo> resourcesPillaged, IGameState state)
        {
            tile.Pillaged = true;
            var defender = state.Players.First(x => x.ID == tile.Owner);
            tile.AdjustGarrison(-result.DefendersLost);
            foreach (var attackingTile in attackerUsedAndCasualties)
                attackingTile.Item1.AdjustGarrison(-attackingTile.Item3);
            foreach (var pillaged in resourcesPillaged)
            {
                defender.IncrementAmount(pillaged.resource, -pillaged.amount);
                attacker.IncrementAmount(pillaged.resource, pillaged.amount);
            }
        }

        /// <summary>
        /// Builds the construction cost of a building, with every line passing through AdjustPrice,
        /// so only Bread, Fabric, Wood and Vegetables lines can shrink while Ducats, Workers and
        /// the rest stay as written. Grassland costs nothing and yields an empty list. Any type
        /// without a case throws ArgumentOutOfRangeException, whose single-string constructor
        /// treats the text as the parameter name.
        /// </summary>
        public List<ResourcePriceInfo> GetPrice(BuildingType type, PlayerState player, IGameState state)
        {
            var price = new List<ResourcePriceInfo>();
            switch (type)
            {
                // Monument costs 10 each of Vegetables, Bread, Wood, Workers and Fabric before
                // discounts.
                case BuildingType.Monument:
                    price.Add(AdjustPrice(ResourceType.Vegetables, 10, player, state));
                    price.Add(AdjustPrice(ResourceType.Bread, 10, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 10, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 10, player, state));
                    price.Add(AdjustPrice(ResourceType.Fabric, 10, player, state));
                    break;
                case BuildingType.PatricianLodgings:
                    price.Add(AdjustPrice(ResourceType.Vegetables, 4, player, state));
                    price.Add(AdjustPrice(ResourceType.Bread, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 4, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 4, player, state));
                    break;
                case BuildingType.Academy:
                    price.Add(AdjustPrice(ResourceType.Ducats, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Vegetables, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 2, player, state));
                    break;
                case BuildingType.Arsenal:
                    price.Add(AdjustPrice(ResourceType.Ducats, 4, player, state));
                    price.Add(AdjustPrice(ResourceType.Weapons, 4, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 3, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.Winery:
                    price.Add(AdjustPrice(ResourceType.Vegetables, 6, player, state));
                    price.Add(AdjustPrice(ResourceType.Bread, 3, player, state));
                    price.Add(AdjustPrice(ResourceType.Stone, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Ducats, 8, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 4, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 4, player, state));
                    break;
                case BuildingType.Barracks:
                    price.Add(AdjustPrice(ResourceType.Weapons, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.Workshop:
                    price.Add(AdjustPrice(ResourceType.Ore, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.Fowlery:
                    price.Add(AdjustPrice(ResourceType.Wood, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Vegetables, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Tools, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.DominicanMonastery:
                    price.Add(AdjustPrice(ResourceType.Ducats, 6, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 3, player, state));
                    price.Add(AdjustPrice(ResourceType.Vegetables, 5, player, state));
                    price.Add(AdjustPrice(ResourceType.Bread, 3, player, state));
                    price.Add(AdjustPrice(ResourceType.Tools, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 4, player, state));
                    break;
                case BuildingType.Castle:
                    price.Add(AdjustPrice(ResourceType.Ducats, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Weapons, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 3, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.Pharmacy:
                    price.Add(AdjustPrice(ResourceType.Bread, 3, player, state));
                    price.Add(AdjustPrice(ResourceType.Stone, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 5, player, state));
                    price.Add(AdjustPrice(ResourceType.Fabric, 4, player, state));
                    price.Add(AdjustPrice(ResourceType.Ducats, 10, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.ObservationTower:
                    // A finished Biblioteka Marciana lowers the tower's ducat cost by
                    // BibliotekaMarcianaDiscount; AdjustPrice leaves Ducats untouched, so this
                    // subtraction gets no floor of 1.
                    var towerDiscount = state.City.IsFinished(PublicWorkType.BibliotekaMarciana) ? PublicWorkRules.BibliotekaMarcianaDiscount(BuildingType.ObservationTower, player) : 0;
                    price.Add(AdjustPrice(ResourceType.Ducats, 5 - towerDiscount, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 4, player, state));
                    price.Add(AdjustPrice(ResourceType.Vegetables, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 2, player, state));
                    break;
                case BuildingType.Dogana:
                    price.Add(AdjustPrice(ResourceType.Fabric, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 4, player, state));
                    price.Add(AdjustPrice(ResourceType.Ducats, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.FilmScorningFractionists:
                    price.Add(AdjustPrice(ResourceType.Ore, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.EntrenchedFort:
                    price.Add(AdjustPrice(ResourceType.Weapons, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.Smithy:
                    price.Add(AdjustPrice(ResourceType.Ore, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.HighTechTrials:
                    price.Add(AdjustPrice(ResourceType.Tools, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.HansekontorFaktorie:
                    price.Add(AdjustPrice(ResourceType.Fabric, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 4, player, state));
                    price.Add(AdjustPrice(ResourceType.Stone, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Meat, 3, player, state));
                    price.Add(AdjustPrice(ResourceType.Ducats, 8, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.RationalizedAlterarium:
                    price.Add(AdjustPrice(ResourceType.Tools, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Ducats, 2, player, state));
                    break;
                case BuildingType.University:
                    price.Add(AdjustPrice(ResourceType.Ducats, 6, player, state));
                    price.Add(AdjustPrice(ResourceType.Ore, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Tools, 4, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 4, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 3, player, state));
                    break;
                case BuildingType.Cottage:
                    price.Add(AdjustPrice(ResourceType.Ducats, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.Warehouse:
                    price.Add(AdjustPrice(ResourceType.Ducats, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Tools, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.IncessantHeartOffice:
                    price.Add(AdjustPrice(ResourceType.Stone, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 3, player, state));
                    price.Add(AdjustPrice(ResourceType.Wine, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Ducats, 10, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 2, player, state));
                    break;
                case BuildingType.GuildHall:
                    price.Add(AdjustPrice(ResourceType.Ore, 4, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 2, player, state));
                    break;
                case BuildingType.Piazza:
                    price.Add(AdjustPrice(ResourceType.Wood, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.AugustinianForge:
                    price.Add(AdjustPrice(ResourceType.Ducats, 6, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 5, player, state));
                    price.Add(AdjustPrice(ResourceType.Vegetables, 3, player, state));
                    price.Add(AdjustPrice(ResourceType.Fabric, 3, player, state));
                    price.Add(AdjustPrice(ResourceType.Tools, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 4, player, state));
                    break;
                case BuildingType.Mine:
                    price.Add(AdjustPrice(ResourceType.Ore, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.Mint:
                    price.Add(AdjustPrice(ResourceType.Ore, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Tools, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.GrammarSchool:
                    price.Add(AdjustPrice(ResourceType.Wood, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Vegetables, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.Stables:
                    price.Add(AdjustPrice(ResourceType.Fish, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Weapons, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.Foundry:
                    price.Add(AdjustPrice(ResourceType.Wood, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Vegetables, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Tools, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.OrphanageAndHospital:
                    price.Add(AdjustPrice(ResourceType.Wood, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.WorkingClassTenements:
                    price.Add(AdjustPrice(ResourceType.Wood, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Bread, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Ducats, 3, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.KnowledgeCollege:
                    // Same library discount as for the ObservationTower, applied here to the
                    // KnowledgeCollege's 8 ducats.
                    var collegeDiscount = state.City.IsFinished(PublicWorkType.BibliotekaMarciana) ? PublicWorkRules.BibliotekaMarcianaDiscount(BuildingType.KnowledgeCollege, player) : 0;
                    price.Add(AdjustPrice(ResourceType.Fabric, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Wood, 5, player, state));
                    price.Add(AdjustPrice(ResourceType.Stone, 2, player, state));
                    price.Add(AdjustPrice(ResourceType.Meat, 4, player, state));
                    price.Add(AdjustPrice(ResourceType.Ducats, 8 - collegeDiscount, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 4, player, state));
                    break;
                case BuildingType.Quay:
                    price.Add(AdjustPrice(ResourceType.Wood, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Tools, 1, player, state));
                    price.Add(AdjustPrice(ResourceType.Workers, 1, player, state));
                    break;
                case BuildingType.Grassland:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Purchase price isn't defined for this building");
            }
            return price;
        }

        /// <summary>
        /// Resources a Mine may sit on; AllowedToPlaceBuilding rejects mines on tiles with any
        /// other resource.
        /// </summary>
        public List<ResourceType> MineableResources()
        {
            return new List<ResourceType>() { ResourceType.Stone, ResourceType.Ore, ResourceType.Wood };
        }

        /// <summary>
        /// Housing types by level; All joins levels One to Three into a new list, and any other
        /// level value returns null. AllowedToUpgradeBuilding uses the All list to decide whether
        /// an upgrade targets the tile's housing slot or its building slot.
        /// </summary>
        public List<BuildingType> Housing(BuildingLevel level)
        {
            switch (level)
            {
                case BuildingLevel.All:
                    var housing = Housing(BuildingLevel.One);
                    housing.AddRange(Housing(BuildingLevel.Two));
                    housing.AddRange(Housing(BuildingLevel.Three));
                    return housing;
                case BuildingLevel.One:
                    return new List<BuildingType>() { BuildingType.Cottage };
                case BuildingLevel.Two:
                    return new List<BuildingType>() { BuildingType.WorkingClassTenements };
                case BuildingLevel.Three:
                    return new List<BuildingType>() { BuildingType.PatricianLodgings, BuildingType.IncessantHeartOffice };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only level Three defines a list (ten types); One and Two return null, which is why the
        /// All case substitutes empty lists for them with ??.
        /// </summary>
        public List<BuildingType> UniqueBuildings(BuildingLevel level)
        {
            switch (level)
            {
                case BuildingLevel.All:
                    var unique = UniqueBuildings(BuildingLevel.One) ?? new List<BuildingType>();
                    unique.AddRange(UniqueBuildings(BuildingLevel.Two) ?? new List<BuildingType>());
                    unique.AddRange(UniqueBuildings(BuildingLevel.Three));
                    return unique;
                case BuildingLevel.Three:
                    return new List<BuildingType>()
                    {
                        BuildingType.GuildHall, BuildingType.Winery, BuildingType.DominicanMonastery, BuildingType.AugustinianForge,
                        BuildingType.Pharmacy, BuildingType.HansekontorFaktorie, BuildingType.University, BuildingType.KnowledgeCollege,
                        BuildingType.Castle, BuildingType.Arsenal
                    };
            }
            return null;
        }

        /// <summary>
        /// Buildings per level: 7 at level One, 10 at Two and 11 at Three, each as a new list; All
        /// joins them and any other level returns null. CanPlaceBuildings offers only the level One
        /// list for fresh placement, and GetUpgrades offers the higher levels.
        /// </summary>
        public List<BuildingType> Buildings(BuildingLevel level)
        {
            switch (level)
            {
                case BuildingLevel.All:
                    var buildings = Buildings(BuildingLevel.One);
                    buildings.AddRange(Buildings(BuildingLevel.Two));
                    buildings.AddRange(Buildings(BuildingLevel.Three));
                    return buildings;
                case BuildingLevel.One:
                    return new List<BuildingType>()
                    {
                        BuildingType.FilmScorningFractionists, BuildingType.Barracks, BuildingType.Workshop, BuildingType.Piazza,
                        BuildingType.Mine, BuildingType.Quay, BuildingType.GrammarSchool
                    };
                case BuildingLevel.Two:
                    return new List<BuildingType>()
                    {
                        BuildingType.HighTechTrials, BuildingType.OrphanageAndHospital, BuildingType.Smithy, BuildingType.Mint,
                        BuildingType.Fowlery, BuildingType.Foundry, BuildingType.ObservationTower, BuildingType.Academy,
                        BuildingType.EntrenchedFort, BuildingType.Stables
                    };
                case BuildingLevel.Three:
                    return new List<BuildingType>()
                    {
                        BuildingType.RationalizedAlterarium, BuildingType.GuildHall, BuildingType.Winery, BuildingType.DominicanMonastery,
                        BuildingType.AugustinianForge, BuildingType.Pharmacy, BuildingType.HansekontorFaktorie, BuildingType.University,
                        BuildingType.KnowledgeCollege, BuildingType.Castle, BuildingType.Arsenal
                    };
                default:
                    return null;
            }
        }

        /// <summary>
        /// A player's first tile is free at 0 ducats. After that the price is the hex distance from
        /// the tile to the nearest owned tile, starting from a ceiling of 100 and truncated to int.
        /// Example: a nearest owned tile 3 steps away costs 3 ducats, and an adjacent tile costs 1.
        /// </summary>
        public List<ResourcePriceInfo> GetPurchasePrice(ITile tile, PlayerState player)
        {
            var price = new List<ResourcePriceInfo>();
            if (player.OwnedTiles.Count == 0)
            {
                price.Add(new ResourcePriceInfo(ResourceType.Ducats, 0));
            }
            else
            {
                double distance = 100;
                foreach (var ownedTile in player.OwnedTiles)
                {
                    var tileDistance = new CubeCoordinate(ownedTile.coordinate).Distance(new CubeCoordinate(tile.coordinate));
                    distance = System.Math.Min(distance, tileDistance);
                }
                price.Add(new ResourcePriceInfo(ResourceType.Ducats, (int)distance));
            }
            return price;
        }

        /// <summary>
        /// Pays the garrison price of one worker, or only tests it when justCheck is true.
        /// </summary>
        public bool PayForGarrisonAction(PlayerState currentPlayer, bool justCheck = false)
        {
            return currentPlayer.Pay(GetGarrisonPrice(currentPlayer), justCheck);
        }

        /// <summary>
        /// Garrisoning costs one Workers unit regardless of player or garrison size.
        /// </summary>
        public List<ResourcePriceInfo> GetGarrisonPrice(PlayerState currentPlayer)
        {
            return new List<ResourcePriceInfo>() { new ResourcePriceInfo(ResourceType.Workers, 1) };
        }

        /// <summary>
        /// Validates garrisoning amount weapons on a tile and, unless onlyCheck is set, performs
        /// it. Checks run in order: player, tile, ownership, enough Weapons, then the one-worker
        /// garrison price in check mode. When onlyCheck is false the weapons are removed and the
        /// garrison grows by amount; the worker price is only checked, and nothing in this method
        /// pays it.
        /// </summary>
        public bool GarrisonTile(ITile currentTile, PlayerState currentPlayer, int amount, bool onlyCheck, out ActionResult result)
        {
            if (currentPlayer == null)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.PlayerNull);
                return false;
            }
            if (currentTile == null)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.TileNull);
                return false;
            }
            if (!currentTile.Owner.HasValue || currentTile.Owner.Value != currentPlayer.ID)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.GarrisonOwnerConflict);
                return false;
            }
            if (!currentPlayer.CanAfford(new List<ResourcePriceInfo>() { new ResourcePriceInfo(ResourceType.Weapons, amount) }))
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.NotEnoughWeapons);
                return false;
            }
            if (!PayForGarrisonAction(currentPlayer, true))
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.NotEnoughWorkers);
                return false;
            }
            if (!onlyCheck)
            {
                currentPlayer.IncrementAmount(ResourceType.Weapons, -amount);
                currentTile.AdjustGarrison(amount);
            }
            result = new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
            return true;
        }

        /// <summary>
        /// Checks whether a tile can be farmed this turn. In order it tests that the tile is
        /// present, has a resource, is not owned by someone else, is not already farmed, is not
        /// pillaged, and that FarmResource in check mode finds enough workers. It never farms;
        /// price ends as FarmResource's worker price (1), or -1 when an earlier check fails. An
        /// unowned tile or a null player passes the ownership test.
        /// </summary>
        public bool CanFarmResource(ITile tileToFarm, PlayerState player, bool onlyCheck, IGameState state, out ActionResult result, out int price)
        {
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
            if (tileToFarm.Owner.HasValue && player != null && tileToFarm.Owner.Value != player.ID)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.OwnerConflict);
                return false;
            }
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
            if (FarmResource(tileToFarm, player, true, state, out price))
            {
                result = new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
                return true;
            }
            result = new ActionResult(PhaseActionResult.Warning, ActionWarning.NoResources);
            return false;
        }

        /// <summary>
        /// Merges one (resource, price) option into resourceCosts. A new resource is appended; an
        /// existing one is replaced only when ComparablePrice finds the new price lower in every
        /// differing line (-1), while equal, higher, mixed or incomparable prices keep the existing
        /// entry. Example: an existing Fish at 2 Workers and a new Fish at 1 Workers give -1, so
        /// the new price replaces it.
        /// </summary>
        public void AdjustPlantPrice((ResourceType, List<ResourcePriceInfo>) target, ref List<(ResourceType, List<ResourcePriceInfo>)> resourceCosts)
        {
            for (int i = 0; i < resourceCosts.Count; i++)
            {
                if (resourceCosts[i].Item1 != target.Item1) continue;
                var (_, comparison) = ComparablePrice(target.Item2, resourceCosts[i].Item2);
                if (comparison == -1) resourceCosts[i] = target;
                return;
            }
            resourceCosts.Add(target);
        }

        /// <summary>
        /// Compares two price lists. It returns (false, null) when their lengths differ or a
        /// resource in first has no match in second, and (true, null) when some amounts are higher
        /// and others lower. Otherwise it returns (true, d), where d is 1 if first is higher in
        /// each differing resource, -1 if lower, and 0 if all amounts are equal.
        /// </summary>
        private (bool, int?) ComparablePrice(List<ResourcePriceInfo> first, List<ResourcePriceInfo> second)
        {
            int direction = 0;
            if (first.Count != second.Count) return (false, null);
            foreach (var left in first)
            {
                bool found = false;
                foreach (var right in second)
                {
                    if (left.resource != right.resource) continue;
                    found = true;
                    int comparison = left.amount > right.amount ? 1 : left.amount == right.amount ? 0 : -1;
                    // Equal amounts continue the inner scan instead of breaking, so a later entry
                    // of the same resource in second is compared as well.
                    if (comparison == 0) continue;
                    if (direction == 0) direction = comparison;
                    else if (comparison != direction) return (true, null);
                    break;
                }
                if (!found) return (false, null);
            }
            return (true, direction);
        }

        /// <summary>
        /// Returns the conversion rate as (input units, output units). Meat to Bread is (4, 1 +
        /// Fowleries + monasteries) and Wood to Fabric is (5, 1 + Foundries + forges), where
        /// monasteries and forges are the larger of twice your own count and the other players'
        /// total. Ore or Stone to Tools, Weapons, Wine or Ducats add workshop, smithy, winery and
        /// mint bonuses scaled by guild halls. Ore or Stone with any other output gives (1, 1), and
        /// every other pair gives (2, 1).
        /// </summary>
        public (int, int) BaseConversionRate(ResourceType input, ResourceType output, PlayerState player, IGameState state, BuildingType building = BuildingType.Grassland)
        {
            int bonus = 0;
            var rate = (1, 1);
            if (input == ResourceType.Meat && output == ResourceType.Bread)
            {
                var fowleries = player.Buildings.Count(BuildingType.Fowlery);
                var monasteries = System.Math.Max(2 * BuildingCount(player, BuildingType.DominicanMonastery, state), BuildingCount(player, BuildingType.DominicanMonastery, state, player));
                bonus += fowleries + monasteries;
                rate = (4, 1);
                return (rate.Item1, rate.Item2 + bonus);
            }
            if (input == ResourceType.Wood && output == ResourceType.Fabric)
            {
                var foundries = player.Buildings.Count(BuildingType.Foundry);
                var forges = System.Math.Max(2 * BuildingCount(player, BuildingType.AugustinianForge, state), BuildingCount(player, BuildingType.AugustinianForge, state, player));
                bonus += foundries + forges;
                rate = (5, 1);
                return (rate.Item1, rate.Item2 + bonus);
            }
            if (input == ResourceType.Ore || input == ResourceType.Stone)
            {
                // guildHalls uses the same own-doubled-or-others rule, while wineries count only
                // the player's own. Example, Ore to Tools with 1 Workshop, 1 Smithy and 1 own
                // GuildHall: guildHalls is 2, the bonus is 1 + 2 * (1 + 1) = 5, and the rate is
                // (3, 6).
                var guildHalls = System.Math.Max(2 * BuildingCount(player, BuildingType.GuildHall, state), BuildingCount(player, BuildingType.GuildHall, state, player));
                var wineries = BuildingCount(player, BuildingType.Winery, state);
                var workshops = player.Buildings.Count(BuildingType.Workshop);
                var smithies = player.Buildings.Count(BuildingType.Smithy);
                var mints = player.Buildings.Count(BuildingType.Mint);
                if (output == ResourceType.Tools)
                {
                    bonus += workshops + guildHalls * (smithies + workshops);
                    rate = (3, 1);
                }
                else if (output == ResourceType.Weapons)
                {
                    bonus += smithies + guildHalls * (smithies + workshops);
                    rate = (3, 1);
                }
                else if (output == ResourceType.Wine)
                {
                    bonus += wineries * 3 + guildHalls * (smithies + workshops);
                    rate = (4, 1);
                }
                else if (output == ResourceType.Ducats)
                {
                    bonus += 2 * mints + guildHalls * (mints + smithies);
                    rate = (3, 1);
                }
                return (rate.Item1, rate.Item2 + bonus);
            }
            return (2, 1);
        }

        /// <summary>
        /// Converts amount input units at the base rate. Multiplying before the integer division
        /// lets partial batches yield output: Meat to Bread at (4, 2) with 10 Meat gives 20 / 4 = 5
        /// Bread and a leftover flag, since 10 is not a multiple of 4. The first value returned is
        /// always the full amount, so callers deduct all of it.
        /// </summary>
        public (int, int, bool) ConversionAmount(ResourceType input, int amount, ResourceType output, PlayerState player, IGameState state)
        {
            var (inputRate, outputRate) = BaseConversionRate(input, output, player, state);
            var converted = outputRate * amount / inputRate;
            // hasLeftover is also true when a nonzero amount converts to nothing, e.g. 3 Wood at
            // (5, 1).
            var hasLeftover = amount % inputRate != 0 || converted == 0 && amount != 0;
            return (amount, converted, hasLeftover);
        }

        /// <summary>
        /// For each of the seven conversions, offers input amounts from 0 up to the smaller of the
        /// player's stock and the conversion cap, inclusive. Example: 7 Ore held and a cap of 9
        /// give the values 0 to 7, eight entries.
        /// </summary>
        public List<ConversionInfo<int>> GetConversions(PlayerState currentPlayer, IGameState state)
        {
            var conversions = new List<ConversionInfo<int>>();
            foreach (var conversion in ResourceConversions(currentPlayer, state))
            {
                var info = new ConversionInfo<int>();
                _logger?.Log($"Converting {conversion.Item3} {conversion.Item1}", LogLevel.Off);
                info.Values = Enumerable.Range(0, System.Math.Min(currentPlayer.GetAmount(conversion.Item1), conversion.Item3) + 1).ToList();
                info.Resource = conversion.Item1;
                info.Target = conversion.Item2;
                conversions.Add(info);
            }
            return conversions;
        }

        /// <summary>
        /// Returns (input, output, cap), where cap is the base input units times one plus a
        /// building bonus, i.e. the largest input amount offered. Example: Ore to Tools with 3 base
        /// units and a bonus of 2 gives a cap of 9. Meat to Vegetables takes the fallback of 2
        /// units from BaseConversionRate and scales it by Meat tiles carrying upgraded buildings.
        /// Pairs without a branch throw ArgumentOutOfRangeException.
        /// </summary>
        public (ResourceType, ResourceType, int) ResourceConversion(ResourceType input, ResourceType output, PlayerState player, IGameState state)
        {
            if (input == ResourceType.Ore)
            {
                var bonus = player.Buildings.Count(BuildingType.Workshop, BuildingType.Smithy) + 2 * player.Buildings.Count(BuildingType.GuildHall);
                if (output == ResourceType.Tools)
                {
                    var rate = BaseConversionRate(ResourceType.Ore, ResourceType.Tools, player, state);
                    return (ResourceType.Ore, ResourceType.Tools, rate.Item1 * (1 + bonus));
                }
                if (output == ResourceType.Weapons)
                {
                    var rate = BaseConversionRate(ResourceType.Ore, ResourceType.Weapons, player, state);
                    return (ResourceType.Ore, ResourceType.Weapons, rate.Item1 * (1 + bonus));
                }
            }
            else if (input == ResourceType.Wood)
            {
                if (output == ResourceType.Fabric)
                {
                    var bonus = player.Buildings.Count(BuildingType.Foundry) + 2 * player.Buildings.Count(BuildingType.AugustinianForge);
                    var rate = BaseConversionRate(ResourceType.Wood, ResourceType.Fabric, player, state);
                    return (ResourceType.Wood, ResourceType.Fabric, rate.Item1 * (1 + bonus));
                }
            }
            else if (input == ResourceType.Meat)
            {
                if (output == ResourceType.Vegetables)
                {
                    var rate = BaseConversionRate(ResourceType.Meat, ResourceType.Vegetables, player, state);
                    // Example: one owned Meat tile with HighTechTrials and one with
                    // FilmScorningFractionists give 2 * (1 + 1 + 2) = 8.
                    var meatTiles = player.OwnedTiles.Where(x => x.ResourceType == ResourceType.Meat);
                    var amount = rate.Item1 * (1 + meatTiles.Count(x => x.BuildingType == BuildingType.HighTechTrials)
                                                 + 2 * meatTiles.Count(x => x.BuildingType == BuildingType.FilmScorningFractionists || x.BuildingType == BuildingType.RationalizedAlterarium));
                    return (ResourceType.Meat, ResourceType.Vegetables, amount);
                }
                if (output == ResourceType.Bread)
                {
                    var bonus = player.Buildings.Count(BuildingType.Fowlery) + 2 * player.Buildings.Count(BuildingType.DominicanMonastery);
                    var rate = BaseConversionRate(ResourceType.Meat, ResourceType.Bread, player, state);
                    return (ResourceType.Meat, ResourceType.Bread, rate.Item1 * (1 + bonus));
                }
            }
            else if (input == ResourceType.Stone)
            {
                if (output == ResourceType.Ducats)
                {
                    var bonus = 2 * player.Buildings.Count(BuildingType.Mint) + player.Buildings.Count(BuildingType.GuildHall);
                    var rate = BaseConversionRate(ResourceType.Stone, ResourceType.Ducats, player, state);
                    return (ResourceType.Stone, ResourceType.Ducats, rate.Item1 * (1 + bonus));
                }
                if (output == ResourceType.Wine)
                {
                    var rate = BaseConversionRate(ResourceType.Stone, ResourceType.Wine, player, state);
                    var bonus = 3 * player.Buildings.Count(BuildingType.Winery);
                    return (ResourceType.Stone, ResourceType.Wine, rate.Item1 * (1 + bonus));
                }
            }
            throw new ArgumentOutOfRangeException("input", "Resource combination input; input, output: output doesn't have a valid conversion cost.");
        }

        /// <summary>
        /// The seven supported pairs, each with a branch in ResourceConversion, so building this
        /// list does not reach the throw.
        /// </summary>
        public List<(ResourceType, ResourceType, int)> ResourceConversions(PlayerState player, IGameState state)
        {
            var conversions = new List<(ResourceType, ResourceType, int)>();
            conversions.Add(ResourceConversion(ResourceType.Meat, ResourceType.Vegetables, player, state));
            conversions.Add(ResourceConversion(ResourceType.Meat, ResourceType.Bread, player, state));
            conversions.Add(ResourceConversion(ResourceType.Ore, ResourceType.Tools, player, state));
            conversions.Add(ResourceConversion(ResourceType.Ore, ResourceType.Weapons, player, state));
            conversions.Add(ResourceConversion(ResourceType.Stone, ResourceType.Ducats, player, state));
            conversions.Add(ResourceConversion(ResourceType.Stone, ResourceType.Wine, player, state));
            conversions.Add(ResourceConversion(ResourceType.Wood, ResourceType.Fabric, player, state));
            return conversions;
        }

        /// <summary>
        /// Maps a building to the buildings it can be upgraded to. Branching paths return two
        /// options, while unique targets go through UniqueUpgrade and disappear once any player has
        /// built one. Buildings with no path, the top-level ones included, return an empty list.
        /// </summary>
        public List<UpgradeInfo> GetUpgrades(BuildingType existingBuilding, PlayerState player, IGameState state)
        {
            switch (existingBuilding)
            {
                case BuildingType.Academy:
                    return UniqueUpgrade(BuildingType.University, player, state);
                case BuildingType.ObservationTower:
                    return UniqueUpgrade(BuildingType.KnowledgeCollege, player, state);
                case BuildingType.Cottage:
                    return new List<UpgradeInfo>() { GetUpgradeInfo(BuildingType.WorkingClassTenements, player, state) };
                case BuildingType.OrphanageAndHospital:
                    return UniqueUpgrade(BuildingType.Pharmacy, player, state);
                case BuildingType.WorkingClassTenements:
                    return new List<UpgradeInfo>() { GetUpgradeInfo(BuildingType.PatricianLodgings, player, state), GetUpgradeInfo(BuildingType.IncessantHeartOffice, player, state) };
                case BuildingType.Barracks:
                    return new List<UpgradeInfo>() { GetUpgradeInfo(BuildingType.Stables, player, state), GetUpgradeInfo(BuildingType.EntrenchedFort, player, state) };
                case BuildingType.Stables:
                    return UniqueUpgrade(BuildingType.Arsenal, player, state);
                case BuildingType.EntrenchedFort:
                    return UniqueUpgrade(BuildingType.Castle, player, state);
                case BuildingType.Workshop:
                    return new List<UpgradeInfo>() { GetUpgradeInfo(BuildingType.Smithy, player, state), GetUpgradeInfo(BuildingType.Mint, player, state) };
                case BuildingType.Dogana:
                    return UniqueUpgrade(BuildingType.HansekontorFaktorie, player, state);
                case BuildingType.Smithy:
                    return UniqueUpgrade(BuildingType.GuildHall, player, state);
                case BuildingType.Piazza:
                    return new List<UpgradeInfo>() { GetUpgradeInfo(BuildingType.Dogana, player, state), GetUpgradeInfo(BuildingType.OrphanageAndHospital, player, state) };
                case BuildingType.Mine:
                    return new List<UpgradeInfo>() { GetUpgradeInfo(BuildingType.HighTechTrials, player, state) };
                case BuildingType.FilmScorningFractionists:
                    return new List<UpgradeInfo>() { GetUpgradeInfo(BuildingType.HighTechTrials, player, state) };
                case BuildingType.HighTechTrials:
                    return new List<UpgradeInfo>() { GetUpgradeInfo(BuildingType.RationalizedAlterarium, player, state) };
                case BuildingType.Mint:
                    return UniqueUpgrade(BuildingType.Winery, player, state);
                case BuildingType.GrammarSchool:
                    return new List<UpgradeInfo>() { GetUpgradeInfo(BuildingType.Academy, player, state), GetUpgradeInfo(BuildingType.ObservationTower, player, state) };
                case BuildingType.Quay:
                    return new List<UpgradeInfo>() { GetUpgradeInfo(BuildingType.Foundry, player, state), GetUpgradeInfo(BuildingType.Fowlery, player, state) };
                case BuildingType.Foundry:
                    return UniqueUpgrade(BuildingType.AugustinianForge, player, state);
                case BuildingType.Fowlery:
                    return UniqueUpgrade(BuildingType.DominicanMonastery, player, state);
                default:
                    return new List<UpgradeInfo>();
            }
        }

        /// <summary>
        /// Offers the unique building only while no player, the caller included, has built it;
        /// otherwise it returns an empty list.
        /// </summary>
        private List<UpgradeInfo> UniqueUpgrade(BuildingType building, PlayerState player, IGameState state)
        {
            if (!state.Players.All(x => x.Buildings.Count(building) == 0)) return new List<UpgradeInfo>();
            return new List<UpgradeInfo>() { GetUpgradeInfo(building, player, state) };
        }

        /// <summary>
        /// Prices the target with GetPrice, which throws for an unpriced type, and records the
        /// shortages from GetShortages; CanAfford is true only when no shortage is listed.
        /// </summary>
        private UpgradeInfo GetUpgradeInfo(BuildingType building, PlayerState player, IGameState state)
        {
            var info = new UpgradeInfo();
            info.Price = GetPrice(building, player, state);
            info.PriceDifference = player.GetShortages(info.Price);
            info.Name = BuildingTypeHelper.GetName(building, false);
            info.CanAfford = info.PriceDifference.Count == 0;
            info.BuildingType = building;
            return info;
        }

        /// <summary>
        /// Evaluates every level One building for fresh placement on the tile and returns each with
        /// its allowed flag and price; canPlaceSomething is true when any one is allowed. Grassland
        /// and Cottage are skipped by name.
        /// </summary>
        public List<(BuildingType, bool, List<ResourcePriceInfo>)> CanPlaceBuildings(ITile tile, PlayerState player, IGameState state, out bool canPlaceSomething)
        {
            canPlaceSomething = false;
            var placements = new List<(BuildingType, bool, List<ResourcePriceInfo>)>();
            foreach (var building in Buildings(BuildingLevel.One))
            {
                if (building == BuildingType.Grassland || building == BuildingType.Cottage) continue;
                var allowed = AllowedToPlaceBuilding(building, tile, player, state, out _, out var price);
                if (allowed && !canPlaceSomething) canPlaceSomething = true;
                placements.Add((building, allowed, price));
            }
            return placements;
        }

        /// <summary>
        /// Checks fresh placement in order: owned by the caller, still Grassland, affordable. The
        /// price is computed first and returned even on failure. For a Mine, two later checks
        /// overwrite action whatever came before: a non-mountain gives MinePlacement and a
        /// non-mineable resource gives MiningResourceConflict, which wins when both apply, as on a
        /// non-mountain Fish tile. These overwrites can turn a failure into a different warning but
        /// never into Success.
        /// </summary>
        public bool AllowedToPlaceBuilding(BuildingType type, ITile targetTile, PlayerState currentPlayer, IGameState state, out ActionResult action, out List<ResourcePriceInfo> price)
        {
            price = GetPrice(type, currentPlayer, state);
            if (!targetTile.Owner.HasValue || targetTile.Owner.Value != currentPlayer.ID)
                action = new ActionResult(PhaseActionResult.Warning, ActionWarning.OwnerConflict);
            else if (targetTile.BuildingType != BuildingType.Grassland)
                action = new ActionResult(PhaseActionResult.Warning, ActionWarning.BuildOverExistingBuilding);
            else if (!currentPlayer.CanAfford(price))
                action = new ActionResult(PhaseActionResult.Cancel, ActionWarning.NoResources);
            else
                action = new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);

            if (type == BuildingType.Mine)
            {
                if (targetTile.TileType != TileType.Mountain)
                    action = new ActionResult(PhaseActionResult.Warning, ActionWarning.MinePlacement);
                if (!MineableResources().Contains(targetTile.ResourceType))
                    action = new ActionResult(PhaseActionResult.Warning, ActionWarning.MiningResourceConflict);
            }
            _logger?.LogLine($"{currentPlayer.Name} inquiring to place {BuildingTypeHelper.GetName(type, false)} on {targetTile}, outcome: {action.Warning} ", LogLevel.Off);
            return action.Result == PhaseActionResult.Success;
        }

        /// <summary>
        /// Checks an upgrade in order: tile present, owned by the caller, and holding either a
        /// building or Cottage or Tenements housing. With a target type it then prices it, uses the
        /// housing slot when the target is a housing type and the building slot otherwise, and
        /// requires the target among GetUpgrades for that slot before checking affordability. With
        /// type null only the tile checks run and price stays empty. Example: Cottage housing with
        /// target WorkingClassTenements uses the housing slot, and Cottage offers Tenements.
        /// </summary>
        public bool AllowedToUpgradeBuilding(BuildingType? type, ITile targetTile, PlayerState currentPlayer, IGameState state, out ActionResult action, out List<ResourcePriceInfo> price)
        {
            action = null;
            price = new List<ResourcePriceInfo>();
            if (targetTile == null) action = new ActionResult(PhaseActionResult.Warning, ActionWarning.TileNull);
            if (action == null)
            {
                if (targetTile.Owner == null || targetTile.Owner != currentPlayer.ID)
                    action = new ActionResult(PhaseActionResult.Warning, ActionWarning.OwnerConflict);
                else if (targetTile.BuildingType == BuildingType.Grassland && targetTile.HousingType != BuildingType.Cottage && targetTile.HousingType != BuildingType.WorkingClassTenements)
                    action = new ActionResult(PhaseActionResult.Warning, ActionWarning.NoBuilding);
            }
            if (action == null && type.HasValue)
            {
                var upgrade = GetUpgradeInfo(type.Value, currentPlayer, state);
                price = upgrade.Price;
                // GetUpgrades hides unique targets already built by any player, so such a request
                // fails here as WrongChain rather than as an affordability failure.
                var existingBuilding = Housing(BuildingLevel.All).Contains(type.Value) ? targetTile.HousingType : targetTile.BuildingType;
                if (GetUpgrades(existingBuilding, currentPlayer, state).All(x => x.BuildingType != type.Value))
                    action = new ActionResult(PhaseActionResult.Warning, ActionWarning.WrongChain);
                else if (!upgrade.CanAfford)
                    action = new ActionResult(PhaseActionResult.Cancel, ActionWarning.NoResources);
            }
            if (action == null) action = new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
            _logger?.LogLine($"{currentPlayer.Name} tried upgrading to {type} on {targetTile}, with warning: {action.Warning} ", LogLevel.Off);
            return action.Result == PhaseActionResult.Success;
        }

        /// <summary>
        /// Checks and optionally buys an unowned tile. Pay receives onlyCheckPrice, so ducats are
        /// taken within the same call when buying. A purchase informs the rule state manager, adds
        /// the tile to OwnedTiles, records a Cottage in Buildings and places it on the tile. On
        /// success result is null rather than a Success ActionResult.
        /// </summary>
        public bool CanPurchaseTile(ITile tile, PlayerState player, bool onlyCheckPrice, IGameState state, out ActionResult result)
        {
            if (tile.Owner.HasValue)
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.OwnerConflict);
                return false;
            }
            // The price is taken before the tile is added, so a player's first purchase is still
            // priced at 0 by GetPurchasePrice.
            if (!player.Pay(GetPurchasePrice(tile, player), onlyCheckPrice))
            {
                result = new ActionResult(PhaseActionResult.Warning, ActionWarning.NoResources);
                return false;
            }
            result = null;
            if (!onlyCheckPrice)
            {
                state.RuleStateManager.AddTile(player);
                player.OwnedTiles.Add(tile);
                player.Buildings.Build(BuildingType.Cottage);
                tile.PlaceHouse(player.ID, BuildingType.Cottage);
            }
            return true;
        }

        /// <summary>
        /// A player may pass the tile-buying step only after owning at least one tile.
        /// </summary>
        public bool CanPassTilePurchasing(PlayerState player)
        {
            return player.OwnedTiles.Count > 0;
        }

        /// <summary>
        /// Turn limit by player count: 10 for 2 or 3 players, 9 for 4, 8 for 5, and 3 for any other
        /// count, including 1 or more than 5.
        /// </summary>
        public int GetMaxTurns(int playerCount)
        {
            switch (playerCount)
            {
                case 2:
                case 3:
                    return 10;
                case 4:
                    return 9;
                case 5:
                    return 8;
                default:
                    return 3;
            }
        }

        /// <summary>
        /// Ends a turn in a fixed order. Rule state and bank end-of-turn come first, then
        /// Iteration++, then exchange counters are reset and workers cycled for every player.
        /// EndOfTurnTriggers and the per-tile flag reset follow, and finally the turn counter,
        /// phase and player index move to the start of the next turn. Workers are cycled before the
        /// triggers, so the hospital and pharmacy bonuses read the cycled pools; Iteration and
        /// CurrentTurn are both incremented.
        /// </summary>
        public void EndTurn(IGameState state)
        {
            _logger?.LogLine($"Turn {state.Iteration} is over.",LogLevel.Off);
            state.RuleStateManager.EndTurn();
            state.Bank.EndOfTurn();
            state.Iteration++;
            foreach (var player in state.Players)
            {
                player.ExchangeRates.ResetAtActionEnd();
                player.CycleWorkers();
            }

            EndOfTurnTriggers(state);
            EndTurnReset(state);
            state.CurrentTurn++;
            state.CurrentPhase = 0;
            state.CurrentPlayerIndex = 0;
        }

        /// <summary>
        /// Swaps resources between two players only if both can afford their side, so the trade
        /// happens completely or not at all. Each side pays first and then receives the other's
        /// list.
        /// </summary>
        public bool Trade(PlayerState leftPlayer, PlayerState rightPlayer, List<ResourcePriceInfo> leftGiving, List<ResourcePriceInfo> rightGiving)
        {
            if (leftPlayer.CanAfford(leftGiving) && rightPlayer.CanAfford(rightGiving))
            {
                leftPlayer.Pay(leftGiving);
                rightPlayer.Pay(rightGiving);
                leftPlayer.Receive(rightGiving);
                rightPlayer.Receive(leftGiving);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Farms a tile for one worker. The yield is 1 plus the building bonus: +1 for Mine or
        /// FilmScorningFractionists, +2 for HighTechTrials, +3 for RationalizedAlterarium.
        /// UseWorkers receives onlyCheck; on a real farm the resource is added, the rule state
        /// manager is informed and the tile is marked Farmed. Farmed and Pillaged are checked in
        /// CanFarmResource, not here.
        /// </summary>
        public bool FarmResource(ITile tile, PlayerState player, bool onlyCheck, IGameState state, out int price)
        {
            price = WorkersForFarming;
            var amount = RegularHarvest;
            if (tile.BuildingType == BuildingType.Mine ||
                tile.BuildingType == BuildingType.FilmScorningFractionists) amount += 1;
            else if (tile.BuildingType == BuildingType.HighTechTrials) amount += 2;
            else if (tile.BuildingType == BuildingType.RationalizedAlterarium) amount += 3;
            if (player.UseWorkers(price, onlyCheck))
            {
                if (!onlyCheck)
                {
                    player.IncrementAmount(tile.ResourceType, amount);
                    _logger?.LogLine(
                        $"{player.Name} farmed {amount} {ResourceTypeHelper.GetName(tile.ResourceType, amount >0)} on {tile} using {price} workers", LogLevel.Off);
                    state.RuleStateManager.GatherResource(player);
                    tile.Farmed = true;
                }
                return true;
                
            }
            return false;
        }

        /// <summary>
        /// Applies each (input, output, amount) triple: ConversionAmount returns the full input and
        /// the output at the current rate, then the input is removed and the output added. Stock,
        /// caps and leftovers are not checked here, and the result is always Success. Example: 12
        /// Wood to Fabric at (5, 1) removes 12 Wood and adds 2 Fabric.
        /// </summary>
        public ActionResult ConvertResources(List<(ResourceType, ResourceType, int)> amounts, PlayerState player, IGameState state)
        {
            foreach (var item in amounts)
            {
                var (input, output, _) = ConversionAmount(item.Item1,item.Item3,item.Item2,player, state);
                player.IncrementAmount(item.Item1, -input);
                player.IncrementAmount(item.Item2, output);
                _logger?.LogLine($"{player.Name} converted {input} {ResourceTypeHelper.GetName(item.Item1,item.Item3 > 0)} into {output} {ResourceTypeHelper.GetName(item.Item2, item.Item3 >0)}",LogLevel.Off);
            }

            return _actionCreator.Create(PhaseActionResult.Success, ActionWarning.NoWarning);
        }

        /// <summary>
        /// Tokens are raidScore modulo 5, at most 3, and 0 for scores of 0 or less. Examples: 4
        /// gives 3, 7 gives 2, 10 gives 0, 13 gives 3.
        /// </summary>
        public int GetPillageTokenCount(int raidScore)
        {
            var tokens = 0;
            if (raidScore > 0)
                tokens = Math.Min(raidScore % 5, 3);
            return tokens;
        }

        /// <summary>
        /// Rival trades allowed per resource: 1 plus 1 per Dogana plus 2 per HansekontorFaktorie,
        /// so 1 Dogana and no Hansekontor give 2. Only the player's buildings affect the value.
        /// </summary>
        public int GetRivalLimit(Rival rival, ResourceType resource, PlayerState player)
        {
            return 1 + player.Buildings.Count(BuildingType.Dogana) + 2 * player.Buildings.Count(BuildingType.HansekontorFaktorie);
        }

        /// <summary>
        /// With exclude set, sums that building over every player except exclude and ignores
        /// getMyBuildings; without it, counts only getMyBuildings. Callers pass the same player as
        /// both arguments to get the other players' total.
        /// </summary>
        private int BuildingCount(PlayerState getMyBuildings, BuildingType building, IGameState state, PlayerState exclude = null)
        {
            var count = 0;
            if (exclude != null)
            {
                foreach (var player in state.Players.Where(x => x.ID != exclude.ID))
                    count += player.Buildings.Count(building);
            }
            else
                count += getMyBuildings.Buildings.Count(building);
            return count;
        }
    }
}
