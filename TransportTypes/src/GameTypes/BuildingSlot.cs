namespace TransportTypes.GameTypes{
    /// <summary>
    /// Indicated the slot the building type should be placed within a tile
    /// </summary>
    public enum BuildingSlot
    {
        /// <summary>
        /// Slot0 and Slot1 are the only two slots a building can take.
        /// </summary>
        Building,
        House
    }
}
