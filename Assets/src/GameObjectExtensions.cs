using System.Collections.Generic;
using RulesLibrary.Implementations.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public static class GameObjectExtensions
{
    public static void SetupTrigger(this GameObject button, ActionInfo action, bool clearPrevious = true)
    {
        // The button must already have both EventTrigger and ActionEventButton; neither is added
        // here.
        EventTrigger trigger = button.GetComponent<EventTrigger>();
        var actionButton = button.GetComponent<ActionEventButton>();
        var entry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerClick
        };

        entry.callback.AddListener((eventData) => { actionButton.Initiate(action); });

        if (clearPrevious)
        {
            // Clearing removes every trigger entry, not only earlier click handlers.
            trigger.triggers.Clear();
        }

        trigger.triggers.Add(entry);

        // Any earlier subscription is removed first, so ChangePhaseAction stays subscribed once
        // however often the same button is set up.
        actionButton.ActionInitiated -= GameManager.ChangePhaseAction;
        actionButton.ActionInitiated += GameManager.ChangePhaseAction;
    }

    public static void SetupTrigger(this GameObject button, System.Action action, bool clearPrevious = true)
    {
        EventTrigger trigger = button.GetComponent<EventTrigger>();
        var entry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerClick
        };

        entry.callback.AddListener((eventData) => { action(); });

        if (clearPrevious)
        {
            trigger.triggers.Clear();
        }

        trigger.triggers.Add(entry);
    }

    /// <summary>
    /// Searches all childrens within an object (excluding itself) and returns the first match
    /// </summary>
    /// <param name="ancestor">The object to search</param>
    /// <param name="name">The name to search for</param>
    /// <returns>The matched object or null</returns>
    public static GameObject FindDescendant(this GameObject ancestor, string name)
    {
        // Depth-first, so a match deep under an earlier child wins over a direct child that comes
        // later. Inactive children are searched too.
        foreach (Transform child in ancestor.transform)
        {
            // Check this level 
            if (child.name == name)
            {
                return child.gameObject;
            }

            // Recurse
            var result = child.gameObject.FindDescendant(name);
            if (result != null)
            {
                return result;
            }
        }

        // Not found
        return null;
    }

    /// <summary>
    /// Searches all childrens within an object (excluding itself) and returns all children that match
    /// </summary>
    /// <param name="ancestor">The object to search</param>
    /// <param name="startsWith">The name to search for</param>
    /// <returns>The matched objects (empty if none)</returns>
    public static List<GameObject> FindDescendantsByStart(this GameObject ancestor, string startsWith)
    {
        List<GameObject> results = new List<GameObject>();
        // Each match comes before its own descendants in the results. An empty prefix returns
        // every descendant.
        foreach (Transform child in ancestor.transform)
        {
            // Check this level 
            if (child.name.StartsWith(startsWith))
            {
                results.Add(child.gameObject);
            }

            // Recurse
            var matches = child.gameObject.FindDescendantsByStart(startsWith);
            if (matches.Count > 0)
            {
                results.AddRange(matches);
            }
        }

        return results;
    }
}
