/*
 * Toggles the selection of one server-list row when it is clicked. It updates the row's highlight,
 * the join button, and LobbyLogic's selected room and password flag, and it deselects every
 * sibling row when this one becomes selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ServerItemClick : MonoBehaviour
{
    public bool Selected;
    /// <summary>
    /// When set, keeps the join button disabled even while the row is selected.
    /// </summary>
    public bool BlockTrigger;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void HandleClick()
    {
        // Clicking an already selected row deselects it, which clears SelectedRoom and
        // RequiresPassword.
        Selected = !Selected;
        SettingsUiMap.Instance.LobbyPanel.JoinServerButton.GetComponent<Button>().interactable = Selected && !BlockTrigger;
        var image = transform.Find("Highlight").GetComponent<Image>();
        image.color = new Color(image.color.r, image.color.g, image.color.b, Selected ? 1 : 0);

        var lobby = SettingsUiMap.Instance.LobbyPanel.Panel.GetComponent<LobbyLogic>();
        var parent = transform.Find("RowItems");
        lobby.SelectedRoom = Selected ? parent.Find("ServerName").GetComponent<TextMeshProUGUI>().text : ""; ;
        lobby.RequiresPassword = Selected && parent.Find("PasswordEnabledItem").GetComponent<TextMeshProUGUI>().text == "Yes";
        if (Selected)
        {
            foreach (Transform item in transform.parent)
            {
                if (item.gameObject != gameObject)
                {
                    // Siblings are cleared directly rather than through their HandleClick, so the
                    // lobby fields stay set from this row.
                    item.GetComponent<ServerItemClick>().Selected = false;
                    var highlight = item.Find("Highlight").GetComponent<Image>();
                    highlight.color = new Color(highlight.color.r, highlight.color.g, highlight.color.b, 0);
                }
            }
        }
    }
}
