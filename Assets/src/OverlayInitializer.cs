/*
 * Fills the GuiReferences component on this object with child panels at start and soft-cancels the
 * current game action on every right-click.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI.ProceduralImage;

public class OverlayInitializer : MonoBehaviour
{
    private const float buttonSpacing = 10;
    private const float actionSpacing = 2;

    private void Start()
    {
        var references = gameObject.GetComponent<GuiReferences>();
        
        references.SidePanel = gameObject.GetComponentInChildren<PanelControl>();
        // Passing true includes inactive children, so panels hidden at start are still found.
        references.PublicWorkPanel = gameObject.GetComponentInChildren<PublicWorkPanel>(true);

        var panels = gameObject.GetComponentsInChildren<WarningPopupPanel>(true);
        // Both panels are the same component type and are told apart by tag. First throws if no
        // child has the tag.
        references.WarningPanel = panels.First(x => x.tag == "WarningPanel");
        references.BuildingsPanel = panels.First(x => x.tag == "BuildingPanel");

        var warningBorder = references.WarningPanel.transform.parent.gameObject;
        references.WarningPanel.transform.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Button 1 is the right mouse button.
        if (Input.GetMouseButtonDown(1))
        {
            GameManager.Info.Manager.CurrentAction.SoftCancel();
        }
    }

}
