/*
 * Ranks tile-purchase moves for sorting. A move that is null or has no target tile sorts below any
 * move that has one. Otherwise the two target tiles are looked up in the game state and ranked by
 * a fixed point value for their resource type. When the resource values tie, the cheaper move
 * ranks higher.
 */
using System.Collections.Generic;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations.AI;
using TransportTypes.GameTypes;
using static TransportTypes.GameTypes.ResourceType;

namespace DalnoLix.AI
{
    public class BasicTilePurchaseComparer : BaseComparer, IComparer<Move>
    {
        private readonly IGameState _state;
        public BasicTilePurchaseComparer(IGameState state)
        {
            _state = state;
        }

        public int Compare(Move moveA, Move moveB)
        {
            var x = moveA?.TargetTile;
            var y = moveB?.TargetTile;

            // Two moves without targets compare equal; a move without a target loses to one with a
            // target.
            if (moveA == null || !x.HasValue) return moveB == null || !y.HasValue ? 0 : -1;
            if (moveB == null || !y.HasValue) return 1;

            var compareByResources = CompareByResources(_state.GameTiles[x.Value], _state.GameTiles[y.Value]);
            if (compareByResources != 0)
                return compareByResources; 

            // Cost is the first parameter's Amount, with a null parameter counted as 0. The
            // comparison is inverted, so amounts 3 against 5 return 1 and the cheaper move wins.
            return CompareByCost(moveA.Parameters[0]?.Amount ?? 0, moveB.Parameters[0]?.Amount ?? 0);
        }

        private int CompareByResources(ITile x, ITile y)
        {
            var xValue = AssignPointValue(x.ResourceType);
            var yValue = AssignPointValue(y.ResourceType);

            return CompareInts(xValue, yValue);
        }

        private int CompareByCost(int x, int y)
        {
            return CompareInts(x, y, true);
        }

        /// <summary>
        /// Iron scores highest at 5, down to Wood at 2, and None scores 0. Any unlisted resource
        /// scores 1, which places it above None but below Wood.
        /// </summary>
        private int AssignPointValue(ResourceType type)
        {
            switch (type)
            {
                case Iron:
                    return 5;
                case Wheat:
                    return 4;
                case Cotton:
                    return 3;
                case Wood:
                    return 2;
                case None:
                    return 0;
                default:
                    return 1;
            }
        }
    }
}
