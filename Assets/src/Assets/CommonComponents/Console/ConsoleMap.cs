/*
 * Looks up the console's UI objects through the inherited SafeInit helpers: the container first,
 * then the dialog, list, input and content, each looked up with the container passed in. The
 * constructor then shows or hides the dialog according to leaveActive.
 */
using System;
using UnityEngine;

namespace Assets.CommonComponents.Console
{

  public class ConsoleMap : SettingsUiMap.SelfInitializer
  {
    public GameObject Container;
    public GameObject Dialog;
    public GameObject List;
    public GameObject Input;
    public GameObject Content;

    public ConsoleMap(string container, string dialog, string list, string input, string content, bool leaveActive = false)
    {
      // Any exception is swallowed, so fields assigned before the failure keep their objects and
      // the rest stay null.
      try
      {
        Container = SafeInit(container);
        Dialog = SafeInit(Container, dialog);
        List = SafeInit(Container, list);
        Input = SafeInit(Container, input);
        Content = SafeInit(Container, content);

        Dialog.SetActive(leaveActive);
      }
      catch(Exception){}
    }

  }
}
