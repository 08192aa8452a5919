using System;
using System.Collections.Generic;
using TransportTypes.GameTypes;


namespace TransportTypes.Helpers
{

    public static class PublicWorkHelper
    {

        public static string GetName(PublicWorkType work)
        {
            switch (work)
            {
                // Display names differ from several enum member names, such as Cathedral shown as
                // Duomo.
                case PublicWorkType.Theatre: return "Grand Theatre";
                case PublicWorkType.CityHall: return "City Hall";
                case PublicWorkType.Kronborg: return "Kronborg";
                case PublicWorkType.LaRotonda: return "La Rotonda";
                case PublicWorkType.Biblioteka: return "Biblioteka Marciana";
                case PublicWorkType.SanPietro: return "San Pietro In Montorio";
                case PublicWorkType.Carrarie: return "Carrariae";
                case PublicWorkType.Temple: return "Temple";
                case PublicWorkType.Cathedral: return "Duomo";
                case PublicWorkType.TownSquare: return "Town Square";
                case PublicWorkType.AqueductTerminal: return "Aqueduct Start";
                case PublicWorkType.AqueductStage: return "Aqueduct Piece";
                // A member the rules use without a display name of its own shows its enum name;
                // None throws here.
                default:
                    if (work != PublicWorkType.None && Enum.IsDefined(typeof(PublicWorkType), work)) return work.ToString();
                    throw new ArgumentOutOfRangeException(nameof(work), "Public work " + Enum.GetName(work.GetType(), work) + " not implemented");
            }
        }

    }

    /// <summary>
    /// Static helper class used for getting names and other data of resource types.
    /// </summary>
    public static class ResourceTypeHelper
    {
        private static int? _count;

        public static int Count
        {
            get
            {
                // Counts members including None and Variable, 18 in all; ExchangeRateManager sizes
                // its arrays from this, so it must cover the highest value.
                if (!_count.HasValue) _count = Enum.GetValues(typeof(ResourceType)).Length;
                return _count.Value;
            }
        }

        public static List<string> GetNames()
        {
            List<string> names = new List<string>();
            foreach (var item in Enum.GetValues(typeof(ResourceType)))
            {
                // Members without a case, such as Variable, give their enum name.
                names.Add(GetName((ResourceType) item));
            }

            return names;
        }
        
        /// <summary>
        /// Gets the name of the resource type.
        /// </summary>
        /// <param name="value">The resource type.</param>
        /// <param name="plural">Whether to pluralise the name of the resource.</param>
        /// <param name="throwNotFound">Whether to throw an error if the resource type is not found</param>
        /// <returns>The resource name for display.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the resource type is not in the ResourceType enum.</exception>
        public static string GetName(ResourceType value, bool plural = false, bool throwNotFound = true)
        {
            switch (value)
            {
                case ResourceType.Ducat:
                    return plural ? "Ducats" : "Ducat";
                case ResourceType.Gold:
                    return "Gold";
                case ResourceType.Iron:
                    return "Iron";
                case ResourceType.Jewellery:
                    // The display name differs from the enum name, and GetEnumByName relies on
                    // these strings.
                    return "Luxuries";
                case ResourceType.Tools:
                    return "Tools";
                case ResourceType.Scaffolds:
                    return "Scaffolds";
                case ResourceType.None:
                    return "No Resource";
                case ResourceType.Planks:
                    return plural ? "Planks" : "Plank";
                case ResourceType.Sculpture:
                    return plural ? "Sculptures" : "Sculpture";
                case ResourceType.Stone:
                    return "Stone";
                case ResourceType.Timber:
                    return "Timber";
                case ResourceType.Weapons:
                    return plural ? "Weapons" : "Weapon";
                case ResourceType.Wheat:
                    // Wheat is shown as Food, so lookup by name expects food, not wheat.
                    return "Food";
                case ResourceType.Workers:
                    return plural ? "Workers" : "Worker";
                case ResourceType.Busy:
                    return plural ? "Busy Workers" : "Busy Worker";
                case ResourceType.Idle:
                    return plural ? "Resting Workers" : "Resting Worker";
                case ResourceType.Crane:
                    return plural ? "Cranes" : "Crane";
                default:
                    // A member without a display name of its own shows its enum name.
                    if (Enum.IsDefined(typeof(ResourceType), value)) return value.ToString();
                    if (throwNotFound) throw new InvalidOperationException($"Resource type {value} doesn't have a valid localization");
                    // Returns an empty string, not null, when throwing is off, so ToLower in
                    // GetEnumByName stays valid.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the short-name of the resource. Used in the banking panel so the table doesn't get too wide.
        /// </summary>
        /// <param name="value">The resource to get the short-name for.</param>
        /// <returns>The resource short-name.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the resource type is not in the ResourceType enum.</exception>
        public static string GetShortName(ResourceType value)
        {
            switch (value)
            {
                case ResourceType.Ducat:
                    return "Duc";
                case ResourceType.Gold:
                    return "Gld";
                case ResourceType.Iron:
                    return "Irn";
                case ResourceType.Jewellery:
                    return "Jwl";
                case ResourceType.Tools:
                    return "Tls";
                case ResourceType.Scaffolds:
                    return "Scf";
                case ResourceType.None:
                    return "NAN";
                case ResourceType.Planks:
                    return "Plk";
                case ResourceType.Sculpture:
                    return "Scl";
                case ResourceType.Stone:
                    return "Stn";
                case ResourceType.Timber:
                    return "Tmb";
                case ResourceType.Weapons:
                    return "Wep";
                case ResourceType.Wheat:
                    return "Whe";
                case ResourceType.Workers:
                    return "Wrk";
                case ResourceType.Busy:
                    return "Busy";
                case ResourceType.Idle:
                    return "Idle";
                case ResourceType.Crane:
                    return "Crn";
                default:
                    // Variable has no short name and always throws here.
                    throw new InvalidOperationException($"Resource type {value} doesn't have a valid localization");
            }
        }

        /// <summary>
        /// Gets a ResourceType based on the supplied name.
        /// </summary>
        /// <param name="name">The resource name to get the ResourceType for</param>
        /// <returns></returns>
        /// <exception cref="System.NullReferenceException">Thrown if the name is invalid or the
        /// localisation is incorrect</exception>
        public static ResourceType GetEnumByName(string name)
        {
            // Throws NullReferenceException from ToLower on a null name; matching ignores case.
            var inputName = name.ToLower();
            // Both singular and plural forms are tried, with throwNotFound off so Variable just
            // fails to match.
            foreach (ResourceType item in Enum.GetValues(typeof(ResourceType)))
                if (inputName == GetName(item, false, false).ToLower() || inputName == GetName(item, true, false).ToLower())
                    return item;

            // An unknown name is reported with this exception type instead of an argument
            // exception.
            throw new System.NullReferenceException(
                $"Resource type {name} doesn't exist, or the localization is incorrect or missing.");
        }
    }
}
