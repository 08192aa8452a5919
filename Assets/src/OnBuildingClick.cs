/*
 * Takes mouse presses on this object's collider and does nothing with them.
 */
using UnityEngine;
using TransportTypes.GameTypes;

public class OnBuildingClick : MonoBehaviour
{

    void OnMouseDown()
    {

    }
}
