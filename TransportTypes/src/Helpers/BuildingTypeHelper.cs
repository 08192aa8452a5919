/*
 * Maps BuildingType members to display names in singular or plural form, and caches the member
 * count of BuildingType. All names come from a single switch. A member with no case, or an integer
 * cast to BuildingType that names no member, gets null back, so callers must handle null.
 */
using System;
using TransportTypes.GameTypes;


namespace TransportTypes.Helpers
{

    /// <summary>
    /// Static helper class used for getting names and other data of building types.
    /// </summary>
    public class BuildingTypeHelper
    {
        /// <summary>
        /// Null means the count has not been computed yet. This keeps a real count of zero apart
        /// from the unset state.
        /// </summary>
        private static int? _count;
        public static int Count
        {
            get {
                // Reflection over the enum runs only on the first read of Count. Every later read
                // returns the cached length.
                if (!_count.HasValue) _count = Enum.GetValues(typeof(BuildingType)).Length;
                return _count.Value; }
        }

        /// <summary>
        /// Gets the display-ready name for the building of the supplied type.
        /// </summary>
        /// <param name="building">The building to get the name for.</param>
        /// <param name="plural">Whether to pluralise.</param>
        /// <returns>The name, or null if the building type has no name.</returns>
        public static string GetName(BuildingType building, bool plural = false)
        {
            // Each matched case returns at once. Only values with no case reach the final return.
            switch (building)
            {
                case BuildingType.Apartment:
                    return plural ? "Apartments" : "Apartment";
                case BuildingType.Mine:
                    return plural ? "Mines" : "Mine";
                // Barracks is the same word in both forms, so the plural flag is ignored here.
                case BuildingType.Barracks:
                    return "Barracks";
                case BuildingType.Hospital:
                    return plural ? "Hospitals" : "Hospital";
                case BuildingType.House:
                    return plural ? "Houses" : "House";
                case BuildingType.Blacksmith:
                    return plural ? "Blacksmiths" : "Blacksmith";
                // The display name differs from the member name: Manor shows as Estate, or Estates
                // in the plural.
                case BuildingType.Manor:
                    return plural ? "Estates" : "Estate";
                case BuildingType.Bloomery:
                    // Irregular plurals such as Bloomeries, Foundries, Universities and
                    // Apothecaries are written out in full rather than built by adding a suffix.
                    return plural ? "Bloomeries" : "Bloomery";

                case BuildingType.Mint:
                    return plural ? "Mints" : "Mint";

                case BuildingType.Foundry:
                    return plural ? "Foundries" : "Foundry";

                case BuildingType.Carpenter:
                    return plural ? "Carpenters" : "Carpenter";
                case BuildingType.CarpentersGuild:
                    // The plural goes on the last word, so CarpentersGuild becomes Carpentry
                    // Guilds. MasonsGuild follows the same pattern with Masonry Guilds.
                    return plural ? "Carpentry Guilds" : "Carpentry Guild";

                case BuildingType.Stonemason:
                    return plural ? "Stonemasons" : "Stonemason";
                case BuildingType.Tenement:
                    return plural ? "Tenements" : "Tenement";
                case BuildingType.Workshop:
                    return plural ? "Workshops" : "Workshop";
                case BuildingType.MasonsGuild:
                    return plural ? "Masonry Guilds" : "Masonry Guild";

                case BuildingType.GrandBazaar:
                    return plural ? "Grand Bazaars" : "Grand Bazaar";
                case BuildingType.ForagingHut:
                    return plural ? "Foraging Huts" : "Foraging Hut";
                case BuildingType.GatheringHut:
                    return plural ? "Gathering Huts" : "Gathering Hut";
                case BuildingType.HarvestingPlant:
                    // These cases append a suffix instead of choosing a whole word. For example,
                    // plural true gives "Harvesting Plant" + "s", which is "Harvesting Plants",
                    // and false appends "" to give "Harvesting Plant".
                    return "Harvesting Plant" + (plural ? "s" : "");
                case BuildingType.Stable:
                    return "Stable" + (plural ? "s":"");
                case BuildingType.Fort:
                    return "Fort" + (plural ? "s" : "");
                case BuildingType.Arsenal:
                    return "Arsenal" + (plural ? "s" : "");
                case BuildingType.Castle:
                    return "Castle" + (plural ? "s" : "");
                case BuildingType.School:
                    return plural ? "Schools" : "School";
                case BuildingType.College:
                    return plural ? "Colleges" : "College";
                case BuildingType.University:
                    return plural ? "Universities" : "University";
                case BuildingType.Bank:
                    return "Bank" + (plural ? "s" : "");
                case BuildingType.Forge:
                    return plural ? "Forges" : "Forge";
                case BuildingType.Studio:
                    return plural ? "Studios" : "Studio";
                case BuildingType.Smelter:
                    return plural ? "Smelters" : "Smelter";
                case BuildingType.Goldsmith:
                    return plural ? "Goldsmiths" : "Goldsmith";
                case BuildingType.Apothecary:
                    return plural ? "Apothecaries" : "Apothecary";
                case BuildingType.Waterwheel:
                    // Waterwheel and Watermill are displayed as two words, Water wheel and Water
                    // mill.
                    return plural ? "Water wheels" : "Water wheel";
                case BuildingType.Watermill:
                    return plural ? "Water mills" : "Water mill";
                case BuildingType.Dock:
                    return plural ? "Docks" : "Dock";
                case BuildingType.Port:
                    return plural ? "Ports" : "Port";
                case BuildingType.Harbour:
                    return plural ? "Harbours" : "Harbour";
                case BuildingType.Quay:
                    return plural ? "Quays" : "Quay";
                case BuildingType.Wharf:
                    // The plural is irregular: Wharf becomes Wharves.
                    return plural ? "Wharves" : "Wharf";
            }

            // Any value without a case ends up here and yields null instead of an exception. This
            // differs from ResourceTypeHelper.GetShortName, which throws for unmatched values.
            return null;
        }
    }
}
