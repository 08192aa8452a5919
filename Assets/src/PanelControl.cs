using UnityEngine;

/// <summary>
/// Placeholder: the component on the board scene's side panel, which GuiReferences keeps as
/// SidePanel. The scripts use none of its members, so it has none.
/// </summary>
public class PanelControl : MonoBehaviour
{
}
