/*
 * Describes one argument of a Move: a resource and an output, an amount with min and max bounds or
 * a list of valid values, a target tile, a crane count and prerequisite moves.
 */
using System.Collections.Generic;
using HexGridStandard;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations.AI
{
    public class Parameter
    {
        public List<Move> RequiredMoves { get; set; }
        public ResourceType Resource { get; set; }
        public ResourceType Output { get; set; }
        public int Amount { get; set; }
        public int MaxAmount { get; set; }
        public int MinAmount { get; set; }
        public List<int> ValidAmounts { get; set; }
        public Vector3 TargetTile { get; set; }
        public int Cranes { get; set; }
    }
}
