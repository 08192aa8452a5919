/*
 * Keeps the sprites assigned to this component and returns the one for a resource type or public
 * work type. Public Sprite fields on a MonoBehaviour are serialized by Unity, so they are normally
 * set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Video;
using TransportTypes.GameTypes;

public class SpriteHelpReferences : MonoBehaviour
{
    #region Regular assets

    public Sprite DucatSprite;
    public Sprite StoneSprite;
    public Sprite TimberSprite;
    public Sprite GoldSprite;
    public Sprite IronSprite;
    public Sprite WheatSprite;
    public Sprite SculptureSprite;
    public Sprite ScaffoldSprite;
    public Sprite JewellerySprite;
    public Sprite ToolSprite;
    public Sprite WeaponsSprite;
    public Sprite WorkerSprite;

    #endregion

    #region Public works

    public Sprite CityHallSprite;
    public Sprite KronborgSprite;
    public Sprite LaRotondaSprite;
    public Sprite BibliotekaSprite;
    public Sprite SanPietroSprite;
    public Sprite CarrariaeSprite;
    public Sprite TempleSprite;
    public Sprite CathedralSprite;
    public Sprite TownSquareSprite;

    #endregion

    /// <summary>
    /// Returns null for any public work type without a case below, so callers must handle a missing
    /// sprite.
    /// </summary>
    public Sprite GetPublicWork(PublicWorkType publicwork)
    {
        switch (publicwork)
        {
            case PublicWorkType.CityHall:
                return CityHallSprite;
            case PublicWorkType.Kronborg:
                return KronborgSprite;
            case PublicWorkType.LaRotonda:
                return LaRotondaSprite;
            case PublicWorkType.Biblioteka:
                return BibliotekaSprite;
            case PublicWorkType.SanPietro:
                return SanPietroSprite;
            case PublicWorkType.Carrarie:
                return CarrariaeSprite;
            case PublicWorkType.Temple:
                return TempleSprite;
            case PublicWorkType.Cathedral:
                return CathedralSprite;
            case PublicWorkType.TownSquare:
                return TownSquareSprite;
            default:
                return null;
        }
    }

    /// <summary>
    /// Maps each listed resource type to its sprite field. Any other value gets null, which a UI
    /// Image would show as no sprite.
    /// </summary>
    public Sprite GetSprite(ResourceType resource)
    {
        switch (resource)
        {
            case ResourceType.Gold:
                return GoldSprite;
            case ResourceType.Iron:
                return IronSprite;
            case ResourceType.Stone:
                return StoneSprite;
            case ResourceType.Timber:
                return TimberSprite;
            case ResourceType.Wheat:
                return WheatSprite;
            case ResourceType.Weapons:
                return WeaponsSprite;
            case ResourceType.Jewellery:
                return JewellerySprite;
            case ResourceType.Ducat:
                return DucatSprite;
            case ResourceType.Scaffolds:
                return ScaffoldSprite;
            case ResourceType.Tools:
                return ToolSprite;
            case ResourceType.Sculpture:
                return SculptureSprite;
            case ResourceType.Workers:
                return WorkerSprite;
            default:
                return null;
        }
    }
}
