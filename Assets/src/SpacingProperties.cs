/*
 * Holds one inspector flag, OmitFromSpacing, which defaults to false.
 */
using UnityEngine;

public class SpacingProperties : MonoBehaviour
{
    public bool OmitFromSpacing = false;
}
