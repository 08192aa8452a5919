using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// A central place to store config AND save data through a centralised system
/// This means instead of repeating this logic all over the project it can be managed in one place.
/// </summary>
public static class GameConfiguration
{
    /// <summary>
    /// Both prefixes include the colon, so stored lines read "User:name" and "Pin:1234".
    /// </summary>
    private const string PinPrefix = "Pin:";
    private const string UserPrefix = "User:";

    /// <summary>
    /// Retrieves the username and pin from the configuration file
    /// </summary>
    /// <returns>[string username, string pin]</returns>
    public static (string, string) GetUserNameAndPin()
    {
        string configPath = GetConfigPath();
        string username = string.Empty;
        string pin = string.Empty;

        // A missing file gives two empty strings, never null.
        if (File.Exists(configPath))
        {
            string[] lines = File.ReadAllLines(configPath);

            foreach (string line in lines)
            {
                if (line.StartsWith(UserPrefix))
                {
                    username = line.Substring(UserPrefix.Length);
                }
                else if (line.StartsWith(PinPrefix))
                {
                    pin = line.Substring(PinPrefix.Length);
                }

                // Once both values are set, the remaining lines are not read; a duplicate key seen
                // before that point overwrites the earlier value.
                if (username.Length > 0 && pin.Length > 0)
                {
                    break;
                }
            }
        }

        // Only the returned values are trimmed; the stored lines keep any spaces.
        return (
            username.Trim(),
            pin.Trim()
        );
    }

    /// <summary>
    /// Retrieves the full configuration file path
    /// </summary>
    /// <returns></returns>
    public static string GetConfigPath()
    {
        return $"{Application.persistentDataPath}/config.txt"; // This can differ per platform
    }

    /// <summary>
    /// Gets the common save folder (when not logged in with a username)
    /// </summary>
    /// <returns></returns>
    public static string GetCommonSaveFolder()
    {
        return GetSaveFolder("NoUser");
    }

    /// <summary>
    /// Gets the save folder for a specific user
    /// </summary>
    /// <param name="user">User to fetch folder of</param>
    /// <returns></returns>
    public static string GetSaveFolder(string user)
    {
        // Null, empty or whitespace users share the "NoUser" folder. The folder is created on
        // every lookup, so callers can write into it at once.
        string username = string.IsNullOrWhiteSpace(user) ? "NoUser" : user;
        string path = $"{Application.persistentDataPath}/Saves/{username}/";
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        return path;
    }

    /// <summary>
    /// Gets all the relevant save folders to search for saves based on user context.
    /// </summary>
    /// <param name="user">The currently logged in user</param>
    /// <returns>An array of relevant save folders in order of relevance</returns>
    public static string[] GetAllSaveFolders(string user)
    {
        string userFolder = GetSaveFolder(user);
        string commonFolder = GetCommonSaveFolder();

        // The comparison ignores case, so a user named "nouser" resolves to the common folder and
        // it is returned once, not twice.
        if (userFolder.Equals(commonFolder, StringComparison.OrdinalIgnoreCase))
        {
            return new[] { userFolder };
        }

        // The user folder comes first, so its saves are found before the common ones.
        return new[]
        {
            userFolder, 
            commonFolder
        };
    }
    
    /// <summary>
    /// Writes a single line to the config
    /// </summary>
    /// <param name="prefix">Prefix of the line to write</param>
    /// <param name="line">Line to write</param>
    public static void WriteConfigLine(string prefix, string line)
    {
        string configPath = GetConfigPath();
        if (File.Exists(configPath))
        {
            List<string> lines = File.ReadAllLines(configPath).ToList();
            bool wasFound = false;
            for (int i = 0; i < lines.Count; i++)
            {
                // Every line starting with the prefix is replaced, not just the first.
                if (lines[i].StartsWith(prefix))
                {
                    wasFound = true;
                    // The colon is added here, so ("Volume", "5") writes "Volume:5".
                    lines[i] = $"{prefix}:{line}";
                }
            }

            if (!wasFound)
            {
                lines.Add($"{prefix}:{line}");
            }

            File.WriteAllLines(configPath, lines);
        }
        else
        {
            // Creates the parent folder so the first write does not depend on it already existing.
            Directory.CreateDirectory(Path.GetDirectoryName(configPath));
            File.WriteAllLines(configPath, new[] { $"{prefix}:{line}" });
        }
    }

    /// <summary>
    /// Reads a line in the configuration file as identified by the prefix
    /// </summary>
    /// <param name="prefix">Prefix to retrieve.</param>
    /// <returns>The line or null</returns>
    public static string ReadConfigLine(string prefix)
    {
        string configPath = GetConfigPath();

        // If no file we good
        if (!File.Exists(configPath))
        {
            // Null, not an empty string, means no file or no matching line.
            return null;
        }

        List<string> lines = File.ReadAllLines(configPath).ToList();
        for (int i = 0; i < lines.Count; i++)
        {
            // Returns the text between the first and second colon, e.g. "Volume:5" gives "5" and
            // "Path:a:b" gives "a".
            if (lines[i].StartsWith(prefix))
            {
                // Found!
                return lines[i].Split(new []{':'})[1];
            }
        }

        return null;
    }

    /// <summary>
    /// Writes the username and pin to the configuration file
    /// </summary>
    /// <param name="user">The username to write to the file</param>
    /// <param name="pin">The pin to write to the file</param>
    public static void WriteUserName(string user, string pin)
    {
        string configPath = GetConfigPath();
        if (File.Exists(configPath))
        {
            List<string> lines = File.ReadAllLines(configPath).ToList();
            int pinIndex = -1;
            bool wasFound = false;
            for (int i = 0; i < lines.Count; i++)
            {
                // Every User: line is rewritten, but only the index of the last Pin: line is kept.
                if (lines[i].StartsWith(UserPrefix))
                {
                    wasFound = true;
                    lines[i] = $"{UserPrefix}{user}";
                }
                else if (lines[i].StartsWith(PinPrefix))
                {
                    pinIndex = i;
                }
            }

            if (!wasFound)
            {
                lines.Add($"{UserPrefix}{user}");
            }
            
            // The pin line is changed after the loop, so removing it cannot shift indices while
            // they are being scanned.
            if (pinIndex >= 0)
            {
                // A null or empty pin deletes the stored pin instead of writing a bare "Pin:".
                if (string.IsNullOrEmpty(pin))
                {
                    lines.RemoveAt(pinIndex);
                }
                else
                {
                    lines[pinIndex] = $"{PinPrefix}{pin}";
                }
            }
            else if (!string.IsNullOrEmpty(pin))
            {
                lines.Add($"{PinPrefix}{pin}");
            }

            File.WriteAllLines(configPath, lines);
        }
        else
        {
            Directory.CreateDirectory(Path.GetDirectoryName(configPath));
            // Without a pin, the new file holds only the User: line.
            string[] lines = string.IsNullOrEmpty(pin) ? new[] {$"{UserPrefix}{user}" } : new[] {$"{UserPrefix}{user}", $"{PinPrefix}{pin}"};
            File.WriteAllLines(configPath, lines);
        }
    }
}
