using System;
using System.Collections.Generic;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;

public class InGameConsole : MonoBehaviour
{
    private GameObject _myContent;
    private GameObject _myInput;
    public ConsoleHistory History;
    float _consoleHeight;
    bool _needToPost = false;

    private AutoResetEvent _logLock;

    List<string> _condition = new List<string>();
    List<string> _stacktrace = new List<string>();
    List<LogType> _type = new List<LogType>();
    /// <summary>
    /// Static so the log history outlives this component and is replayed by a new console in Start.
    /// </summary>
    static List<string> _loggedLines = new List<string>();
    private Assets.CommonComponents.IConsoleProcessor Processor;

    void Awake()
    {
        // Created signalled, so the first waiter gets through. Log messages can arrive on any
        // thread.
        _logLock = new AutoResetEvent(true);
        Application.logMessageReceivedThreaded += ApplicationOnlogMessageReceivedThreaded;
    }

    private void ApplicationOnlogMessageReceivedThreaded(string condition, string stacktrace, LogType type)
    {
        //block until we can acquire the lock
        _logLock.WaitOne();
        _logLock.Reset();

        _condition.Add(condition);
        _stacktrace.Add(stacktrace);
        _type.Add(type);

        _needToPost = true;

        //release the lock
        _logLock.Set();
    }

    public void LogException(Exception e)
    {
        ApplicationOnlogMessageReceivedThreaded(e.Message, e.StackTrace, LogType.Exception);
    }

    // Start is called before the first frame update
    void Start()
    {
        var consoleDialog = this.transform.Find("ConsoleDialog");

        _myContent = consoleDialog.Find("ConsoleList").Find("Viewport").Find("ConsoleContent").gameObject;
        _myInput = consoleDialog.Find("ConsoleInput").gameObject;
        Processor = consoleDialog.transform.GetComponent<Assets.CommonComponents.IConsoleProcessor>();

        // The history lists row heights for a recreated console.
        if (_loggedLines.Count > 0)
        {
            this.Repopulate();
        }

        // Hidden after the lookups, because Find does not reach inactive children reliably once
        // the object is deactivated.
        consoleDialog.gameObject.SetActive(false);
    }

    private bool isFocused = false;
    // Update is called once per frame
    void Update()
    {
        // Add Error to the console if game is running        
        _logLock.WaitOne();
        _logLock.Reset();

        if (_needToPost)
        {
            _needToPost = false;
            for (int i = 0; i < _condition.Count; i++)
            {
                // Each buffered entry sizes the content from its own starting height, so only the
                // last one's resize sticks.
                var rowPrefab = Resources.Load("Prefabs/ConsoleEntry");
                var originalHeight = _myContent.GetComponent<RectTransform>().GetHeight();
                var addedHeight = 0f;
                var row = AddRow(rowPrefab, _myContent.transform, _condition[i]);

                //track how much height we added so we can update in 1 shot
                addedHeight += row.GetComponent<RectTransform>().GetHeight();

                //add the stack trace if its an error
                if (_type[i] == LogType.Error || _type[i] == LogType.Exception)
                {
                    var row2 = AddRow(rowPrefab, _myContent.transform, _stacktrace[i]);
                    addedHeight += row2.GetComponent<RectTransform>().GetHeight();
                }

                //Only Resize Content if its less than the height of the scroll view if it's smaller than ScrollView resize otherwise user can scroll
                if (originalHeight < _consoleHeight)
                {
                    _myContent.GetComponent<RectTransform>().SetHeight(originalHeight + addedHeight);
                }
            }
            this._condition.Clear();
            this._type.Clear();
            this._stacktrace.Clear();
        }

        // Released before the command runs, so its log messages and errors don't wait on it.
        _logLock.Set();

        if(Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            var inputField = _myInput.GetComponent<InputField>();
            // isFocused comes from the previous frame, because pressing Enter may already have
            // taken focus from the field.
            if (!string.IsNullOrEmpty(inputField.text) && this.isFocused)
            {
                Log(inputField.text);

                Processor?.Process(inputField.text, Callback);

                inputField.text = string.Empty;
            }

            // Keeps the field focused so several commands can be typed in a row.
            inputField.Select();
         
            inputField.ActivateInputField();
        }

        this.isFocused = _myInput.GetComponent<InputField>().isFocused;
    }

    private void Callback(List<string> input)
    {
        for (int i = 0; i < input.Count; i++)
        {
            Log(input[i]);
        }
    }

    private void Log(string text)
    {
        var rowPrefab = Resources.Load("Prefabs/ConsoleEntry");
        var originalHeight = _myContent.GetComponent<RectTransform>().GetHeight();
        var addedHeight = 0f;
        var row = AddRow(rowPrefab, _myContent.transform, text);

        //track how much height we added so we can update in 1 shot
        addedHeight += row.GetComponent<RectTransform>().GetHeight();


        //Only Resize Content if its less than the height of the scroll view if it's smaller than ScrollView resize otherwise user can scroll
        if (originalHeight < _consoleHeight)
        {
            _myContent.GetComponent<RectTransform>().SetHeight(originalHeight + addedHeight);
        }
    }

    GameObject AddRow(UnityEngine.Object prefab, Transform parent, string text, bool addToHistory = true)
    {
        GameObject row = Instantiate(prefab, parent) as GameObject;
        row.GetComponentInChildren<Text>().text = text;
        var height = row.GetComponentInChildren<Text>().preferredHeight;
        row.GetComponent<RectTransform>().SetHeight(height);
        // _consoleHeight only grows, even after Clear, so the content eventually stops resizing
        // and scrolling takes over.
        _consoleHeight += height;

        // Repopulate passes false so replayed lines are not added to the history twice.
        if (addToHistory)
        {
            InGameConsole._loggedLines.Add(text);
        }
        
        return row;
    }

    void Repopulate()
    {
        var rowPrefab = Resources.Load("Prefabs/ConsoleEntry");
        var originalHeight = _myContent.GetComponent<RectTransform>().GetHeight();
        var addedHeight = 0f;

        foreach (var item in _loggedLines)
        {
            var row = AddRow(rowPrefab, _myContent.transform, item, false);
            addedHeight += row.GetComponent<RectTransform>().GetHeight();
        }

        _myContent.GetComponent<RectTransform>().SetHeight(originalHeight + addedHeight);
    }

    public void Clear()
    {
        // Destroy is deferred to the end of the frame, but the history list is emptied right away.
        foreach (Transform child in this._myContent.transform)
        {
            Destroy(child.gameObject);
        }


        _loggedLines.Clear();
    }
}
