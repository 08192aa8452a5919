using RulesLibrary.Implementations.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class ButtonActions : MonoBehaviour
{
    public ButtonPressedEvent OnPress;

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    void OnMouseDown()
    {
    }
}

/// <summary>
/// Adds no members; it behaves exactly like the parameterless UnityEvent it extends.
/// </summary>
public class ButtonPressedEvent : UnityEvent
{
}
