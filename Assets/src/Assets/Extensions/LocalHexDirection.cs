namespace Assets.Extensions
{
    /// <summary>
    /// The six edges of a tile as drawn on the board, from the top edge round anticlockwise.
    /// Utils.Convert turns each into a HexDirections.
    /// </summary>
    public enum LocalHexDirection
    {
        Top,
        TopLeft,
        BottomLeft,
        Bottom,
        BottomRight,
        TopRight
    }
}
