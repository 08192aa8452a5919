using UnityEngine;
using UnityEngine.EventSystems;


public class NonSelectable : MonoBehaviour, IPointerUpHandler
{
    public bool Selectable;
    public void OnPointerUp(PointerEventData eventData)
    {
        // Clears the EventSystem selection on release, so this control is not left as the selected
        // object.
        if (!Selectable)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
