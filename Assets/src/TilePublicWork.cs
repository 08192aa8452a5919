using TransportTypes.GameTypes;
using UnityEngine;

/// <summary>
/// Attached to a public work on a tile in the UI.
/// </summary>
public class TilePublicWork: MonoBehaviour
{
    /// <summary>
    /// Selects which of the sprites below Tile.GetPublicWorkSprite returns.
    /// </summary>
    public PublicWorkType MyPublicWorkType;
    public Sprite CityHall;
    public Sprite Kronborg;
    public Sprite LaRotonda;
    public Sprite BibliotekaMarciana;
    public Sprite SanPietroInMontorio;
    public Sprite Carrariae;
    public Sprite Temple;
    public Sprite Cathedral;
    public Sprite TownSquare;
}
