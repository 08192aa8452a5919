/*
 * Keeps the game state of one hex tile and mirrors it onto named child GameObjects: "Building",
 * "House", "Resource", "PublicWork", "River Slots", "Roads" and the counter objects. State changes
 * go through setters and Place/Set/Adjust methods, and each one also switches on, recolours or
 * re-labels the matching child. ResourceType, BuildingType and PublicWorkType are read back from
 * the child components when they can be found, and otherwise fall back to a cached field. Start
 * caches the border objects and fills the counters, so the Highlight/Select family only works
 * after Start. Copy turns the live tile into a detached CopyTile snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HexGridStandard;
using Newtonsoft.Json.Linq;
using RulesLibrary.Contracts;
using RulesLibrary.Extensions;
using RulesLibrary.Implementations;
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.Events;

public class Tile : MonoBehaviour, ITile
{
    public CubeCoordinate Coordinate;
    public TileType myTileType;
    /// <summary>
    /// Keys are the directions where a river building may stand. CreateRiverSites fills them with
    /// BuildingType.None, and PlaceBuilding ignores any direction that is not already a key.
    /// </summary>
    public Dictionary<HexDirections, BuildingType> RiverSites = new Dictionary<HexDirections, BuildingType>();
    
    /// <summary>
    /// These three cache the last type read from a child component and are returned when that child
    /// can't be found.
    /// </summary>
    private ResourceType _resourceType;
    private BuildingType _buildingType;
    private PublicWorkType _publicWorkType;
    public Sprite PlainSprite;
    public Sprite HillSprite;
    public Sprite SwampSprite;
    public Sprite RiverSprite;
    private int _ducatsOnTile;
    private bool _pillaged; 
    private int _campaignCommitment;
    /// <summary>
    /// The border fields are null until Start fills them, so Highlight, Select, Deselect and
    /// IsSelected throw if called earlier.
    /// </summary>
    private GameObject _border = null;
    private GameObject _highlightBorder = null;
    private GameObject _houseBorder = null;
    private GameObject _buildingBorder = null;
    /// <summary>
    /// Keyed by the neighbour tile's coordinate. Each entry holds a road object that
    /// EnableBridgePreviewUI switched on only as a preview, so ClearBridgePreviewUI knows which
    /// ones to hide again.
    /// </summary>
    private Dictionary<HexGridStandard.Vector3, GameObject> _previewBridges = new Dictionary<HexGridStandard.Vector3, GameObject>();

    public string Name
    {
        get => name;
        // Writes straight to the GameObject's name.
        set { name = value; }
    }

    public HexGridStandard.Vector3 coordinate
    {
        get => Coordinate.Position;
        set { Coordinate = new CubeCoordinate(value); }
    }

    public TileType TileType
    {
        get => myTileType;
        set { myTileType = value; }
    }

    public Sprite GetTileSprite(TileType? type = null)
    {
        // A null argument recurses once with the tile's own type. Any type other than these four
        // yields null.
        if (type == null) return GetTileSprite(myTileType);
        if (type == TileType.Hill) return HillSprite;
        if (type == TileType.Plain) return PlainSprite;
        if (type == TileType.River) return RiverSprite;
        if (type == TileType.Swamp) return SwampSprite;
        return null;
    }

    public ResourceType ResourceType
    {
        get
        { 
            // Unity's overloaded != makes this false once the object is destroyed, so a destroyed
            // tile returns the cached value without touching gameObject.
            if (this != null) 
            {
                // GetComponentInChildren without includeInactive skips inactive children, so while
                // the Resource child is hidden the cached _resourceType is returned.
                var resourceObj = this.gameObject.GetComponentInChildren<Resource>();
                if (resourceObj != null)
                { _resourceType = resourceObj.myResourceType; }
            }
            return _resourceType;
        }
    }
    public BuildingType BuildingType
    {
        get
        {
            if (this != null)
            {
                // Transform.Find also finds inactive children, so unlike ResourceType this reads
                // the Building child even before it is shown.
                var buildingObj = transform.Find("Building").GetComponent<Building>();
                if (buildingObj != null)
                { _buildingType = buildingObj.myBuildingType; }
            }
            return _buildingType;
        }
    }
    
    public BuildingType HousingType { get; set; }
    
    public PublicWorkType PublicWorkType
    {
        get
        {
            // As with ResourceType, an inactive PublicWork child is skipped and the cached type is
            // returned.
            var pwObj = GetComponentInChildren<TilePublicWork>();
            if (pwObj != null)
            { _publicWorkType = pwObj.MyPublicWorkType; }
            return _publicWorkType;
        }
    }

    /// <summary>
    /// Owner alone decides this, so SetOwner also makes HousePlaced true without showing a house.
    /// </summary>
    public bool HousePlaced => Owner.HasValue;
    
    public Guid? Owner { get; private set; }
    
    public bool Farmed { get; set; }

    public int DucatsOnTile
    {
        get => _ducatsOnTile;
        set { _ducatsOnTile = value; UpdateDucatUI(); }
    }

    public bool Pillaged
    {
        get => _pillaged;
        set
        {
            _pillaged = value;
            // Every direct child named "Pillage" is toggled. A destroyed tile only keeps the flag.
            if (this != null) { foreach (Transform child in transform) if (child.name == "Pillage") child.gameObject.SetActive(value); }
        }
    }

    public int CampaignCommitment
    {
        get => _campaignCommitment;
        set { _campaignCommitment = value; SetTileCampaignContribution(); }
    }

    public Defensiveness GetDefensiveness()
    {
        return Defensiveness;
    }

    public void SetDefensiveness(Defensiveness d)
    {
        // Defensiveness is null until this is called. Start and every garrison method read it, so
        // it must be set before the tile's Start runs.
        Defensiveness = d;
        UpdateWeaponsDisplay();
    }

    public void AdjustGarrison(int amount)
    {
        // Each garrison change is followed by a display refresh so the two weapon counters stay in
        // step with the numbers.
        Defensiveness.AdjustGarrison(amount);
        UpdateWeaponsDisplay();
    }

    public void AdjustUsedGarrison(int amount)
    {
        Defensiveness.UsedGarrison += amount;
        UpdateWeaponsDisplay();
    }

    public void SetUsedGarrison(int amount)
    {
        Defensiveness.UsedGarrison = amount;
        UpdateWeaponsDisplay();
    }

    private void UpdateDucatUI()
    {
        // The counter is hidden at zero or below but its text is still updated. For example, 3
        // ducats shows "3", and 0 hides it.
        var pwCounter = transform.Find("PublicWorkCounter");
        pwCounter.gameObject.SetActive(_ducatsOnTile > 0);
        pwCounter.GetComponentInChildren<TextMesh>().text = _ducatsOnTile.ToString();
    }

    private void UpdateWeaponsDisplay()
    {
        var weaponCounter = transform.Find("Weapons");
        // Weapons and UsedWeapons are shown independently, each only while its own count is above
        // zero.
        weaponCounter.GetComponentInChildren<TextMesh>().text = Defensiveness.Garrison.ToString();
        weaponCounter.gameObject.SetActive(Defensiveness.Garrison > 0);

        var usedWeaponsCounter = transform.Find("UsedWeapons");
        usedWeaponsCounter.GetComponentInChildren<TextMesh>().text = Defensiveness.UsedGarrison.ToString();
        usedWeaponsCounter.gameObject.SetActive(Defensiveness.UsedGarrison > 0);
        
    }

    public void SetGarrison(int amount)
    {
        Defensiveness.Garrison = amount;
        UpdateWeaponsDisplay();
    }

    private Defensiveness Defensiveness { get; set; }
    
    private void Start()
    {
        name = this.gameObject.name;
        // These children must exist under the tile prefab, including the nested "House/borderH"
        // and "Building/borderB", or Start throws.
        _border = transform.Find("border").gameObject;
        _highlightBorder = transform.Find("pwBorder").gameObject;
        _houseBorder = transform.Find("House").Find("borderH").gameObject;
        _buildingBorder = transform.Find("Building").Find("borderB").gameObject;
        // The label under each of these two children gets its parent sprite's sorting layer with
        // order 30 inside that layer.
        SetCorrectRenderingOrder("PublicWorkStage");
        SetCorrectRenderingOrder("PublicWorkCounter");
        UpdateDucatUI();
        UpdateWeaponsDisplay();
    }

    private void SetCorrectRenderingOrder(string componentName)
    {
        var parent = transform.Find(componentName);
        var parentOrdering = parent.GetComponent<SpriteRenderer>().sortingLayerID;
        var stageLabel = parent.Find("StageLabel").GetComponent<MeshRenderer>();
        stageLabel.sortingLayerID = parentOrdering;
        stageLabel.sortingOrder = 30;
    }

    public void PlantResource(ResourceType targetResource)
    {
        var resource = transform.Find("Resource").gameObject;
        var sr = resource.GetComponent<SpriteRenderer>();
        // The type is stored on the Resource component before the child is activated. Activation
        // is what lets the ResourceType getter see it.
        resource.GetComponent<Resource>().myResourceType = targetResource;
        sr.sprite = GetResourceSprite(targetResource);
        resource.SetActive(true);
    }

    private void SetTileCampaignContribution()
    {
        var campaignCounter = transform.Find("CampaignWeapons");
        campaignCounter.GetComponentInChildren<TextMesh>().text = _campaignCommitment.ToString();
        campaignCounter.gameObject.SetActive(_campaignCommitment > 0);
    }

    public void PlaceBuilding(BuildingType type, HexDirections? riverSite = null)
    {
        GameObject building;
        // The pattern unwraps the nullable direction. A non-null value places the building in a
        // river slot instead of the main Building child.
        if (riverSite is { } key)
        {
            // An unknown direction returns without changing state or visuals.
            if (!RiverSites.ContainsKey(key)) return;
            RiverSites[key] = type;
            // The direction is mapped to a child index inside "River Slots", so the slot order
            // there must match UiMapHelper.
            var index = UiMapHelper.RiverSiteIndexByDirection(key);
            building = transform.Find("River Slots").GetChild(index).gameObject;
        }
        else
        {
            // Only the main building updates the cached _buildingType. River placements are
            // recorded in RiverSites only.
            _buildingType = type;
            building = transform.Find("Building").gameObject;
        }
         

        // A destroyed tile keeps the state change but skips all visuals.
        if (this != null)
        {

            var sr = building.GetComponent<SpriteRenderer>();
            building.GetComponent<Building>().myBuildingType = type;
            sr.sprite = GetBuildingSprite(type);
            // First throws when no player has this ID, including when Owner is null, so
            // PlaceBuilding needs an owner set first by PlaceHouse or SetOwner. Only r, g and b
            // are copied, so the colour ends up fully opaque.
            var owner = GameManager.Info.Manager.GameState.Players.First(x => x.ID == Owner) as Player;
            sr.color = new Color(owner.colour.r, owner.colour.g, owner.colour.b);
            building.SetActive(true);
        }
    }

    public Sprite GetResourceSprite(ResourceType type)
    {
        switch (type)
        {
            case ResourceType.Gold:
                // Passing true includes inactive children, which matters because the Resource
                // child stays hidden until PlantResource activates it.
                return GetComponentInChildren<Resource>(true).GoldSprite;
            case ResourceType.Iron:
                return GetComponentInChildren<Resource>(true).IronSprite;
            case ResourceType.Stone:
                return GetComponentInChildren<Resource>(true).StoneSprite;
            case ResourceType.Timber:
                return GetComponentInChildren<Resource>(true).TimberSprite;
            case ResourceType.Wheat:
                return GetComponentInChildren<Resource>(true).WheatSprite;
            default:
                return GetComponentInChildren<Resource>(true).NothingSprite;
        }
    }

    public Sprite GetPublicWorkSprite(TilePublicWork pwScript)
    {
        // The sprite comes from fields on the same TilePublicWork component that stores the type,
        // so PlacePublicWork sets the type first.
        switch (pwScript.MyPublicWorkType)
        {
            case PublicWorkType.CityHall:
                return pwScript.CityHall;
            case PublicWorkType.Kronborg:
                return pwScript.Kronborg;
            case PublicWorkType.LaRotonda:
                return pwScript.LaRotonda;
            case PublicWorkType.Biblioteka:
                return pwScript.BibliotekaMarciana;
            case PublicWorkType.SanPietro:
                return pwScript.SanPietroInMontorio;
            case PublicWorkType.Carrarie:
                return pwScript.Carrariae;
            case PublicWorkType.Temple:
                return pwScript.Temple;
            case PublicWorkType.Cathedral:
                return pwScript.Cathedral;
            case PublicWorkType.TownSquare:
                return pwScript.TownSquare;
            default:
                // A public work type without a sprite field on TilePublicWork has no art of its
                // own and is drawn blank.
                return null;
        }
    }

    public Sprite GetBuildingSprite(BuildingType type)
    {
        // Sprites come from the first Building component in the hierarchy, inactive ones included,
        // so all placements share one sprite set.
        switch (type)
        {
            case BuildingType.Tenement:
                return GetComponentInChildren<Building>(true).TenementSprite;
            case BuildingType.Apartment:
                return GetComponentInChildren<Building>(true).ApartmentSprite;
            case BuildingType.Manor:
                return GetComponentInChildren<Building>(true).ManorSprite;
            case BuildingType.Workshop:
                return GetComponentInChildren<Building>(true).WorkshopSprite;
            case BuildingType.Mint:
                return GetComponentInChildren<Building>(true).MintSprite;
            case BuildingType.Mine:
                return GetComponentInChildren<Building>(true).MineSprite;
            case BuildingType.Barracks:
                return GetComponentInChildren<Building>(true).BarracksSprite;
            case BuildingType.Blacksmith:
                return GetComponentInChildren<Building>(true).BlackSmithSprite;
            case BuildingType.Hospital:
                return GetComponentInChildren<Building>(true).HospitalSprite;
            case BuildingType.Foundry:
                return GetComponentInChildren<Building>(true).FoundrySprite;
            case BuildingType.Bloomery:
                return GetComponentInChildren<Building>(true).BloomerySprite;
            case BuildingType.Carpenter:
                return GetComponentInChildren<Building>(true).CarpenterSprite;
            case BuildingType.CarpentersGuild:
                return GetComponentInChildren<Building>(true).CarpentryGuildSprite;
            case BuildingType.MasonsGuild:
                return GetComponentInChildren<Building>(true).MasonsGuildSprite;
            case BuildingType.Stonemason:
                return GetComponentInChildren<Building>(true).StonemasonSprite;
            case BuildingType.GrandBazaar:
                return GetComponentInChildren<Building>(true).GrandBazaarSprite;
            case BuildingType.ForagingHut:
                return GetComponentInChildren<Building>(true).ForagingHutSprite;
            case BuildingType.GatheringHut:
                return GetComponentInChildren<Building>(true).GatheringHutSprite;
            case BuildingType.HarvestingPlant:
                return GetComponentInChildren<Building>(true).HarvestingPlantSprite;
            case BuildingType.Fort:
                return GetComponentInChildren<Building>(true).FortSprite;
            case BuildingType.Stable:
                return GetComponentInChildren<Building>(true).StableSprite;
            case BuildingType.Castle:
                return GetComponentInChildren<Building>(true).CastleSprite;
            case BuildingType.Arsenal:
                return GetComponentInChildren<Building>(true).ArsenalSprite;
            case BuildingType.Bank:
                return GetComponentInChildren<Building>(true).BankSprite;
            case BuildingType.Forge:
                return GetComponentInChildren<Building>(true).ForgeSprite;
            case BuildingType.Studio:
                return GetComponentInChildren<Building>(true).StudioSprite;
            case BuildingType.Smelter:
                return GetComponentInChildren<Building>(true).SmelterSprite;
            case BuildingType.Goldsmith:
                return GetComponentInChildren<Building>(true).GoldsmithSprite;
            case BuildingType.School:
                return GetComponentInChildren<Building>(true).SchoolSprite;
            case BuildingType.Apothecary:
                return GetComponentInChildren<Building>(true).ApothecarySprite;
            case BuildingType.College:
                return GetComponentInChildren<Building>(true).CollegeSprite;
            case BuildingType.University:
                return GetComponentInChildren<Building>(true).UniversitySprite;
            case BuildingType.Waterwheel:
                return GetComponentInChildren<Building>(true).WaterwheelSprite;
            case BuildingType.Watermill:
                return GetComponentInChildren<Building>(true).WatermillSprite;
            case BuildingType.House:
                return GetComponentInChildren<Building>(true).HouseSprite;
            case BuildingType.Dock:
                return GetComponentInChildren<Building>(true).DockSprite;
            case BuildingType.Port:
                return GetComponentInChildren<Building>(true).PortSprite;
            case BuildingType.Harbour:
                return GetComponentInChildren<Building>(true).HarbourSprite;
            case BuildingType.Quay:
                return GetComponentInChildren<Building>(true).QuaySprite;
            case BuildingType.Wharf:
                return GetComponentInChildren<Building>(true).WharfSprite;
            // A building type without a sprite field on Building has no art of its own and is
            // drawn blank.
            default: return null;
        }
    }

    public ActionResult PlaceHouse(Guid? player = null, BuildingType building = BuildingType.House)
    {
        // A null player defaults to the current player from the game state.
        Owner = player ?? GameManager.Info.Manager.GameState.CurrentPlayer.ID;
        HousingType = building;
        if (this != null)
        {
            var tempHouse = transform.Find("House").gameObject;
            tempHouse.SetActive(true);
            var sr = tempHouse.GetComponent<SpriteRenderer>();
            // For a plain House the sprite already on the House child is kept. Any other type
            // replaces it.
            if (building != BuildingType.House)
            {
                sr.sprite = GetBuildingSprite(building);
            }
            // Owner was set just above, so this lookup fails only if that ID is missing from
            // Players.
            var owner = GameManager.Info.Manager.GameState.Players.First(x => x.ID == Owner) as Player;
            sr.color = new Color(owner.colour.r, owner.colour.g, owner.colour.b);
        }
        // Success is returned whenever the method gets this far.
        return new ActionResult(PhaseActionResult.Success);
    }

    public bool IsFakeNull()
    {
        // Through an ITile reference, == is plain reference equality and misses destroyed Unity
        // objects. This call runs Unity's overloaded check on the tile itself.
        return this == null;
    }

    /// <summary>
    /// Makes a detached CopyTile snapshot, with the river sites and the buildings placed on them.
    /// </summary>
    public ITile Copy()
    {
        // The type properties go through their getters, so the snapshot reflects the current child
        // components. Defensiveness.Copy is called without a null check, so Defensiveness must
        // already be set.
        var copy = new CopyTile(Name, ResourceType)
        {
            Farmed = this.Farmed,
            Pillaged = this.Pillaged,
            TileType = this.TileType,
            coordinate = this.coordinate,
            BuildingType = this.BuildingType,
            HousingType = this.HousingType,
            PublicWorkType = this.PublicWorkType,
            Owner = this.Owner,
            DucatsOnTile = this.DucatsOnTile,
            Defensiveness = this.Defensiveness.Copy()
        };
        // A new dictionary is built so later placements on this tile don't change the snapshot.
        copy.RiverSites = new Dictionary<HexDirections, BuildingType>(RiverSites);
        return copy;
    }

    public void CreateRiverSites(params HexDirections[] validSites) 
    { 
        foreach (var validSite in validSites)
        {
            // Dictionary.Add throws on a direction that is already present, whether repeated in
            // this call or added earlier.
            RiverSites.Add(validSite, BuildingType.None);
        }
    }

    public BuildingType? RiverSiteBuilding(HexDirections direction) 
    { 
        // Null means the direction is not a river site. BuildingType.None means an empty site.
        return RiverSites.ContainsKey(direction) ? RiverSites[direction] : (BuildingType?)null; 
    }
    public List<(HexDirections, BuildingType)> GetRiverSites()
    {
        return RiverSites.Select(x=>(x.Key,x.Value)).ToList();
    }
    
    public void UnfinishPublicWork(PublicWork work)
    {
        // The tint is reset to white, undoing CompletePublicWork's colour, and then the stage
        // label is shown again with the current count.
        transform.Find("PublicWork").gameObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f);
        AdvancePublicWork(work);
    }

    public void CompletePublicWork(PublicWork work)
    {
        // The stage label is hidden and the sprite gets a fixed tint that UnfinishPublicWork later
        // reverts.
        transform.Find("PublicWorkStage").gameObject.SetActive(false);
        transform.Find("PublicWork").gameObject.GetComponent<SpriteRenderer>().color = new Color(0.8784314f, 0.83137256f, 0.15686275f);
    }

    public void AdvancePublicWork(PublicWork work)
    {
        var stageLabel = transform.Find("PublicWorkStage").gameObject;
        stageLabel.SetActive(true);
        // The label shows work.MainPhase.StagesCompleted. For example, 2 stages done shows "2".
        stageLabel.GetComponentInChildren<TextMesh>().text = work.MainPhase.StagesCompleted.ToString();
    }

    public void SetOwner(Guid player)
    {
        // Only the state changes here. No house is shown, unlike in PlaceHouse.
        Owner = player;
    }

    public void PlacePublicWork(PublicWorkType type)
    {
        var publicWorkTile = transform.Find("PublicWork").gameObject;
        publicWorkTile.SetActive(true);
        var sr = publicWorkTile.GetComponent<SpriteRenderer>();
        var pwScript = publicWorkTile.GetComponent<TilePublicWork>();
        pwScript.MyPublicWorkType = type;
        sr.sprite = GetPublicWorkSprite(pwScript);
    }

    public void Highlight()
    {
        _highlightBorder.SetActive(true);
    }

    public void Unhighlight()
    {
        _highlightBorder.SetActive(false);
    }

    public void Deselect()
    {
        // Deselect hides all three borders.
        _border.SetActive(false);
        _houseBorder.SetActive(false);
        _buildingBorder.SetActive(false);
    }

    public void HighlightHouse(bool status)
    {
        _houseBorder.SetActive(status);
    }

    public void HighlightBuilding(bool status)
    {
        _buildingBorder.SetActive(status);
    }

    public void Select()
    {
        // Select shows the tile border and clears the house and building borders, which
        // HighlightHouse and HighlightBuilding switch on separately.
        _border.SetActive(true);
        _houseBorder.SetActive(false);
        _buildingBorder.SetActive(false);
    }
    
    /// <summary>
    /// activeInHierarchy is also false whenever the tile itself is inactive.
    /// </summary>
    public bool IsSelected => _border.activeInHierarchy;

    public override string ToString()
    {
        return name ?? "";
    }

    public void EnableRoadUi(ITile tileFrom)
    {
        // Road children are numbered from 1, hence the +1. For example, slot index 0 becomes
        // "Roads/Road _1".
        var riverIndex = UiMapHelper.RiverSiteIndexByDirection(this.NeighbourDirection(tileFrom)) + 1;
        transform.Find($"Roads/Road _{riverIndex}").gameObject.SetActive(true);
    }

    public void ClearBridgePreviewUI(ITile tileFrom)
    {
        // A null tileFrom clears every preview this tile holds.
        if (tileFrom == null)
        {
            foreach (var obj in _previewBridges.Values)
            {
                ResetPreviewBridgeUiObj(obj);
            }
            _previewBridges.Clear();
            return;
        }
        // A neighbour with no recorded preview is ignored.
        if (!_previewBridges.ContainsKey(tileFrom.coordinate)) return;
        ResetPreviewBridgeUiObj(_previewBridges[tileFrom.coordinate]);
        _previewBridges.Remove(tileFrom.coordinate);
    }

    private void ResetPreviewBridgeUiObj(GameObject obj)
    {
        // The road goes back to its fixed grey colour and is hidden. Only roads that were inactive
        // before previewing are recorded, so hiding restores their state.
        obj.GetComponent<SpriteRenderer>().color = new Color(0.6784314f, 0.6784314f, 0.6784314f, 1f);
        obj.SetActive(false);
    }

    public void EnableBridgePreviewUI(ITile tileFrom)
    {
        // A second preview from the same neighbour is ignored.
        if (_previewBridges.ContainsKey(tileFrom.coordinate)) return;
        var riverIndex = UiMapHelper.RiverSiteIndexByDirection(this.NeighbourDirection(tileFrom)) + 1;
        var obj = transform.Find($"Roads/Road _{riverIndex}").gameObject;
        // A road that is already active is neither tinted nor recorded, so clearing previews never
        // hides it.
        if (obj.activeInHierarchy) return;
        obj.SetActive(true);
        // The tint has alpha below 1, so a preview road draws translucent next to built roads.
        obj.GetComponent<SpriteRenderer>().color = new Color(1, 0.99607843f, 0.60784316f, 0.6901961f);
        _previewBridges.Add(tileFrom.coordinate, obj);
    }
}
