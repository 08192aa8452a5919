/*
 * Maps PlayerClass enum values to display names and back. GetName gives the name for one value and
 * throws for a value with no case. The two name lookups compare the text against GetName of each
 * candidate in turn, so they depend on GetName covering every value they reach.
 */
using RulesLibrary.Implementations.InGame.Players;
using System;
using System.Collections.Generic;

public class PlayerClassHelper
{
    /// <summary>
    /// The order follows Enum.GetValues, which sorts by underlying value; PlayerClassControl steps
    /// and wraps through this order.
    /// </summary>
    public static List<string> GetNames()
    {
        List<string> list = new List<string>();
        foreach (PlayerClass ec in Enum.GetValues(typeof(PlayerClass)))
        {
            list.Add(GetName(ec));
        }
        return list;
    }

    public static string GetName(PlayerClass value)
    {
        switch (value)
        {
            case PlayerClass.Burger: return "Burger";
            case PlayerClass.Cleric: return "Cleric";
            case PlayerClass.Knight: return "Knight";
            case PlayerClass.Merchant: return "Merchant";
            case PlayerClass.Serf: return "Serf";
            default: throw new InvalidOperationException("This player class doesn't have a valid localization");
        }
    }

    /// <summary>
    /// The match is exact and case-sensitive; text that matches no name throws
    /// NullReferenceException rather than returning a default.
    /// </summary>
    public static PlayerClass GetEnumByName(string name)
    {
        foreach (PlayerClass ec in Enum.GetValues(typeof(PlayerClass)))
        {
            if (name == GetName(ec))
            {
                return ec;
            }
        }
        throw new NullReferenceException("No such player class exists, or the localization is incorrect or missing.");
    }

    /// <summary>
    /// Returns a position in the given list, not an enum value; for [Serf, Knight] and "Knight" the
    /// result is 1.
    /// </summary>
    public static int GetEnumByName(List<PlayerClass> values, string name)
    {
        for (var i = 0; i < values.Count; i++)
        {
            if(name == GetName(values[i]))
            {
                return i;
            }
        }

        throw new NullReferenceException("No such player class exists, or the localization is incorrect or missing.");
    }
}
