/*
 * Writes into this GameObject's TextMeshProUGUI either one player's amount of the chosen resource
 * or a given string, and changes nothing if that component is missing.
 */
using TMPro;
using TransportTypes.GameTypes;
using UnityEngine;

public class ResourceLabelControl : MonoBehaviour
{
    public ResourceType myType;

    public void UpdateAmount(int index)
    {
        TextMeshProUGUI textHolder = gameObject.GetComponent<TextMeshProUGUI>();
        if (textHolder != null)
            textHolder.text = string.Format("{0}", GameManager.Info.Manager.GameState.Players[index].GetAmount(myType));
    }

    public void TextUpdate(string text)
    {
        TextMeshProUGUI textHolder = gameObject.GetComponent<TextMeshProUGUI>();
        // A null text clears the label rather than being passed on.
        if (textHolder != null)
            textHolder.text = text ?? "";
    }
}
