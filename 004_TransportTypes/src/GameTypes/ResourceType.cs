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
        Ducats,
        Scaffolds,
        Tools,
        Sculpture,
        Workers,
        WorkersIdle,
        WorkersBusy,
        /// <summary>
        /// Variable has no display or short name, so the name helpers throw or return empty for it.
        /// </summary>
        Variable,
        Cranes
    }
}
