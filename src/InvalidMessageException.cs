namespace MessageBus;

/// <summary>Thrown when a message could not be processed because it was not found to be handled by registered end points.</summary>
public class InvalidMessageException : Exception
{
    /// <summary>Gets the message.</summary>
    public object InvalidMessage { get; }

    /// <summary>
    /// Internal so only the bus raises it; the payload stays an object because the failing value
    /// need not be a Message.
    /// </summary>
    internal InvalidMessageException(object invalidMessage)
    {
        InvalidMessage = invalidMessage;
    }

    internal InvalidMessageException(string message, object invalidMessage)
        : base(message)
    {
        InvalidMessage = invalidMessage;
    }
}
