/*
 * Connects a TextMeshPro input field on the same GameObject to the scene's SetupGame: the typed
 * text becomes the player name, and the AI toggle passes its value on and may rewrite the field.
 */
using System.CodeDom;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class NameEdit : MonoBehaviour
{
    public void UpdatePlayerName()
    {
        SetupGame setup = GameObject.FindObjectOfType<SetupGame>();
        var text = this.gameObject.GetComponent<TMP_InputField>();
        setup.ChangePlayerName(text.text);
    }

    public void SetAi(bool value)
    {
        GameObject.FindObjectOfType<SetupGame>().SetAi(value);
        SetupGame setup = GameObject.FindObjectOfType<SetupGame>();
        var input = this.gameObject.GetComponent<TMP_InputField>();
        // Skipping text that already contains "(AI)" keeps the suffix from being appended again
        // each time the toggle fires.
        if (!input.text.Contains("(AI)"))
        {
            input.text = setup.AiPlayerNameOverride(input.text + " (AI)", value);
        }
        
    }
}
