/*
 * Holds a player's resource counts as int properties, keeps further resource kinds in the Others
 * dictionary, and can make an independent copy of them.
 */
using System.Collections.Generic;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations
{
    /// <summary>
    /// The counts a player holds; resources without a property of their own are kept in Others.
    /// </summary>
    public class Inventory
    {
        public int Ducats { get; set; }
        public int Gold { get; set; }
        public int Iron { get; set; }
        public int Stone { get; set; }
        public int Timber { get; set; }
        public int Wheat { get; set; }
        public int Weapons { get; set; }
        public int Jewellery { get; set; }
        public int Planks { get; set; }
        public int Scaffolds { get; set; }
        public int Tools { get; set; }
        public int Sculpture { get; set; }
        public int Cranes { get; set; }
        public int Workers { get; set; }
        public Dictionary<ResourceType, int> Others { get; private set; } = new Dictionary<ResourceType, int>();

        public Inventory Copy()
        {
            var copy = (Inventory)MemberwiseClone();
            // MemberwiseClone copies the ints but leaves both objects sharing one Others
            // dictionary, so a new dictionary is built from it; without this, a change to the
            // copy's other resources would also change the original's.
            copy.Others = new Dictionary<ResourceType, int>(Others);
            return copy;
        }
    }
}
