/*
 * Plain data holder for one move: target and origin tiles, building, resource, move type,
 * prerequisite moves and parameters.
 */
using HexGridStandard;
using System;
using System.Collections.Generic;
using TransportTypes.GameTypes;

namespace RulesLibrary.Implementations.AI
{
    public class Move
    {
        /// <summary>
        /// A new Guid is set on creation and cannot be changed later, so two moves with equal
        /// fields still have different Ids.
        /// </summary>
        public Guid Id { get; } = System.Guid.NewGuid();

        /// <summary>
        /// Nullable, so a move may have no target tile.
        /// </summary>
        public Vector3? TargetTile { get; set; }

        public List<Vector3> OriginTiles { get; set; }

        public BuildingType Building { get; set; }

        public ResourceType Resource { get; set; }

        public MoveType Type { get; set; }

        public PublicWorkType PublicWorkType { get; set; }

        public List<Move> RequiredMoves { get; set; }

        public List<Parameter> Parameters { get; set; }

        public Rival Rival { get; set; }

        public int Cranes { get; set; }

    }

}
