/*
 * Settable data for one building upgrade option: its name and building type, the full price, the
 * price difference and whether it can be afforded.
 */
using System.Collections.Generic;
using RulesLibrary.Rules;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations.Base
{
    public class UpgradeInfo
    {
        public List<ResourcePriceInfo> PriceDifference { get; set; }
        public List<ResourcePriceInfo> Price { get; set; }
        public bool CanAfford { get; set; }
        public string Name { get; set; }
        public BuildingType BuildingType { get; set; }
    }
}
