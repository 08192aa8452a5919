using Newtonsoft.Json;

/// <summary>
/// The defensive values of a single tile.
/// </summary>
public class Defensiveness
{
    /// <summary>
    /// Score sums Garrison, Building and Adjacency only, so UsedGarrison and hills never count
    /// toward it.
    /// </summary>
    public int Garrison;
    public int Building;
    public int Adjacency;
    public int UsedGarrison;

    /// <summary>
    /// Private but marked JsonProperty so it still round-trips through Newtonsoft.Json.
    /// </summary>
    [JsonProperty]
    private int hills = 0;

    /// <summary>
    /// The total defence of the tile.
    /// </summary>
    public int Score => Adjacency + Building + Garrison;

    /// <summary>
    /// Adjusts the garrison by the supplied amount.
    /// </summary>
    /// <param name="amount">The amount to adjust by.</param>
    /// <returns>The new garrison.</returns>
    public int AdjustGarrison(int amount)
    {
        // No clamping, so a negative amount can push the garrison below zero.
        Garrison += amount;
        return Garrison;
    }

    /// <summary>
    /// Copies the current state and returns it.
    /// </summary>
    /// <returns></returns>
    public Defensiveness Copy()
    {
        // Every field, including the private hills, must be listed here or the copy silently loses
        // it.
        var copy = new Defensiveness
        {
            UsedGarrison = UsedGarrison,
            Garrison = Garrison,
            Building = Building,
            Adjacency = Adjacency,
            hills = hills
        };
        return copy;
    }
}
