/*
 * Button that switches between two colour sets according to Toggled; Awake sets Selectable to
 * false, so the base class clears UI selection on pointer up.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TogglableButton : NonSelectable
{
    public bool Toggled;
    public int ToggleGroup;

    [Header("Toggled Colours")]
    public ColorBlock ToggledColours;

    [Header("Default Colours")]
    public ColorBlock DefaultColours;

    // Use this for initialization
    private void Awake()
    {
        Selectable = false;
    }

    /// <summary>
    /// Applies the current Toggled value so the colours match it from the start.
    /// </summary>
    private void Start()
    {
        Toggle(null, Toggled);
    }


    /// <summary>
    /// A null state flips Toggled and a given state sets it; the callback gets the new value even
    /// when there is no Button.
    /// </summary>
    public void Toggle(Action<bool> action, bool? state = null)
    {
        Toggled = state ?? !Toggled;
        var button = gameObject.GetComponent<Button>();
        if (button != null)
        {
            button.colors = Toggled ? ToggledColours.Copy() : DefaultColours.Copy();
        }

        // Callback if necessary
        if (action != null)
        {
            action(Toggled);
        }
    }
}
