/*
 * Component whose Awake does nothing, so adding it changes no behaviour.
 */
using UnityEngine;
using TMPro;

public class TextMeshProInputCaretFix : MonoBehaviour
{
    void Awake()
    {
    }
}
