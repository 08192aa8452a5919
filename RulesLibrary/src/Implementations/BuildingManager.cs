/*
 * Tracks how many buildings of each type a player has, in a dictionary keyed by type. A type with
 * no entry counts as zero. Export, Import and Copy all work on new dictionaries, so callers never
 * share the live counts.
 */
using System.Collections.Generic;
using System.Linq;
using RulesLibrary.Contracts;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations
{
    /// <summary>
    /// Counts a player's buildings by type.
    /// </summary>
    public class BuildingManager : IBuildingManager
    {
        private Dictionary<BuildingType, int> _counts = new Dictionary<BuildingType, int>();

        public void Build(BuildingType build) => _counts[build] = Get(build) + 1;

        public int Count(params BuildingType[] buildings) => buildings.Sum(Get);

        public int[] SeparateCount(params BuildingType[] buildings) => buildings.Select(Get).ToArray();

        public void Upgrade(BuildingType old, BuildingType newBuild)
        {
            // The old type only goes down when it has a count above zero. Upgrading from a type
            // with count 0 leaves it at 0 but still adds one of newBuild.
            if (Get(old) > 0) _counts[old] = Get(old) - 1;
            Build(newBuild);
        }

        public Dictionary<BuildingType, int> Export() => new Dictionary<BuildingType, int>(_counts);

        public void Import(Dictionary<BuildingType, int> import) => _counts = new Dictionary<BuildingType, int>(import);

        /// <summary>
        /// Export hands back a new dictionary, so changes to the copy do not reach this manager.
        /// </summary>
        public IBuildingManager Copy() => new BuildingManager { _counts = Export() };

        private int Get(BuildingType type) => _counts.TryGetValue(type, out var n) ? n : 0;
    }
}
