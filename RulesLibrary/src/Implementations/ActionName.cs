/*
 * Keeps one shared instance for each action name, so names can be compared and looked up by their
 * string. Each private constructor call records its instance in a static list, and FromString
 * searches that list by exact, case-sensitive match. Equality and hashing use only Name, so two
 * instances with the same text count as equal.
 */
using System.Collections.Generic;
using System.Linq;

namespace RulesLibrary.Implementations
{
    /// <summary>
    /// The name of a player action; saves keep it as its string, and FromString gives the same
    /// instance back.
    /// </summary>
    public sealed class ActionName
    {
        /// <summary>
        /// This must stay above the named fields, because static initializers run in textual order.
        /// If it came later, it would still be null when the constructors call All.Add.
        /// </summary>
        private static readonly List<ActionName> All = new List<ActionName>();
        public static readonly ActionName AttackNeighbour = new ActionName(nameof(AttackNeighbour));
        public static readonly ActionName BuildBridge = new ActionName(nameof(BuildBridge));
        public static readonly ActionName BuildRoad = new ActionName(nameof(BuildRoad));
        public static readonly ActionName BuyTile = new ActionName(nameof(BuyTile));
        public static readonly ActionName Construct = new ActionName(nameof(Construct));
        public static readonly ActionName ConstructBuilding = new ActionName(nameof(ConstructBuilding));
        public static readonly ActionName ConstructFoundation = new ActionName(nameof(ConstructFoundation));
        public static readonly ActionName ConstructWonder = new ActionName(nameof(ConstructWonder));
        public static readonly ActionName ConvertResource = new ActionName(nameof(ConvertResource));
        public static readonly ActionName FarmResource = new ActionName(nameof(FarmResource));
        public static readonly ActionName Fight = new ActionName(nameof(Fight));
        public static readonly ActionName Garrison = new ActionName(nameof(Garrison));
        public static readonly ActionName Idle = new ActionName(nameof(Idle));
        public static readonly ActionName Pillage = new ActionName(nameof(Pillage));
        public static readonly ActionName PlantResource = new ActionName(nameof(PlantResource));
        public static readonly ActionName RaidCity = new ActionName(nameof(RaidCity));
        public static readonly ActionName Trade = new ActionName(nameof(Trade));
        public static readonly ActionName UpgradeBuilding = new ActionName(nameof(UpgradeBuilding));

        private ActionName(string name)
        {
            Name = name;
            // Every named field passes through here once, so All ends up holding all eighteen
            // names in declaration order.
            All.Add(this);
        }

        public string Name { get; }

        /// <summary>Null or an unknown name gives null.</summary>
        public static ActionName FromString(string name) => All.FirstOrDefault(x => x.Name == name);

        /// <summary>
        /// Equality compares Name rather than reference, so it matches the hash code below.
        /// </summary>
        public override bool Equals(object obj) => obj is ActionName other && other.Name == Name;
        public override int GetHashCode() => Name.GetHashCode();
        /// <summary>
        /// The static object.Equals returns true when both are null and false when only one is,
        /// before it calls the override. So x == null works without a null check.
        /// </summary>
        public static bool operator ==(ActionName a, ActionName b) => Equals(a, b);
        public static bool operator !=(ActionName a, ActionName b) => !Equals(a, b);
        public override string ToString() => Name;
    }
}
