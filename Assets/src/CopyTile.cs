/*
 * Implements ITile as a plain data holder whose methods set a property or the Defensiveness with
 * no rule checks. Copy builds a separate tile: properties are copied, Defensiveness goes through
 * its own Copy, and river sites go into a new dictionary, so placing a river building on the copy
 * does not touch the original. River sites exist for directions registered by CreateRiverSites,
 * and the public-work advance and completion calls leave the tile unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HexGridStandard;
using RulesLibrary;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using TransportTypes.GameTypes;

public class CopyTile : ITile
{
    public int DucatsOnTile { get; set; }
    public bool Farmed { get; set; }
    public bool Pillaged { get; set; }
    public TileType TileType { get; set; }
    public string Name { get; set; }
    public Vector3 coordinate { get; set; }
    public ResourceType ResourceType { get; set; }
    public BuildingType BuildingType { get; set; }
    public BuildingType HousingType { get; set; }
    public PublicWorkType PublicWorkType { get; set; }
    public Guid? Owner { get; set; }

    // Data for the tile
    public Dictionary<HexDirections, BuildingType> RiverSites = new Dictionary<HexDirections, BuildingType>();
    public Defensiveness Defensiveness = new Defensiveness();

    public CopyTile(string name, ResourceType resource)
    {
        this.Name = name;
        ResourceType = resource;
    }


    public void CreateRiverSites(params HexDirections[] validSites)
    {
        foreach (var site in validSites)
        {
            // Dictionary.Add throws on a direction already registered, including one repeated
            // within a single call.
            RiverSites.Add(site, BuildingType.None);
        }
    }

    public BuildingType? RiverSiteBuilding(HexDirections direction)
    {
        if (RiverSites.ContainsKey(direction))
        {
            // A registered site with nothing built returns BuildingType.None, which differs from
            // the null returned for a direction that is not a site.
            return RiverSites[direction];
        }
        return null;
    }


    public List<(HexDirections , BuildingType)> GetRiverSites()
    {
        return this.RiverSites.Select(x=> (x.Key, x.Value)).ToList();
    }

    public ITile Copy()
    {
        var tile = new CopyTile(this.Name, ResourceType)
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
            Defensiveness = this.Defensiveness.Copy(),
        };

        // River sites are copied together with the buildings placed on them.
        tile.RiverSites = new Dictionary<HexDirections, BuildingType>(RiverSites);

        return tile;
        
    }

    public void SetGarrison(int amount)
    {
        this.Defensiveness.Garrison = (amount);
    }

    public void AdjustGarrison(int amount)
    {
        this.Defensiveness.AdjustGarrison(amount);
    }

    public void SetUsedGarrison(int amount)
    {
        this.Defensiveness.UsedGarrison = (amount);
    }

    public void AdjustUsedGarrison(int amount)
    {
        this.Defensiveness.UsedGarrison+= amount;
    }

    public void AdvancePublicWork(PublicWork work)
    {
        // No changes
    }

    public void CompletePublicWork(PublicWork work)
    {
        // No changes
    }

    public Defensiveness GetDefensiveness()
    {
        return this.Defensiveness;
    }

    public void PlaceBuilding(BuildingType type,  HexDirections? riverSite = null)
    {
        if (riverSite != null)
        {
            // The indexer adds the direction if it was never registered, whereas CreateRiverSites
            // throws on an existing one.
            RiverSites[riverSite.Value] = type;
        }
        else
        {
            BuildingType = type;
        }
    }

    /// <summary>
    /// Always reports success; a null player clears the owner, and the default housing is
    /// KeepRuins.
    /// </summary>
    public ActionResult PlaceHouse(Guid? player = null, BuildingType building = BuildingType.KeepRuins)
    {
        Owner = player;
        HousingType = building;
        return new ActionResult(PhaseActionResult.Success, ActionWarning.NoWarning);
    }

    public override string ToString()
    {
        // e.g. a tile named Farm at (2, 3) prints Farm(2, 3).
        return $"{Name}({coordinate.X}, {coordinate.Y})";
    }

    public void SetOwner(Guid player)
    {
        Owner = player;
    }

    public void PlacePublicWork(PublicWorkType type)
    {
        PublicWorkType = type;
    }

    public void PlantResource(ResourceType targetResource)
    {
        ResourceType = targetResource;
    }

    public void SetDefensiveness(Defensiveness defensiveness)
    {
        this.Defensiveness = defensiveness;
    }
}
