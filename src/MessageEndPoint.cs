namespace MessageBus;

/// <summary>Provides a base class for a message end point.</summary>
public abstract class MessageEndPoint : IMessageEndPoint
{
    /// <summary>
    /// Handlers registered by derived constructors go into this registrator; the type's full name
    /// appears in error messages.
    /// </summary>
    private readonly MessageRegistrator _registrator;

    protected MessageEndPoint()
    {
        // The error callback is bound before derived constructors register their handlers.
        _registrator = new(UnhandledError, GetType().FullName!);
    }

    /// <summary>Gets if an event is handled by this end point.</summary>
    /// <param name="event">Defines the event type that may or may not be handled by this end point.</param>
    /// <returns>Returns <c>true</c> if the supplied event type is handled by this end point; <c>false</c> if not.</returns>
    public bool CanHandle(Event @event) =>
        _registrator.CanHandle(@event.GetType());

    /// <summary>Handles a message.</summary>
    /// <param name="message">Defines the message to handle.</param>
    /// <returns>Returns the <see cref="Task"/> object.</returns>
    public Task Handle(Message message)
        => _registrator.Handle(message);

    /// <summary>Abstract method that must be implemented by the message end point. Handles exceptions in message processing.</summary>
    /// <param name="exception">Provides the arguments for the unhandled exception event.</param>
    /// <returns>Returns a <see cref="Task"/> object.</returns>
    /// <remarks>This event should only deal with logging and such; no application logic of any kind.</remarks>
    public abstract Task UnhandledError(Exception exception);

    /// <summary>Registers a handler for the provided command type with no return value.</summary>
    /// <typeparam name="TMessage">Defines the command type to handle.</typeparam>
    /// <param name="handle">Defines the handler of the command, returning a <see cref="Task"/> object that performs the actual processing of the command.</param>
    protected void RegisterCommandHandler<TMessage>(Func<TMessage, Task> handle)
        where TMessage : Command 
        => _registrator.RegisterHandler(handle);

    /// <summary>Registers a handler for the provided event type.</summary>
    /// <typeparam name="TMessage">Defines the event type to handle.</typeparam>
    /// <param name="handle">Defines the handler of the command, returning a <see cref="Task"/> object that performs the actual processing of the event.</param>
    protected void RegisterEventHandler<TMessage>(Func<TMessage, Task> handle)
        where TMessage : Event
        => _registrator.RegisterHandler(handle);
}
