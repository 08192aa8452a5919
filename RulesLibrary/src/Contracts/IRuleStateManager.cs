/*
 * Records what each player did within the current action, phase and turn, and returns per-player
 * counts of it. This covers roads, buildings built, upgraded and downgraded, resources gathered
 * and planted, weapons moved, tiles bought, cranes, exchanges and wonder parts. It also carries
 * turn order: FirstPlayer, an optional first player for the next phase, Next with a snake flag,
 * and Pass. EndAction, EndPhase and EndTurn mark the ends of those spans; EndTurn takes the list
 * of cities that qualify for rewards.
 */
using System;
using System.Collections.Generic;
using RulesLibrary.Implementations;
using TransportTypes.GameTypes;

namespace RulesLibrary.Contracts
{
	public interface IRuleStateManager
	{
		#region Properties

		bool UpgradeEducationBuilding { get; set; }

		bool UpgradeMilitaryBuilding { get; set; }

		#endregion Properties

		#region Methods

		int IncrementWorker(PlayerState player, int amount);

		bool DoesCityQualifyForRewards(string name);

		bool MadeExchangeThisAction(PlayerState currentPlayer);

		void MakeExchange(PlayerState currentPlayer);

		string GetActionHash(PlayerState player);

		void AddCityForRewards(string city);

		void RecordTradeProfit(PlayerState player, int amount);

		int NetTradeProfit(PlayerState player);

		int TotalWeaponsMoved();

		Guid? FirstPlayerForNextPhase { get; set; }

		Guid FirstPlayer { get; }

		int Next(int start, bool snake);

		bool HasPassed(PlayerState currentPlayer);

		void AddRoad(PlayerState currentPlayer);

		int GetRoadCountThisAction(PlayerState currentPlayer);

		int WonderPartsBuiltInThisAction(PlayerState currentPlayer);
		int WeaponsMovedThisAction(PlayerState currentPlayer);
		int WeaponsMovedThisTurn(PlayerState currentPlayer);

		void BuildWonderComponent(PlayerState currentPlayer, PublicWorkType type, IGameState state);

		List<PublicWorkType> CompletedWondersThisTurn();
		int ResourcesGatheredThisAction(PlayerState currentPlayer);

		int BuildingsBuiltThisAction(PlayerState currentPlayer);
		int BuildingsUpgradedThisAction(PlayerState currentPlayer);
		int BuildingsDowngradedThisAction(PlayerState currentPlayer);

		void UpgradeBuilding(PlayerState currentPlayer);
		void DowngradeBuilding(PlayerState currentPlayer);
		void BuildBuilding(PlayerState currentPlayer);
		/// <summary>
		/// Weapon moves are counted both per action and per turn. ResetWeaponAction and
		/// CancelWeaponMove take the game state along with the player.
		/// </summary>
		void ResetWeaponAction(PlayerState currentPlayer, IGameState state);
		void MoveWeapon(PlayerState currentPlayer, int amount);
		void AdjustTurnWeapons(PlayerState currentPlayer, int amount);

		bool HasWeaponStateChanged(IGameState state);

		void CancelWeaponMove(PlayerState currentPlayer, IGameState state);

		void GatherResource(PlayerState currentPlayer);

		void PlantResource(PlayerState currentPlayer);

		int PlantedTilesThisTurn(PlayerState currentPlayer);

		void EndAction(PlayerState currentPlayer);

		int Pass(PlayerState player);

		void AddTile(PlayerState player);

		int PurchasedTilesThisTurn(PlayerState player);

		void EndPhase();

		void EndTurn(List<string> qualifiedRewardCities);

		/// <summary>
		/// Takes the game state that the copy is to belong to.
		/// </summary>
		IRuleStateManager Copy(IGameState state);

		void CompleteWork(PublicWorkType type);

		void BuildCrane(PlayerState currentPlayer);

		int GetCranesBuilt(PlayerState currentPlayer);

		int GetWorkersToAdd(PlayerState player);

		int GetWorkersToRemove(PlayerState player);

		#endregion Methods
	}
}
