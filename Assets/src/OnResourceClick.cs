/*
 * Takes mouse presses on this object's collider and does nothing with them.
 */
using UnityEngine;
using TransportTypes.GameTypes;

public class OnResourceClick : MonoBehaviour
{

    void OnMouseDown()
    {
    }
}
