using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TransportTypes.GameTypes{

    /// <summary>
    /// Manages the exchange rates for a single player.
    /// </summary>
    public class ExchangeRateManager
    {
        /// <summary>
        /// Indexed by the integer value of ResourceType; a null slot means that resource is not
        /// tradable with the rival.
        /// </summary>
        [JsonProperty]
        private ExchangeRateItem[] _rivalRates = new ExchangeRateItem[Helpers.ResourceTypeHelper.Count];
        [JsonProperty]
        private int[] _rivalTransactions = new int[Helpers.ResourceTypeHelper.Count];
        /// <summary>
        /// Never set by the constructor, so buy and sell must be added before any prestige call or
        /// copy.
        /// </summary>
        [JsonProperty]
        private PrestigeRateItem _buy;
        [JsonProperty]
        private PrestigeRateItem _sell;

        /// <summary>
        /// Returns the index of the current prestige tile
        /// </summary>
        /// <param name="type">The type of exchange rate.</param>
        /// <returns>Returns the integer index.</returns>
        public int PrestigeSlider(ExchangeType type)
        {
            // Any value other than Buy is treated as Sell.
            return type == ExchangeType.Buy ? _buy.Index : _sell.Index;
        }

        /// <summary>
        /// Returns the prestige costs of the current exchange. 
        /// </summary>
        /// <param name="type">The exchange type to get the costs for</param>
        /// <returns></returns>
        public int Prestige(ExchangeType type)
        {
            return type == ExchangeType.Buy ? _buy.Current : _sell.Current;
        }

        /// <summary>
        /// Returns the index of the current rival.
        /// </summary>
        /// <param name="type">The resource to return the index for.</param>
        /// <returns></returns>
        public int RateSlider(ResourceType type)
        {
            // Throws NullReferenceException if no rate was added for this resource.
            return _rivalRates[(int)type].Index;
        }

        /// <summary>
        /// Returns the current rates of the resource type.
        /// </summary>
        /// <param name="type">The resource type to get the rates for.</param>
        /// <returns></returns>
        public (int ask, int bid) Rate(ResourceType type)
        {
            return _rivalRates[(int)type].Current;
        }

        /// <summary>
        /// Returns the resource type tradable with the rival.
        /// </summary>
        /// <returns>Returns a list of ResourceTypes.</returns>
        public List<ResourceType> RivalRateTypes()
        {
            // The list index is cast back to ResourceType, which relies on the array being indexed
            // by enum value.
            var resources = new List<ResourceType>(Helpers.ResourceTypeHelper.Count);
            for (var i = 0; i < _rivalRates.Length; i++)
                if (_rivalRates[i] != null)
                    resources.Add((ResourceType)i);
            return resources;
        }

        /// <summary>
        /// Returns the number of times this rate has been used.
        /// </summary>
        /// <param name="resource">The resource to return the action count for.</param>
        /// <returns></returns>
        public int ActionCount(ResourceType resource)
        {
            return _rivalTransactions[(int)resource];
        }

        /// <summary>
        /// Resets all the action counts for the current exchange. 
        /// </summary>
        public void ResetAtActionEnd()
        {
            // Only the counters are cleared; the rate indices are left as they are.
            for (var i = 0; i < _rivalTransactions.Length; i++) _rivalTransactions[i] = 0;
        }

        /// <summary>
        /// Indicates an item has been used. 
        /// </summary>
        /// <param name="type">The resource traded.</param>
        /// <param name="amount">The amount of times.</param>
        public void Trade(ResourceType type, int amount)
        {
            // Amounts are not checked, so a negative amount lowers the count.
            _rivalTransactions[(int)type] += amount;
        }

        /// <summary>
        /// Copies the current state and returns it. 
        /// </summary>
        /// <returns></returns>
        public ExchangeRateManager Copy()
        {
            var er = new ExchangeRateManager();
            // New rate items are made, but the Rates() array is passed as is, so the copy shares
            // it with this instance.
            for (var i = 0; i < _rivalRates.Length; i++)
                if (_rivalRates[i] != null)
                    er._rivalRates[i] = new ExchangeRateItem(
                        _rivalRates[i].Type,
                        _rivalRates[i].Rates(),
                        _rivalRates[i].Index);

            // Throws if either prestige rate was never added.
            er._buy = new PrestigeRateItem(_buy.Type, _buy.Rates(), _buy.Index);
            er._sell = new PrestigeRateItem(_sell.Type, _sell.Rates(), _sell.Index);

            for (var i = 0; i < _rivalTransactions.Length; i++)
                er._rivalTransactions[i] = _rivalTransactions[i];
            return er;
        }

        /// <summary>
        /// Returns true if the rates are maxed out for the next coming action
        /// </summary>
        /// <param name="r">The resource to check the rates for</param>
        /// <returns> Returns a boolean indicating if the current rate is maxed out.</returns>
        public bool Max(ResourceType r)
        {
            var e = (int)r;
            // A resource with no rate reports as not maxed instead of throwing.
            return _rivalRates[e] != null ? _rivalRates[e].Max : false;
        }

        /// <summary>
        /// Indicates if the rate is maxed out for the current prestige type
        /// </summary>
        /// <param name="r">The exchange type to check the rates for.</param>
        /// <returns> Returns a boolean indicating if the current rate is maxed out.</returns>
        public bool Max(ExchangeType r)
        {
            return r == ExchangeType.Buy ? _buy.Max : _sell.Max;
        }

        /// <summary>
        /// Add's a new income rate to the manager
        /// </summary>
        /// <param name="item">The income rate item to add.</param>
        public void Add(ExchangeRateItem item)
        {
            var e = (int)item.Type;
            // Replacing a rate also resets its transaction count, so earlier trades for it are
            // dropped.
            _rivalRates[e] = item;
            _rivalTransactions[e] = 0;
        }

        /// <summary>
        /// Add's a new income rate to the manager
        /// </summary>
        /// <param name="item">The income rate item to add.</param>
        public void Add(PrestigeRateItem item)
        {
            // Any type other than Buy overwrites the sell rate.
            if (item.Type == ExchangeType.Buy)
                _buy = item;
            else
                _sell = item;
        }

        /// <summary>
        /// Adjust all current tiles by the supplied amount. 
        /// </summary>
        /// <param name="amount">The amount to adjust by</param>
        /// <param name="rates"> Whether to adjust inter-player rates</param>
        /// <param name="prestige">Whether to adjust the global prestige rates. </param>
        public void AdjustAll(int amount = 1, bool rates = true, bool prestige = true)
        {
            if (rates)
                for (var i = 0; i < _rivalRates.Length; i++)
                    if (_rivalRates[i] != null)
                        Adjust(i, amount);

            if (prestige)
            {
                Adjust(ExchangeType.Buy, amount);
                Adjust(ExchangeType.Sell, amount);
            }
        }

        /// <summary>
        /// Adjust the selected resource type inter-player rates. 
        /// </summary>
        /// <param name="resource">The resource adjust to adjust the rate for.</param>
        /// <param name="amount">The amount to adjust by.</param>
        public void Adjust(ResourceType resource, int amount)
        {
            Adjust((int)resource, amount);
        }

        private void Adjust(int resource, int amount)
        {
            // A zero amount goes to Worsen(0), which leaves the index unchanged.
            if (amount > 0)
                _rivalRates[resource].Improve(amount);
            else
                _rivalRates[resource].Worsen(-amount);
        }

        /// <summary>
        /// Adjusts the global prestige rates. 
        /// </summary>
        /// <param name="resource">The exchange type to adjust</param>
        /// <param name="amount">The amount to adjust by.</param>
        public void Adjust(ExchangeType resource, int amount)
        {
            var item = resource == ExchangeType.Buy ? _buy : _sell;
            // Zero amount leaves the index unchanged, as in the resource overload.
            if (amount > 0)
                item.Improve(amount);
            else
                item.Worsen(-amount);
        }
    }


    /// <summary>
    /// This calculates the index of the current item based on the types, i.e. all resources will the the ResourceTypes or Easy -> Hard for the extraction tiles.
    /// </summary>
    /// <typeparam name="TRate"></typeparam>
    /// <typeparam name="TItem"></typeparam>
    public class RateItem<TRate, TItem>
    {
        [JsonProperty]
        private TRate[] _rates; 
        [JsonProperty] 
        public int Index { get; private set; }
        [JsonProperty] 
        public TItem Type { get; private set; }

        /// <summary>
        /// Returns the current rates (ask, bid) which is easy or hard, or cheap/expensive
        /// </summary>
        public TRate Current => _rates[Index];
        /// <summary>
        /// Indicates if the rates are maxed out for the game/type.
        /// </summary>
        public bool Max => _rates?.Length - 1 == Index;

        /// <summary>
        /// The index is not checked against the rates, so an out-of-range index only fails later
        /// when Current is read.
        /// </summary>
        public RateItem(TItem resource, TRate[] rates, int index = 0)
        {
            Index = index;
            Type = resource;
            _rates = rates;
        }

        /// <summary>
        /// Investments in mines, more likely for easier extraction
        /// </summary>
        /// <param name="amount">The amount to adjust the index by/></param>
        public void Improve(int amount)
        {
            // Clamped to the last rate; with 5 rates at index 3, Improve(4) gives 4.
            Index = Math.Min(Index + amount, _rates.Length-1);
        }

        /// <summary>
        /// Depletion of mines, less likely for easier extraction 
        /// </summary>
        /// <param name="amount">The amount to adjust the index by/></param>
        public void Worsen(int amount)
        {
            // Clamped at zero; at index 1, Worsen(3) gives 0.
            Index = Math.Max(Index - amount, 0);
        }

        /// <summary>
        /// Gets the rates available to the current types. 
        /// </summary>
        /// <returns>An array of rates</returns>
        public TRate[] Rates()
        {
            // Returns the backing array itself, so changes by the caller alter this item's rates.
            return _rates;
        }
    }

    /// <summary>
    /// A prestige rate item derived the RateItem class.
    /// </summary>
    public class PrestigeRateItem : RateItem<int, ExchangeType>
    {
        /// <summary>
        /// Creates a new instance of PrestigeRateItem.
        /// </summary>
        /// <param name="resource">The prestige type.</param>
        /// <param name="rates">The rates for the current item.</param>
        /// <param name="index">The current index of the item</param>
        public PrestigeRateItem(ExchangeType resource, int[] rates, int index = 0) : base(resource, rates, index)
        {
        }
    }

    /// <summary>
    /// An exchange rate item derived from the RateItem class. This shows how difficult it is to convert an item of the resource type.
    /// </summary>
    public class ExchangeRateItem : RateItem<(int ask, int bid), ResourceType>
    {
        /// <summary>
        /// Each entry is an (ask, bid) pair, and Current returns the pair at Index.
        /// </summary>
        public ExchangeRateItem(ResourceType resource, (int ask, int bid)[] rates, int index = 0) : base(resource, rates, index)
        {
        }
    }
}
