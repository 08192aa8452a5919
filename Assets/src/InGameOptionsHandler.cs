using RulesLibrary.Contracts;
using TMPro;
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.UI;

public class InGameOptionsHandler : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    /// <summary>
    /// Passing true enables each tile's label and false disables it.
    /// </summary>
    public void HideTileNames(bool value)
    {
        foreach (ITile tile in GameManager.Info.Manager.GameState.GameTiles.All() )
        {
            // Tiles that are not Tile components have no game object to change, so they are
            // skipped.
            Tile t = tile as Tile;
            if (t != null)
                t.gameObject.FindDescendant("TileLabel").GetComponent<TextMeshProUGUI>().enabled = value;
        }
    }
}
