/*
 * Holds a game's mutable state: players, bank, hex tiles, public works, city, rule state, turn
 * counters and the road, river and aqueduct positions. Roads are kept twice: RoadConnections maps
 * each tile to the tiles it links to directly, and RoadNetworks groups tiles into connected sets
 * that AddToRoadNetwork merges as links appear. AreConnected walks the direct links across hex
 * neighbours while avoiding excluded tiles, and also counts two tiles as connected when walks from
 * both ends reach river tiles. Init must follow construction to supply bank, rule state, rival and
 * city, because Copy calls into RuleStateManager and City.
 */
using RulesLibrary.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using HexGridStandard;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations.Base
{
    public class GameState : IGameState
    {
        public Guid ID { get; }
        public List<PlayerState> Players { get; set; } = new List<PlayerState>(4);
        public Dictionary<PublicWorkType, PublicWork> PublicWorks { get; set; }
        public Bank Bank { get; set; }
        public IHistory History {get; set;}
        /// <summary>
        /// An empty list or a negative index gives null, but an index at or beyond Count still
        /// throws.
        /// </summary>
        public PlayerState CurrentPlayer => Players.Count == 0 || CurrentPlayerIndex < 0 ? null : Players[CurrentPlayerIndex];
        public HexStore<Vector3, ITile> GameTiles { get; set; }
        public IRuleStateManager RuleStateManager { get; set; }
        public Rival Rival { get; set; }
        public ICity City { get; set; }

        public int CurrentPhase
        {
            get;
            set;
        }

        public int CurrentTurn
        {
            get;
            set;
        }

        public int MaxTurns
        {
            get;
            set;
        }

        public int CurrentPlayerIndex
        {
            get;
            set;
        }

        public int Iteration
        {
            get;
            set;
        }

        public int NumberOfPlayers
        {
            get;
            set;
        }

        /// <summary>
        /// A null history is replaced by a new History built from prefix and the logging flag;
        /// Bank, RuleStateManager, Rival and City stay unset until Init.
        /// </summary>
        public GameState(string prefix, bool logHistoryToFile, IHistory history)
        {
            GameTiles = new HexStore<Vector3, ITile>();
            History = history ?? new History(prefix, logHistoryToFile);
            PublicWorks = new Dictionary<PublicWorkType, PublicWork>();
            RoadNetworks = new List<HashSet<Vector3>>();
            RoadConnections = new Dictionary<Vector3, HashSet<Vector3>>();
            RiverNetwork = new HashSet<Vector3>();
            ID = Guid.NewGuid();
        }

        public void Init(Bank bank, IRuleStateManager ruleState, Rival rival, ICity city)
        {
            Bank = bank;
            RuleStateManager = ruleState;
            Rival = rival;
            City = city;
        }

        public IGameState Copy(IRules rules)
        {
            var state = new GameState("", false, null);
            // A null Bank leaves the copy's Bank null; otherwise the bank copy is handed the new
            // state.
            state.Bank = Bank?.Copy(state);
            state.History = History.Copy(false);
            state.PublicWorks = new Dictionary<PublicWorkType, PublicWork>();
            foreach (var work in PublicWorks)
            {
                state.PublicWorks.Add(work.Key, work.Value.Copy());
            }
            state.Players = new List<PlayerState>(4);
            state.GameTiles = new HexStore<Vector3, ITile>(23);
            foreach (var tile in GameTiles.All())
            {
                // Tiles are filled in before the players, because each player copy is built
                // against state.GameTiles.
                state.GameTiles.Add(tile.coordinate, null, x => tile.Copy());
            }
            foreach (var player in Players)
            {
                state.Players.Add(player.Copy(state.GameTiles));
            }
            // Throws NullReferenceException if Init never set RuleStateManager; City on the next
            // lines behaves the same way.
            state.RuleStateManager = RuleStateManager.Copy(state);
            state.Rival = Rival;
            state.City = City.Copy();
            state.CurrentPhase = CurrentPhase;
            state.CurrentTurn = CurrentTurn;
            state.MaxTurns = MaxTurns;
            state.CurrentPlayerIndex = CurrentPlayerIndex;
            state.Iteration = Iteration;
            state.NumberOfPlayers = NumberOfPlayers;
            state.RoadNetworks = new List<HashSet<Vector3>>();
            foreach (var network in RoadNetworks)
            {
                var newNetwork = new HashSet<Vector3>();
                foreach (var coord in network)
                {
                    newNetwork.Add(coord);
                }
                state.RoadNetworks.Add(newNetwork);
            }
            foreach (var connection in RoadConnections)
            {
                // RoadConnections has no setter, so the copy fills the dictionary created by its
                // constructor.
                state.RoadConnections.Add(connection.Key, new HashSet<Vector3>(connection.Value));
            }
            state.RiverNetwork = new HashSet<Vector3>();
            foreach (var coord in RiverNetwork)
            {
                state.RiverNetwork.Add(coord);
            }

            return state;
        }
        public List<HashSet<Vector3>> RoadNetworks { get; private set; }
        public Dictionary<Vector3, HashSet<Vector3>> RoadConnections { get; }

        public HashSet<Vector3> RiverNetwork { get; private set; }

        public void AddToRiverNetwork(Vector3 t1)
        {
            if (!RiverNetwork.Contains(t1)) RiverNetwork.Add(t1);
        }

        public void RemoveFromRiverNetwork(Vector3 t1)
        {
            if (RiverNetwork.Contains(t1)) RiverNetwork.Remove(t1);
        }

        private List<Vector3> _aqueductPositions = new List<Vector3>();
        /// <summary>
        /// Any negative index, including the default -1, selects the latest position; a
        /// non-negative index selects that entry, and an empty list or an index past the end gives
        /// null. Example: with [a, b, c], -1 gives c, 1 gives b and 3 gives null.
        /// </summary>
        public Vector3? LastAqueductPosition(int index = -1) => _aqueductPositions.Count == 0 || index >= _aqueductPositions.Count ? (Vector3?)null : _aqueductPositions[index < 0 ? _aqueductPositions.Count - 1 : index];

        public bool HasAqueduct(Vector3 tile) => _aqueductPositions.Any((x) => x == tile);

        /// <summary>
        /// Duplicates are appended; HasAqueduct scans the whole list.
        /// </summary>
        public void AddToAqueductNetwork(Vector3 t1) => _aqueductPositions.Add(t1);

        /// <summary>
        /// Records the link in both directions, then updates the network sets so tiles joined by
        /// any chain of links share one set.
        /// </summary>
        public void AddToRoadNetwork(Vector3 t1, Vector3 t2)
        {
            if (!RoadConnections.ContainsKey(t1)) RoadConnections.Add(t1, new HashSet<Vector3>());
            if (!RoadConnections[t1].Contains(t2)) RoadConnections[t1].Add(t2);
            if (!RoadConnections.ContainsKey(t2)) RoadConnections.Add(t2, new HashSet<Vector3>());
            if (!RoadConnections[t2].Contains(t1)) RoadConnections[t2].Add(t1);
            // Each ends as the index of the last network holding that tile, or -1.
            var n1 = -1;
            var n2 = -1;
            for (var i = 0; i < RoadNetworks.Count; i++)
            {
                if (RoadNetworks[i].Contains(t1)) n1 = i;
                if (RoadNetworks[i].Contains(t2)) n2 = i;
            }
            // When both tiles are known but sit in different networks, n2's tiles move into n1 and
            // n2 is dropped, which keeps networks disjoint. Example: [{A,B},{C,D}] plus link B–C
            // gives [{A,B,C,D}].
            if (n1 != -1 && n2 !=-1)
            {
                if (n1 != n2)
                {
                    foreach(var v in RoadNetworks[n2])
                        RoadNetworks[n1].Add(v);
                    RoadNetworks.RemoveAt(n2);
                }
                    
            }
            else if (n1 != -1)
            {
                // Only t1 is known, so t2 joins t1's network.
                RoadNetworks[n1].Add(t2);
            }
            else if (n2 != -1)
            {
                RoadNetworks[n2].Add(t1);
            }
            else
            {
                // Neither tile is known, so the link starts a new two-tile network.
                RoadNetworks.Add(new HashSet<Vector3> { t1, t2});
            }
        }

        /// <summary>
        /// Depth-first walk over hex neighbours that are directly road-linked to start, recording
        /// every river tile it stands on in visitedDocks; it stops at the first linked neighbour
        /// equal to target.
        /// </summary>
        private bool Step(CubeCoordinate start, Vector3 target, ref HashSet<Vector3> visited,
            ref HashSet<Vector3> visitedDocks, HashSet<Vector3> excludedTiles)
        {
            if (RiverNetwork.Contains(start.Position) && !visitedDocks.Contains(start.Position)) visitedDocks.Add(start.Position);
            var hgrid = new HexGridStandard.HexGrid<CubeCoordinate>();
            var neighs = hgrid.Ring(1, start);
            foreach (var cc in neighs)
            {
                if (visited.Contains(cc.Position)) continue;
                // The lookup on start's set relies on start coming from a network tile or a
                // followed link, both of which AddToRoadNetwork records in RoadConnections.
                if (!RoadConnections.ContainsKey(cc.Position) || !RoadConnections[start.Position].Contains(cc.Position)) continue;
                // The target is accepted before the exclusion check, but AreRoadConnected has
                // already rejected an excluded target.
                if (cc.Position == target) return true;
                visited.Add(cc.Position);
                // Excluded tiles are marked visited but never walked through, so no path can cross
                // them.
                if (excludedTiles.Contains(cc.Position)) continue;
                if (Step(cc, target, ref visited, ref visitedDocks, excludedTiles)) return true;
            }
            return false;
        }

        /// <summary>
        /// Walks only when t1 lies in some road network; otherwise it returns false with no river
        /// tiles. The returned set lists the river tiles reached from t1, t1 itself included.
        /// </summary>
        private (bool, HashSet<Vector3>) AreRoadConnected(Vector3 t1, Vector3 t2, HashSet<Vector3> excludedTiles)
        {
            bool result = false;
            var visitedDocks = new HashSet<Vector3>();
            if (excludedTiles.Contains(t2) || excludedTiles.Contains(t1)) return (false, visitedDocks);
            foreach (var network in RoadNetworks)
            {
                if (network.Contains(t1))
                {
                    var start = new CubeCoordinate(t1);
                    var visited = new HashSet<Vector3> {t1};
                    result = Step(start, t2, ref visited, ref visitedDocks, excludedTiles);
                    return (result, visitedDocks);
                }
            }
            return (result, visitedDocks);
        }

        /// <summary>
        /// Example: t1 and t2 are on separate road networks that each touch a river. The first walk
        /// fails but records a river tile, and the reverse walk records one too, so the tiles count
        /// as connected.
        /// </summary>
        public bool AreConnected(Vector3 t1, Vector3 t2, HashSet<Vector3> excludedTiles)
        {
            var (c1, visited) = AreRoadConnected(t1, t2, excludedTiles);
            if (c1) return true;
            else if (visited.Count > 0)
            {
                var (_, visitedBack) = AreRoadConnected(t2, t1, excludedTiles);
                // Only the size of the reverse walk's river set is used; its road result is
                // ignored.
                if (visitedBack.Count > 0) return true;
            }
            return false;
        }
    }
}
