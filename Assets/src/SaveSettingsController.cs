/*
 * Opens the save-settings panel with the Save button enabled only outside wonder construction,
 * trade, pillage and raid actions. It shows the game seed, if one exists, and lets it be copied to
 * the clipboard.
 */
using RulesLibrary.Implementations;
using RulesLibrary.Implementations.Base;
using UnityEngine;
using UnityEngine.UI;

public class SaveSettingsController : MonoBehaviour
{
    private string seedValue = string.Empty;

    public void RunT()
    {
        var currentAction = GameManager.Info.Manager.CurrentAction.Parameters.Info.Name;
        FindObjectOfType<GameManager>().UiMap.GameSettings.Save.GetComponent<Button>().interactable = currentAction != ActionName.ConstructWonder && currentAction != ActionName.Trade && currentAction != ActionName.Pillage && currentAction != ActionName.RaidCity;

        // The seed is nullable. Without one the label is left as it was and seedValue stays empty.
        if (GameManager.Info.seed != null)
        {
            seedValue = GameManager.Info.seed.Value.ToString();
            FindObjectOfType<GameManager>().UiMap.GameSettings.SetSeed(string.Format("Seed: {0}", GameManager.Info.seed.Value));
        }
        
        gameObject.SetActive(true);
    }
    
    public void CopySeed()
    {
        // Copies an empty string when no seed was shown.
        GUIUtility.systemCopyBuffer = seedValue;
    }
}
