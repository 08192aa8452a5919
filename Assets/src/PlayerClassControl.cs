/*
 * Shows a player class name in a Text component and steps through the class names left or right,
 * wrapping at both ends, then passes each choice to the setup screen. Start loads the names from
 * PlayerClassHelper and shows the first. UpdateClassText finds the shown name in that list, moves
 * one place and sends the result to SetupGame.ChangePlayerClass.
 */
using RulesLibrary.Implementations.InGame.Players;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerClassControl : PlayerControl {
    List<string> classList;

    // Use this for initialization
    void Start()
    {
        classList = PlayerClassHelper.GetNames();

        myTextComponent = this.gameObject.GetComponent<Text>();
        myTextComponent.text = classList[0];
    }

    // Update is called once per frame
    void Update()
    {

    }

    public override string Text()
    {
        return myTextComponent.text;
    }
    
    public void UpdateClassText(bool left)
    {
        UiDirection myDirection;
        if (left) { myDirection = UiDirection.Left; } else { myDirection = UiDirection.Right; }
        string myString = myTextComponent.text;

        // If the shown text matches no name, no branch runs and the unchanged text is still sent
        // to SetupGame below.
        for(int i = 0; i < classList.Count; i ++)
        {
            if(classList[i] == myString)
            {
                if(myDirection == UiDirection.Left)
                {
                    if(i == 0)
                    {
                        // Left from the first name wraps to the last; with five names, index 0
                        // becomes index 4.
                        myTextComponent.text = classList[classList.Count - 1];
                        break;
                    }
                    else
                    {
                        myTextComponent.text = classList[i - 1];
                        break;
                    }
                }
                else if(myDirection == UiDirection.Right)
                {
                    if(i == classList.Count - 1)
                    {
                        // Right from the last name wraps to the first; with five names, index 4
                        // becomes index 0.
                        myTextComponent.text = classList[0];
                        break;
                    }
                    else
                    {
                        myTextComponent.text = classList[i + 1];
                        break;
                    }
                }
            }
        }

        // SetupGame stores the class for the slot it has selected, not for this control's
        // myPlayer.
        UnityEngine.Object.FindObjectOfType<SetupGame>().ChangePlayerClass(myTextComponent.text);
    }
}
