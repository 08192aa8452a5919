/*
 * Table entity holding one feedback record, with its state, title, feedback text and game id
 * stored beside TableEntity's keys.
 */
using Microsoft.WindowsAzure.Storage.Table;

namespace Assets.CommonComponents
{
    public class FeedbackEntity : TableEntity
    {
        public string State { get; set; }

        public string Title { get; set; }

        public string Feedback { get; set; }

        public string GameId { get; set; }
    }
}
