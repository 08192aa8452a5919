using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places the children side by side in columns whose widths are proportional to the entries in
/// ColumnSpacing.
/// </summary>
public class ColumnSpacingController : MonoBehaviour
{
    /// <summary>
    /// This must be separated by commas. Each number is the relative proportion of width that each column should take. If fewer numbers are given than number of columns, the 
    /// overflow columns will not be placed. If a number is preceded by an underscore, that column will not be placed, but a gap where the column would have gone will still be made. 
    /// If ColumnSpacing is an empty string, each column will be evenly spaced.
    /// </summary>
    public string ColumnSpacing;

    public bool LayoutDisabledElements = true;

    /// <summary>
    /// If this script determines that it needs to recalculate the spacing of its children, it sets this field to true, 
    /// which is an indicator that something else should handle the recalculating, if necessary. If you want to force a spacing update,
    /// you can set this field to true (you will have to in the Unity inspector).
    /// </summary>
    [HideInInspector] 
    public bool SpacingNeedsUpdate = true;

    private float _myLastWidth;
    private RectTransform _myRectTransform;
    private string _childHash;

    /// <summary>
    /// The hash joins child names in order, so reordering or renaming children triggers a relayout;
    /// two sets of names that join to the same string are not told apart.
    /// </summary>
    private List<RectTransform> Children(out string hash)
    {
        var children = new List<RectTransform>();
        var combinedHash = "";
        foreach (Transform child in gameObject.transform)
        {
            if (!child.gameObject.activeInHierarchy && !LayoutDisabledElements) continue;
            children.Add(child.GetComponent<RectTransform>());
            combinedHash += child.name;
        }
        hash = combinedHash;
        return children;
    }

    private void Start() 
    {
        ResetChildren();
        // ResetChildren runs before this assignment, which is fine because it never reads the rect
        // transform.
        _myRectTransform = gameObject.GetComponent<RectTransform>();
        _myLastWidth = _myRectTransform.rect.width;
    }

    private void ResetChildren()
    {
        Children(out var hash);
        if (hash == _childHash) return;
        _childHash = hash;
        SpacingNeedsUpdate = true;
    }
    
    private void Update()
    {
        ResetChildren();
        var parentWidth = _myRectTransform.rect.width;
        if (_myLastWidth != parentWidth) 
        {
            SpacingNeedsUpdate = true;
        }
        // Relayout happens only when the children or the width changed, or when the flag was set
        // from outside.
        if (!SpacingNeedsUpdate) return;
        _myLastWidth = parentWidth;
        CalculateSpacing();
        SpacingNeedsUpdate = false;
    }

    private void CalculateSpacing()
    {
        var children = Children(out _childHash);
        if (string.IsNullOrEmpty(ColumnSpacing))
        {
            var width = _myRectTransform.rect.width;
            // For example, a width of 300 with 3 children gives 100-wide columns centred at 50,
            // 150 and 250. With no children nothing is placed.
            var colWidth = width / children.Count;
            for (var i = 0; i < children.Count; i++)
            {
                // Positions are measured from the left edge, so the children's anchors and pivots
                // are assumed to sit at the left.
                children[i].anchoredPosition = new Vector2(colWidth * ((2 * i + 1) / 2f), children[i].anchoredPosition.y);
                children[i].GetComponent<IExternallyResizeable>()?.SetWidthFromParent(colWidth);
            }
            return;
        }

        var colSpacings = ColumnSpacing.Split(',');
        float totalWidth = 0;
        var colWidths = new List<(float, bool)>();
        foreach (var width in colSpacings)
        {
            var trimmed = width.Trim();
            var omit = trimmed.StartsWith("_");
            // float.Parse uses the current culture and throws on a blank or non-numeric entry,
            // including a trailing comma.
            var numberWidth = float.Parse(omit ? trimmed.Remove(0, 1) : trimmed);
            colWidths.Add((numberWidth, omit));
            totalWidth += numberWidth;
        }
        float widthSoFar = 0;
        var j = 0;
        for (var i = 0; i < colWidths.Count; i++)
        {
            // Extra children beyond the last placed column are left where they are.
            if (j >= children.Count) break;
            // For example, "1,_2,1" at width 400 gives widths of 100, 200 and 100. The first child
            // is centred at 50, the second at 350, and the gap sits between them.
            var width = _myRectTransform.rect.width * colWidths[i].Item1 / totalWidth;
            if (!colWidths[i].Item2)
            {
                children[j].anchoredPosition = new Vector2(width / 2 + widthSoFar, children[j].anchoredPosition.y);
                children[j].GetComponent<IExternallyResizeable>()?.SetWidthFromParent(width);
                j++;
            }
            // Skipped columns still advance the offset, which leaves the gap.
            widthSoFar += width;
        }
    }
}
