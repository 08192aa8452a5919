/*
 * Lists the public works of the game. PublicWorkHelper.GetName gives some members their own
 * display text, shows the other defined members by their enum name, and throws for None.
 */
namespace TransportTypes.GameTypes{

    /// <summary>
    /// A public work type used for the public work panel. 
    /// </summary>
    public enum PublicWorkType
    {
        /// <summary>
        /// None is 0, which is the default of any unset PublicWorkType field. The later members
        /// count up from it implicitly, so inserting a member shifts the value of every member
        /// after it.
        /// </summary>
        None = 0,
        CityHall,
        Kronborg,
        LaRotonda,
        Biblioteka,
        SanPietro,
        Carrarie,
        Temple,
        Cathedral,
        TownSquare,
        Theatre,
        AqueductTerminal,
        AqueductStage,
        Aqueduct,
        Coliseum,
        Circus,
        CastelOfGpsMoney,
        MainPiazza,
        Library,
        Korsor,
        Coppersmelt,
        Harbour,
        Academy,
        StatueOfMichelangelo,
        Refurbishment,
        HarlemLighthouse,
        NingpoHospital,
        PalaisRoyale,
        OperaHouse,
        SaintLazarus,
        Castello,
        Louvre,
        TempleArch,
        StGrandBank,
        Accounting,
        TaxLaw,
        DuomoSanPietro,
        SanRoccOratorio,
        TempleDuomo,
        Palazzo,
        Fortifications,
        Forum,
        GiantStatue,
        HangingGardens
    }
}
