namespace MessageBus;

/// <summary>The exception that is thrown when a message could not be written because the message queue for the given channel was closed.</summary>
#pragma warning disable RCS1194
public class MessageQueueCompletedException : Exception
#pragma warning restore RCS1194
{
    /// <summary>
    /// Thrown by a single-message channel on its second Send. Also passed to a ReturnAddress error
    /// handler when a reply arrives for a closed handler queue.
    /// </summary>
    public MessageQueueCompletedException()
    {
    }

    public MessageQueueCompletedException(string message)
        : base(message)
    {
    }

    public MessageQueueCompletedException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
