namespace RulesLibrary.Implementations.InGame.Players
{
    /// <summary>
    /// The classes a player can pick in setup; PlayerClassHelper gives each its display name.
    /// </summary>
    public enum PlayerClass
    {
        Burger,
        Cleric,
        Knight,
        Merchant,
        Serf
    }
}
