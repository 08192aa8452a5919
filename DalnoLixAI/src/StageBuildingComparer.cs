/*
 * Ranks public-work moves, with greater meaning preferred. After null handling, a move for the
 * Desires target public work beats all others. Otherwise GetFactor scores foundation moves from
 * their best candidate location and other moves from the state of the existing work. Both kinds of
 * score are compared on one numeric scale.
 */
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using RulesLibrary.Rules;
using System.Collections.Generic;
using System.Linq;
using TransportTypes.GameTypes;
using RulesLibrary.Extensions;

namespace DalnoLix.AI
{
    public class StageBuildingComparer : BaseComparer, IComparer<Move>
    {
        private Desires _desires;
        private IGameState _state;
        private PlayerState _player;

        public StageBuildingComparer(Desires desires, IGameState state, PlayerState player)
        {
            _desires = desires;
            _state = state;
            _player = player;
        }
        public int Compare(Move x, Move y)
        {
            if (x == null && y == null) return 0;
            else if (y == null) return 1;
            else if (x == null) return -1;
            else
            {
                // A move for the target monument outranks everything else. When both moves match
                // the target, they rank equal.
                if (_desires.TargetPublicWork != PublicWorkType.None)
                {
                    if (x.PublicWorkType == _desires.TargetPublicWork) return y.PublicWorkType == _desires.TargetPublicWork ? 0 : 1;
                    if (y.PublicWorkType == _desires.TargetPublicWork) return -1;
                }

                int scoreA = GetFactor(x);
                int scoreB = GetFactor(y);
                if (scoreA > scoreB) return 1;
                else if (scoreB > scoreA) return -1;
                else return 0;

            }
        }

        private int GetFactorStage(Move m)
        {
            // Uses the first tile carrying this work type; if no such tile exists, the stage move
            // scores 0.
            var publicWorkTile = _state.GameTiles.All().FirstOrDefault(x => x.PublicWorkType == m.PublicWorkType);
            int score = 0;

            if (publicWorkTile != null)
            {
                // Ownership gives 20, or 15 when only a bordering tile is owned.
                if (publicWorkTile.Owner == _player.ID) score += 20;
                else if (publicWorkTile.Neighbours(_state.GameTiles, 1).Any(x => x.Owner == _player.ID)) score += 15;

                PublicWork pw = _state.PublicWorks[m.PublicWorkType];
                // Fewer stages left scores higher. Example: an owned Forum with 5 stages left
                // scores 20 + 10 + 14 = 44.
                score += (15 - pw.MainPhase.StagesLeft);

                switch (m.PublicWorkType)
                {
                    case PublicWorkType.Coliseum:
                        score += 15;
                        break;
                    case PublicWorkType.Forum:
                        score += 14;
                        break;
                    case PublicWorkType.GiantStatue:
                        score += 4;
                        break;
                    case PublicWorkType.HangingGardens:
                        score += publicWorkTile.Neighbours(_state.GameTiles, 1).Count(x => x.Owner == _player.ID && x.TileType == TileType.Plain) * 4;
                        break;
                }

            }
            return score;

        }

        private int GetFactorFoundation(Move m)
        {
            FoundationLocationComparer comparer = new FoundationLocationComparer(_player, m, _state, _desires);
            int score = 0;
            // Sorting replaces the move's own Parameters list, so after any comparison the best
            // location sits first for callers too; every comparison repeats the sort.
            m.Parameters = m.Parameters.OrderByDescending(x => x, comparer).ToList();
            switch (m.PublicWorkType)
            {
                case PublicWorkType.Coliseum:
                    score += 5;
                    break;
                case PublicWorkType.Forum:
                    score += 4;
                    break;
                case PublicWorkType.GiantStatue:
                    score += 3;
                    break;
                case PublicWorkType.HangingGardens:
                    score += 2;
                    break;
            }
            // Parameters must hold at least one entry or indexing throws. Example: a Coliseum
            // foundation whose best location borders a stadium scores 5 + 6 = 11.
            return score + comparer.GetFactor(m.Parameters[0]);
        }

        public int GetFactor(Move m)
        {
            // Any move type other than BuildFoundation is scored as a stage.
            return m.Type == MoveType.BuildFoundation ? GetFactorFoundation(m) : GetFactorStage(m);
        }
    }
}
