using UnityEngine;
using UnityEngine.EventSystems;

public class OnTileClick : MonoBehaviour
{
    void OnMouseEnter()
    {
        // Skip the hover when the pointer is over a UI element, so a tile under a panel gets no
        // hover action.
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            // Hover is only sent while some action is active; with no action there is nothing to
            // preview.
            if (GameManager.Info.Manager.CurrentAction.Active != RulesLibrary.Implementations.Base.ActionStateValue.Inactive)
            {
                // The collider may sit on a child object, so the Tile is looked up in the parents.
                Tile t = transform.GetComponentInParent<Tile>();
                ActionManager.MapAction(new ActionParameters
                {
                    Interaction = InteractionType.Hover,
                    Tile = t,
                    Player = GameManager.Info.Manager.GameState.CurrentPlayer,
                    GameState = GameManager.Info.Manager.GameState
                });
            }
        }
    }

    /// <summary>
    /// A click on the tile's collider selects the tile and raises the tile-selected event, which
    /// hands the click to the current action; as with hover, a tile under a panel takes no click.
    /// </summary>
    void OnMouseDown()
    {
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            GameManager.SelectTile(transform.GetComponentInParent<Tile>(), true);
        }
    }

    void OnMouseExit()
    {
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            var state = GameManager.Info.Manager.CurrentAction.Active;
        }
        // Unhover is sent whatever the UI or action state, so a hover started earlier is always
        // cleared.
        Tile t = transform.GetComponentInParent<Tile>();
        ActionManager.MapAction(new ActionParameters
        {
            Interaction = InteractionType.Unhover,
            Tile = t,
            Player = GameManager.Info.Manager.GameState.CurrentPlayer,
            GameState = GameManager.Info.Manager.GameState
        });
    }
}
