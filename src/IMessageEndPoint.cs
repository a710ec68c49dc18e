namespace MessageBus;

/// <summary>Defines a message end point interface.</summary>
public interface IMessageEndPoint
{
    /// <summary>Handles a message.</summary>
    /// <param name="command">Provides the command to be handled.</param>
    /// <returns>Returns the <see cref="Task"/> object.</returns>
    Task Handle(Message command);

    /// <summary>Gets if an event is handled by this end point.</summary>
    /// <param name="event">Defines the event type that may or may not be handled by this end point.</param>
    /// <returns>Returns <c>true</c> if the supplied event type is handled by this end point; <c>false</c> if not.</returns>
    bool CanHandle(Event @event);

    /// <summary>Abstract method that must be implemented by the message end point. Handles exceptions in message processing.</summary>
    /// <param name="exception">Provides the arguments for the unhandled exception event.</param>
    /// <returns>Returns a <see cref="Task"/> object.</returns>
    /// <remarks>This event should only deal with logging and such; no application logic of any kind.</remarks>
    Task UnhandledError(Exception exception);
}
