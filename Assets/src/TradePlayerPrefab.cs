using RulesLibrary.Implementations;
using UnityEngine;

public class TradePlayerPrefab : MonoBehaviour
{
    public PlayerState MyPlayer;

    private void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
       
    }

    public void StartTradeWithPlayer()
    {
        
    }
}
