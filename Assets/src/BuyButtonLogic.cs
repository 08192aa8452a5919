/*
 * Wires the buy button so a click either buys the current tile for the current player or passes
 * the phase, depending on CurrentAction.
 */
using RulesLibrary.Contracts;
using UnityEngine;
using UnityEngine.EventSystems;

public class BuyButtonLogic : MonoBehaviour, IPointerUpHandler
{
    public BuyAction CurrentAction;

    public GameManager Manager;

    public void ClickBuyTile()
    {
        if (CurrentAction == BuyAction.Buy)
        {
            GameManager.Info.Manager.Actions.BuyTile(GameManager.CurrentTile, GameManager.Info.Manager.GameState.CurrentPlayer, null);
        }
        else
        {
            Manager.PassPhase();
        }
    }

    // Use this for initialization
    void Start()
    {
        Manager = FindObjectOfType<GameManager>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Clearing the event system's selection on release keeps the button from staying selected
        // after a click.
        EventSystem.current.SetSelectedGameObject(null);
    }
}
