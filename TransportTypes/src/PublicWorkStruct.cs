using System;
using System.Collections.Generic;
using TransportTypes.GameTypes;

namespace TransportTypes
{

    /// <summary>
    /// Represents the life-cycle of a public work (not just a single stage)
    /// </summary>
    public struct PublicWorkStruct
    {
        public PublicWorkType PublicWorkType;
        public int StagesComplete;
        public int Stages;
        /// <summary>
        /// Keyed by player Guid.
        /// </summary>
        public Dictionary<Guid, int> StageTracker;
    }
}
