/*
 * Saves a map tile to a TileStruct and applies a saved one back onto a tile. AdjustFromSave takes
 * the given tile or finds one by name. It then restores the owner's house, resource, flags, public
 * work, building, defensiveness, type, sprite, coordinate and river sites, mostly calling a
 * placement method only when the saved value differs from the tile's current one. Any exception is
 * rethrown as a DesynchronizationException. Public work progress is read from
 * state.City.CompletedWorks and state.PublicWorks, so those must already hold the restored works
 * for a tile's work to show as completed or advanced.
 */
using System;
using System.Linq;
using HexGridStandard;
using RulesLibrary.Contracts;
using TransportTypes;
using TransportTypes.GameTypes;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace Assets.GameBase
{
    public class TileFactory : ISaveable<Tile, TileStruct>
    {
        public Tile AdjustFromSave(Tile t, TileStruct input, IGameState state)
        {
            try
            {
                var name = input.TileName;
                var ownerId = input.OwnerId;

                // With no tile passed, the tile is looked up by its saved name. First throws when
                // no tile has that Name, and the catch below turns that into a
                // DesynchronizationException.
                var tile = t ?? state.GameTiles.All().First(x => x.Name == name) as Tile;
                tile.Name = name;
                tile.DucatsOnTile = input.DucatsOnTile;

                // An empty saved owner leaves the current owner and house untouched. A house is
                // placed only when a non-empty owner differs from the current one.
                if (input.OwnerId != Guid.Empty && tile.Owner != input.OwnerId)
                {
                    tile.PlaceHouse(ownerId, input.HousingType);
                }

                if (input.ResourceType != tile.ResourceType)
                {
                    tile.PlantResource(input.ResourceType);
                }

                tile.Pillaged = input.Pillaged;
                tile.Farmed = input.Farmed;

                if (input.PublicWorkType != tile.PublicWorkType)
                {
                    tile.PlacePublicWork(input.PublicWorkType);
                    // A completed work takes precedence. Otherwise the tile is advanced only if
                    // the matching public work already has main-phase stages done.
                    if (state.City.CompletedWorks.ContainsKey(input.PublicWorkType))
                    {
                        tile.CompletePublicWork(null);
                    }
                    else if (state.PublicWorks.ContainsKey(input.PublicWorkType) &&
                             state.PublicWorks[input.PublicWorkType].MainPhase.StagesCompleted > 0)
                    {
                        tile.AdvancePublicWork(state.PublicWorks[input.PublicWorkType]);
                    }
                }


                if (input.BuildingType != tile.BuildingType)
                {
                    tile.PlaceBuilding(input.BuildingType);
                }
                tile.SetDefensiveness(input.Defensiveness);
                tile.myTileType = input.myTileType;
                tile.GetComponent<SpriteRenderer>().sprite = tile.GetTileSprite(input.myTileType);
                // Each saved coordinate is cast to int, which drops any fraction.
                tile.coordinate = new HexGridStandard.Vector3((int)input.Coordinate.x, (int)input.Coordinate.y,
                    (int)input.Coordinate.z);

                // RiverSites is indexed by direction through UiMapHelper. A null entry means no
                // site in that direction and is skipped, so any site the tile already has there
                // stays as it is.
                for (var i = 0; i < input.RiverSites.Length; i++)
                {
                    if (input.RiverSites[i] != null)
                    {
                        var direction = UiMapHelper.RiverSiteDirectionByIndex(i);

                        if (!tile.RiverSites.ContainsKey(direction))
                        {
                            tile.CreateRiverSites(direction);
                            // A newly created site gets a building only when the saved value is
                            // not zero.
                            if (input.RiverSites[i] != 0)
                            {
                                tile.PlaceBuilding(input.RiverSites[i].Value, direction);
                            }
                        }
                        else if (tile.RiverSiteBuilding(direction) != input.RiverSites[i]
                                 && input.RiverSites[i] != BuildingType.None)
                        {
                            // An existing site is rebuilt only when its building differs from the
                            // save. A saved None leaves the existing building in place.
                            tile.PlaceBuilding(input.RiverSites[i].Value, direction);
                        }
                    }
                }

                return tile;
            }
            catch (Exception ex)
            {
                throw new DesynchronizationException("Desynched when trying to create tile", ex);
            }
            
        }

        public TileStruct Build(Tile s)
        {
            // A tile without an owner is saved with Guid.Empty, which AdjustFromSave treats as no
            // owner to place.
            var toReturn = new TileStruct
            {
                Coordinate = new CoordinateStruct
                {
                    x = s.Coordinate.Position.X,
                    y = s.Coordinate.Position.Y,
                    z = s.Coordinate.Position.Z
                },
                TileName = s.name,
                myTileType = s.myTileType,
                ResourceType = s.ResourceType,
                BuildingType = s.BuildingType,
                HousingType = s.HousingType,
                PublicWorkType = s.PublicWorkType,
                OwnerId = s.Owner ?? Guid.Empty,
                Farmed = s.Farmed,
                Pillaged = s.Pillaged,
                DucatsOnTile = s.DucatsOnTile,
                Defensiveness = s.GetDefensiveness()
            };

            // There are six slots, one per direction. Directions without a river site stay null,
            // and AdjustFromSave reads null as no site.
            toReturn.RiverSites = new BuildingType?[6];

            foreach (var site in s.GetRiverSites())
            {
                toReturn.RiverSites[UiMapHelper.RiverSiteIndexByDirection(site.Item1)] = site.Item2;
            }

            return toReturn;
        }

        
    }
}
