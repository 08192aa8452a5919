/*
 * Declares the actions a player can take: buying tiles, garrisoning, pillaging, planting,
 * building, upgrading and downgrading buildings, building wonders, exchanging influence and gold,
 * and ending an action or passing a phase. Every operation except EndAction returns an
 * ActionResult. Several operations take delegates from the caller, such as advancePhaseHook and
 * unityHook.
 */
using System;
using System.Collections.Generic;
using HexGridStandard;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using TransportTypes.GameTypes;

namespace RulesLibrary.Contracts
{
	public interface IActionExecution
	{
		/// <summary>
		/// Takes the manager and rules that the returned copy is to use.
		/// </summary>
		IActionExecution Clone(IGameManager newManager, IRules newRules);

		void EndAction(PlayerState player, Action<bool, int, PlayerState> advancePhaseHook);

		ActionResult BuyTile(ITile tile, PlayerState player, Action<bool, int, PlayerState> advancePhaseHook);

		ActionResult PassPhase(PlayerState player, Action<bool, int, PlayerState> advancePhaseHook, bool earlyExit, Action<EndTurnArgs> unityHook);

		ActionResult Garrison(List<ValueTuple<ITile, int>> orders);

		ActionResult Pillage(ITile tileToPillage, PlayerState owner, PlayerState currentPlayer, int attackers, List<(ITile tile, int id, int amt)> casualties, List<ResourcePriceInfo> resources, Action unityHook);

		ActionResult PlantResource(ITile targetTile, PlayerState currentPlayer, ITile sourceTile);

		/// <summary>
		/// riverSite and slot are nullable and type defaults to BuildingType.None, so callers may
		/// leave them unset. UpgradeBuilding and DowngradeBuilding share this parameter list.
		/// </summary>
		ActionResult BuildBuilding(ITile targetTile, PlayerState currentPlayer, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed, BuildingType type = BuildingType.None);

		ActionResult UpgradeBuilding(ITile targetTile, PlayerState currentPlayer, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed, BuildingType type = BuildingType.None);

		ActionResult DowngradeBuilding(ITile targetTile, PlayerState currentPlayer, HexDirections? riverSite, BuildingSlot? slot, int cranesUsed, BuildingType type = BuildingType.None);

		ActionResult BuildWonder(ITile tileToBuy, PlayerState currentPlayer, PublicWork work, int cranesUsed, Action<ITile, ITile> unityHook, bool buildFoundation = false);

		ActionResult ExchangeInfluenceAndGold(PlayerState currentPlayer, int amount, bool isInfluence);
	}
}
