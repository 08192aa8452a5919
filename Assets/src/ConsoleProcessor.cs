/*
 * Interprets console command lines by splitting on single spaces and switching on the first word.
 * setprestige and addinfluence need an integer argument and act only when the game state they
 * change exists; otherwise, like unknown commands, they do nothing. history and hist post the
 * game-history messages back through the callback, and clear empties the InGameConsole on the
 * parent object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.CommonComponents;
using UnityEngine;

public class ConsoleProcessor : MonoBehaviour, Assets.CommonComponents.IConsoleProcessor
{

    public void Process(string commandLine, Action<List<string>> lockSafePostback = null)
    {
        // Each space is a separator, so doubled spaces produce empty arguments and "setprestige
        // 5" fails to parse.
        var args = commandLine.Split(' ');
        switch (args[0])
        {
            case "setprestige":
                if (args.Length > 1 && int.TryParse(args[1], out var prestige) && GameManager.Info?.Manager?.GameState?.City != null)
                {
                    GameManager.Info.Manager.GameState.City.ResetPrestige(prestige);
                    return;
                }
                break;
            case "addinfluence":
                if (args.Length > 1 && int.TryParse(args[1], out var influence) && GameManager.Info?.Manager?.GameState?.CurrentPlayer != null)
                {
                    GameManager.Info.Manager.GameState.CurrentPlayer.AdjustInfluence(influence, false);
                    return;
                }
                break;
            case "clear":
                this.transform.parent.GetComponent<InGameConsole>().Clear();
                return;
            case "history":
            case "hist":
                var history = GameManager.Info.Manager.GameState.History.Items.Select(x => x.Message).ToList();

                lockSafePostback?.Invoke(history);

                break;
        }

    }
}
