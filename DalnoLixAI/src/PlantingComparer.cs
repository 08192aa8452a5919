/*
 * Ranks planting moves, with greater meaning preferred. A null move ranks lowest, and a move
 * targeting a tile this player owns beats one that does not. Remaining ties go to the resource
 * with the higher pressure in Desires.
 */
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.AI;
using System.Collections.Generic;

namespace DalnoLix.AI
{
    public class PlantingComparer : BaseComparer, IComparer<Move>
    {
        private PlayerState _me;
        private Desires _desires;
        private IGameState _state;

        public PlantingComparer(IGameState state, PlayerState me, Desires desires)
        {
            _state = state;
            _desires = desires;
            _me = me;
        }


        /// <summary>
        /// Both moves must have TargetTile set, since reading Value of an empty nullable throws. It
        /// returns 1, 0 or -1; when both tiles are owned, or neither is, it returns 0 and resources
        /// decide.
        /// </summary>
        private int CompareOwners(Move a, Move b)
        {
            var tileA = _state.GameTiles[a.TargetTile.Value];
            var tileB = _state.GameTiles[b.TargetTile.Value];

            int result = 0;

            if (tileA.Owner.HasValue && tileA.Owner.Value == _me.ID)
                result++;

            if (tileB.Owner.HasValue && tileB.Owner.Value == _me.ID)
                result--;

            return result;
        }
        private int CompareResources(Move a, Move b)
        {
            if (_desires.Pressure(a.Resource) > _desires.Pressure(b.Resource))
                return 1;
            else if (_desires.Pressure(a.Resource) < _desires.Pressure(b.Resource))
                return -1;
            else
                return 0;
        }

        public int Compare(Move moveA, Move moveB)
        {
            if (moveA == null)
            {
                if (moveB == null)
                    return 0;
                else
                    return -1;
            }
            if (moveB == null)
                return 1;

            int ownerCompare = CompareOwners(moveA, moveB);

            if (ownerCompare != 0)
                return ownerCompare;
            else
                return CompareResources(moveA, moveB);
        }
    }
}
