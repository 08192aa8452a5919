namespace TransportTypes
{
    /// <summary>
    /// Colour from Unity that can be serialised.
    /// </summary>
    public struct ColourStruct
    {
        public float r;
        public float g;
        public float b;
        /// <summary>
        /// Components are floats, and PlayerDetails builds white as 1 in every channel.
        /// </summary>
        public float a;
    }
}
