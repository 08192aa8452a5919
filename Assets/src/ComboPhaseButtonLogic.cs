/*
 * Handles combo-phase button presses: Fight or Construct hides the main combo panel, shows the
 * sub-action panel and activates that action.
 */
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using UnityEngine;

public class ComboPhaseButtonLogic : MonoBehaviour {
    /// <summary>
    /// Static, so every instance shares it; it is filled in Start, so the button handlers fail if
    /// called before Start runs.
    /// </summary>
    private static GameManager Manager;

    private void Start() {
        Manager = FindObjectOfType<GameManager>();
    }

    private void Update() {
    }

    public void FightSubActionStart() {
        ToggleSubmenus(ActionName.Fight);
    }

    public void ConstructSubActionStart() {
        ToggleSubmenus(ActionName.Construct);
    }

    private void ToggleSubmenus(ActionName action) {
        Manager.UiMap.ComboPhase.SetActive(false);
        Manager.UiMap.ComboPhaseSubActions.SetActive(true);

        ActionManager.Activate(action);
    }
}
