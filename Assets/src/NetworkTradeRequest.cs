/*
 * A Unity component whose Start and Update hooks are empty.
 */
using UnityEngine;
using RulesLibrary.Implementations;
using UnityEngine.UI;

public class NetworkTradeRequest : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {}
}
