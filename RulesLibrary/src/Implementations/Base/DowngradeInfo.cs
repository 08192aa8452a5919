/*
 * Describes a change from a source building type to a target type, with its resource price list
 * and an affordability flag.
 */
using System.Collections.Generic;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations.Base
{
    public class DowngradeInfo
    {
        public BuildingType TargetBuilding { get; set; }
        public BuildingType SourceBuilding { get; set; }
        public bool CanAfford { get; set; }
        public List<Rules.ResourcePriceInfo> Price { get; set; }
    }
}
