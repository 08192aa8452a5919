/*
 * Shows and hides the panel's own GameObject. Show activates the panel and then calls
 * PopulateWorks; Hide deactivates it and can first cancel the game's current action. CheckPrefab
 * and GetCancelButton find a Button child by name and throw MissingComponentException when none
 * matches.
 */
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.UI;

public class PublicWorkPanel : MonoBehaviour
{
    const string prefabName = "pw1Button";
    bool initialized = false;

    // Update is called once per frame
    void Update()
    {
    }

    public void Show()
    {
        gameObject.SetActive(true);
        PopulateWorks();
    }

    public void Hide(bool cancelAction)
    {
        // With true, GameManager's current action is cancelled before the panel goes inactive.
        if (cancelAction)
        {
            GameManager.Info.Manager.CurrentAction.Cancel();
        }

        gameObject.SetActive(false);
    }

    GameObject CheckPrefab()
    {
        // GetComponentsInChildren skips inactive children by default, so a hidden prefab button is
        // not found and this throws.
        var prefabButtons = GetComponentsInChildren<Button>();

        foreach (var button in prefabButtons)
        {
            if (button.name == prefabName)
            {
                return button.transform.gameObject;
            }
        }
        
        throw new MissingComponentException("Missing first public work prefab");
    }

    private void PopulateWorks()
    {
    }

    GameObject GetCancelButton()
    {
        var prefabButtons = GetComponentsInChildren<Button>();

        foreach (var button in prefabButtons)
        {
            if (button.transform.name == "CancelButton")
            {
                return button.transform.gameObject;
            }
        }

        throw new MissingComponentException("Missing cancel button prefab");
    }
}
