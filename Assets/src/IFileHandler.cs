using System.IO;

/// <summary>
/// The file a GameLogger writes its log to.
/// </summary>
public interface IFileHandler
{
    bool Init(string filename, FileMode mode);
    bool WriteLine(string line);
    bool Write(string content);
    void Close();
}
