/*
 * Copies a game state into a GamestateStruct. Players, tiles, city, public works and rule state
 * are handed to their own factories. The river network, road networks and road connections become
 * plain coordinate sets and lists. Loading only replays the saved tiles through TileFactory and
 * returns the target unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Extensions;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using TransportTypes;

namespace Assets.GameBase
{
    /// <summary>
    /// Copies game states to and from GameStateStructs
    /// </summary>
    public class GameStateFactory : ISaveable<IGameState, GamestateStruct>
    {
        /// <summary>
        /// Each tile is applied with a null target and the state argument, and t itself is never
        /// modified.
        /// </summary>
        public IGameState AdjustFromSave(IGameState t, GamestateStruct s, IGameState state)
        {
            foreach(var tilestruct in s.tiles)
            {
                new TileFactory().AdjustFromSave(null, tilestruct, state);
            }

            return t;
        }

        public GamestateStruct Build(IGameState s)
        {
            GamestateStruct state = new GamestateStruct();
            state.tiles = new List<TileStruct>();
            state.CurrentPlayerIndex = s.CurrentPlayerIndex;
            state.MaxTurns = s.MaxTurns;
            state.CurrentPhase = s.CurrentPhase;
            state.CurrentTurn = s.CurrentTurn;
            state.Iteration = s.Iteration;
            // Works are keyed by each built struct's PublicWorkType, so two works of one type
            // would make ToDictionary throw.
            state.PublicWorks = s.PublicWorks.Select(x => new PublicWorkFactory().Build(x.Value))
              .ToDictionary(x => x.PublicWorkType, x => x);
            state.Players = new List<PlayerStruct>();
            // Null logger and rules are enough here because Build uses neither; only
            // AdjustFromSave reads them.
            state.City = new CityManagerFactory(null, null).Build(s.City);
            state.RuleStateManager = new RuleStateManagerFactory().Build(s.RuleStateManager);
            foreach(var player in s.Players)
            {
              // The as cast passes null to Build for any player object that is not a Player.
              state.Players.Add(new PlayerFactory().Build(player as Player));
            }
            state.NumberOfPlayers = s.NumberOfPlayers;
            foreach(var tile in s.GameTiles.All())
            {
                state.tiles.Add(new TileFactory().Build(tile as Tile));
            }

            state.RiverNetwork = new HashSet<CoordinateStruct>();
            foreach(var river in s.RiverNetwork)
            {
                state.RiverNetwork.Add(new CoordinateStruct(){x = river.X, y=river.Y, z=river.Z });
            }

            // Each road network keeps its own set, so separate networks stay separate in the save.
            state.RoadNetworks = new List<HashSet<CoordinateStruct>>();
            foreach(var network in s.RoadNetworks)
            {
                var current = new HashSet<CoordinateStruct>();

                foreach(var coord in network)
                {
                    current.Add(new CoordinateStruct(){x=coord.X, y=coord.Y, z=coord.Z});
                }
                
                state.RoadNetworks.Add(current);
            }


            // Each connection keeps its source coordinate and its connected coordinates in their
            // original order.
            state.RoadConnections = new List<RoadConnectionStruct>();
            foreach(var connection in s.RoadConnections)
            {
                var current = new RoadConnectionStruct
                {
                    Source = connection.Key.ToCoordinateStruct(),
                    Connections = connection.Value.Select(x => x.ToCoordinateStruct()).ToList()
                };

                state.RoadConnections.Add(current);

            }

            return state;
        }
    }
}
