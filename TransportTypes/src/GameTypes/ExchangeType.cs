namespace TransportTypes.GameTypes{
    
    /// <summary>
    /// The type of exchange between your player and the banker
    /// </summary>
    public enum ExchangeType{
        /// <summary>
        /// Buy is 0, the default, so an unset ExchangeType reads as Buy.
        /// </summary>
        Buy,
        Sell,
        None
    }
}
