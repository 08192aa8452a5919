using System;
using RulesLibrary.Implementations.Base;
using UnityEngine;

/// <summary>
/// A button that starts a phase action: Initiate raises ActionInitiated with the action's details.
/// </summary>
public class ActionEventButton : MonoBehaviour
{
    public event EventHandler<ActionArgs> ActionInitiated;

    public void Initiate(ActionInfo action)
    {
        ActionInitiated?.Invoke(this, new ActionArgs
        {
            Info = action,
            PhaseAction = action.Action,
            ExecuteImmediately = action.ExecuteOnClick
        });
    }
}
