namespace MessageBus;

/// <summary>Defines a command.</summary>
public abstract class Command : Message
{
    /// <summary>
    /// Protected so only derived command types can be created; the broker routes any Command
    /// subclass by the namespace of its runtime type.
    /// </summary>
    protected Command()
    {
    }
}

/// <summary>Defines a command with a specific header.</summary>
/// <typeparam name="THeader">Defines the header type for the command.</typeparam>
#pragma warning disable CA1012
public abstract class Command<THeader> : Command
    where THeader : notnull
#pragma warning restore CA1012
{
    /// <summary>Gets the header for the command.</summary>
    public THeader Header { get; }

    /// <summary>
    /// The header is stored as given; the notnull constraint only limits the type argument and does
    /// not check the value at runtime.
    /// </summary>
    protected Command(THeader header)
    {
        Header = header;
    }
}
