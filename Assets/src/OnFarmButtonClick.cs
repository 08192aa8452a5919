/*
 * A Unity component whose start, frame and mouse-down hooks are all empty.
 */
using UnityEngine;

public class OnFarmButtonClick : MonoBehaviour
{
    void Start()
    {}

    void Update()
    {}

    public void OnMouseDown()
    {}
}
