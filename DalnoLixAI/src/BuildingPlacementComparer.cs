/*
 * Orders candidate placements (Parameter values) for one building move, with greater meaning
 * preferred. Compare first ranks by the RequiredMoves lists. Only when neither candidate has a
 * list does it switch on the move's building type. It then hands off to a helper that reads tile
 * ownership and defensiveness from the shared game state, or resource pressure from Desires. The
 * player, move, state and desires are fixed at construction, so each instance judges placements
 * for a single move.
 */
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using RulesLibrary.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using TransportTypes.GameTypes;
using RulesLibrary.Extensions;

namespace DalnoLix.AI
{
    public class BuildingPlacementComparer : BaseComparer, IComparer<Parameter>
    {
        private Move _move;
        private IGameState _state;
        private Desires _desires;
        private PlayerState _me;

        public BuildingPlacementComparer(PlayerState me, Move move, IGameState state, Desires desires)
        {
            _me = me;
            _desires = desires;
            _state = state;
            _move = move;
        }

        public int Compare(Parameter x, Parameter y)
        {

            // A candidate without a RequiredMoves list outranks one that has a list.
            if (x.RequiredMoves == null && y.RequiredMoves != null)
                return 1;

            if (y.RequiredMoves == null && x.RequiredMoves != null)
                return -1;

            // Reached only when both lists are set or both are null. With both set, the longer
            // list ranks lower and equal counts tie, and the building-specific scoring below is
            // skipped.
            if (x.RequiredMoves != null && x.RequiredMoves != null)
            {
                if (x.RequiredMoves.Count > y.RequiredMoves.Count) return -1;
                else
                    if (x.RequiredMoves.Count == y.RequiredMoves.Count) return 0;
                else return 1;
            }

            switch (_move.Building)
            {
                case BuildingType.Theatre:
                case BuildingType.Amphitheatre:
                case BuildingType.Stadium:
                    int score = 0;
                    // Gives 1, 0 or -1: each candidate next to a Coliseum moves the score one step
                    // its way, so two such candidates tie at 0.
                    if (_state.GameTiles[x.TargetTile].Neighbours(_state.GameTiles, 1).Any(p => p.PublicWorkType == PublicWorkType.Coliseum)) score++;
                    if (_state.GameTiles[y.TargetTile].Neighbours(_state.GameTiles, 1).Any(p => p.PublicWorkType == PublicWorkType.Coliseum)) score--;
                    return score;

                case BuildingType.Mine:
                case BuildingType.Quarry:
                case BuildingType.WoodenFort:
                case BuildingType.Wonder:
                    return CompareResources(x, y);

                case BuildingType.GarrisonBase:
                case BuildingType.GarrisonGreat:
                    return GetAttackScore(x, y);
                case BuildingType.GarrisonFort:
                case BuildingType.TowerBase:
                case BuildingType.TowerGreat:
                    return GetDefenseScore(x, y);
                case BuildingType.Farm:
                case BuildingType.Village:
                case BuildingType.Harbour:
                case BuildingType.TradingPort:
                    // These types, and any type not listed, fall through to a tie.
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Scores each tile as its own Garrison minus the summed defensiveness Score of neighbours
        /// owned by other players; unowned neighbours add nothing. Example: garrison 3 beside
        /// foreign tiles scoring 2 and 1 gives 0, which loses to a tile scoring 1.
        /// </summary>
        private int GetAttackScore(Parameter a, Parameter b)
        {
            var tileA = _state.GameTiles[a.TargetTile];
            var tileB = _state.GameTiles[b.TargetTile];

            int scoreA = tileA.GetDefensiveness().Garrison - tileA.Neighbours(_state.GameTiles, 1).Sum(p => p.Owner.HasValue && p.Owner.Value != _me.ID ? p.GetDefensiveness().Score : 0);
            int scoreB = tileB.GetDefensiveness().Garrison - tileB.Neighbours(_state.GameTiles, 1).Sum(p => p.Owner.HasValue && p.Owner.Value != _me.ID ? p.GetDefensiveness().Score : 0);

            if (scoreA > scoreB) return 1;
            else if (scoreA < scoreB) return -1;
            else return 0;
        }
        /// <summary>
        /// Scores each tile as the summed Garrison of foreign-owned neighbours minus the tile's own
        /// defensiveness Score, so a weakly defended spot facing large garrisons ranks highest.
        /// Example: foreign garrisons 3 and 1 with an own Score of 1 give 3.
        /// </summary>
        private int GetDefenseScore(Parameter a, Parameter b)
        {
            var tileA = _state.GameTiles[a.TargetTile];
            var tileB = _state.GameTiles[b.TargetTile];

            int scoreA = tileA.Neighbours(_state.GameTiles, 1).Sum(p => p.Owner.HasValue &&p.Owner.Value != _me.ID  ? p.GetDefensiveness().Garrison : 0) - tileA.GetDefensiveness().Score;
            int scoreB = tileB.Neighbours(_state.GameTiles, 1).Sum(p => p.Owner.HasValue && p.Owner.Value != _me.ID ? p.GetDefensiveness().Garrison : 0) - tileB.GetDefensiveness().Score;

            if (scoreA > scoreB) return 1;
            else if (scoreA < scoreB) return -1;
            else return 0;
        }

        /// <summary>
        /// Prefers the candidate whose Resource has the higher desired amount in Desires; a
        /// resource with no entry counts as 0.
        /// </summary>
        private int CompareResources(Parameter a, Parameter b)
        {
            if (_desires.Pressure(a.Resource) > _desires.Pressure(b.Resource))
                return 1;
            else if (_desires.Pressure(a.Resource) < _desires.Pressure(b.Resource))
                return -1;
            else
                return 0;
        }

    }
}
