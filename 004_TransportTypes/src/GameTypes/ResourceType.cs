namespace TransportTypes.GameTypes{

    /// <summary>
    /// A resource type enum. 
    /// </summary>
    public enum ResourceType
    {
        /// <summary>
        /// Values are implicit and used as array indices in ExchangeRateManager, so reordering
        /// breaks saved state and indexing.
        /// </summary>
        None,
        Gold,
        Iron,
        Stone,
        Timber,
        Wheat,
        Weapons,
        Jewellery,
        Planks,
        Ducat,
        Scaffolds,
        Tools,
        Sculpture,
        Workers,
        Idle,
        Busy,
        /// <summary>
        /// Variable has no display or short name, so the name helpers throw or return empty for it.
        /// </summary>
        Variable,
        Crane,
        RivalFavour,
        Victory,
        Favour,
        irremissable,
        adaptable,
        bow,
        iron,
        influence,
        fleece,
        textiles,
        gold,
        wheat,
        metalware,
        arms,
        Forest,
        Nothing,
        Grain,
        Wood,
        Ore,
        Marble,
        Coral,
        Glass,
        JewelGlassPigment,
        Food,
        Goods,
        Wool,
        Cloth,
        Silk,
        Coin,
        Denarii,
        Labor,
        Herring,
        Unknown,
        Salt,
        Spices,
        Metal,
        Wine,
        Silver,
        Gem,
        Bricks,
        Asset,
        Printingpress,
        Paper,
        Lumber,
        SculptureBought,
        Porcelain
    }
}
