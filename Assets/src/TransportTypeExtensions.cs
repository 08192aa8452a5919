/*
 * Converts colours between Unity's Color, the ColourStruct transport type and an underscore-joined
 * r_g_b_a text form, and logs a player's traits.
 */
using TransportTypes;
using UnityEngine;

public static class TransportTypeExtensions
{
    public static Color ToColor(this ColourStruct colour)
    {
        return new Color(colour.r, colour.g, colour.b, colour.a);
    }

    /// <summary>
    /// Expects four float parts in r_g_b_a order, as AsString writes them; fewer than four parts
    /// throws. Both sides use the current culture's number format.
    /// </summary>
    public static Color ToColor(this string colour)
    {
        string[] components = colour.Split('_');
        return new Color(float.Parse(components[0]), float.Parse(components[1]), float.Parse(components[2]), float.Parse(components[3]));
    }

    public static ColourStruct ToColourStruct(this Color colour)
    {
        return new ColourStruct()
        {
            r = colour.r,
            g = colour.g,
            b = colour.b,
            a = colour.a
        };
    }

    public static string AsString(this Color colour)
    {
        return $"{colour.r}_{colour.g}_{colour.b}_{colour.a}";
    }

    public static void PrintTraits(this PlayerDetails details)
    {
        // Each trait is followed by a comma and a space, the last one included.
        string sb = string.Empty;
        foreach (var trait in details.GetTraits())
        {
            sb += trait.ToString() + ", ";
        }
        
        Debug.Log(sb);
    }
}
