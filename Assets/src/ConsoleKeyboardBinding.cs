using UnityEngine;

public class ConsoleKeyboardBinding : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
            
    }

    // Update is called once per frame
    void Update()
    {
        // Either key toggles the child ConsoleDialog. It must be a direct child named exactly
        // that.
        if (Input.GetKeyDown(KeyCode.BackQuote) || Input.GetKeyDown(KeyCode.Tilde))
        {
            var consoleDialog = this.transform.Find("ConsoleDialog").gameObject;
            //Show or hide console
            consoleDialog.SetActive(!consoleDialog.activeSelf);
        }
    }
}
