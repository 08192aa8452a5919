/*
 * Holds references to the side, public-work, buildings and warning panels on one scene object.
 */
using TransportTypes.GameTypes;
using UnityEngine;

public class GuiReferences : MonoBehaviour
{
    public WarningPopupPanel BuildingsPanel { get; set; }

    public PanelControl SidePanel;
    public PublicWorkPanel PublicWorkPanel;
    public WarningPopupPanel WarningPanel { get; internal set; }
}
