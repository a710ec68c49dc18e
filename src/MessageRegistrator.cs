/*
 * Maps message types to handlers for one end point. MessageEndPoint adds handlers, CanHandle
 * answers whether any key matches, and Handle runs the first handler whose type equals the
 * message's runtime type or is a base of it. Unmatched messages and handler failures are passed to
 * the error callback.
 */
namespace MessageBus;

/// <summary>Provides a class that maps message types to invoked methods.</summary>
internal sealed class MessageRegistrator
{
    private readonly List<(Func<Type, bool> Key, Func<object, Task> Value)> _handlers = new();
    private readonly Func<Exception, Task> _errorHandler;
    private readonly string _endPointName;

    internal MessageRegistrator(Func<Exception, Task> errorHandler, string endPointName)
    {
        _errorHandler = errorHandler;
        _endPointName = endPointName;
    }

    /// <summary>
    /// The cast to TMessage holds because Handle picks this entry only when its key matches
    /// TMessage or a subclass.
    /// </summary>
    internal void RegisterHandler<TMessage>(Func<TMessage, Task> handle)
        => _handlers.Add((IsInheritedOf(typeof(TMessage)), o => handle((TMessage)o)));

    internal void RegisterHandler<TMessage>(Action<TMessage> handle)
        => _handlers.Add((
            IsInheritedOf(typeof(TMessage)),
            o =>
            {
                // A synchronous throw becomes a faulted task, so Handle's catch reports it like an
                // async failure.
                try
                {
                    handle((TMessage)o);
                    return Task.CompletedTask;
                }
                catch (Exception ex)
                {
                    return Task.FromException(ex);
                }
            }));

    internal bool CanHandle(Type messageType)
        => _handlers.Any(tuple => tuple.Key(messageType));

    internal async Task Handle(object message)
    {
        var messageType = message.GetType();
        // Order of registration decides: with Event registered before OrderPlaced, an OrderPlaced
        // message goes to the Event handler. Value is null when nothing matches.
        var selected = _handlers.FirstOrDefault(item => item.Key(messageType)).Value;
        if (selected is null)
        {
            await _errorHandler(
                new InvalidMessageException($"Endpoint \"{_endPointName}\" does not know how to process command \"{message.GetType().FullName}\".", message));
            return;
        }

        try
        {
            await selected(message);
        }
        catch (Exception ex)
        {
            await _errorHandler(ex);
        }
    }

    /// <summary>
    /// IsSubclassOf is false for implemented interfaces, so only exact or derived classes match.
    /// </summary>
    private static Func<Type, bool> IsInheritedOf(Type type)
        => messageType => messageType == type || messageType.IsSubclassOf(type);
}
