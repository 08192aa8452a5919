/*
 * Collects history items in a list in the order they arrive. Finish adds the last item, and when
 * logging is on it appends every item's Message to the prefix's text file.
 */
using System.Collections.Generic;
using System.IO;
using RulesLibrary.Contracts;

namespace RulesLibrary.Implementations
{
    /// <summary>
    /// The game's history without a user interface; with logging on, Finish writes the items to
    /// "{prefix}.txt".
    /// </summary>
    public class History : IHistory
    {
        private readonly string _prefix;
        private readonly bool _log;

        public History(string prefix, bool logToFile)
        {
            _prefix = prefix;
            _log = logToFile;
        }

        public IList<HistoryItem> Items { get; } = new List<HistoryItem>();

        public IHistory Copy(bool logToFile)
        {
            var copy = new History(_prefix, logToFile);
            // The copy gets its own list but holds the same item references, and its logging flag
            // can differ from this one.
            foreach (var item in Items) copy.Items.Add(item);
            return copy;
        }

        public void Add(HistoryItem item) => Items.Add(item);

        public void Finish(HistoryItem item)
        {
            Add(item);
            // With logging off, Finish is just Add.
            if (!_log) return;
            // Append mode keeps what the file already holds and writes all items again after it.
            using (var sw = new StreamWriter($"{_prefix}.txt", true))
            {
                foreach (var hi in Items) sw.WriteLine(hi.Message);
            }
        }
    }
}
