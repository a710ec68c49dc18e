namespace MessageBus;

/// <summary>Defines a message.</summary>
public abstract class Message
{
    /// <summary>
    /// Any Message that is neither a Command nor an Event goes straight to the dead-letter channel
    /// when sent through the broker.
    /// </summary>
    protected Message()
    {
    }
}

/// <summary>Defines a message with a specific header.</summary>
/// <typeparam name="THeader">Defines the header type for the message.</typeparam>
#pragma warning disable CA1012
public abstract class Message<THeader> : Message
    where THeader : notnull
#pragma warning restore CA1012
{
    /// <summary>Gets the header for the message.</summary>
    public THeader Header { get; }

    /// <summary>
    /// The header is stored as given; the notnull constraint only limits the type argument.
    /// </summary>
    protected Message(THeader header)
    {
        Header = header;
    }
}
