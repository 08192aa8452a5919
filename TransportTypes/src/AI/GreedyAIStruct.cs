/*
 * Holds one player's greedy AI state as plain settable properties with no logic. PlayerStruct
 * embeds one as greedyAI, next to its useAi flag.
 */
using System.Collections.Generic;
using TransportTypes.GameTypes;

namespace TransportTypes.AI{

    /// <summary>
    /// This is the greedy AI structure, this should be permanent and not changed.
    /// </summary>
    public struct GreedyAIStruct
    {
        public int tilesBought { get; set; }
        public float moneySpentOnTiles { get; set; }
        public float startingGoldForPhase { get; set; } 
        public int hospitalPressure { get; set; }
        public int cumulativeRaidScores { get; set; }

        public float greedFactor { get; set; }

        public int prestigeLostBuyingFromRival { get; set; }
        public int prestigeGainedSellingToRival { get; set; }

        public BuildingType desiredBuilding { get; set; }
        public PublicWorkType desiredPublicWork { get; set; }

        /// <summary>
        /// A dictionary is a reference type, so every copy of this struct shares one dictionary
        /// until the property is given a new one.
        /// </summary>
        public Dictionary<ResourceType, int> desiredResources { get; set; }
    }
}
