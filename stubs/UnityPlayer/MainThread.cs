// Stand-in for the Unity player's synchronization context: what is posted to it (the continuation
// after an await in a script, an async void method's exception) runs on the main thread between
// frames. An exception there is logged and the frame goes on, as in Unity.
using System;
using System.Collections.Concurrent;
using System.Threading;

internal sealed class MainThread : SynchronizationContext
{
    internal static readonly MainThread Context = new MainThread();
    readonly ConcurrentQueue<(SendOrPostCallback, object)> _posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

    public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue((d, state));

    public override void Send(SendOrPostCallback d, object state)
    {
        if (Current == this) { d(state); return; }
        using var done = new ManualResetEventSlim();
        Post(x => { try { d(x); } finally { done.Set(); } }, state);
        done.Wait();
    }

    /// <summary>Makes this the calling thread's context and runs what was posted up to now.</summary>
    internal void Run()
    {
        SetSynchronizationContext(this);
        for (var n = _posted.Count; n > 0 && _posted.TryDequeue(out var item); n--)
        {
            try { item.Item1(item.Item2); }
            catch (Exception e) { Console.Error.WriteLine($"[player] {e}"); }
        }
    }
}
