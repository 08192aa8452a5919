using System;
using System.Collections.Generic;

namespace Assets.CommonComponents
{
    /// <summary>
    /// Runs a command typed into the in-game console; lines to show come back through the callback.
    /// </summary>
    public interface IConsoleProcessor
    {
        void Process(string commandLine, Action<List<string>> lockSafePostback = null);
    }
}
