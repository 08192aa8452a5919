using TransportTypes.GameTypes;

namespace TransportTypes
{

    /// <summary>
    /// Holds a game together with its state, network mode, last action and seed.
    /// </summary>
    public struct GameManagerStruct
    {
        public string GameId{ get; set; }
        public GamestateStruct GameState{ get; set; }
        public bool IsNetworked{ get; set; }
        public string ActionName{ get; set; }
        /// <summary>
        /// The value is stored as given and is not drawn or reseeded by this struct.
        /// </summary>
        public int seed{ get; set; }
    }


    

}
