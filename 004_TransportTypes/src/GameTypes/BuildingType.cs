namespace TransportTypes.GameTypes{

    /// <summary>
    /// This is the type of building within a city.
    /// </summary>
    public enum BuildingType{
        /// <summary>
        /// Values are explicit, so serialized numbers stay stable; change none and add new members
        /// at the end.
        /// </summary>
        None = 0,
        Mine = 1,
        Bank = 2,
        Barracks = 3,
        Hospital = 4,
        School = 5,
        Apothecary = 6,
        College = 7,
        University = 8,
        House = 9,
        Blacksmith = 10,
        Foundry = 11,
        Mint = 12,
        Bloomery = 13,
        Tenement = 14,
        Apartment = 15,
        Manor = 16,
        GrandBazaar = 17,
        Workshop = 18,
        Stonemason = 19,
        Studio = 20,
        Forge = 21,
        Smelter = 22,
        Goldsmith = 23,
        Carpenter = 24,
        MasonsGuild = 25,
        CarpentersGuild = 26,
        ForagingHut = 27,
        GatheringHut = 28,
        HarvestingPlant = 29,
        /// <summary>
        /// TestingBuilding has no display name in BuildingTypeHelper.
        /// </summary>
        TestingBuilding = 30,
        Stable = 31, 
        Fort = 32, 
        Castle = 33, 
        Arsenal = 34,
        Waterwheel = 35,
        Watermill = 36,
        Dock = 37,
        Port = 38,
        Harbour = 39,
        Quay = 40,
        Wharf = 41
    }
}
