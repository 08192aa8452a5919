namespace TransportTypes
{

    /// <summary>
    /// From Unity, can be serialised.
    /// </summary>
    public struct CoordinateStruct
    {
        public float x;
        public float y;
        /// <summary>
        /// Used as a HashSet element and as a dictionary key in game state, so equality is by value
        /// of the three floats.
        /// </summary>
        public float z;
    }
}
