/*
 * A log entry whose Message is public, while the player id and time stamp stay private fields set
 * only by the constructors.
 */
using System;

namespace RulesLibrary.Contracts
{
    public struct HistoryItem :IHistoryItem
    {
        private Guid PlayerId;
        public string Message;
        private DateTime TimeStamp;
        public HistoryItem(Guid id, string message, DateTime time)
        {
            PlayerId = id;
            Message = message;
            TimeStamp = time;
        }

        /// <summary>
        /// Uses a fresh random Guid rather than a player id, and local time from DateTime.Now.
        /// </summary>
        public HistoryItem(string message)
        {
            PlayerId = Guid.NewGuid();
            Message = message;
            TimeStamp = DateTime.Now;
        }
    }
}
