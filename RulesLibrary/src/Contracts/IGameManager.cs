/*
 * Runs a game's turn flow. It holds the rules, game state, action executor and logger, and tracks
 * the current and idle ActionState. It raises events when a turn ends, when the current player
 * changes and when an action is taken. SetupGame takes player details, an initial state and AI
 * entries; the remaining methods move the game through actions, phases and turns.
 */
using System;
using System.Collections.Generic;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using RulesLibrary.Rules;
using TransportTypes;

namespace RulesLibrary.Contracts
{
	public interface IGameManager
	{
		// Events

		event EventHandler<EndTurnArgs> TurnEnding;
		event EventHandler<TurnArgs> CurrentPlayerChanged;
		event EventHandler<EventArgs> ActionTaken;

		// Properties
		ActionState CurrentAction { get; set; }

		ActionState IdleAction { get; }

		int threadID { get; }

		IGameManager Copy();

		Guid GameId { get; }

		bool GameOver { get; }

		IRules Rules { get; }

		IGameState GameState { get; set; }

		PlayerState WinningPlayer { get; }

		IActionExecution Actions { get; set; }

		IGameLogicLogger GameLogger { get; set; }

		bool AiTurn { get; }

		// Methods
		void SwitchPlayer(int whereToStart);

		void AdvancePhase();

		void SetupPhase();

		void TakeAction();

		void PassPhase();

		void EndAction();

		void EndPhase();

		void EndTurn();

		void SetupGame(Dictionary<int, PlayerDetails> details, IGameState gameState, List<AIBox> ais);
	}
}
