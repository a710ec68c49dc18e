using System.Threading.Channels;

namespace MessageBus;

/// <summary>Represents a channel where messages arrives.</summary>
internal abstract class MessageChannel
{
    /// <summary>
    /// True marks a channel whose handler the return-address runner disposes after the first
    /// delivered message.
    /// </summary>
    internal abstract bool IsAutoCompleted();
}

/// <summary>Represents a channel where messages arrives asynchronously.</summary>
/// <typeparam name="TMessage">Defines the message type passed via the channel.</typeparam>
internal class MessageChannel<TMessage> : MessageChannel, IMessageChannel<TMessage>
    where TMessage : Message
{
    private readonly ChannelWriter<ReturnAddress.ReturnMessage> _writer;

    /// <summary>
    /// All channels of one ReturnAddress share its writer; each message carries its source channel
    /// so the runner can find the matching handler.
    /// </summary>
    public MessageChannel(ChannelWriter<ReturnAddress.ReturnMessage> writer)
    {
        _writer = writer;
    }

    /// <summary>
    /// The message is tagged with this channel instance, which is the key used to look up its
    /// handler.
    /// </summary>
    public ValueTask Send(TMessage message)
    {
        return _writer.WriteAsync(new ReturnAddress.ReturnMessage(this, message));
    }

    internal override bool IsAutoCompleted()
    {
        return false;
    }
}

/// <summary>Represents a channel where only one message arrives asynchronously.</summary>
/// <typeparam name="TMessage">Defines the message type passed via the channel.</typeparam>
internal sealed class AutoClosedMessageChannel<TMessage> : MessageChannel, IMessageChannel<TMessage>
    where TMessage : Message
{
    private readonly ChannelWriter<ReturnAddress.ReturnMessage> _writer;
    /// <summary>
    /// Set to 1 by the first Send; the value 0 means nothing has been sent yet.
    /// </summary>
    private int _isOnlyOne;

    public AutoClosedMessageChannel(ChannelWriter<ReturnAddress.ReturnMessage> writer)
    {
        _writer = writer;
    }

    internal override bool IsAutoCompleted()
    {
        return true;
    }

    public ValueTask Send(TMessage message)
    {
        // Only the first caller wins the exchange, even when callers race.
        if (Interlocked.Exchange(ref _isOnlyOne, 1) == 0)
        {
            return _writer.WriteAsync(new ReturnAddress.ReturnMessage(this, message));
        }

        // A second Send throws at once instead of returning a faulted task.
        throw new MessageQueueCompletedException(string.Format(Properties.Resources.MessageQueueWasClosed, message));
    }
}
