using System;
using System.Collections.Generic;
using TransportTypes.AI;
using TransportTypes.GameTypes;

namespace TransportTypes{

    /// <summary>
    /// Represents a player state.
    /// </summary>
    public struct PlayerStruct
    {
        #region Resources
        public int Ducats;
        public int Iron;
        public int Wheat;
        public int Jewellery;
        public int Planks;
        public int Gold;
        public int Stone;
        public int Timber;
        public int Weapons;
        public int Scaffolds;
        public int Tools;
        public int Sculpture;
        /// <summary>
        /// Every resource the player holds, keyed by resource; the fields above are the first saves' form.
        /// </summary>
        public Dictionary<ResourceType, int> Resources;
        #endregion
        #region Workers
        /// <summary>
        /// Four separate worker counts; nothing here ties them to the Workers resource types.
        /// </summary>
        public int readyPool;
        public int busyPool;
        public int restingPool;
        public int inactivePool;

        public int RaidTokens;
        #endregion
        public int Cranes;

        public int socialScore;
        public int militaryScore;
        public int econScore;
        public int influence;

        /// <summary>
        /// The traits of the player, this should be set before the game begins.
        /// </summary>
        public HashSet<TraitType> traits;

        /// <summary>
        /// Tiles are referenced by name as strings, matching TileStruct.TileName.
        /// </summary>
        public List<string> OwnedTiles;

        public Dictionary<BuildingType, int> buildings;

        /// <summary>
        /// A class held in a struct, so struct copies share it; ExchangeRateManager.Copy gives an
        /// independent one.
        /// </summary>
        public ExchangeRateManager exchangeRates;

        /// <summary>
        /// The unique ID of the player. The AI uses these to store and reference states from previous game iterations. 
        /// </summary>
        public Guid ID;
        public string Name;
        public string Class;
        public ColourStruct Colour;

        /// <summary>
        /// Separate from PlayerDetails.UseAi and must be set to match it.
        /// </summary>
        public bool useAi;
        public GreedyAIStruct greedyAI;
    }
}
