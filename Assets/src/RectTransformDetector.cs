using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Each frame, while the matching ExchangeModalLogic upgrade flag is set, shows this object's Image
/// while the mouse is inside its RectTransform and runs the stored handler on a left click there.
/// Prestige chooses which flag turns tracking on.
/// </summary>
public class RectTransformDetector : MonoBehaviour
{
    public bool Prestige;
    Action _handler;

    private bool ShouldWeBeTracking()
    {
        if (this.Prestige && ExchangeModalLogic.UpgradingPrestige)
        {
            return true;
        }

        if (!this.Prestige && ExchangeModalLogic.Upgrading)
        {
            return true;
        }

        return false;
    }

    private void Update()
    {
        if (ShouldWeBeTracking())
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition))
            {
                GetComponent<Image>().enabled = true;

                // GetMouseButtonDown is true only in the frame the button goes down, so one click
                // runs the handler once.
                if (Input.GetMouseButtonDown(0))
                {
                    _handler();
                    ExchangeModalLogic.Upgrading = false;
                }
            }
            else
            {
                GetComponent<Image>().enabled = false;
            }
        }
        else
        {
            GetComponent<Image>().enabled = false;
        }
    }

    public void ExchangeHandler(Action handler)
    {
        // Must be set before tracking starts; a click with no handler set invokes null.
        _handler = handler;
    }
}
