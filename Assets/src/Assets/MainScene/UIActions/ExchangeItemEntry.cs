/*
 * Holds a trade line (resource, amount and cap) and an exchange line that adds validity and ducat,
 * influence and prestige values; Copy builds a new instance carrying every property over.
 */
using TransportTypes.GameTypes;

namespace Assets.MainScene.UIActions
{
    public class TradeItemEntry
    {
        public ResourceType Resource { get; set; }
        public int Amount { get; set; }
        public int MaxAmount { get; set; }

        public TradeItemEntry Copy()
        {
            return new TradeItemEntry
            {
                Resource = Resource,
                Amount = Amount,
                MaxAmount = MaxAmount
            };
        }
    }

    public class ExchangeItemEntry : TradeItemEntry
    {
        public bool Valid { get; set; }
        public int Ducats { get; set; }
        public int Influence { get; set; }
        public int Prestige { get; set; }

        /// <summary>
        /// This hides the base Copy rather than overriding it, so calling Copy through a
        /// TradeItemEntry reference returns a plain TradeItemEntry without the exchange values.
        /// </summary>
        public new ExchangeItemEntry Copy()
        {
            return new ExchangeItemEntry
            {
                Valid = Valid,
                Resource = Resource,
                Amount = Amount,
                MaxAmount = MaxAmount,
                Ducats = Ducats,
                Influence = Influence,
                Prestige = Prestige
            };
        }
    }

}
