/*
 * Menu handlers that open the save/load modal and prepare it through the panel's SaveLoadManager.
 * They also open the options modal and ask for confirmation before quitting.
 */
using Assets.CommonComponents;
using Assets.SetupScene;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingsMenu : NavigatesToMainMenu
{
    public void Save()
    {
        GameManager.UiMap.SaveLoadMap.Modal.SetActive(true);
        GameManager.UiMap.SaveLoadMap.Panel.GetComponent<SaveLoadManager>().InitializeSave();
    }

    public void Load()
    {
        GameManager.UiMap.SaveLoadMap.Modal.SetActive(true);
        GameManager.UiMap.SaveLoadMap.Panel.GetComponent<SaveLoadManager>().InitializeLoad();
    }

    public void Exit()
    {
        GameManager.UiMap.AreYouSure.Modal.SetActive(true);
        var yesButton = GameManager.UiMap.AreYouSure.Yes.GetComponent<Button>();
        // Removing earlier listeners keeps repeated Exit calls from stacking more than one quit
        // handler.
        yesButton.onClick.RemoveAllListeners();
        yesButton.onClick.AddListener(() =>
        {
            Application.Quit();
        });
    }
    public void Options()
    {
        GameManager.UiMap.Options.Modal.SetActive(true);
    }


}
