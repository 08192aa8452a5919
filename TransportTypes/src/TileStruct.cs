using System;
using TransportTypes.GameTypes;

namespace TransportTypes
{

    /// <summary>
    /// Represents the state of a single tile within a game, mostly referencing building and worker state.
    /// </summary>
    public struct TileStruct
    {
        public CoordinateStruct Coordinate;
        public string TileName;
        public TileType myTileType;
        public ResourceType ResourceType;
        public BuildingType BuildingType;
        /// <summary>
        /// A second BuildingType beside BuildingType, read alongside BuildingSlot's two slots.
        /// </summary>
        public BuildingType HousingType;
        public PublicWorkType PublicWorkType;

        // Indicates whether a tile is next to a river, and which resource yields are required to build a mill / watermill
        public BuildingType?[] RiverSites;

        /// <summary>
        /// Guid.Empty on a default tile.
        /// </summary>
        public Guid OwnerId;
        public bool Farmed;

        public int DucatsOnTile;

        public bool Pillaged;

        /// <summary>
        /// A class, so copying the tile shares it; use Defensiveness.Copy for an independent one.
        /// </summary>
        public Defensiveness Defensiveness;
    }
}
