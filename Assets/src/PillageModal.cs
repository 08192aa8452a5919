/*
 * Derives pillage counts for a tile from its garrison; the MonoBehaviour's Start and Update are
 * empty.
 */
using TransportTypes;
using UnityEngine;
using UnityEngine.UI;
using RulesLibrary.Contracts;
using RulesLibrary;
using UnityEngine.SceneManagement;

public class PillageTileInfo
{
    public int InvolvedCount;
    public int Casualties;
    public int TotalCount;

    /// <summary>
    /// A null tile yields all-zero counts and leaves attackCounter unchanged; otherwise both counts
    /// equal the garrison, e.g. garrison 5 raises a counter of 3 to 8.
    /// </summary>
    public static PillageTileInfo StartAtMax(ITile tile, ref int attackCounter)
    {
        var result = new PillageTileInfo();
        if(tile != null)
        {
            result.TotalCount = tile.GetDefensiveness().Garrison;
            result.InvolvedCount = result.TotalCount;
            attackCounter += result.InvolvedCount;
        }
        return result;
    }
}

public class PillageModalLogic : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
