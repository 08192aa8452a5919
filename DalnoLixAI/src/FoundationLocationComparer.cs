/*
 * Ranks candidate locations for laying a public work's foundation, with greater meaning preferred.
 * Compare applies the same RequiredMoves ordering as the building comparer. It then falls back to
 * GetFactor, which scores a target tile by the move's PublicWorkType from neighbouring buildings,
 * ownership or foreign garrisons. GetFactor is public, so StageBuildingComparer can reuse the
 * score of the best location.
 */
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using RulesLibrary.Extensions;
using System.Collections.Generic;
using System.Linq;
using TransportTypes.GameTypes;
using HexGridStandard;

namespace DalnoLix.AI
{
    public class FoundationLocationComparer : BaseComparer, IComparer<Parameter>
    {
        private Move _move;
        private IGameState _state;
        private Desires _desires;
        private PlayerState _me;

        public FoundationLocationComparer(PlayerState me, Move move, IGameState state, Desires desires)
        {
            _me = me;
            _desires = desires;
            _state = state;
            _move = move;
        }


        public int Compare(Parameter x, Parameter y)
        {
            
            if (x.RequiredMoves == null && y.RequiredMoves != null)
                return 1;

            if (y.RequiredMoves == null && x.RequiredMoves != null)
                return -1;

            // With both lists set, the longer list ranks lower and the tile score is never
            // consulted.
            if (x.RequiredMoves != null && y.RequiredMoves != null)
            {
                if (x.RequiredMoves.Count > y.RequiredMoves.Count) return -1;
                else
                    if (x.RequiredMoves.Count == y.RequiredMoves.Count) return 0;
                    else return 1;
            }

            int scoreA = GetFactor(x);
            int scoreB = GetFactor(y);
            if (scoreA > scoreB) return 1;
            else if (scoreB > scoreA) return -1;
            else return 0;
        }
        public int GetFactor(Parameter x)
        {
            int score = 0;

            switch (_move.PublicWorkType)
            {
                case PublicWorkType.Coliseum:
                    // Weights neighbouring entertainment buildings: a stadium and a theatre beside
                    // the tile give 6 + 2 = 8.
                    score += _state.GameTiles[x.TargetTile].Neighbours(_state.GameTiles, 1).Sum(t => t.BuildingType == BuildingType.Stadium ? 6 : t.BuildingType == BuildingType.Amphitheatre ? 4 : t.BuildingType == BuildingType.Theatre? 2 : 0);
                    break;

                case PublicWorkType.Forum:
                    // An owned tile scores twice the number of players, for example 8 with four
                    // players; any other tile scores 2.
                    score += (_state.GameTiles[x.TargetTile].Owner == _me.ID ? _state.Players.Count * 2 : 2);
                    break;

                case PublicWorkType.GiantStatue:
                    var countedTiles = new HashSet<Vector3>();
                    int extraGuards = 0;
                    // Counts garrisons on tiles not owned by this player, unowned ones included,
                    // that border any owned tile. The coordinate set stops a tile that borders
                    // several owned tiles from being counted more than once.
                    foreach (var tile in _me.OwnedTiles)
                    {
                        var foreignOccupied = tile.Neighbours(_state.GameTiles, 1).Where(t => t.Owner != _me.ID && t.GetDefensiveness().Garrison > 0);
                        foreach (var foreign in foreignOccupied)
                        {
                            if (countedTiles.Contains(foreign.coordinate))
                                continue;

                            extraGuards += foreign.GetDefensiveness().Garrison;
                            countedTiles.Add(foreign.coordinate);
                        }
                    }
                    // extraGuards does not depend on the candidate, so between two candidates only
                    // the ownership term of plus or minus 8 decides. The total still matters when
                    // StageBuildingComparer uses the score directly.
                    score += (_state.GameTiles[x.TargetTile].Owner == _me.ID ? 8 : -8) + extraGuards;
                    break;

                case PublicWorkType.HangingGardens:
                    // Four points per neighbouring owned Plain tile; public work types not listed
                    // score 0.
                    score += _state.GameTiles[x.TargetTile].Neighbours(_state.GameTiles, 1).Count(t => t.Owner == _me.ID && t.TileType == TileType.Plain) * 4;

                    break;
            }
            return score;
        }
    }
}
