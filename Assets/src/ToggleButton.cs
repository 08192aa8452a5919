/*
 * Makes buttons act as a radio-style group. Toggle tints the parent Button's normal colour and
 * de-toggles every other ToggleButton with the same ToggleGroup; DeToggle restores white. The
 * button for slot 0 toggles itself on Start, so one choice starts selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleButton : PlayerControl {
    public Color ToggleColour;
    public int ToggleGroup;
    Color DefaultColour;

    public bool IsToggled = false;

    public ToggleButton() {
        DefaultColour = new Color(1, 1, 1, 1);
    }

    public void Start() {
        if (myPlayer == 0){
            Toggle();
        }
    }

    public void DeToggle() {
        var button = this.gameObject.GetComponentInParent<Button>();
        if (button != null) {
            // Button.colors returns a struct, so the edited copy must be assigned back for the
            // tint to show.
            var colours = button.colors.Copy();
            colours.normalColor = DefaultColour;
            button.colors = colours;
            IsToggled = false;
        }
    }

    public void Toggle() {
        GetComponentInParent<CanvasScript>()?.UpdateControls2();

        var button = this.gameObject.GetComponentInParent<Button>();
        if (button != null) {
            var colours = button.colors.Copy();
            colours.normalColor = ToggleColour;
            button.colors = colours;
            IsToggled = true;
        }

        // Only active ToggleButtons are found, and matching is by group number alone, so separate
        // groups need different numbers across the whole scene.
        var toggleButtons = GameObject.FindObjectsOfType<ToggleButton>();

        foreach (var toggleButton in toggleButtons) {
            if (!toggleButton.Equals(this) && toggleButton.ToggleGroup == this.ToggleGroup) {
                toggleButton.DeToggle();
            }
        }
    }
}
