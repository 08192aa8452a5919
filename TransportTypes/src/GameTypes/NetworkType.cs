namespace TransportTypes.GameTypes{

    /// <summary>
    /// A network type for the game, i.e. networked or local.
    /// </summary>
    public enum NetworkType{
        /// <summary>
        /// Local is 0, the default value.
        /// </summary>
        Local,
        Network
    }
}
