/*
 * Keeps the game history and mirrors each item as a text row in the history panel, so items and
 * panel children stay in step. Checkpoint records the item count, and Rollback trims both back to
 * a recorded count. With file logging on, Finish writes every item to the prefix file and renames
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RulesLibrary.Contracts;
using TMPro;
using UnityEngine;

public class UnityHistory : IHistory
{
    public List<int> _checkpoints;

    private GameManager Manager;
    private string file;
    private string _prefix;
    private bool log;

    public UnityHistory(GameManager manager, string prefix, bool logToFile, IList<HistoryItem> items = null, List<int> checkpoints = null)
    {
        _checkpoints = checkpoints ?? new List<int>(100);

        Manager = manager;
        log = logToFile;

        if (logToFile)
        {
            // With logging on, capacity is twice the seed count or 1000 without seeds, e.g. 40
            // seed items give 80.
            Items = new List<HistoryItem>(items == null ? 1000 : items.Count * 2);
        }
        else
        {
            Items = new List<HistoryItem>();
        }
        _prefix = prefix;
        if (logToFile)
            file = $"{prefix}.txt";

        if (items != null)
        {
            foreach (var i in items)
            {
                // Seed items go through Add so each one also gets a panel row.
                Add(i);
            }
        }
    }

    public IList<HistoryItem> Items { get; set; }

    public IHistory Copy(bool logToFile)
    {
        // The copy gets every checkpoint but carries items only when logging. Those items are
        // added to the list directly, so no panel rows are created for them.
        var hc = new UnityHistory(Manager, _prefix, logToFile);
        foreach (var cp in _checkpoints)
            hc._checkpoints.Add(cp);
        if (logToFile)
        {
            foreach (var historyItem in Items)
            {
                hc.Items.Add(historyItem);
            }
        }
        return hc;
    }

    public void Add(HistoryItem item)
    {
        Items.Add(item);
        try
        {
            var entryPrefab = Resources.Load("Prefabs/Building_Help_Entry");
            var go = UnityEngine.Object.Instantiate(entryPrefab, Manager.UiMap.HistoryPanel.History.HistoryListContent.transform) as GameObject;
            if (go != null)
            {
                go.GetComponent<TextMeshProUGUI>().text = item.Message;
            }
        }
        catch (Exception x)
        {
            Debug.Log(x.Message);
            Debug.Log(x.StackTrace);
        }
    }

    public void Checkpoint()
    {
        _checkpoints.Add(Items.Count);
    }

    public void Rollback(int count)
    {
        if (count > 2 || count < 0)
        {
            throw new ArgumentOutOfRangeException("this supports either 1 or 2 for now");
        }
        if (_checkpoints.Count == 0) return;
        // A count of 1 trims to the last checkpoint and keeps it. A count of 2 drops the last
        // checkpoint and trims to the one before, e.g. checkpoints [3, 7] with count 2 leave 3
        // items and checkpoints [3].
        var rollbackTo = count == 1 ? _checkpoints[_checkpoints.Count - 1] : _checkpoints[_checkpoints.Count - 2];
        if (count == 2)
        {
            _checkpoints.RemoveAt(_checkpoints.Count - 1);
        }

        var content = Manager.UiMap.HistoryPanel.History.HistoryListContent;
        var childIndex = content.transform.childCount - 1;
        // Removes one panel row from the end for each item removed, relying on rows and items
        // matching one to one.
        while (Items.Count > rollbackTo)
        {
            GameObject.Destroy(content.transform.GetChild(childIndex--).gameObject);
            Items.RemoveAt(Items.Count - 1);
        }
    }

    public void Finish(HistoryItem item)
    {
        Add(item);
        if (log)
        {
            using (var sw = new StreamWriter(file, true))
            {
                foreach (var hi in Items)
                {
                    sw.WriteLine(hi.Message);
                }
            }

            // The writer appends to any earlier text in the file, and File.Move throws if the
            // finished file already exists.
            File.Move(file, _prefix + "_finished.txt");
        }
    }
}
