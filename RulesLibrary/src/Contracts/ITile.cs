/*
 * Declares the contract for one hex tile: its terrain, resource, building, housing, river-site
 * buildings, owner, defensiveness, garrison and public work, with a mutator for each. ITileFactory
 * below declares how tiles are created from a random source and a counter. Copy returns a new
 * ITile reference for callers.
 */
using HexGridStandard;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using System;
using System.Collections.Generic;
using TransportTypes;
using TransportTypes.GameTypes;

namespace RulesLibrary.Contracts
{
	public interface ITile
	{
		Boolean Farmed { get; set; }

		Boolean Pillaged { get; set; }

		int DucatsOnTile { get; set; }

		TileType TileType { get; set; }

		String Name { get; set; }

		Vector3 coordinate { get; set; }

		ResourceType ResourceType { get; }

		BuildingType BuildingType { get; }

		BuildingType HousingType { get; set; }

		/// <summary>
		/// The params array lets callers pass any number of directions, including none.
		/// </summary>
		void CreateRiverSites( params HexDirections[] validSites );

		BuildingType? RiverSiteBuilding( HexDirections direction );

		List<(HexDirections, BuildingType)> GetRiverSites();

		PublicWorkType PublicWorkType { get; }

		/// <summary>
		/// Owner is nullable, but SetOwner accepts only a non-null Guid.
		/// </summary>
		Guid? Owner { get; }

		void SetOwner( Guid player );


		Defensiveness GetDefensiveness(  );

		void SetDefensiveness( Defensiveness d );

		void AdjustGarrison( Int32 amount );

		void AdjustUsedGarrison( Int32 amount );

		void SetGarrison( Int32 amount );

		void SetUsedGarrison( Int32 amount );

		void PlantResource( ResourceType targetResource );

		void PlaceBuilding( BuildingType type, HexDirections? riverSite = null );

		/// <summary>
		/// Both parameters have defaults, so a bare call places a House with a null player.
		/// </summary>
		ActionResult PlaceHouse( Guid? player = null, BuildingType building = BuildingType.House );

		void CompletePublicWork( PublicWork work );

		void AdvancePublicWork( PublicWork work );

		void PlacePublicWork( PublicWorkType type );

		ITile Copy(  );
	}


	public interface ITileFactory
	{
		/// <summary>
		/// This overload takes a hill flag; the other takes explicit tile and resource types.
		/// </summary>
		ITile CreateTile( IRandom r, Boolean isHill, Int32 counter );

		ITile CreateTile( IRandom r, Int32 counter, TileType tile, ResourceType resource );
	}
}
