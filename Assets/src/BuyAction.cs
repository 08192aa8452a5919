/// <summary>
/// What the tile-purchase button does when pressed: buy the selected tile or pass.
/// </summary>
public enum BuyAction
{
    Buy,
    Pass
}
