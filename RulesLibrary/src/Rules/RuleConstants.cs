/*
 * Gathers tuning numbers for buildings, discounts, gathering bonuses and city strengths in one
 * place as public const fields. Because they are compile-time constants, their values are copied
 * into the code that uses them, so assemblies that read them must be rebuilt after a change.
 * Several constants are defined as another constant rather than as a literal, so they change
 * together with their source.
 */
namespace RulesLibrary.Rules
{
    public class RuleConstants
    {
        /// <summary>
        /// SchoolPrestige is 0, so any product with it adds nothing to a sum.
        /// </summary>
        public const int SchoolPrestige = 0;
        public const int SchoolInfluence = 1;
        public const int CollegePrestige = 2;
        /// <summary>
        /// CollegeInfluence is defined as CollegePrestige (both 2), so changing the prestige value
        /// also changes the influence value.
        /// </summary>
        public const int CollegeInfluence = CollegePrestige;
        public const int UniversityPrestige = 4;
        public const int UniversityInfluence = 6;
        public const int MinFavourLostDueToRaid = 3;
        public const int ExtraWorkersFromHouse = 1;
        public const int ExtraWorkersFromTenement = 2;
        public const int ExtraWorkersFromApartment = 3;
        /// <summary>
        /// ExtraWorkersFromEstate is negative (-2), unlike the positive House, Tenement and
        /// Apartment values, so adding it lowers a worker total.
        /// </summary>
        public const int ExtraWorkersFromEstate = -2;
        public const int WharfMarineBonus = 5;
        public const int CarpenterGuildInfluenceBonus = 4;
        public const int MasonsGuildInfluenceBonus = 4;
//bonuses
        public const int WorkshopTimberDiscount = 1;
        public const int WorkshopStoneDiscount = 1;
        public const int CarpenterTimberDiscount = 1;
        public const int CarpenterStoneDiscount = 1;
        public const int CarpenterGuildTimberDiscount = 1;
        /// <summary>
        /// CarpenterGuildStoneDiscount follows WorkshopStoneDiscount (1), while
        /// CarpenterGuildTimberDiscount is its own literal, so the two can drift apart.
        /// </summary>
        public const int CarpenterGuildStoneDiscount = WorkshopStoneDiscount;
        public const int StonemasonStoneDiscount = 2;
        public const int StonemasonTimberDiscount = 2;
        public const int MasonsGuildTimberDiscountOwner = 3;
        public const int MasonsGuildStoneDiscountOwner = 3;
        public const int MasonsGuildStoneDiscountNeighbour = 1;
        public const int MasonsGuildTimberDiscountNeighbour = 1;
        /// <summary>
        /// The AoE ducat discounts rise from Workshop 1 to Carpenter and Stonemason 2 to both
        /// guilds 3.
        /// </summary>
        public const int WorkshopAoEDucatDiscount = 1;
        public const int MasonsGuildAoEDucatDiscount = 3;
        public const int StonemasonAoEDucatDiscount = 2;
        public const int CarpentersGuildAoEDucatDiscount = 3;
        public const int CarpenterAoEDucatDiscount = 2;
        public const int WorkshopGuildLevelAoERange = 2;
//adjacency bonuses
        public const int StonemasonStoneAdjacencyBonus = 1;
//building statstics
        public const int StonemasonBaseStoneConsumption = 2;
        public const int StonemasonBaseSculptureProduction = 1;
        /// <summary>
        /// MasonsGuildStoneAdjacencyBonus follows StonemasonStoneAdjacencyBonus, so both stay at 1
        /// together.
        /// </summary>
        public const int MasonsGuildStoneAdjacencyBonus = StonemasonStoneAdjacencyBonus;
        public const int MasonsGuildStoneConsumption = 2;
        public const int MasonsGuildSculptureProduction = 2;
        public const int CarpenterTimberAdjacencyBonus = 1;
        public const int CarpenterBaseTimberConsumption = 2;
        public const int CarpenterBaseScaffoldProduction = 1;
        public const int CarpenterWaterBaseBonus = 1;
        public const int CarpenterWaterMillBonus = 2;
        public const int CarpenterGuildTimberConsumption = 2;
        public const int CarpenterGuildScaffoldProduction = 2;
        public const int CarpenterGuildTimberAdjacencyBonus = 1;
// Blacksmith
        public const int BlacksmithBaseIronConsumption = 2;
        public const int BlacksmithBaseToolsProduction = 1;
// Smelter
        public const int SmelterBaseIronConsumption = 2;
        public const int SmelterBaseToolsProduction = 1;
        public const int BlacksmithIronAdjacencyBonus = 1;
// Barracks
        public const int BarracksBaseIronConsumption = 1;
        /// <summary>
        /// Weapon production rises from Barracks 2 to Stable 3 to Arsenal 4; only the Barracks has
        /// an iron consumption constant.
        /// </summary>
        public const int BarracksBaseWeaponProduction = 2;
        public const int StableBaseWeaponProduction = 3;
        public const int ArsenalBaseWeaponProduction = 4;
        public const int BarracksLineIronAdjacencyBonus = 2;
//gold buildings
        public const int GoldsmithGoldConsumption = 2;
        public const int GoldsmithJewelProduction = 1;
        public const int StudioGoldConsumption = 2;
        public const int StudioJewelProduction = 2;
        public const int BazaarGoldConsumption = 3;
        public const int BazaarJewelProduction = 4;
        public const int GoldsmithGoldMineAdjacencyBonus = 2;
        public const int MintGoldConsumption = 2;
        public const int MintJewelProduction = 1;
        /// <summary>
        /// Mint and Bank add ducat output (5 and 10) on top of their gold-to-jewel pairs; the other
        /// gold buildings define only gold in and jewels out.
        /// </summary>
        public const int MintDucatProduction = 5;
        public const int BankGoldConsumption = 2;
        public const int BankJewelProduction = 1;
        public const int BankDucatProduction = 10;
        public const int MintMultiplePrestigePenalty = 2;
//population bonus
        public const int ApartmentInfluenceDoubleHousing = 1;
        public const int TenementInfluenceDoubleHousing = 1;
        public const int HouseInfluenceDoubleHousing = 1;
        public const int DoubleEstateInfluenceBonus = 2;
        public const int DoubleEstatePrestigeBonus = 2;
        public const int EstateInfluenceBonus = 3;
        public const int EstatePrestigeBonus = 2;
        public const int EstateLeaderInfluenceBonus = 5;
        public const int EstatePublicWorkBonus = 2;
//gathering buildings
        public const int RegularHarvest = 1;
        public const int Level1GatheringBonus = 1;
        public const int Level2GatheringBonus = 2;
        /// <summary>
        /// The gathering bonuses by level are 1, 2 and 4, so level 3 doubles level 2 rather than
        /// adding 1.
        /// </summary>
        public const int Level3GatheringBonus = 4;
        public const int HillMiningBonus = 1;
        public const int Level1GatheringWaterBonus = 1;
        public const int Level2GatheringWaterBonus = 2;
        /// <summary>
        /// At level 3 the water bonus depends on the building: 3 with the mill constant and 2 with
        /// the wheel constant.
        /// </summary>
        public const int Level3GatheringWaterMillBonus = 3;
        public const int Level3GatheringWaterWheelBonus = 2;

//Ports
        public const int DockFoodBonus = 1;

//Tiles
        public const int WheatTilePassiveFoodBonus = 1;

  //Strength
        public const int RomePrestigeBonus = 8;
        public const int RomeSculptureBonus = 2;
        public const int RomeSculptureTradeLimitBonus = 4;

        public const int MilanRequiredJewellery = 4;
        public const int MilanRequiredTrades = 6;

        /// <summary>
        /// Each city has a base strength paired with a multiplier: Rome 18 and 3, Milan 12 and 2,
        /// Florence 10 and 2, Genoa 25 and 5.
        /// </summary>
        public const int RomeStrength = 18;
        public const int RomeStrengthMultiplier = 3;
        public const int MilanStrength = 12;
        public const int MilanStrengthMultiplier = 2;
        public const int FlorenceStrength = 10;
        public const int FlorenceStrengthMultiplier = 2;
        public const int GenoaStrength = 25;
        public const int GenoaStrengthMultiplier = 5;
    }
}
