/*
 * Keeps a Toggle in step with one trait of the slot selected in SetupGame: OnTraitStateChanged
 * adds or removes the trait by the toggle's state, and UpdateTrait sets the toggle from the slot.
 */
using TransportTypes.GameTypes;
using UnityEngine;
using UnityEngine.UI;

public class TraitToggle : MonoBehaviour {

    public TraitType MyTrait;

    public void OnTraitStateChanged()
    {
        var setup = UnityEngine.Object.FindObjectOfType<SetupGame>();
        if (this.gameObject.GetComponent<Toggle>().isOn)
        {
            setup.AddTrait(this.MyTrait);
        }
        else
        {
            setup.RemoveTrait(this.MyTrait);
        }
    }

    public void UpdateTrait()
    {
        var setup = UnityEngine.Object.FindObjectOfType<SetupGame>();
        this.GetComponentInParent<Toggle>().isOn = setup.HasTrait(MyTrait);
    }
}
