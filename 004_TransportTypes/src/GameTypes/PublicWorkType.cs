namespace TransportTypes.GameTypes{

    /// <summary>
    /// A public work type used for the public work panel. 
    /// </summary>
    public enum PublicWorkType
    {
        /// <summary>
        /// Members after None are numbered implicitly, so inserting one shifts the saved numbers of
        /// all that follow.
        /// </summary>
        None = 0,
        CityHall,
        Kronborg,
        LaRotonda,
        BibliotekaMarciana,
        SanPietroInMontorio,
        Carrariae,
        Temple,
        Cathedral,
        TownSquare,
        Theatre,
        AqueductTerminal,
        AqueductStage
    }
}
