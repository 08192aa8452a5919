namespace TransportTypes
{

    /// <summary>
    /// Describes a single resource exchange with its prestige, ducat and influence values.
    /// </summary>
    public class ExchangeResourceInfo
    {
        public int Resource;
        public int Prestige;
        public int Amount;
        public int Ducats;
        public int Influence;

        /// <summary>
        /// Creates a new instance of ExchangeResourceInfo
        /// </summary>
        public ExchangeResourceInfo() { }

        /// <summary>
        /// Creates a new instance of ExchangeResourceInfo
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="prestige"></param>
        /// <param name="ducats"></param>
        /// <param name="influence"></param>
        /// <param name="amount"></param>
        public ExchangeResourceInfo(int resource, int prestige, int ducats, int influence, int amount)
        {
            // The constructor takes ducats before influence and amount last, so positional callers
            // must keep that order.
            Resource = resource;
            Prestige = prestige;
            Ducats = ducats;
            Amount = amount;
            Influence = influence;
        }
    }
}
