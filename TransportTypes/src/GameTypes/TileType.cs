namespace TransportTypes.GameTypes{

    /// <summary>
    /// The types of tiles supported by Duomo. Tiles relate to resources and owners. 
    /// </summary>
    public enum TileType{
        /// <summary>
        /// Plain is 0, the default for an unset tile.
        /// </summary>
        Plain,
        Wheat,
        Hill,
        Swamp,
        River,
        Resource,
        Mountain,
        Wasteland,
        Water,
        Island1,
        Tower,
        ExtendedLand,
        Hex,
        Forest
    }
}
