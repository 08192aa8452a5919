/*
 * Defines the kinds of move an AI player can make and the contract every AI implementation offers.
 * Initialize supplies the game state, rules and player. The AI then lists its possible moves,
 * takes actions, advances phases, switches players and evaluates trades.
 */
using System;
using System.Collections.Generic;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using HexGridStandard;
using TransportTypes;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations.AI
{
	public enum MoveType
	{
		BuyTile,

		GarrisonTile,

		ConvertResources,

		Pass,

		BuildBuilding,

		UpgradeBuilding,

		PlantResource,

		TradeWithPeople,

		Pillage,

		BuildStage,

		BuildFoundation,

		TradeInfluence,

		TradeWithRival,

		TradeWithBank,

		End,

		SellTiles,

		GrantInfluence
	}

	public interface IBaseAI
	{
		Boolean Tracked { get; }

		IGameState GameState { get; set; }

		IRules Rules { get; set; }

		void AdvancePhase();

		/// <summary>
		/// Moves are keyed by MoveType, each key holding the candidate moves of that kind.
		/// </summary>
		Dictionary<MoveType, List<Move>> PossibleMoves( PlayerState player, IGameState state );

		void SetupPhase();

		void SwitchPlayer( Int32 whereToStart );

		void TakeAction();

		/// <summary>
		/// Sets all relevant information for AI.
		/// </summary>
		/// <param name="state">The state.</param>
		/// <param name="player">The player.</param>
		void Initialize( IGameState state, IRules rules, PlayerState player );

		/// <summary>
		/// Each list pairs a resource with an amount; the result is this AI's verdict on the trade.
		/// </summary>
		Boolean EvaluateTrade( PlayerState     partner,
							   List<(ResourceType, Int32)> fromPartner,
							   List<(ResourceType, Int32)> toPartner );
	}
}
