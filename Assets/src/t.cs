/*
 * Component whose Start and Update callbacks are both empty.
 */
using UnityEngine;

public class t : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
