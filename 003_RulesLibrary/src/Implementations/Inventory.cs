namespace RulesLibrary.Implementations
{
    /// <summary>
    /// The counts a player holds, one per resource that PlayerState stores.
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

        public Inventory Copy() => (Inventory)MemberwiseClone();
    }
}
