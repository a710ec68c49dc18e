using System.Threading.Channels;

namespace MessageBus.Tests;

/// <summary>An end point that records the messages it handles and the errors it is given.</summary>
public abstract class RecordingEndPoint : MessageEndPoint
{
    private readonly Channel<object> _seen = Channel.CreateUnbounded<object>();

    public override Task UnhandledError(Exception exception) => Record(exception);

    /// <summary>Waits for the next message or error that this end point recorded.</summary>
    public Task<object> Next() => _seen.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5));

    protected Task Record(object item) => _seen.Writer.WriteAsync(item).AsTask();
}
