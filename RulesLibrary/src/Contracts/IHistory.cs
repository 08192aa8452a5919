/*
 * Keeps a list of history items that are added and finished; the list can be copied with or
 * without file logging.
 */
using System.Collections.Generic;
using RulesLibrary.Rules;

namespace RulesLibrary.Contracts
{
	public interface IHistory
	{
		IList<HistoryItem> Items { get; }

		IHistory Copy(bool logToFile);

		void Add(HistoryItem item);

		void Finish(HistoryItem item);
	}
}
