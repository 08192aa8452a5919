/*
 * Holds the shared bank's stock of each resource and ducats, and prices and records trades between
 * a player and that stock. Counts live in one property per common resource, with any other type in
 * a dictionary, and IncrementAmount is the single switch that reads or changes them. Exchange
 * prices every requested line through the rules' bank rate, checks per-turn limits and the bank's
 * ducat balance, and only then applies stock changes, per-turn tallies and history entries.
 * EndOfTurn clears those tallies and snapshots the ducat count, so the next turn's net ducat
 * change starts at zero. Copy and the struct conversions carry this state between instances.
 */
using System;
using System.Collections.Generic;
using TransportTypes;
using System.Linq;
using RulesLibrary;
using TransportTypes.GameTypes;
using TransportTypes.Helpers;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;

namespace RulesLibrary.Implementations
{
    /// <summary>
    /// Class that represents all the resources in the single bank, along with logic for increasing and decreasing them
    /// </summary>
    public class Bank
    {
        /// <summary>
        /// Only the public constructor and FromBankStruct set the logger, so a bank made by Copy
        /// has none, and IncrementAmount's null-conditional call then logs nothing.
        /// </summary>
        private IGameLogicLogger _logger;
        private IRules _rules;
        private IGameState _state;
        /// <summary>
        /// Per-turn tallies indexed by (int)ResourceType. The net tally falls by each amount added
        /// to the bank's stock and rises by each amount taken from it, while the two absolute
        /// tallies only grow. Example: 3 Iron added then 5 taken gives net 2, sold-to-bank 3 and
        /// bought-from-bank 5.
        /// </summary>
        private int[] _netResourcesSoldThisTurn = new int[ResourceTypeHelper.Count];
        private int[] _absResourcesSoldToBankThisTurn = new int[ResourceTypeHelper.Count];
        private int[] _absResourcesBoughtFromBankThisTurn = new int[ResourceTypeHelper.Count];
        /// <summary>
        /// Base rate per resource, set once from the rules and passed back to GetBankRate on every
        /// pricing call; ducats never get one, so their slot stays 0.
        /// </summary>
        private int[] _sellRates = new int[ResourceTypeHelper.Count];
        private Dictionary<ResourceType, int> _others = new Dictionary<ResourceType, int>();
        private int _lastTurnDucatCount;
        public int Scaffolds { get; protected set; }
        public int Tools { get; protected set; }
        public int Ducats { get; protected set; }
        public int Sculpture { get; protected set; }
        public int Iron { get; protected set; }
        public int Wheat { get; protected set; }
        public int Jewellery { get; protected set; }
        public int Planks { get; protected set; }
        public int Gold { get; protected set; }
        public int Stone { get; protected set; }
        public int Timber { get; protected set; }
        public int Weapons { get; protected set; }
        /// <summary>
        /// Starts at int.MaxValue, and IncrementAmount never changes it.
        /// </summary>
        public int Cranes { get; protected set; } = int.MaxValue;

        /// <summary>
        /// Constructor for cloning. Should avoid using to create the initial bank so that the logger is available.
        /// </summary>
        /// <param name="resourcesSold"></param>
        /// <param name="absResourcesSold"></param>
        /// <param name="absResourcesBought"></param>
        /// <param name="sellRates"></param>
        /// <param name="state"></param>
        /// <param name="rules"></param>
        protected Bank(int[] resourcesSold, int[] absResourcesSold, int[] absResourcesBought, int[] sellRates, IGameState state, IRules rules)
        {
            // Values are copied element by element into this instance's own arrays, so later
            // trades on the new bank leave the source arrays alone.
            for (int i = 0; i < resourcesSold.Length; i++)
            {
                _netResourcesSoldThisTurn[i] = resourcesSold[i];
                _absResourcesSoldToBankThisTurn[i] = absResourcesSold[i];
                _absResourcesBoughtFromBankThisTurn[i] = absResourcesBought[i];
            }
            for (int i = 0; i < sellRates.Length; i++)
            {
                _sellRates[i] = sellRates[i];
            }
            _state = state;
            _rules = rules;
        }

        /// <summary>
        /// Creates an initial bank for the amount of players in the given state
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="rules"></param>
        /// <param name="state"></param>
        public Bank(IGameLogicLogger logger, IRules rules, IGameState state)
        {
            _state = state;
            _rules = rules;
            _logger = logger;
            // Starting stock depends on the player count; natural resources and goods get both a
            // stock and a base rate, ducats only a stock.
            foreach (var myNaturalResource in _rules.NaturalResources)
            {
                _sellRates[(int)myNaturalResource] = _rules.BankInitialSellRate(myNaturalResource);
                IncrementAmount(myNaturalResource, _rules.BankGetInitialAmount(myNaturalResource, _state.Players.Count));
            }
            foreach (var myGoodsResource in _rules.Goods)
            {
                _sellRates[(int)myGoodsResource] = _rules.BankInitialSellRate(myGoodsResource);
                IncrementAmount(myGoodsResource, _rules.BankGetInitialAmount(myGoodsResource, _state.Players.Count));
            }
            IncrementAmount(ResourceType.Ducat, _rules.BankGetInitialAmount(ResourceType.Ducat, _state.Players.Count));
            // Snapshot taken after the ducats are added, so GetNetTurnTranscation(Ducat) reports 0
            // until a trade changes the balance.
            _lastTurnDucatCount = Ducats;
        }


        public Bank Copy(IGameState state)
        {
            // The protected constructor copies the tallies and rates, and the counts are set
            // through the protected setters afterwards.
            Bank output = new Bank(_netResourcesSoldThisTurn, _absResourcesSoldToBankThisTurn, _absResourcesBoughtFromBankThisTurn, _sellRates, state, _rules);
            output.Wheat = Wheat;
            output.Scaffolds = Scaffolds;
            output.Tools = Tools;
            output.Ducats = Ducats;
            output.Sculpture = Sculpture;
            output.Iron = Iron;
            output.Jewellery = Jewellery;
            output.Planks = Planks;
            output.Gold = Gold;
            output.Stone = Stone;
            output.Timber = Timber;
            output.Weapons = Weapons;
            output.Cranes = Cranes;
            // A new dictionary, so other-resource counts on the copy change independently; the
            // values are ints, so nothing else is shared.
            output._others = new Dictionary<ResourceType, int>(_others);
            output._lastTurnDucatCount = _lastTurnDucatCount;
            return output;
        }

        public BankStruct ToBankStruct()
        {
            // The four arrays are assigned by reference, so the struct shares them with this bank,
            // and later trades or EndOfTurn show through it.
            return new BankStruct()
            {
                Wheat = Wheat,
                Scaffolds = Scaffolds,
                Tools = Tools,
                Ducats = Ducats,
                Sculpture = Sculpture,
                Iron = Iron,
                Jewellery = Jewellery,
                Planks = Planks,
                Gold = Gold,
                Stone = Stone,
                Timber = Timber,
                Weapons = Weapons,
                Cranes = Cranes,
                _lastTurnDucatCount = _lastTurnDucatCount,
                _netResourcesSoldThisTurn = _netResourcesSoldThisTurn,
                _absResourcesSoldToBankThisTurn = _absResourcesSoldToBankThisTurn,
                _absResourcesBoughtFromBankThisTurn = _absResourcesBoughtFromBankThisTurn,
                _sellRates = _sellRates
            };
        }

        public static Bank FromBankStruct(BankStruct str, IGameLogicLogger logger, IRules rules, IGameState state)
        {
            // Arrays from the struct go through the copying constructor, so the new bank does not
            // share them with the struct.
            Bank output = new Bank(str._netResourcesSoldThisTurn, str._absResourcesSoldToBankThisTurn, str._absResourcesBoughtFromBankThisTurn, str._sellRates, state, rules);
            output._logger = logger;
            output.Wheat = str.Wheat;
            output.Scaffolds = str.Scaffolds;
            output.Tools = str.Tools;
            output.Ducats = str.Ducats;
            output.Sculpture = str.Sculpture;
            output.Iron = str.Iron;
            output.Jewellery = str.Jewellery;
            output.Planks = str.Planks;
            output.Gold = str.Gold;
            output.Stone = str.Stone;
            output.Timber = str.Timber;
            output.Weapons = str.Weapons;
            output._lastTurnDucatCount = str._lastTurnDucatCount;
            return output;
        }
        
        public int GetModifier(ResourceType resource)
        {
            return 0;
        }

        /// <summary>
        /// Ducats are not in the tallies, so their net change is the balance minus the
        /// start-of-turn snapshot. Example: snapshot 100, balance 130, result 30.
        /// </summary>
        public int GetNetTurnTranscation(ResourceType resource)
        {
            if (resource == ResourceType.Ducat)
            {
                return Ducats - _lastTurnDucatCount;
            }

            // Uses the net tally's sign: positive when more of the resource left the bank than
            // entered it this turn.
            return _netResourcesSoldThisTurn[(int) resource];
        }

        public (int totalBought, int totalSold, int totalTransactions) GetTotalTrades()
        {
            // Example: 5 bought and 3 sold across all resources gives (5, 3, 8).
            var bought = _absResourcesBoughtFromBankThisTurn.Sum();
            var sold = _absResourcesSoldToBankThisTurn.Sum();
            return (bought, sold, bought + sold);
        }

        public (int bought, int sold) GetAbsoluteTurnTranscation()
        {
            int boughtTotal = 0;
            int soldTotal = 0;
            // Both tallies have the same length, so one loop sums both; the result matches the
            // first two values of GetTotalTrades.
            for (int i = 0; i < _absResourcesBoughtFromBankThisTurn.Length; i++)
            {
                boughtTotal += _absResourcesBoughtFromBankThisTurn[i];
                soldTotal += _absResourcesSoldToBankThisTurn[i];
            }

            return (boughtTotal, soldTotal);
        }
        public (int bought, int sold) GetAbsoluteTurnTranscation(ResourceType resource)
        {
            // Ducats have no tally slot in this sense and report zero both ways; the tuple order
            // is bought, then sold.
            if(resource == ResourceType.Ducat)
            {
                return (0,0);
            }
            int resourceIndex = (int)resource;
            return (_absResourcesBoughtFromBankThisTurn[resourceIndex], _absResourcesSoldToBankThisTurn[resourceIndex]);
        }

        public (int negativeLimit, int positiveLimit) GetTurnPurchasingLimits(ResourceType resource, PlayerState player, IGameState gameState, Rival rival)
        {
            return _rules.GetBankLimit(resource, player, gameState, rival);
        }

        /// <summary>
        /// Check if a trade can be allowed
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="amountToBank"></param>
        /// <returns></returns>
        public bool CanTradeResource(ResourceType resource, int amountToBank, PlayerState player, IGameState state, Rival rival, out int maxLimit)
        {
            // These three types can never be traded with the bank, even with an amount of zero.
            if (resource == ResourceType.Victory || resource == ResourceType.Favour || resource == ResourceType.RivalFavour)
            {
                maxLimit = int.MinValue;
                return false;
            }
            else if (resource == ResourceType.Crane)
            { 
                // Only amounts at or below zero, meaning cranes taken from the bank, can pass; the
                // rules judge the absolute count against the bank's own state rather than the
                // state argument. The non-short-circuit & makes CanBuildCranes run every time,
                // which is what assigns maxLimit.
                return amountToBank <= 0 & _rules.CanBuildCranes(System.Math.Abs(amountToBank), player, _state, out maxLimit);
            }
            // A zero amount is allowed and reports int.MinValue, the same maxLimit as the blocked
            // types, so callers can't tell them apart by maxLimit alone.
            if (amountToBank == 0)
            {
                maxLimit = int.MinValue;
                return true;
            }
            var resourceIndex = (int)resource;
            if (amountToBank > 0)
            {
                // Remaining allowance is the rules' positive limit minus what was already added to
                // the bank this turn. Example: limit 10, 7 already added, request 4 gives maxLimit
                // 3 and false.
                maxLimit = GetTurnPurchasingLimits(resource, player, state, rival).positiveLimit - _absResourcesSoldToBankThisTurn[resourceIndex];
                return maxLimit >= amountToBank;
            }
            else
            {
                // The negative limit is compared as a magnitude against this turn's takings.
                // Example: limit 6, 2 already taken, request -5 gives maxLimit 4 and false.
                maxLimit = GetTurnPurchasingLimits(resource, player, state, rival).negativeLimit - _absResourcesBoughtFromBankThisTurn[resourceIndex];
                return maxLimit >= System.Math.Abs(amountToBank);
            }
        }

        public (int buyRate, int sellRate) GetRates(ResourceType resource, PlayerState player, IGameState state)
        {
            int resourceIndex = (int)resource;
            // Both rates pass the base rate and this turn's net tally to the rules, so quoted
            // prices can shift as trading goes on; the bool selects the direction.
            int buyRate = _rules.GetBankRate(resource, player, state, false, _sellRates[resourceIndex], _netResourcesSoldThisTurn[resourceIndex]);
            int sellRate = _rules.GetBankRate(resource, player, state, true, _sellRates[resourceIndex], _netResourcesSoldThisTurn[resourceIndex]);
            return (buyRate, sellRate);
        }

        /// <summary>
        /// Net amount of a resource sold this turn, limited to between -10 and 10.
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public int GetNetTurnTranscationAdjusted(ResourceType resource)
        {
            // Indexes the tally directly, with no ducat case as in GetNetTurnTranscation. Example:
            // 14 gives 10, -3 stays -3.
            int netResources = _netResourcesSoldThisTurn[(int)resource];
            if (netResources > 10)
                return 10;
            if (netResources < -10)
                return -10;
            return netResources;
        }

        public void EndOfTurn()
        {
            // Only the per-turn tallies reset; stock and base rates carry over, and the limits in
            // CanTradeResource start fresh from here.
            for (int i = 0; i < _netResourcesSoldThisTurn.Length; i++)
            {
                _netResourcesSoldThisTurn[i] = 0;
                _absResourcesSoldToBankThisTurn[i] = 0;
                _absResourcesBoughtFromBankThisTurn[i] = 0;
            }
            _lastTurnDucatCount = Ducats;
        }

        public int GetAmount(ResourceType myResourceType)
        {
            // A change of 0 skips the log line, but for a type with no property it still stores an
            // entry of 0 in _others if none existed.
            return IncrementAmount(myResourceType, 0);
        }

        public int GetRate(ResourceType resource, PlayerState player, IGameState state, int amountTradedToBank)
        {
            // Taking more than the bank holds is priced at int.MaxValue, which no ducat total can
            // reach.
            if (amountTradedToBank < 0 && System.Math.Abs(amountTradedToBank) > GetAmount(resource))
            {
                return int.MaxValue;
            }
            int resourceIndex = (int)resource;
            // Returns a ducat total, not a unit rate; the amount's sign carries through. Example:
            // amount 3 at rate 5 gives 15.
            return amountTradedToBank * _rules.GetBankRate(resource, player, state, amountTradedToBank > 0, _sellRates[resourceIndex], _netResourcesSoldThisTurn[resourceIndex]);
        }

        public bool Exchange(List<(ResourceType Resource, int Amount)> resources, PlayerState player, IGameState state, Action<Guid,bool,List<ExchangeResourceInfo>,string> networkCallback, Rival rival, bool onlyCheck, bool overrideLimit = false)
        {
            if (resources == null)
            {
                return false;
            }

            // Two passes: the first prices and validates every line without changing anything, so
            // a failing line or onlyCheck leaves the bank untouched, and the second applies them.
            List<ExchangeResourceInfo> listOfExchangeInfo = new List<ExchangeResourceInfo>();
            // Running ducat total for the bank, starting from its current balance; each line's
            // amount times its rate is added to it.
            int totalDucatsProfit = Ducats;
            // The player's balance before any change, compared at the end to record trade profit.
            int ducats = player.GetAmount(ResourceType.Ducat);
            foreach (var aResource in resources)
            {
                int negativeChange = 0;
                bool purchase = aResource.Amount > 0;
                // overrideLimit skips CanTradeResource entirely, including its blocked-type and
                // crane checks.
                if (!overrideLimit && !CanTradeResource(aResource.Resource, aResource.Amount, player, state, rival, out _))
                {
                    return false;
                }
                var resourceIndex = (int)aResource.Resource;
                // Prices use the tallies as they stand before this call, because tallies only
                // change in the second pass, so repeated lines of one resource in a single call
                // are priced alike.
                negativeChange = aResource.Amount * _rules.GetBankRate(aResource.Resource, player, state, purchase, _sellRates[resourceIndex], _netResourcesSoldThisTurn[resourceIndex]);
                totalDucatsProfit += negativeChange;
                var exchangeInfo = new ExchangeResourceInfo((int)aResource.Resource, 0, -negativeChange, 0, aResource.Amount);
                listOfExchangeInfo.Add(exchangeInfo);
            }
            // The whole exchange fails if the bank's ducats would end below zero. Example: balance
            // 20 and line totals of -25 give -5 and false.
            if (totalDucatsProfit < 0)
            {
                return false;
            }
            if (onlyCheck)
            {
                return true;
            }
            // Set directly rather than through IncrementAmount, so this ducat change writes no log
            // line.
            Ducats = totalDucatsProfit;
            foreach (var anExchange in listOfExchangeInfo)
            {
                if ((ResourceType)anExchange.Resource == ResourceType.Crane)
                {
                    // Crane lines also notify the bank's own state, in addition to the rules
                    // adjustment below.
                    _state.RuleStateManager.BuildCrane(player);
                }
                _rules.AdjustBasedOnResourceExchange(anExchange, player, _state);
                ResourceType myResource = (ResourceType)anExchange.Resource;
                IncrementAmount(myResource, anExchange.Amount);
                int resourceIndex = anExchange.Resource;
                // Matches the tally rules noted at the field: stock rises with positive amounts,
                // and the matching absolute tally grows by the magnitude.
                _netResourcesSoldThisTurn[resourceIndex] -= anExchange.Amount;
                if (anExchange.Amount > 0)
                {
                    _absResourcesSoldToBankThisTurn[resourceIndex] += anExchange.Amount;
                }
                else
                {
                    _absResourcesBoughtFromBankThisTurn[resourceIndex] -= anExchange.Amount;
                }

                // A positive amount reads as sold to the bank, a negative one as bought from it;
                // timestamps use local time.
                _state.History.Add(new HistoryItem(player.ID, $"{player.Name} {(-anExchange.Amount > 0 ? "bought" : "sold")} {Math.Abs(anExchange.Amount)} {myResource.GetName(false,true)} " + (-anExchange.Amount>0? "from":"to") + " the bank", DateTime.Now));
            }

            //put ducats in the appropriate place
            foreach (var otherPlayer in state.Players)
            {
                // Each other player gets 1 ducat for a BankOne building and 2 for BankTwo, 3 with
                // both, once per successful call rather than per line; these ducats do not come
                // out of the bank's balance.
                if (otherPlayer.ID == player.ID)
                {
                    continue;
                }

                if (otherPlayer.Buildings.Count(BuildingType.BankOne) > 0)
                {
                    otherPlayer.IncrementAmount(ResourceType.Ducat, 1);
                }

                if (otherPlayer.Buildings.Count(BuildingType.BankTwo) > 0)
                {
                    otherPlayer.IncrementAmount(ResourceType.Ducat, 2);
                }
            }
            int ducatsAfter = player.GetAmount(ResourceType.Ducat);
            // Profit is whatever the player's ducat balance changed by between the start of the
            // call and here.
            state.RuleStateManager.RecordTradeProfit(player, ducatsAfter-ducats);
            // Arguments are evaluated only when a callback is given, so rival.Name is read only in
            // that case.
            networkCallback?.Invoke(player.ID, true, listOfExchangeInfo, rival.Name);
            return true;
        }

        /// <summary>
        /// Used to reduce or increase the count of a certain resource. Types without a property of
        /// their own are counted in _others.
        /// </summary>
        /// <param name="myResourceType"></param>
        /// <param name="change"></param>
        public int IncrementAmount(ResourceType myResourceType, int change)
        {
            // Victory changes and zero changes are not logged; every other change is logged at
            // LogLevel.Off.
            if(myResourceType != ResourceType.Victory && change != 0)
                _logger?.LogLine($"Adjusting {myResourceType} by {change}", LogLevel.Off);
            switch (myResourceType)
            {
                case ResourceType.Ducat:
                    Ducats += change;
                    return Ducats;
                case ResourceType.Sculpture:
                    Sculpture += change;
                    return Sculpture;
                case ResourceType.Scaffolds:
                    Scaffolds += change;
                    return Scaffolds;
                case ResourceType.Tools:
                    Tools += change;
                    return Tools;
                case ResourceType.Gold:
                    Gold += change;
                    return Gold;
                case ResourceType.Iron:
                    Iron += change;
                    return Iron;
                case ResourceType.Jewellery:
                    Jewellery += change;
                    return Jewellery;
                case ResourceType.Planks:
                    Planks += change;
                    return Planks;
                case ResourceType.Stone:
                    Stone += change;
                    return Stone;
                case ResourceType.Timber:
                    Timber += change;
                    return Timber;
                case ResourceType.Weapons:
                    Weapons += change;
                    return Weapons;
                case ResourceType.Wheat:
                    Wheat += change;
                    return Wheat;
                case ResourceType.Crane:
                    // The change is not applied to Cranes; the current count is returned as is.
                    Cranes = Cranes;
                    return Cranes;
                default:
                    // TryGetValue leaves held at 0 for a type not yet stored, so the first change
                    // creates the entry. Example: no entry and change 4 stores and returns 4.
                    _others.TryGetValue(myResourceType, out var held);
                    return _others[myResourceType] = held + change;
            }
        }
    }
}
