/// <summary>
/// How the player touched the board: a click on a tile, its resource or its building, the pointer
/// entering or leaving a tile, or the buy button.
/// </summary>
public enum InteractionType
{
    ClickTile,
    ClickResource,
    ClickBuilding,
    Hover,
    Unhover,
    TryBuyTile
}
