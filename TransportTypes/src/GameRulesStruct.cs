using System;
using System.Collections.Generic;
using TransportTypes.GameTypes;

namespace TransportTypes{

    /// <summary>
    /// Keeps track of general state within the rules of the game. 
    /// This will be exported to JSON so is decoupled from the logic of the game.
    /// </summary>
    public struct GameRulesStruct
    {
        /// <summary>
        /// Per-player dictionaries here are keyed by string, while FirstPlayer is a Guid.
        /// </summary>
        public Dictionary<string, PlayerStruct> PlayerCache;
        // Keep track of per-player state
        public Dictionary<string, int> TilesPurchasedThisTurn;
        public Dictionary<string, int> ResourcesFarmedThisTurn;
        public Dictionary<string, int> ResourcesPlantedThisAction;

        public Dictionary<string, int> buildingsBuiltThisAction;
        public Dictionary<string, int> netTradeThisTurn;
        public Dictionary<string, int> cranesBuiltThisTurn;

        public Dictionary<string, int> roadsBuiltThisAction;

        /// <summary>
        /// A list of pairs, so the same player can appear more than once.
        /// </summary>
        public List<(string, bool)> PassedInThisPhase;
            
        public Guid FirstPlayer;
        /// <summary>
        /// Nullable so that no choice yet for the next phase can be told apart from a real Guid.
        /// </summary>
        public Guid? FirstInNextPhase;

        public Dictionary<string, int> WonderPartsBuiltThisAction;

        public Dictionary<string, int> WeaponsMovedThisAction;
        /// <summary>
        /// The key is a tuple of three ints, not a CoordinateStruct.
        /// </summary>
        public Dictionary<(int, int, int), int> TempTileWeapons;

        public Dictionary<string, int> WorkersToAdd;
        public Dictionary<string, int> WorkersToRemove;

        public Dictionary<string, int> WeaponsMovedThisTurn;

        public List<PublicWorkType> PublicWorksCompletedThisTurn;



    }
}
