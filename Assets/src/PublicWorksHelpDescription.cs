using UnityEngine;

/// <summary>
/// Placeholder for engine behaviour: the help panel's page for one public work
/// (Help_SpecificPublicWork). Redraw is called after the panel changed its width and font size;
/// laying the text out again is the engine's work, which the stand-in does not do, so there is
/// nothing to redraw.
/// </summary>
public class PublicWorksHelpDescription : MonoBehaviour
{
    public void Redraw()
    {
    }
}
