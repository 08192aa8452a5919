/*
 * Converts between hex directions and river site indices in both directions, and reads a direction
 * out of a river site object's name. The two switch tables are exact inverses of each other over
 * the six directions and the indices 0 to 5.
 */
using HexGridStandard;

public static class UiMapHelper
{
    /// <summary>
    /// Right = 0 -> 3
    /// BottomRight = 1 -> 2
    /// BottomLeft = 2 -> 4
    /// Left = 3 -> 1
    /// TopLeft = 4 -> 5
    /// TopRight = 5 -> 0
    /// </summary>
    public static int RiverSiteIndexByDirection(HexDirections direction)
    {
        switch (direction)
        {
            case HexDirections.Right:return 3;
            case HexDirections.BottomRight:return 2;
            case HexDirections.BottomLeft:return 4;
            case HexDirections.Left:return 1;
            case HexDirections.TopLeft:return 5;
            case HexDirections.TopRight:return 0;
        }

        // An unmatched direction falls through to 0, the same index as TopRight.
        return 0;
    }

    public static HexDirections RiverSiteDirectionByIndex(int index)
    {
        switch (index)
        {
            case 3: return HexDirections.Right;
            case 2: return HexDirections.BottomRight;
            case 4: return HexDirections.BottomLeft;
            case 1: return HexDirections.Left;
            case 5: return HexDirections.TopLeft;
            case 0: return HexDirections.TopRight;
        }

        // Any index outside 0 to 5 falls back to TopRight.
        return HexDirections.TopRight;
    }

    public static HexDirections? RiverSiteDirectionByName(string name)
    {
        // Takes the second space-separated token and reads the single digit at its position 1; for
        // example "River (3)" gives token "(3)", digit 3, index 2, BottomRight, while digit 0
        // means no direction.
        int index = int.Parse(name.Split(' ')[1].Substring(1, 1));
        if (index == 0)
        {
            return null;
        }
        return RiverSiteDirectionByIndex(index-1);
    }
}
