using UnityEngine;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;

namespace Assets.CommonComponents
{
    /// <summary>
    /// generic helper for logging in Azure
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class AzureTableHelper<T> where T : TableEntity
    {
        private CloudStorageAccount storageAccount;
        private CloudTableClient tableClient;
        private CloudTable table;

        public AzureTableHelper(string connection, string tablename)
        {
            // Retrieve storage account from connection string.
            storageAccount = CloudStorageAccount.Parse(connection);

            tableClient = storageAccount.CreateCloudTableClient();
            table = tableClient.GetTableReference(tablename);
            // Not awaited here: each insert waits for it, so none runs before the table exists.
            _created = table.CreateIfNotExistsAsync();
        }

        private readonly System.Threading.Tasks.Task _created;

        public void LogEntity(T contents)
        {
            TableOperation insertOperation = TableOperation.Insert(contents);
            // Fire-and-forget: failures, including a duplicate key under Insert, are not reported
            // to the caller.
            _created.ContinueWith(_ => table.ExecuteAsync(insertOperation));

        }
    }
}
