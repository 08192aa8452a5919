/*
 * Shows a popup whose content depends on a WarningPanelType: Show activates the panel, then a
 * populate method clones an inactive template button, lays the clones out in a row, and sets the
 * title and the caption of the action button. Hide destroys those clones, keeping only the
 * template children, and can cancel the manager's current action. Clicking a planting button
 * registers a deferred phase action and hides the panel without cancelling. PillagedResource is
 * static state that must be set before a PillageResults popup is shown; it is reset once the popup
 * is filled.
 */
using System;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations.Base;
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.UI;
using static GameManager;

/// <summary>
/// The information panels consist of:
/// 1) Main panel image
/// 2) Action buttons
/// 3) Inanimate
/// </summary>
public class WarningPopupPanel : MonoBehaviour
{
    /// <summary>
    /// Names of child objects used as templates; Clear keeps children with the first three names
    /// and destroys every other direct child.
    /// </summary>
    private const string prefabName = "Button";
    private const string prefabButton = "Action";
    private const string prefabTitle = "Title";
    private const string prefabCompleted = "Completed";

    public static ResourceType PillagedResource;

    public void Show(WarningPanelType type)
    {
        // Activating first matters because GetActionButton searches only active children.
        gameObject.SetActive(true);

        switch (type)
        {
            case WarningPanelType.PlantResource:
                PopulateForPlanting();
                break;

            case WarningPanelType.BuildBuilding:
                PopulateForBuilding();
                break;

            case WarningPanelType.PillageResults:
                PopulateForPillageResults();
                break;

            case WarningPanelType.PublicWork:
                PopulateForPublicWork();
                break;

            case WarningPanelType.PublicWorkInfo:
                PopulateForPublicWork(true);
                break;

            default: break;
        }
    }

    public void Hide(bool cancelAction)
    {
        // Passed as false after a selection, since the chosen action must survive the panel
        // closing.
        if (cancelAction)
        {
            Info.Manager.CurrentAction.Cancel();
        }
        // Removing the clones here means the next Show starts from the templates alone.
        Clear();
        gameObject.SetActive(false);
    }

    private void Clear()
    {
        foreach (Transform item in transform)
        {
            if (item.name != prefabButton &&
                item.name != prefabName &&
                item.name != prefabTitle)
                UnityEngine.Object.Destroy(item.gameObject);
        }
    }

    private GameObject CheckPrefab()
    {
        // Inactive children are included because each populate method leaves the template
        // deactivated.
        foreach (var item in GetComponentsInChildren<Button>( true) )
        {
            if (item.transform.name == prefabName)
            {
                return item.transform.gameObject;
            }
        }

        throw new MissingComponentException("Missing button prefab");
    }


    private GameObject CheckCompleted()
    {
        foreach (var item in GetComponentsInChildren<Text>(true))
        {
            if (item.transform.name == prefabCompleted)
            {
                return item.transform.gameObject;
            }
        }

        throw new MissingComponentException("Missing completed work prefab");
    }

    private GameObject GetActionButton()
    {
        foreach (var item in GetComponentsInChildren<Button>())
        {
            if (item.transform.name == prefabButton)
            {
                return item.transform.gameObject;
            }
        }

        throw new MissingComponentException("Missing action button prefab");
    }

    private GameObject GetTitle()
    {
        foreach (Transform item in transform)
        {
            if (item.transform.name == prefabTitle)
            {
                return item.gameObject;
            }
        }

        throw new MissingComponentException("Missing action title");
    }

    private void PopulateForPlanting()
    {
        GameObject prefab = CheckPrefab();
        prefab.SetActive(true);

        Resource src = FindObjectOfType<Resource>();

        var x = 0;
        // Unaffordable resources are skipped before x is incremented, so the buttons shown sit
        // side by side with no gaps.
        foreach (var item in Info.Manager.Rules.PlantableResources())
        {
            if (!Info.Manager.GameState.CurrentPlayer.CanAfford(Info.Manager.Rules.GetPlantingCost(item)))
                continue;

            GameObject newButton = UnityEngine.Object.Instantiate(prefab);
            newButton.transform.SetParent(prefab.transform.parent);
            newButton.GetComponent<Button>().image.sprite = src.UnusedSprite(item);

            ResourceType inner = item;
            // On click the action is marked taken and a non-immediate phase action is registered
            // that plants the captured resource on the tile given later, using the matching entry
            // from the rules' plantable list.
            newButton.SetupTrigger(() =>
            {
                Info.Manager.CurrentAction.Active = ActionStateValue.ActionTaken;
                ChangePhaseAction(this, new ActionArgs()
                {
                    PhaseAction = (rules,tile,player) => Info.Manager.Actions.PlantResource(tile as Tile, player, rules.GetPlantableResources(tile, player, Info.Manager.GameState).Find(x => x.Item1 == inner).Item2),
                    ExecuteImmediately = false
                });
                Hide(false);
            }, true);

            Vector3 coordinates = newButton.transform.localPosition;
            RectTransform rt = newButton.GetComponent<RectTransform>();

            const int pad = 20;
            // With a button width of 100 and pad 20, buttons land at offsets 0, 120, 240 and so on
            // from the template's position.
            newButton.transform.localPosition = new Vector3(coordinates.x + (x * rt.sizeDelta.x) + (x * pad), coordinates.y, coordinates.z);

            x++;
        }

        // The template is hidden again so that it stays out of view and remains available for the
        // next populate call.
        prefab.SetActive(false);

        GetActionButton().GetComponentInChildren<Text>().text = "Cancel";
        GetComponentInChildren<Text>();
        GetTitle().GetComponent<Text>().text = "Please select the resource to plant";
    }

    private void PopulateForBuilding()
    {
    }

    /// <summary>
    /// The button is interactable only if isInteractable returns true; displacement.x counts button
    /// widths and displacement.y counts pads, so (2, 2) with width 100 shifts by 240.
    /// </summary>
    private void CreateButton(GameObject prefab, Func<bool> isInteractable, Sprite sprite, Action buttonAction, Vector2 displacement)
    {
        GameObject newButton = UnityEngine.Object.Instantiate(prefab);
        newButton.transform.SetParent(prefab.transform.parent);

        Button button = newButton.GetComponent<Button>();
        button.interactable = isInteractable();
        button.image.sprite = sprite;

        newButton.SetupTrigger(buttonAction, true);

        Vector3 coordinates = newButton.transform.position;
        RectTransform rt = newButton.GetComponent<RectTransform>();

        const int pad = 20;
        newButton.transform.localPosition = new Vector3(coordinates.x + (displacement.x * rt.sizeDelta.x) + (displacement.y * pad), coordinates.y, coordinates.z);
    }

    private void PopulateForPublicWork(bool infoOnly = false)
    {
        GameObject prefab = CheckPrefab();
        prefab.SetActive(true);
    }

    private void PopulateForPillageResults()
    {
        GameObject prefab = CheckPrefab();
        prefab.SetActive(true);

        Resource src = FindObjectOfType<Resource>();

        // A single button shows the pillaged resource; no click handler is attached.
        GameObject newButton = UnityEngine.Object.Instantiate(prefab);
        newButton.transform.SetParent(prefab.transform.parent);
        newButton.GetComponent<Button>().image.sprite = src.UnusedSprite(PillagedResource);

        Vector3 coordinates = newButton.transform.position;
        newButton.GetComponent<RectTransform>();

        newButton.transform.localPosition = new Vector3(coordinates.x, coordinates.y, coordinates.z);

        prefab.SetActive(false);

        GetActionButton().GetComponentInChildren<Text>().text = "Ok";
        GetComponentInChildren<Text>();
        // Reset after its sprite has been used, so a later popup does not show a stale resource.
        PillagedResource = ResourceType.Unknown;
        GetTitle().GetComponent<Text>().text = "Pillaged resources";
    }
}
