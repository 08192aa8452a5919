using RulesLibrary.Extensions;
using TMPro;
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The help panel's page for one building (Help_SpecificBuilding): its name, image and rule text.
/// </summary>
public class BuildingHelpDescription : MonoBehaviour
{
    private BuildingType _building;

    public void Show(BuildingType building)
    {
        _building = building;
        var page = FindObjectOfType<GameManager>().UiMap.HelpPanel.BuildingDescription;
        page.BuildingName.GetComponent<TextMeshProUGUI>().text = building.GetName(false);
        page.BuildingImage.GetComponent<Image>().sprite = GameObject.Find("GameInstance").GetComponent<SpriteReferences>().GetSpriteByBuilding(building);
        page.Rules.Show(building);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the same building again, e.g. after the panel changed its width and font size.
    /// </summary>
    public void Redraw()
    {
        Show(_building);
    }
}
