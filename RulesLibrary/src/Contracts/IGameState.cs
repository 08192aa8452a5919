/*
 * Holds the state of one game: players and the current player, the phase, turn and iteration
 * counters, public works, the city, the hex tiles, a history and a rule state manager. It keeps
 * road, river and aqueduct networks as sets of tile positions. AreConnected asks whether two
 * positions are joined while skipping excluded tiles. Copy takes the rules to use, and Init
 * supplies a bank, rule state, rival and city.
 */
using System;
using System.Collections.Generic;
using HexGridStandard;
using RulesLibrary.Implementations;
using RulesLibrary.Rules;
using TransportTypes.GameTypes;

namespace RulesLibrary.Contracts
{
	public interface IGameState
	{
		// Properties

		//State
		Guid ID { get; }
		IHistory History { get; set; }

		//Game
		Dictionary<PublicWorkType, PublicWork> PublicWorks { get; set; }

		int NumberOfPlayers { get; set; }
		int CurrentPlayerIndex { get; set; }
		int CurrentPhase { get; set; }
		int CurrentTurn { get; set; }

		int MaxTurns { get; set; }

		int Iteration { get; set; }

		IRuleStateManager RuleStateManager { get; set; }
		
		ICity City { get; set; }
		
		HexStore<Vector3, ITile> GameTiles { get; set; }

		Vector3? LastAqueductPosition(int index = -1);

		void AddToAqueductNetwork(Vector3 t1);
		bool HasAqueduct(Vector3 tile);

		List<PlayerState> Players { get; set; }

		PlayerState CurrentPlayer { get; }

		List<HashSet<Vector3>> RoadNetworks { get; }

		HashSet<Vector3> RiverNetwork { get; }

		Dictionary<Vector3, HashSet<Vector3>> RoadConnections { get; }

		// Methods
		void AddToRoadNetwork(Vector3 t1, Vector3 t2);

		void AddToRiverNetwork(Vector3 t1);

		void RemoveFromRiverNetwork(Vector3 t1);

		bool AreConnected(Vector3 t1, Vector3 t2, HashSet<Vector3> excludedTiles);

		IGameState Copy(IRules rules);

		void Init(Bank bank, IRuleStateManager ruleState, Rival rival, ICity city);
	}
}
