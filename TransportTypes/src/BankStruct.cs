/*
 * Holds one bank's stock as one int field per resource, plus arrays of per-turn trade tallies and
 * sell rates. CityManagerStruct keeps an array of these banks.
 */
namespace TransportTypes
{

    /// <summary>
    /// Represents a shared bank shared among all cities
    /// </summary>
    public struct BankStruct
    {

        public int Scaffolds;
        public int Tools;
        public int Ducats;
        public int Sculpture;
        public int Iron;
        public int Wheat;
        public int Jewellery;
        public int Planks;
        public int Gold;
        public int Stone;
        public int Timber;
        public int Weapons;
        public int Cranes;

        /// <summary>
        /// These arrays are references, so copying the struct shares them between the copies.
        /// </summary>
        public int[] _netResourcesSoldThisTurn;
        public int[] _absResourcesSoldToBankThisTurn;
        public int[] _absResourcesBoughtFromBankThisTurn;
        public int[] _sellRates;
        public int _lastTurnDucatCount;
    }
}
