using System;
using System.IO;
using System.Linq;
using RulesLibrary.Contracts;
using UnityEngine;

/// <summary>
/// IGameLogicLogger - Part of RulesLibrary.Contracts
/// 
/// This class provides a service to the HexGridStandard to Log
/// to a central file
/// </summary>
public class GameLogger : IGameLogicLogger
{
    private IFileHandler _fileHandler;
    private AzureLogHelper _azure;
    private string _id;

    public GameLogger(IFileHandler fileHandler, string location, AzureLogHelper azureHelper, string gameId)
    {
        _id = gameId;

        if (!Directory.Exists(location))
        {
            Directory.CreateDirectory(location);
        }

        // Listed before the new file is created, so the count does not include it.
        var gameNames = Directory.GetFiles(location);

        _azure = azureHelper;
        _azure?.ContinueAfterStoredRows(gameId);
        _fileHandler = fileHandler;
        try
        {
            // The next number is the count plus one, e.g. three existing logs give GameLog_4.txt.
            // Alt files also contain "GameLog_", so they add to this count.
            var namesCount = gameNames.Where(x => x.Contains("GameLog_")).Count();
            // FileMode.Create overwrites any file that already has this name.
            _fileHandler.Init(Path.Combine(location, string.Format("GameLog_{0}.txt", namesCount + 1)), FileMode.Create);
        }
        catch
        {
            // Reached only if the first Init throws. Alt names are numbered from alt files alone.
            var namesCount = gameNames.Where(x => x.Contains("GameLog_alt__")).Count();
            _fileHandler.Init(Path.Combine(location, string.Format("GameLog_alt__{0}.txt", namesCount + 1)), FileMode.Create);
        }

        // Every log starts with a header line followed by the creation date.
        _fileHandler.WriteLine("Game Log");
        _fileHandler.WriteLine(DateTime.Now.ToShortDateString());
    }

    /// <summary>
    /// Close - Contract Method
    /// 
    /// Closes all file access.
    /// </summary>
    public void Close()
    {
        // Close all file access
        _fileHandler.Close();
    }

    /// <summary>
    /// Log - Contract Method
    /// 
    /// This method must be implemented to do the work
    /// of logging. This method should not add a timestamp
    /// or any other formatting, but needs to be as raw
    /// as possible.
    /// </summary>
    /// <param name="content">string content from logger</param>
    /// <returns>True if successful. False otherwise.</returns>
    public bool Log(string content, LogLevel level = LogLevel.INFORMATION)
    {
        try
        {
            // Write adds no newline, so consecutive Log calls run together on one line.
            _fileHandler.Write(content);
            Debug.Log(content);
            HandleAzure(level, content);
            return true;
        }
        catch (Exception)
        {
            // Any failure becomes false instead of an exception, even if the file or console write
            // before it already went through.
            return false;
        }
    }

    /// <summary>
    /// LogLine - Contract Method
    /// 
    /// This method is as above, except that it must 
    /// ensure that a time stamp is added
    /// </summary>
    /// <param name="content">string content from logger</param>
    /// <returns>True if successful. False otherwise.</returns>
    public bool LogLine(string content, LogLevel level = LogLevel.INFORMATION)
    {
        try
        {
            // The stamp holds the date only, not the time. The console and table receive the
            // unstamped content.
            string timeStampedString = $"[{DateTime.Now.ToShortDateString()}] {content}";
            _fileHandler.WriteLine(timeStampedString);
            Debug.Log(content);
            HandleAzure(level, content);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void HandleAzure(LogLevel level, string content)
    {
        // A null helper turns table logging off for this logger.
        if (_azure == null)
        {
            return;
        }
        // PartitionKey is the game id, so one game's entries share a partition, which table
        // batches require. RowKey has the form "0000012_" followed by the device id.
        var entity = new AzureLogEntity()
        {
            Level = level,
            Message = content,
            PartitionKey = _id,
            RowKey = _azure.Counter + "_" + SystemInfo.deviceUniqueIdentifier
        };
        _azure.LogLine(entity);
    }
}

/// <summary>
/// The writer and reader wrap one FileStream and share its position.
/// </summary>
public class BasicFileHandler : IFileHandler, IDisposable
{
    FileStream _fileStream;
    StreamWriter _writer;
    StreamReader _reader;

    public System.Collections.Generic.IList<string> ReadAllLines()
    {
        throw new NotSupportedException();
    }

    public string ReadLine()
    {
        return _reader.ReadLine();
    }

    public bool WriteLine(string line)
    {
        // Write failures come back as false instead of being thrown.
        try
        {
            _writer.WriteLine(line);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public bool Write(string content)
    {
        try
        {
            _writer.Write(content);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public bool Init(string filename, FileMode mode)
    {
        _fileStream = new FileStream(filename, mode);
        _writer = new StreamWriter(_fileStream);
        // Each write is flushed at once, so lines already logged stay on disk if the game stops
        // suddenly.
        _writer.AutoFlush = true;
        _reader = new StreamReader(_fileStream);
        return true;
    }

    public void Close()
    {
        // The writer is closed first so its buffer is flushed before the stream closes.
        _writer.Close();
        _reader.Close();
        _fileStream.Close();
    }

    // Dispose Method - Part of the IDisposable implementation

    #region IDisposable Support

    private bool _disposedValue; // To detect redundant calls

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                // Only the stream is disposed here; the writer and reader are not.
                _fileStream.Dispose();
            }
            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }

    #endregion IDisposable Support
}
