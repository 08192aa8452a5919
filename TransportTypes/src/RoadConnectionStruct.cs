/*
 * Links a source coordinate to the coordinates its road connects to.
 */
using System.Collections.Generic;
using TransportTypes.GameTypes;

namespace TransportTypes
{
    public struct RoadConnectionStruct
    {
        public CoordinateStruct Source;
        public List<CoordinateStruct> Connections;
    }
}
