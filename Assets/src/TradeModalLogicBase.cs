/*
 * Closes the trade modal and the phase 3 sub-actions, shows the phase 3 buttons only offline or on
 * this player's turn, and returns the manager to idle.
 */
using UnityEngine;

public abstract class TradeModalLogicBase : MonoBehaviour
{
    protected GameManager Manager;

    public void CancelPhase3Action()
    {
        Manager.UiMap.Phase3SubActions.SetActive(false);
        Manager.UiMap.Phase3Buttons.SetActive(!GameManager.Info.NetworkController.IsNetworked || GameManager.IsItMyTurn());
        Manager.UiMap.TradeModal.SetActive(false);
        GameManager.Info.Manager.CurrentAction = GameManager.Info.Manager.IdleAction;
    }
}
