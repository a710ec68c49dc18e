namespace MessageBus;

/// <summary>Used internally to get a unregister object. Use when you no longer need a message endpoint.</summary>
internal class DisposableObject : IDisposable
{
    private Action? _dispose;

    /// <summary>
    /// The action runs at most once, on the first Dispose.
    /// </summary>
    public DisposableObject(Action dispose)
    {
        _dispose = dispose;
    }

    public void Dispose()
    {
        // Exchanging the field for null before invoking keeps concurrent or repeated Dispose calls
        // from running the action twice.
        Interlocked.Exchange(ref _dispose, null)?.Invoke();
    }
}
