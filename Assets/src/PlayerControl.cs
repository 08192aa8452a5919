/*
 * Base for setup-screen controls tied to one player slot: it picks up an optional Text on the same
 * object, and UpdatePlayer makes this slot the one SetupGame edits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerControl : MonoBehaviour {
    public int myPlayer;
    public bool supportsText = false;
    protected Text myTextComponent;
    

    // Use this for initialization
    void Start()
    {
        myTextComponent = this.gameObject.GetComponent<Text>();
        // Text() reads this component directly, so callers check supportsText first when the
        // object may have no Text.
        supportsText = myTextComponent != null;
    }

    public virtual string Text()
    {
        return myTextComponent.text;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void UpdatePlayer()
    {
        UnityEngine.Object.FindObjectOfType<SetupGame>().UpdatePlayer(myPlayer);
    }
}
