namespace MessageBus;

/// <summary>Thrown when a message could not be processed and was delegated to the dead message channel.</summary>
#pragma warning disable RCS1194
public class DeadMessageException : Exception
#pragma warning restore RCS1194
{
    /// <summary>Gets the dead message.</summary>
    public Message DeadMessage { get; }

    /// <summary>
    /// The message text embeds the message's ToString result, so a type without an override shows
    /// only its type name.
    /// </summary>
    public DeadMessageException(Message deadMessage)
        : base($"Message \"{deadMessage}\" was posted in the dead letter channel.")
    {
        DeadMessage = deadMessage;
    }
}
