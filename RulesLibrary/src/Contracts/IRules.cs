using HexGridStandard;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using System;
using System.Collections.Generic;
using TransportTypes;
using TransportTypes.GameTypes;

namespace RulesLibrary.Contracts
{
	/// <summary>
	/// The full rule set. Members take the game state and the acting player as parameters instead
	/// of holding them.
	/// </summary>
	public interface IRules
	{
		Int32 RivalStrength( Rival rival, IGameState state );

		/// <summary>
		/// Gets or sets the rule text.
		/// </summary>
		/// <value>The rule text.</value>
		IRuleText RuleText { get; set; }

		/// <summary>
		/// This is the rate that the traders pay for influence
		/// </summary>
		Int32 DucatsToBuyOneInflunce { get; }

		/// <summary>
		/// How many workers start out in the ready state
		/// </summary>
		Int32 ReadyPoolAtStart { get; }

		/// <summary>
		/// How many rounds there are
		/// </summary>
		Int32 NumberOfPhases { get; }

		/// <summary>
		/// How many workers need to be on the fertility rites to have the fertility rites go onto
		/// their regular harvest again
		/// </summary>
		Int32 WorkersForFarming { get; }

		/// <summary>
		/// How many workers need to be on the expert ploughmen to get the yield to 3, unless the tile is not a plains tile,
		/// then it is always 2 per regular harvest
		/// </summary>
		Int32 ExpertPloughmenReq { get; }

		/// <summary>
		/// How many resources fertility rites produces
		/// </summary>
		Int32 FertilityRitesHarvest { get; }

		/// <summary>
		/// How many workers start out in the busy state
		/// </summary>
		Int32 BusyPoolAtStart { get; }

		/// <summary>
		/// How many workers start out in the resting state
		/// </summary>
		Int32 RestingPoolAtStart { get; }

		/// <summary>
		/// How many resources a field without any gear produces on average
		/// </summary>
		Int32 RegularHarvest { get; }

		Int32 GetRivalLimit( Rival rival, ResourceType resource, PlayerState player );

		List<ResourceType> TradeableResources { get; set; }

		List<ResourceType> NaturalResources { get; set; }

		List<ResourceType> Goods { get; set; }

		List<PhaseInfo> Phases { get; }

		/// <summary>
		/// Returns true if the current phase has players in snake order
		/// </summary>
		/// <param name="state"></param>
		/// <returns></returns>
		Boolean IsSnakeOrder( IGameState state );

		IEnumerable<ResourceType> BoardResources();

		/// <summary>
		/// Takes both the acting player and the tile, so the same resource and amount may be priced
		/// differently per player or location.
		/// </summary>
		ResourcePriceInfo AdjustPrice( ResourceType resource, int amount, PlayerState player, ITile tile, IGameState state );

		void GetStartingInfluence( PlayerState player);

		void GetStartingResources( PlayerState player);

		RivalInfo GetRivalInfo( Rival rival );

		Boolean AllowedToTrade( Rival rival, PlayerState player, IGameState state );

		int IncrementFavour( Rival rival, int increment, IGameState state );

		/// <summary>
		/// cranesUsed defaults to 0, so callers that omit it get the price with no crane
		/// adjustment.
		/// </summary>
		List<DowngradeInfo> GetDowngradeInfo( BuildingType building, PlayerState player, ITile tile, IGameState state, int cranesUsed = 0 );

		int MaxFavour( Rival rival, IGameState state );

		int MinFavour( Rival rival, IGameState state );

		/// <summary>
		/// The out result is assigned on both outcomes, as C# requires for out parameters.
		/// </summary>
		Boolean CanSelectCampaignWeaponsHere( ITile tile, PlayerState player, IGameState state, Int32 amount, out ActionResult result );

		/// <summary>
		/// includeFavourRequirement defaults to true, so omitting it also applies the favour check.
		/// </summary>
		Boolean SatisfiesAllConditions( Rival rival, IGameState state, Boolean includeFavourRequirement = true );

		Boolean SatisfiesCondition( Rival rival, Int32 index, IGameState state );

		void AdjustScoresAfterPillage( Int32 raidScore, PlayerState attacker, PlayerState defender, IGameState state );

		/// <summary>
		/// this modifies that tile and the target tile by updating both tiles list of sites
		/// </summary>
		/// <param name="targetTile"></param> tile being worked on
		/// <param name="riverSite"></param> direction of tile being worked on
		/// <param name="neighbour"></param> neighbour tile in the direction of tile being worked on
		/// <returns></returns>
		Boolean CreateRiverSite( ITile targetTile, HexDirections riverSite, ITile neighbour );

		(Boolean IsValid, Int32 originalAmount, Int32 finalTotal, Int32 playerHas, Int32 playerCost, Int32 bankCost) GetMarketConversion( ResourceType resource, Int32 amount, PlayerState player, ExchangeType tradeType );

		int VictoryPrestige(IGameState state);

		/// <summary>
		/// Depends on currentSellRate and resourcesSoldThisTurn, so the same resource can get a
		/// different rate later in the same turn.
		/// </summary>
		int GetBankRate( ResourceType resource, PlayerState player, IGameState state, Boolean givingResourcesToBank, Int32 currentSellRate, Int32 resourcesSoldThisTurn );

		(Int32, Int32) GetBankLimit( ResourceType resource, PlayerState player, IGameState state, Rival rival  );

		int BankInitialSellRate( ResourceType resource );

		/// <summary>
		/// The starting bank stock depends on playerCount.
		/// </summary>
		int BankGetInitialAmount( ResourceType resource, int playerCount );

		int FavourRequiredForRewards( Rival rival, IGameState state );

		Dictionary<PublicWorkType, PublicWork> ResetPublicWorks();

		/// <summary>
		/// Resolves the stage of a public work
		/// </summary>
		/// <param name="work">The public work</param>
		/// <param name="isFoundation">Whether the work is the foundation, or being upgraded</param>
		/// <param name="gameState">The game state</param>
		/// <param name="placementTile">The tile the public work is place</param>
		/// <param name="currentPlayer">The player performing the work</param>
		void OnPublicWorkStage( PublicWork work, Boolean isFoundation, IGameState gameState, ITile placementTile, PlayerState currentPlayer );

		void OnPublicWorkCompletion( PublicWork workType, IGameState state, ITile tile, PlayerState currentPlayer );

		ITile GetAttackInformation( ITile targetTile, PlayerState player, HexDirections direction, IGameState state );

		PillageValues GetAttackValues( PlayerState attacker, ITile targetTile, IGameState state );

		PillageValues GetDefendValues( PlayerState defender, ITile targetTile, IGameState state );

		Int32 GetAttackPoints( BuildingType building );

		Int32 GetDefensePoints( BuildingType building );

		/// <summary>
		/// Both callbacks default to null, so implementations must allow either to be absent.
		/// </summary>
		HashSet<Vector3> ValidPillageTargets( PlayerState currentPlayer,
											  IGameState state,
											  Action<ITile> successAction = null,
											  Action<ITile> failureAction = null );

		/// <summary>
		/// A null publicWork means no particular public work is named; the callbacks default to
		/// null as well.
		/// </summary>
		HashSet<Vector3> ValidPublicWorksTiles( IGameState state,
												PublicWorkType? publicWork = null,
												Action<ITile> successAction = null,
												Action<ITile> failureAction = null );

		/// <summary>
		/// availableTroops is an out parameter and is set whether or not the pillage is allowed.
		/// </summary>
		Boolean CanPillageThisTile( PlayerState player, ITile tile, IGameState state, out Int32 availableTroops );

		Boolean CanBuildFoundationHere( PublicWorkType? publicWork,
										ITile tile,
										IGameState state );

		/// <summary>
		/// networkCallBack takes two Int32 values. The selling and buying methods share this shape.
		/// </summary>
		Boolean SellInfluenceForGold( int influence, PlayerState player, Action<int, int> networkCallBack );

		Boolean BuyInfluenceWithGold( int influence, PlayerState player, Action<int, int> networkCallBack );

		/// <summary>
		/// canAfford is reported separately, so a rate is returned even when the player cannot pay
		/// it.
		/// </summary>
		int InfluenceRate( int influence, out bool canAfford, PlayerState player );

		/// <param name="resource">Resource that is getting sold to bank.</param>
		/// <param name="netSoldThisTurn">The amount of a resource that got sold minus that which got bought. If that value is
		/// negative, the resource was bought more than it was sold. If that value is positive, the resource
		/// was sold more than it was bought. This is only valid for sellers who are hiring.</param>
		/// <returns>The amount that should get added or subtracted from the transaction rate.</returns>
		int BankTradeModifier( ResourceType resource, int netSoldThisTurn );

		/// <summary>
		/// The callback carries a player Guid, a success flag, the per-resource exchange details
		/// and a message string.
		/// </summary>
		void ExchangeResources( IEnumerable<(ResourceType, Int32)> resources,
								PlayerState player,
								Action<Guid, Boolean, List<ExchangeResourceInfo>, string> networkCallback,
								IGameState state );

		void AdjustBasedOnResourceExchange( ExchangeResourceInfo item, PlayerState player, IGameState state );

		void EndOfGameTriggers( IGameState state, IGameLogicLogger logger );

		/// <summary>
		/// onlyCheck lets the same method serve both validation and the actual planting. The price
		/// comes back through cost either way.
		/// </summary>
		Boolean CanPlantResource( ITile targetTile, PlayerState currentPlayer, ITile sourceTile, Boolean onlyCheck, IGameState state, out ActionResult result, out List<ResourcePriceInfo> cost );

		List<(ResourceType, ITile, List<ResourcePriceInfo>)> GetPlantableResources( ITile currentTile, PlayerState currentPlayer, IGameState state );

		List<ResourcePriceInfo> GetPlantingCost( ResourceType resource );

		List<ResourceType> PlantableResources();

		/// <summary>
		/// Gets the correct price for specified type. Does no error or null checking.
		/// </summary>
		/// <param name="type">The building being checked for.</param>
		/// <returns>
		/// The price.
		/// </returns>
		List<ResourcePriceInfo> GetPrice( BuildingType type, PlayerState player, ITile tile, IGameState state );

		List<ResourcePriceInfo> AdjustPriceForCranes( List<ResourcePriceInfo> price, Int32 cranesUsed, PlayerState player, ITile tile, IGameState state );

		List<PublicWork> AvailablePublicWorksFoundations( IGameState state, PlayerState player );

		List<PublicWork> AvailablePublicWorksStages( IGameState state, PlayerState player );

		List<ResourceType> MineableResources();

		List<BuildingType> Housing( BuildingLevel level );

		List<BuildingType> Buildings( BuildingLevel level );

		List<BuildingType> UniqueBuildings( BuildingLevel level );

		/// <summary>
		/// Adds influence to a raid against a rival.
		/// </summary>
		/// <returns><c>true</c>, if to raid was contributed, <c>false</c> otherwise.</returns>
		/// <param name="state">Game state.</param>
		/// <param name="p1">Player.</param>
		/// <param name="tile">Tile calling raid.</param>
		/// <param name="amount">Amount of influence contributed.</param>
		/// <param name="target">Rival Target.</param>
		/// <param name="result">The result.</param>
		Boolean ContributeToRaid( IGameState state, PlayerState p1, ITile tile, Int32 amount, Rival target, out ActionResult result );

		List<ResourcePriceInfo> GetPurchasePrice( ITile tile, PlayerState player );

		/// <summary>
		/// Pays for a garrison action.
		/// </summary>
		/// <param name="currentPlayer">Current player.</param>
		/// <param name="justCheck">Set to false the first time, true the second.</param>
		Boolean PayForGarrisonAction( PlayerState currentPlayer, Boolean justCheck = false );

		List<ResourcePriceInfo> GetGarrisonPrice( PlayerState currentPlayer );

		/// <summary>
		/// payForAction defaults to false, so garrisoning does not charge unless the caller asks
		/// for it.
		/// </summary>
		Boolean GarrisonTile( ITile currentTile, PlayerState currentPlayer, Int32 amount, Boolean onlyCheck, out ActionResult result, bool payForAction = false );

		/// <summary>
		/// With onlyCheck the call validates. price is an out Int32, not a resource list.
		/// </summary>
		Boolean CanFarmResource( ITile tileToFarm, PlayerState player, Boolean onlyCheck, IGameState state, out ActionResult result, out Int32 price );
		/// <summary>
		/// If Plow and Windmill are both on tile, price = 0
		/// If Plow or Windmill are on tile, price = 1
		/// Else, price = 2 for exp player, price = 3 for regular player
		/// </summary>
		void AdjustPlantPrice( (ResourceType, ITile, List<ResourcePriceInfo>) target, ref List<(ResourceType, ITile, List<ResourcePriceInfo>)> resourceCosts );

		(int amountForOutput, int amountForInput) BaseConversionRate( ResourceType input, ResourceType output, PlayerState player, IGameState state, BuildingType building = BuildingType.None );

		(Int32 amountIn, Int32 amountOut, Boolean roundsInefficiently) ConversionAmount( ResourceType input, Int32 amount, ResourceType output, PlayerState player, IGameState state );

		List<ConversionInfo<int>> GetConversions( PlayerState currentPlayer, IGameState state );

		/// <summary>
		/// Resolve the goldsmith influence raising consequences
		/// </summary>
		/// <param name="state"></param>
		/// <param name="currentPlayer"></param>
		void ResolveGoldsmithLine( IGameState state, PlayerState currentPlayer, List<ResourcePriceInfo> price );

		(ResourceType, ResourceType, int) ResourceConversion( ResourceType input, ResourceType output, PlayerState player, IGameState state );

		List<(ResourceType, ResourceType, Int32)> ResourceConversions( PlayerState player, IGameState state );

		/// <summary>
		/// This overload needs player, tile and state and returns full upgrade details. The
		/// overload below maps only building types.
		/// </summary>
		List<UpgradeInfo> GetUpgrades( BuildingType existingBuilding, PlayerState player, ITile tile, IGameState state );

		BuildingType[] GetUpgrades( BuildingType existingBuilding );

		/// <summary>
		/// Each entry carries a building, whether it can be placed and its price. canPlaceSomething
		/// summarises the list.
		/// </summary>
		List<(BuildingType, Boolean, List<ResourcePriceInfo>)> CanPlaceBuildings( ITile tile, HexDirections? riverSite, BuildingSlot? slot, PlayerState player, IGameState state, out Boolean canPlaceSomething );

		/// <summary>
		/// Takes a non-nullable type, with riverSite before slot. The upgrade and downgrade checks
		/// below use a nullable type and a different parameter order.
		/// </summary>
		Boolean AllowedToPlaceBuilding( BuildingType type,
										ITile targetTile,
										PlayerState currentPlayer,
										IGameState state,
										HexDirections? riverSite,
										BuildingSlot? slot,
										int cranesUsed,
										out ActionResult action,
										out List<ResourcePriceInfo> price );

		/// <summary>
		/// Slot comes before currentPlayer, and riverSite follows state. Positional calls copied
		/// from AllowedToPlaceBuilding will not line up.
		/// </summary>
		Boolean AllowedToUpgradeBuilding( BuildingType? type,
										  ITile targetTile,
										  BuildingSlot? slot,
										  PlayerState currentPlayer,
										  IGameState state,
										  HexDirections? riverSite,
										  int cranesUsed,
										  out ActionResult action,
										  out List<ResourcePriceInfo> price );

		/// <summary>
		/// Same parameter order as AllowedToUpgradeBuilding, not AllowedToPlaceBuilding.
		/// </summary>
		Boolean AllowedToDowngradeBuilding( BuildingType? type,
										  ITile targetTile,
										  BuildingSlot? slot,
										  PlayerState currentPlayer,
										  IGameState state,
										  HexDirections? riverSite,
										  int cranesUsed,
										  out ActionResult action,
										  out List<ResourcePriceInfo> price );

		Boolean CanPurchaseTile( ITile tile, PlayerState player, Boolean onlyCheckPrice, IGameState state, out List<ResourcePriceInfo> price, out ActionResult result );

		Boolean CanPassTilePurchasing( PlayerState player );

		/// <summary>
		/// Overloaded for buildings and public works; the other three parameters match.
		/// </summary>
		int MaxAllowedCranes( BuildingType building, ITile tile, PlayerState player, IGameState state );

	    int MaxAllowedCranes( PublicWork publicWork, ITile tile, PlayerState player, IGameState state );

		List<ResourcePriceInfo> GetRoadPrice( ITile tile1, ITile tile2, PlayerState player, IGameState state );

		Boolean CanBuildRoad( ITile tile1, ITile tile2, PlayerState player, IGameState state, out List<ResourcePriceInfo> price, out ActionResult result );

		Boolean BuildRoad( ITile tile1, ITile tile2, PlayerState player, IGameState state, out List<ResourcePriceInfo> price, out ActionResult result );

		/// <summary>
		/// sortedTiles returns the two tiles in an order the rules settle on. Callers should use it
		/// instead of their own order.
		/// </summary>
		Boolean CanBuildBridge( ITile tile1, ITile tile2, PlayerState player, IGameState state, out (ITile river, ITile other) sortedTiles, out ActionResult result );

		List<ResourcePriceInfo> GetBridgePrice( ITile tile1, ITile tile2, PlayerState player, IGameState state );

		Boolean BuildBridge( ITile tile1, ITile tile2, PlayerState player, IGameState state, out (ITile river, ITile other) sortedTiles, out ActionResult result );

		Boolean AreLinked( ITile tile1, ITile tile2, PlayerState player, IGameState state );

		Boolean AreConnected( ITile tile1, ITile tile2, PlayerState player, IGameState state );

		Int32 GetMaxTurns( Int32 playerCount );

		/// <summary>
		/// Each side lists what it gives. The result is a single bool for the whole exchange.
		/// </summary>
		bool Trade( PlayerState leftPlayer, PlayerState rightPlayer, List<ResourcePriceInfo> leftGiving, List<ResourcePriceInfo> rightGiving );

		Boolean FarmResource( ITile tile, PlayerState player, Boolean onlyCheck, IGameState state, out Int32 price );

		ActionResult ConvertResources( List<(ResourceType, ResourceType, Int32)> amounts, PlayerState player, IGameState state );

		(IGameState, IGameState, IGameState, IGameState) EndTurn( IGameState state,
																   Boolean returnMidCalculationStates );

		Int32 GetPillageTokenCount( Int32 raidScore );

		/// <summary>
		/// Receives both the new and the old building, so a placement can be resolved as a
		/// replacement.
		/// </summary>
		void ResolveBuildingPlacement( PlayerState player,
										IGameState state,
										ITile tile,
										BuildingType building,
										BuildingType oldBuilding,
										ResourceType market,
										ExchangeType e );

		/// <summary>
		/// Each casualty entry pairs a tile with two Int32 values, which must keep the order the
		/// implementation expects.
		/// </summary>
		void PillageTile( ITile tile,
						  PlayerState attacker,
						  PillageResult result,
						  List<(ITile defTile, int useSpent, int casualties)> attackerUsedAndCasualties,
						  List<ResourcePriceInfo> resourcesPillaged,
						  IGameState state );

		void UpgradeHousing( PlayerState currentPlayer, IGameState state, BuildingType type, BuildingType oldType );

		Int32 GetGoldPerTurn( IGameState state, PlayerState player );

		Int32 GetResourcesPerTurn( IGameState state, PlayerState player );

		Int32 GetGoodsPerTurn( IGameState state, PlayerState player );

		Int32 GetPrestigePerTurn( IGameState state, PlayerState player );

		Int32 GetInfluencePerTurn( IGameState state, PlayerState player );

		/// <summary>
		/// maxAllowedCranes is reported even when the requested amount is refused.
		/// </summary>
		Boolean CanBuildCranes( Int32 amountOfCranes, PlayerState player, IGameState state, out Int32 maxAllowedCranes );

		/// <summary>
		/// Check counterpart of MoveWorker, taking the same arguments.
		/// </summary>
		Boolean CanMoveWorker( PlayerState player, IGameState state );

		Boolean MoveWorker( PlayerState player, IGameState state );

		Boolean MakeGenoaWeapon( PlayerState player, Rival rival, IGameState state );

		/// <summary>
		/// Check counterpart of MakeGenoaWeapon, taking the same arguments.
		/// </summary>
		Boolean CanMakeGenoaWeapon( PlayerState player, Rival rival, IGameState state );

		List<Rival> Rivals { get; }
	}
}
