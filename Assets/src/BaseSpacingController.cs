using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// For GUI elements that should lay out their children automatically.
/// </summary>
public abstract class BaseSpacingController : MonoBehaviour
{
    protected RectTransform _myRectTransform;
    protected int _childHash;

    public bool LayoutDisabledElements = true;

    /// <summary>
    /// If this script determines that it needs to recalculate the spacing of its children, it sets this field to true, 
    /// which is an indicator that something else should handle the recalculating, if necessary. If you want to force a spacing update,
    /// you can set this field to true (you will have to in the Unity inspector).
    /// </summary>
    [HideInInspector]
    public bool SpacingNeedsUpdate = true;

    /// <summary>
    /// Returns the children to lay out and a hash built from their instance IDs. It is a sum, so it
    /// changes when the membership changes but not when the order does.
    /// </summary>
    protected List<RectTransform> Children(out int hash)
    {
        var children = new List<RectTransform>();
        var combinedHash = 0;
        foreach (Transform child in gameObject.transform)
        {
            // Inactive children still count while LayoutDisabledElements is true.
            if (child.gameObject.activeInHierarchy || LayoutDisabledElements)
            {
                var properties = child.GetComponent<SpacingProperties>();
                // Children marked OmitFromSpacing are left out of both the list and the hash.
                if (properties && properties.OmitFromSpacing) continue;
                children.Add(child.GetComponent<RectTransform>());
                combinedHash += child.GetInstanceID();
            }
        }
        hash = combinedHash;
        return children;
    }

    protected void ResetChildren()
    {
        Children(out var hash);
        // Only a change in membership flags a relayout.
        if (hash == _childHash) return;
        _childHash = hash;
        SpacingNeedsUpdate = true;
    }
}
