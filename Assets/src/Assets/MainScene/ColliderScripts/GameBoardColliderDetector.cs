using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.MainScene.ColliderScripts
{
    /// <summary>
    /// Sits on the game board: answers which tiles the player has selected, and closes panels that
    /// were opened over the board.
    /// </summary>
    public class GameBoardColliderDetector : MonoBehaviour
    {
        public static void CloseThis(GameObject panel)
        {
            panel.SetActive(false);
        }

        /// <summary>
        /// The tile objects whose selection border is showing.
        /// </summary>
        public List<GameObject> GetSelected()
        {
            return FindObjectsOfType<Tile>().Where(x => x.IsSelected).Select(x => x.gameObject).ToList();
        }
    }
}
