/*
 * Holds sprites that are assigned on a scene component and maps each building type to the sprite
 * for showing that building. Callers pass a BuildingType to GetSpriteByBuilding and get back the
 * matching field's sprite. The lookup only reads the fields, so every sprite must be assigned
 * before it is asked for. A value with no case in the switch causes an exception rather than a
 * fallback sprite.
 */
using System;
using TransportTypes.GameTypes;
using UnityEngine;

/// <summary>
/// Used for storing sprite references in the scene
/// </summary>
public class SpriteReferences : MonoBehaviour
{
    /// <summary>
    /// The hide and show icon sprites are separate from the building lookup, and no case of
    /// GetSpriteByBuilding returns them.
    /// </summary>
    public Sprite HideIconSprite;
    public Sprite ShowIconSprite;

    /// <summary>
    /// Building sprites follow. As public fields of a MonoBehaviour, Unity serializes them and they
    /// are set in the Inspector. A slot left empty stays null, and the lookup returns that null
    /// without any check, so the error shows up wherever the caller uses the sprite.
    /// </summary>
    public Sprite MineSprite;
    public Sprite BarracksSprite;
    public Sprite HospitalSprite;
    public Sprite BlacksmithSprite;
    public Sprite TempleSprite;
    public Sprite MarketSprite;
    public Sprite FoundrySprite;
    public Sprite BloomerySprite;
    public Sprite MintSprite;
    public Sprite NoneSprite;
    public Sprite WorkshopSprite;
    public Sprite ArtisanGuildSprite;
    public Sprite StonemasonSprite;
    public Sprite CarpenterSprite;
    public Sprite MasonsGuildSprite;
    public Sprite CarpentryGuildSprite;
    public Sprite TenementSprite;
    public Sprite ApartmentSprite;
    public Sprite ManorSprite;
    public Sprite CathedralSprite;
    public Sprite FestivalGroundsSprite;
    public Sprite GrandBazaarSprite;
    public Sprite ForagingHutSprite;
    public Sprite GatheringHutSprite;
    public Sprite HarvestingPlantSprite;
    public Sprite UniversitySprite;
    public Sprite ApothecarySprite;
    public Sprite SchoolSprite;
    public Sprite CollegeSprite;
    public Sprite FortSprite;
    public Sprite StableSprite;
    public Sprite CastleSprite;
    public Sprite ArsenalSprite;
    public Sprite BankSprite;
    public Sprite ForgeSprite;
    public Sprite StudioSprite;
    public Sprite SmelterSprite;
    public Sprite GoldsmithSprite;
    public Sprite HouseSprite;
    public Sprite WaterwheelSprite;
    public Sprite WatermillSprite;
    public Sprite DockSprite;
    public Sprite PortSprite;
    public Sprite HarbourSprite;
    public Sprite QuaySprite;
    public Sprite WharfSprite;

    /// <summary>
    /// Resolves a building type to its sprite with one direct switch, with no caching or
    /// dictionary. Adding a new BuildingType value needs both a new field above and a new case
    /// here, or the method throws for that type. Several enum names map to fields with different
    /// names, for example CarpentersGuild to CarpentryGuildSprite, so the pairing is set only by
    /// these cases.
    /// </summary>
    public Sprite GetSpriteByBuilding(BuildingType building)
    {
        // BuildingType.None is handled like any other building and returns NoneSprite, so callers
        // can pass an empty slot without it being treated as an error.
        switch (building)
        {
            case BuildingType.None:
                return NoneSprite;
            case BuildingType.Tenement:
                return TenementSprite;
            case BuildingType.School:
                return SchoolSprite;
            case BuildingType.College:
                return CollegeSprite;
            case BuildingType.Apothecary:
                return ApothecarySprite;
            case BuildingType.Mine:
                return MineSprite;
            case BuildingType.University:
                return UniversitySprite;
            case BuildingType.Apartment:
                return ApartmentSprite;
            case BuildingType.Manor:
                return ManorSprite;
            case BuildingType.Barracks:
                return BarracksSprite;
            case BuildingType.Hospital:
                return HospitalSprite;
            case BuildingType.House:
                return HouseSprite;
            case BuildingType.Blacksmith:
                return BlacksmithSprite;
            case BuildingType.Foundry:
                return FoundrySprite;
            case BuildingType.Mint:
                return MintSprite;
            case BuildingType.Bloomery:
                return BloomerySprite;
            case BuildingType.Workshop:
                return WorkshopSprite;
            case BuildingType.Studio:
                return StudioSprite;
            case BuildingType.Carpenter:
                return CarpenterSprite;
            case BuildingType.Stonemason:
                return StonemasonSprite;
            case BuildingType.Bank:
                return BankSprite;
            case BuildingType.Forge:
                return ForgeSprite;
            case BuildingType.Smelter:
                return SmelterSprite;
            case BuildingType.Goldsmith:
                return GoldsmithSprite;
            case BuildingType.CarpentersGuild:
                return CarpentryGuildSprite;
            case BuildingType.MasonsGuild:
                return MasonsGuildSprite;
            case BuildingType.Market:
                return GrandBazaarSprite;
            case BuildingType.ForagingHut:
                return ForagingHutSprite;
            case BuildingType.GatheringHut:
                return GatheringHutSprite;
            case BuildingType.HarvestingPlant:
                return HarvestingPlantSprite;
            case BuildingType.Fort:
                return FortSprite;
            case BuildingType.Stable:
                return StableSprite;
            case BuildingType.Castle:
                return CastleSprite;
            case BuildingType.Arsenal:
                return ArsenalSprite;
            case BuildingType.Waterwheel:
                return WaterwheelSprite;
            case BuildingType.Watermill:
                return WatermillSprite;
            case BuildingType.Dock:
                return DockSprite;
            case BuildingType.Port:
                return PortSprite;
            case BuildingType.Harbour:
                return HarbourSprite;
            case BuildingType.Quay:
                return QuaySprite;
            case BuildingType.Wharf:
                return WharfSprite;
            // Any value that has no case here, including an integer cast to BuildingType that
            // names no member, ends up in this branch. Enum.GetName returns null for an undefined
            // value, so for an input like (BuildingType)999 the message ends without a name, and
            // the parameter name "building" identifies the argument.
            default:
                throw new ArgumentOutOfRangeException("building", "Can't try to view this building "+ Enum.GetName(typeof(BuildingType), building));
        }
    }
}
