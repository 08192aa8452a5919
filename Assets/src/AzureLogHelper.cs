using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using RulesLibrary.Contracts;
using System.Collections.Generic;
using System.Threading.Tasks;
using LogLevel = RulesLibrary.Contracts.LogLevel;

public class AzureLogEntity : TableEntity
{
    public LogLevel Level { get; set; }
    public string Message { get; set; }

    public override IDictionary<string, EntityProperty> WriteEntity(OperationContext operationContext)
    {
        var properties = base.WriteEntity(operationContext);
        properties["Level"] = new EntityProperty((int)Level);
        return properties;
    }

    public override void ReadEntity(IDictionary<string, EntityProperty> properties, OperationContext operationContext)
    {
        base.ReadEntity(properties, operationContext);
        EntityProperty level;
        if (properties.TryGetValue("Level", out level) && level.Int32Value.HasValue)
        {
            Level = (LogLevel)level.Int32Value.Value;
        }
    }
}

public class AzureLogHelper
{
    /// <summary>
    /// Static, so turning it off stops every helper. Entries logged while it is off are dropped,
    /// not queued. Read at start from the LogNetwork line that CommonSettings writes to config.txt.
    /// </summary>
    public static bool SendNetworkLogs = GameConfiguration.ReadConfigLine("LogNetwork") != false.ToString();

    private CloudStorageAccount storageAccount;
    private CloudTableClient tableClient;
    private CloudTable table;
    private int _batchCount;
    private List<AzureLogEntity> _LogLines;

    private int _counter;
    public string Counter
    {
        get
        {
            // Each read advances the counter: 0000001, then 0000002. The zero padding keeps string
            // order equal to numeric order up to seven digits.
            _counter++;
            return _counter.ToString().PadLeft(7, '0');
        }
    }

    public AzureLogHelper(string connection, int batchCount = 10)
    {
        _LogLines = new List<AzureLogEntity>(batchCount * 2);
        _batchCount = batchCount;
        storageAccount = CloudStorageAccount.Parse(connection);
        tableClient = storageAccount.CreateCloudTableClient();
        table = tableClient.GetTableReference("dalnolixlogs");
        table.CreateIfNotExistsAsync();
    }

    /// <summary>
    /// Numbers the rows after those the game's earlier sessions stored, so a loaded game's rows are
    /// not refused as duplicates; without a storage server the numbers start at 1.
    /// </summary>
    public void ContinueAfterStoredRows(string gameId)
    {
        if (!SendNetworkLogs)
        {
            return;
        }
        // Only the row keys are fetched: the rows are counted, not read.
        var query = new TableQuery<AzureLogEntity>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, gameId)).Select(new[] { "RowKey" });
        // No retries for the table here, so a missing storage server does not hold the game's start.
        var once = new TableRequestOptions { RetryPolicy = new Microsoft.WindowsAzure.Storage.RetryPolicies.NoRetry() };
        var stored = Task.Run(async () => { await table.CreateIfNotExistsAsync(once, null); return (await table.ExecuteQueryAsync(query)).Count; });
        _counter = stored.ContinueWith(x => x.IsFaulted ? 0 : x.Result).Result;
    }

    public void LogLine(AzureLogEntity contents)
    {
        if (!SendNetworkLogs)
        {
            return;
        }

        _LogLines.Add(contents);
        // Entries stay in memory until the batch size is reached, then go out together as one
        // batch.
        if (_LogLines.Count >= _batchCount)
        {
            var batch = new TableBatchOperation();
            foreach (var line in _LogLines)
            {
                batch.Insert(line);
            }

            table.ExecuteBatchAsync(batch);
            _LogLines.Clear();
        }
    }
}
