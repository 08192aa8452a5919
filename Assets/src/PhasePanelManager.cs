/*
 * Enables the phase panel's child buttons only when it is not the AI's turn. It touches them only
 * when that state changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhasePanelManager: MonoBehaviour
{
    Button[] ChildButtons;

    private void Init()
    {
        if (ChildButtons == null)
        {
            ChildButtons = this.gameObject.GetComponentsInChildren<Button>();
        }
    }

    /// <summary>
    /// The interactable value last applied. Null forces the first Update to set every button.
    /// </summary>
    private bool? lastSet = null;

    private void Start()
    {
        Init();
    }

    private void Update()
    {
        Init();
        if(ChildButtons != null)
        {
            // The loop runs only when the turn state differs from what was last applied. Moving
            // from the AI turn to the player's turn sets every button interactable once.
            if(!lastSet.HasValue ||lastSet.Value != !GameManager.Info.Manager.AiTurn)
            {
                for (int i = 0; i < ChildButtons.Length; i++)
                {
                    ChildButtons[i].interactable = !GameManager.Info.Manager.AiTurn;
                }
                lastSet = !GameManager.Info.Manager.AiTurn;
            }
        }


    }
}
