using UnityEngine;

/// <summary>
/// Placeholder for engine behaviour: switches the mouse cursor between the regular arrow and the
/// pointer shown over a link. The engine stand-in has no cursor, so both calls change nothing.
/// </summary>
public class CursorSetter : MonoBehaviour
{
    public void SetLink()
    {
    }

    public void SetRegular()
    {
    }
}
