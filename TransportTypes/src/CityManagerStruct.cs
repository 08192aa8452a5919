using System.Collections.Generic;

namespace TransportTypes
{

    /// <summary>
    /// Publicly owned state shared among all players.
    /// Holds collective prestige public works and bank inventory.
    /// </summary>
    public struct CityManagerStruct
    {

        // Collective prestige to buy public works
        public int Prestige { get; set; }
        // Completed public works
        public List<PublicWorkStruct> CompletedWorks;

        /// <summary>
        /// These parallel arrays are not kept the same length or in step by this struct.
        /// </summary>
        public string[] Rivals;
        public int[] PrestigeModifiers;
        public BankStruct[] Banks;
        public int[] RivalFavour;
        /// <summary>
        /// One array of strings per rival, held as a jagged array.
        /// </summary>
        public string[][] RivalCampaignContributions;

    }

}
