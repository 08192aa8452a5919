/*
 * Runs a table query to its end by following continuation tokens, gathering every segment's rows
 * into one list.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public static class TableQueryExtensions
{
    public static async Task<IList<T>> ExecuteQueryAsync<T>(this CloudTable table, TableQuery<T> query, CancellationToken ct = default(CancellationToken), Action<IList<T>> onProgress = null) where T : ITableEntity, new()
    {
        List<T> items = new List<T>();
        TableContinuationToken token = null;
        // onProgress receives the growing list after each segment; cancellation is checked only
        // between segments, and a cancelled query returns the rows read so far.
        do
        {
            TableQuerySegment<T> seg = await table.ExecuteQuerySegmentedAsync(query, token);
            token = seg.ContinuationToken;
            items.AddRange(seg);
            onProgress?.Invoke(items);
        } while (token != null && !ct.IsCancellationRequested);

        return items;
    }
}
