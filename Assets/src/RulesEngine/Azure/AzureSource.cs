/*
 * Saves game states to Azure Storage. The state text goes into a blob, and a table entity keyed by
 * account (PartitionKey) and save name (RowKey) records that blob's name. WriteInfo uploads the
 * blob and then upserts the entity. ReadInfo looks up the entity and downloads the blob it names.
 * GetGames merges local save files with the account's table entries. Every cloud call except
 * ClearTable, UploadBinary and the constructor's setup is skipped when Account.IsConnected is
 * false.
 */
using RulesEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;
using NLog;

namespace RulesEngine.Azure
{
    public class AzureSource
    {
        private CloudStorageAccount storageAccount;
        private CloudTableClient tableClient;
        private CloudTable table;
        private CloudBlobClient blobClient;
        private CloudBlobContainer blobContainer; 
        
        public AzureSource(string connectionString, string tableName, string blobName)
        {
            // CloudStorageAccount.Parse throws on a malformed connection string. The blob
            // container is only created later, in WriteInfo.
            storageAccount = CloudStorageAccount.Parse(connectionString);
            tableClient = storageAccount.CreateCloudTableClient();
            table = tableClient.GetTableReference(tableName);
            // Not awaited here; WriteInfo awaits the table and the blob container before it writes.
            table.CreateIfNotExistsAsync();
            blobClient = storageAccount.CreateCloudBlobClient();
            blobContainer = blobClient.GetContainerReference(blobName);
        }

        public void ClearTable()
        {
            // The delete task is not kept, so this returns before the table is gone.
            table.DeleteAsync();
        }
        
        public async Task<string> ReadInfo(string accountId, string gameName)
        {
            if (!ShouldContinue())
            {
                // Being offline gives the same null result as a missing save.
                return null;
            }
            var retrieveOperation = TableOperation.Retrieve<GameEntity>(accountId, gameName);
            var result = await table.ExecuteAsync(retrieveOperation);
            if (result.Result != null)
            {
                // GameInfo holds the blob name, not the state itself.
                var key = (result.Result as GameEntity)?.GameInfo;
                return key == null ? null : await GetTextFromBlob(key);
            }
            Console.WriteLine("The game could not be retrieved.");
            return null;
        }

        public void UploadBinary(string path, string build, string fileName)
        {
            var blob = blobContainer.GetBlockBlobReference(fileName);
            blob.Metadata["Build"] = build;
            // Build metadata is set on the reference before the upload starts. The upload task is
            // not awaited, so the method returns before the file is sent.
            blob.UploadFromFileAsync(path);
        }

        public async Task<bool> WriteInfo(string gameState, string accountId, string saveName)
        {
            if (!ShouldContinue())
            {
                return false;
            }
            // The tick count makes each write a new blob. The entity is then pointed at the newest
            // blob, and older blobs for the same save remain.
            var blobName = string.Format("{0}_{1}_{2}", accountId, saveName, DateTime.Now.Ticks);
            await table.CreateIfNotExistsAsync();
            await blobContainer.CreateIfNotExistsAsync();
            // The blob is written before the entity, so the table never names a blob that has not
            // been uploaded.
            await CreateBlobEntry(blobName, gameState);
            // InsertOrReplace overwrites any earlier entity with the same account and save name.
            var operation = TableOperation.InsertOrReplace(new GameEntity(accountId, saveName, blobName));
            await table.ExecuteAsync(operation);
            return true;
        }

        public async Task<List<(string name, string path, DateTime date, bool isLocal)>> GetGames(string account)
        {
            var gamesList = new List<(string name, string path, DateTime date, bool isLocal)>();
            foreach (var folder in GameConfiguration.GetAllSaveFolders(account))
            {
                // Local entries use the file name without extension as the name, the full path as
                // the path, and the local last-write time.
                gamesList.AddRange(Directory.GetFiles(folder).Select(x => (Path.GetFileNameWithoutExtension(x), x, File.GetLastWriteTime(x), true)));
            }

            if (!ShouldContinue())
            {
                // When offline, the local list is returned without the sorting applied below.
                return gamesList;
            }

            var partFilter = TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, account);
            var query = new TableQuery<GameEntity>().Where(partFilter);
            // Cloud entries use RowKey as both name and path, and the entity Timestamp converted
            // to UTC as the date.
            var list = ((await table.ExecuteQueryAsync(query)).Select(x => (x.RowKey,x.RowKey, x.Timestamp.UtcDateTime, false))).ToList();
            gamesList.AddRange(list);
            // Sorting by name and then by path keeps a local and a cloud save of the same name
            // next to each other.
            return gamesList.OrderBy(x=>x.name).ThenBy(x=>x.path).ToList();
        }
        
        private async Task<string> GetTextFromBlob(string fileName)
        {
            var blob = blobContainer.GetBlockBlobReference(fileName);
            return await blob.DownloadTextAsync();
        }

        private async Task CreateBlobEntry(string fileName, string text)
        {
            var blob = blobContainer.GetBlockBlobReference(fileName);
            await blob.UploadTextAsync(text);
        }

        private bool ShouldContinue() => Account.IsConnected;

        public class GameEntity : TableEntity
        {
            public string GameInfo { get; set; }
        
            public GameEntity(string gameId, string gameTurn, string gameInfo)
            {
                PartitionKey = gameId;
                RowKey = gameTurn;
                GameInfo = gameInfo;
            }

            /// <summary>
            /// The table SDK needs a parameterless constructor to build entities from Retrieve and
            /// query results.
            /// </summary>
            public GameEntity()
            {
            }
        }
    }
}
