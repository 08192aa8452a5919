/*
 * A trade modal component built on TradeModalLogicBase; on each frame, Update looks for a
 * GameManager until the inherited Manager is set.
 */
using UnityEngine;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using UnityEngine.UI;
using TMPro;

public class NetworkTradeSelector : TradeModalLogicBase
{
    void Start() 
    {}

    void Update()
    {
        if (Manager == null)
        {
            Manager = FindObjectOfType<GameManager>();
        }
    }

    private void Init()
    {}
}
