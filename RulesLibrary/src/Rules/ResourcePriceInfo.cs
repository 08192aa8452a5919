/*
 * Holds one price line that can't be changed after construction: a resource type, an amount and a
 * discount that defaults to 0; ResolveGoldsmithLine reads its resource and amount.
 */
using TransportTypes.GameTypes;

namespace RulesLibrary.Rules
{
    public class ResourcePriceInfo
    {
        public ResourceType resource { get; }
        public int amount { get; }
        public int discount { get; }

        public ResourcePriceInfo(ResourceType res, int amount, int discount = 0)
        {
            resource = res;
            this.amount = amount;
            this.discount = discount;
        }
    }
}
