/*
 * Lists the warnings an action result can carry. NoWarning is 0, the enum's default value. Each
 * member has an explicit number from 0 to 37, so reordering the members does not change the number
 * any of them maps to.
 */
namespace RulesLibrary.Contracts
{
	public enum ActionWarning
	{
		NoWarning = 0,
		OwnerConflict = 1,
		PlantOverExistingResourcesWhenNotOwner = 2,
		PlantingBetweenRiverAndShore = 3,
		SameResouceConflict = 4,
		InvalidPlantingResource = 5,
		CannotAffordPlanting = 6,
		PlayerNull = 7,
		TileNull = 8,
		GarrisonOwnerConflict = 9,
		NotEnoughWeapons = 10,
		NotEnoughWorkers = 11,
		InvalidFarmingResource = 12,
		MultipleFarmAttempts = 13,
		FarmingPillagedTile = 14,
		NoResources = 15,
		BuildOverExistingBuilding = 16,
		MinePlacement = 17,
		MiningResourceConflict = 18,
		NoBuilding = 19,
		WrongChain = 20,
		PillageNoOwner = 21,
		PillageSelf = 22,
		PillageNoResources = 23,
		PillagePillagedTile = 24,
		NotAdjacentForPlanting = 25,
		TooManyWorkers = 26,
		SwampBuildingError = 27,
		SwampUpgradeError = 28,
		CantBuyRivers = 29,
		InvalidRiverSite = 30,
		RiverBuildingError = 31,
		MainSiteBuildingError = 32,
		IllegalEmptyAction = 33,
		CurseTilePurchaseLimitReached = 34,
		CantSelectOpponentTile = 35,
		CantBuildRoadOverRiver = 36,
		CannotAfford = 37
	}
}
