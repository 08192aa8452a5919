/*
 * Lets a UI element be dragged by the mouse: at drag start it records the offset between cursor
 * and element, and each drag event moves the element so that offset stays fixed instead of
 * snapping to the cursor. Both entries are registered in Start on this object's EventTrigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggableUiElement : EventTrigger
{
    private Vector2 _offset;

    void Start()
    {
        EventTrigger dragEvent = GetComponent<EventTrigger>();

        EventTrigger.Entry drag = new EventTrigger.Entry();
        drag.eventID = EventTriggerType.Drag;

        drag.callback.AddListener((data) => { transform.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y) - _offset; });
        dragEvent.triggers.Add(drag);

        EventTrigger.Entry clickButton = new EventTrigger.Entry();
        clickButton.eventID = EventTriggerType.BeginDrag;
        clickButton.callback.AddListener((data) => { this.OnDragDelegate((PointerEventData)data); });
        dragEvent.triggers.Add(clickButton);
    }

    public void OnDragDelegate(PointerEventData data)
    {
        // Vector3 minus Vector3 assigned to a Vector2 keeps only x and y.
        _offset = Input.mousePosition - this.transform.position;
    }
}
