/*
 * Asset holding a list of strings, creatable from the editor menu as SpawnConsoleHistory.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "History", menuName = "ScriptableObjects/SpawnConsoleHistory", order = 1)]
public class ConsoleHistory : ScriptableObject
{
    public List<string> Data = new List<string>();
}
