using TransportTypes.GameTypes;
using UnityEngine;

/// <summary>
/// Placeholder for art: the building on a tile, with one sprite per building type. The sprites are
/// assigned in the scene; without the game's art they stay blank. Tile reads and sets
/// myBuildingType and picks the sprite to draw from these fields.
/// </summary>
public class Building : MonoBehaviour
{
    public BuildingType myBuildingType;

    public Sprite TenementSprite;
    public Sprite ApartmentSprite;
    public Sprite ManorSprite;
    public Sprite WorkshopSprite;
    public Sprite MintSprite;
    public Sprite MineSprite;
    public Sprite BarracksSprite;
    public Sprite BlackSmithSprite;
    public Sprite HospitalSprite;
    public Sprite FoundrySprite;
    public Sprite BloomerySprite;
    public Sprite CarpenterSprite;
    public Sprite CarpentryGuildSprite;
    public Sprite MasonsGuildSprite;
    public Sprite StonemasonSprite;
    public Sprite GrandBazaarSprite;
    public Sprite ForagingHutSprite;
    public Sprite GatheringHutSprite;
    public Sprite HarvestingPlantSprite;
    public Sprite FortSprite;
    public Sprite StableSprite;
    public Sprite CastleSprite;
    public Sprite ArsenalSprite;
    public Sprite BankSprite;
    public Sprite ForgeSprite;
    public Sprite StudioSprite;
    public Sprite SmelterSprite;
    public Sprite GoldsmithSprite;
    public Sprite SchoolSprite;
    public Sprite ApothecarySprite;
    public Sprite CollegeSprite;
    public Sprite UniversitySprite;
    public Sprite WaterwheelSprite;
    public Sprite WatermillSprite;
    public Sprite HouseSprite;
    public Sprite DockSprite;
    public Sprite PortSprite;
    public Sprite HarbourSprite;
    public Sprite QuaySprite;
    public Sprite WharfSprite;
}
