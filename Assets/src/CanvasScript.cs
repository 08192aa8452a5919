using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The setup screen's canvas: keeps its player controls in step with SetupGame.
/// </summary>
public class CanvasScript : MonoBehaviour
{
    /// <summary>
    /// Shows the buttons of the first count players and hides the others.
    /// </summary>
    public void UpdateControls(int count)
    {
        foreach (var button in GetComponentsInChildren<ToggleButton>(true))
        {
            button.gameObject.SetActive(button.myPlayer < count);
        }
    }

    /// <summary>
    /// Shows the selected player's details in the controls: name, class, colour and traits.
    /// </summary>
    public void UpdateControls2()
    {
        var details = FindObjectOfType<SetupGame>().GetCurrentDetails();
        var colour = details.Colour.ToColor();

        foreach (var nameEdit in GetComponentsInChildren<NameEdit>(true))
        {
            nameEdit.GetComponent<TMP_InputField>().text = details.Name;
        }

        foreach (var classControl in GetComponentsInChildren<PlayerClassControl>(true))
        {
            classControl.GetComponent<Text>().text = details.Class;
        }

        foreach (var slider in GetComponentsInChildren<colourSlider>(true))
        {
            slider.UpdateSlider(colour);
            slider.UpdateImage(colour);
        }

        foreach (var trait in GetComponentsInChildren<TraitToggle>(true))
        {
            trait.UpdateTrait();
        }
    }
}
