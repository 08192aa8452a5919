using System.Collections.Generic;
using TransportTypes.GameTypes;

namespace TransportTypes
{
    /// <summary>
    /// Represents a state of a Duomo game. This can be held and stepped by a server, or used in light-weight networking.
    /// </summary>
    public struct GamestateStruct
    {
        /// <summary>
        /// Collections here are references, so copying this struct shares them rather than
        /// duplicating state.
        /// </summary>
        public List<TileStruct> tiles;

        /// <summary>
        /// An index into Players; nothing here keeps it in range.
        /// </summary>
        public int CurrentPlayerIndex;
        public int MaxTurns;

        public int CurrentPhase;
        public int CurrentTurn;

        public int Iteration;
        public int NumberOfPlayers;
            
        public List<PlayerStruct> Players;
        public CityManagerStruct City;

        public GameRulesStruct RuleStateManager;

        /// <summary>
        /// Keyed by the same type held in each value's PublicWorkType field; nothing here keeps the
        /// two in agreement.
        /// </summary>
        public Dictionary<PublicWorkType, PublicWorkStruct> PublicWorks;

        public List<HashSet<CoordinateStruct>> RoadNetworks;
        public HashSet<CoordinateStruct> RiverNetwork;
        public List<RoadConnectionStruct> RoadConnections;
        /// <summary>
        /// An ordered list, unlike the other networks, which are sets.
        /// </summary>
        public List<CoordinateStruct> AqueductNetwork;
    }
}
