using UnityEngine;

/// <summary>
/// Asks the spacing controllers at and below this object to lay out their children again on their
/// next Update.
/// </summary>
public class ResizeController : MonoBehaviour
{
    public void SetDirty()
    {
        foreach (var rows in GetComponentsInChildren<BaseSpacingController>(true))
        {
            rows.SpacingNeedsUpdate = true;
        }

        foreach (var columns in GetComponentsInChildren<ColumnSpacingController>(true))
        {
            columns.SpacingNeedsUpdate = true;
        }
    }
}
