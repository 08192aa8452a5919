/*
 * Lays out the child RectTransforms top to bottom inside this object's RectTransform. Each child
 * gets an anchored y position and, if it implements IExternallyResizeable, a height. Update
 * refreshes the children every frame and redoes the layout when the parent's height has changed or
 * SpacingNeedsUpdate has been set. Start must run first, because it caches the RectTransform that
 * Update and CalculateSpacing read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RowSpacingController : BaseSpacingController
{
    public string RowSpacing;
    
    private float _myLastHeight;

    private void Start()
    {
        ResetChildren();
        _myRectTransform = gameObject.GetComponent<RectTransform>();
        // Update compares against this cached height to notice a resize.
        _myLastHeight = _myRectTransform.rect.height;
    }
    
    private void Update()
    {
        ResetChildren();
        if (_myLastHeight != _myRectTransform.rect.height)
        {
            SpacingNeedsUpdate = true;
        }

        if (SpacingNeedsUpdate)
        {
            // The height is stored before recalculating, so the same size does not trigger another
            // layout next frame.
            _myLastHeight = _myRectTransform.rect.height;
            CalculateSpacing();
            SpacingNeedsUpdate = false;
        }
        
    }

    private void CalculateSpacing()
    {
        var children = Children(out _childHash);

        // If no row spacing is given, rows get equal heights
        if (string.IsNullOrEmpty(RowSpacing))
        {
            // With a height of 300 and 3 children, each row is 100 tall, with centres at -50, -150
            // and -250. With no children the loop below does not run.
            var height = _myRectTransform.rect.height / children.Count;
            for (var i = 0; i < children.Count; i++)
            {
                var pos = children[i].anchoredPosition;
                children[i].anchoredPosition = new Vector2(pos.x, -height *  (2 * i + 1) / 2);
                children[i].GetComponent<IExternallyResizeable>()?.SetHeightFromParent(height);
            }

            return;
        }

        // RowSpacing is a comma separated list of proportions, e.g. "_5, 10, 10, 10"; entries starting with "_" are filler spacing
        var splitString = RowSpacing.Split(',');
        // The sum includes filler entries, so fillers take their share of the height. float.Parse
        // throws on an entry that is not a number.
        var sum = 0f;
        var spacing = new List<(float value, bool isFiller)>();
        foreach (var s in splitString)
        {
            var string1 = s.Trim();
            var isFiller = string1.StartsWith("_");
            var parsed = float.Parse(isFiller ? string1.Remove(0, 1) : string1);
            spacing.Add((parsed, isFiller));
            sum += parsed;
        }

        // Once full spacing is known, use proportions to set child anchored positions
        var y = 0f;
        var c = 0;

        // With "_5, 10, 10, 10" and a height of 350, the sum is 35. The filler takes 50, then the
        // three children get 100 each, centred at -100, -200 and -300. Extra entries are ignored,
        // and children with no entry keep their old position.
        for (var i = 0; i < spacing.Count; i++)
        {
            if (c >= children.Count)
            {
                break;
            }

            var height = _myRectTransform.rect.height * spacing[i].value / sum;
            
            if (!spacing[i].isFiller)
            {
                children[c].anchoredPosition = new Vector2(children[c].anchoredPosition.x, -(height/2 + y));
                children[c].GetComponent<IExternallyResizeable>()?.SetHeightFromParent(height);
                c++;
            }
            
            // y advances for filler rows too, so fillers push the following rows down.
            y += height;
        }
    }
    
}
