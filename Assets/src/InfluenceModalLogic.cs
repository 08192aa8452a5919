/*
 * Drives a modal where the player picks a signed influence count: a positive count sells influence
 * for ducats, and a negative one buys it. Adjust steps the count and shows its absolute value, the
 * ducat amount quoted by the rules' InfluenceRate, a Sell or Buy label, and whether the exchange
 * button is enabled. Exchange carries out the trade through the rules, logs it to history, records
 * the exchange in rule state, refreshes the pass buttons and actions, and then resets the modal
 * through Restart. Init looks up the UI elements once, so each public entry point calls it first.
 */
using System;
using RulesLibrary.Implementations;
using RulesLibrary.Contracts;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InfluenceModalLogic  : MonoBehaviour
{
    private int _count = 0;
    private TextMeshProUGUI InfluenceAmount;
    private TextMeshProUGUI DucatAmount;
    private TextMeshProUGUI SellStatus;
    private Button ExchangeButton;
    private GameManager _manager;

    private bool _init = false;

    public void Adjust(bool increase)
    {
        Init();
        // The count keeps its sign, but only its size is shown: from 0, a decrease gives -1, which
        // is shown as "1" with the label "Buy".
        InfluenceAmount.text = Mathf.Abs(increase ? ++_count : --_count).ToString();
        DucatAmount.text = GameManager.Info.Manager.Rules.InfluenceRate(_count, out var success, GameManager.Info.Manager.GameState.CurrentPlayer).ToString();
        SellStatus.text = _count >= 0 ? "Sell" : "Buy";
        // success comes from InfluenceRate's out parameter, and a zero count never enables the
        // exchange.
        ExchangeButton.interactable = success && _count != 0;
    }

    void Init()
    {
        if (_manager == null)
        {
            _manager = FindObjectOfType<GameManager>();
        }
        // The manager lookup is retried on every call until it is found, but the child elements
        // are looked up only on the first call.
        if (_init) return;
        _init = true;
        this.InfluenceAmount = gameObject.FindDescendant("Count").GetComponent<TextMeshProUGUI>();
        this.DucatAmount = gameObject.FindDescendant("DucatAmount").GetComponent<TextMeshProUGUI>();
        this.SellStatus = gameObject.FindDescendant("BuySellLabel").GetComponent<TextMeshProUGUI>();
        this.ExchangeButton = gameObject.FindDescendant("AcceptExchange").GetComponent<Button>();
    }

    public void Restart()
    {
        Init();
        _count = 0;
        InfluenceAmount.text = "0";
        DucatAmount.text = "0";
        SellStatus.text = "Sell";
        ExchangeButton.interactable = false;
    }

    public void Exchange()
    {
        // Passed to the rules; when the game is networked, it forwards both values as an
        // "AdjustInfluence" trigger.
        Action<int, int> callback = (int x, int y) => {
            if (GameManager.Info.NetworkController.IsNetworked)
            {
                GameManager.SendNetworkTrigger("AdjustInfluence", x, y, false);
            }
            return;
        };
        
        var amount = Mathf.Abs(_count);
        PlayerState ps = GameManager.Info.Manager.GameState.CurrentPlayer;
        // A positive count sells; zero and negative counts go to the buy branch with the count's
        // absolute value.
        if (_count > 0) 
        {
            GameManager.Info.Manager.Rules.SellInfluenceForGold(amount, ps, callback);
            GameManager.Info.Manager.GameState.History.Add(new HistoryItem(ps.ID, $"{ps.Name} sold {amount} influence", DateTime.Now));
        }
        else
        {
            GameManager.Info.Manager.Rules.BuyInfluenceWithGold(amount, ps, callback);
            GameManager.Info.Manager.GameState.History.Add(new HistoryItem(ps.ID, $"{ps.Name} bought {amount} influence", DateTime.Now));
        }
        GameManager.Info.Manager.GameState.RuleStateManager.MakeExchange(ps);
        _manager?.CheckPassButtons();
        ActionManager.RefreshActions();
        // Runs last so that the modal shows zero for the next exchange.
        Restart();
    }
}
