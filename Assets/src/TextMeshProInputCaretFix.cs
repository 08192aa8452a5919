using UnityEngine;
using TMPro;

public class TextMeshProInputCaretFix : MonoBehaviour
{
    void Awake()
    {
        // This is null if the object has no TMP_InputField.
        var field = gameObject.GetComponent<TMP_InputField>();
    }
}
