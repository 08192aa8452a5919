/*
 * Enumerates the player traits with explicit values from 0 to 26, so each trait keeps its number
 * even if members are reordered. PlayerStruct holds traits in a HashSet, and PlayerDetails maps
 * each trait to an on/off flag.
 */
namespace TransportTypes.GameTypes
{
    /// <summary>
    /// The trait types for player classes within the game.
    /// </summary>
    public enum TraitType
    {
        ExpertPloughmen = 0,
        Extortion = 1,
        Tithe = 2,
        CreatorCross = 3,
        CuratorCross = 4,
        Diplomat = 5,
        Bargain = 6,
        HighRoller = 7,
        LongLostShores = 8,
        Guilds = 9,
        TradeShow = 10,
        SlaveLabour = 11,
        DoubleShifts = 12,
        AnvilBoons = 13,
        CraftDinner = 14,
        MasterForeman = 15,
        Irrigation = 16,
        Miner49 = 17,
        HornOfPlenty = 18,
        FertilityRites = 19,
        General = 20,
        Safety = 21,
        Mercenaries = 22,
        Royalty = 23,
        Raider = 24,
        Captain = 25,
        Healer = 26
    }
}
