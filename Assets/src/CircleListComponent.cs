/*
 * Binds a CircleList to a name label, a value label and two buttons, so each press steps the list
 * by one and redraws the value through the display function. Setup creates the list, so it must
 * run before Current is read. Each Setup call adds another pair of click listeners without
 * removing earlier ones.
 */
using System;
using System.Collections.Generic;
using Assets.CommonComponents;
using RulesLibrary.Implementations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CircleListComponent<T> : MonoBehaviour
{
    public GameObject Name;
    public GameObject Amount;

    public GameObject DecrementButton;
    public GameObject IncrementButton;

    protected CircleList<T> Items { get; set; }
    public T Current => Items.Current();
    public void Setup(string name, IEnumerable<T> items, Func<T,string> display, Action<T,T> action)
    {
        this.Items = new CircleList<T>();
        this.Name.GetComponent<TextMeshProUGUI>().text = name;
        this.Items.UpdateList(items);
        var textAmount = this.Amount.GetComponent<TextMeshProUGUI>();
        textAmount.text = display(this.Items.Current());
        this.DecrementButton.GetComponent<Button>().onClick.AddListener(()=>
        {
            // Decrement steps by -1, wrapping from the first element to the last; action gets the
            // new and previous values.
            Items.Decrement(action);
            textAmount.text = display(this.Items.Current());
        });
        this.IncrementButton.GetComponent<Button>().onClick.AddListener(()=>
        {
            Items.Increment(action);
            textAmount.text = display(this.Items.Current());
        });
    }
}
