using FunctionalProgramming;
using System.Linq;
using System.Threading.Channels;

namespace MessageBus;

/// <summary>Defines a message broker, dispatches messages to registered message endpoints.</summary>
public class MessageBroker : IMessageBus
{
    /// <summary>
    /// Single reader: only the dispatch loop started in the constructor reads this queue, so
    /// messages are dispatched one at a time in the order they were sent.
    /// </summary>
    private readonly Channel<Message> _messageProcessor;
    private readonly Task _completed;
    /// <summary>
    /// The lists are replaced, not mutated, on registration, so the dispatch loop always iterates a
    /// complete snapshot. AddFirst gives the newest registration precedence.
    /// </summary>
    private FList<(Channel<Message> Channel, Func<Command, bool> Predicate)> _commandHandlers;
    private FList<(Channel<Message> Channel, Func<Event, bool> Predicate)> _eventHandlers;
    /// <summary>
    /// Empty until RegisterDeadLetterChannel is called; until then, messages that cannot be routed
    /// are dropped without notice.
    /// </summary>
    private Option<Channel<Message>> _defaultDeadLetterChannelRegistration;
    private Option<Task> _deadLetterTask;

    /// <summary>Creates an instance of the <see cref="MessageBroker"/> class.</summary>
    public MessageBroker()
    {
        _messageProcessor = Channel.CreateUnbounded<Message>(new UnboundedChannelOptions { SingleReader = true });
        _commandHandlers = FList<(Channel<Message> Channel, Func<Command, bool> Predicate)>.Empty;
        _eventHandlers = FList<(Channel<Message> Channel, Func<Event, bool> Predicate)>.Empty;
        // The dispatch loop ends only after Complete finishes the writer and every queued message
        // has been dispatched.
        _completed = Task.Run(async () =>
        {
            await foreach (var message in _messageProcessor.Reader.ReadAllAsync().ConfigureAwait(false))
            {
                switch (message)
                {
                    case Command command:
                        // The first matching command handler wins, and it is the most recently
                        // registered one. With no match the command goes to the dead-letter
                        // channel if one exists.
                        await _commandHandlers.FirstOrDefault(tuple => tuple.Predicate(command))
                            .Channel
                            .AsOption()
                            .Match(
                                async channel => await channel.Writer.WriteAsync(message).ConfigureAwait(false),
                                () => _defaultDeadLetterChannelRegistration
                                    .Tap(async ch => await ch.Writer.WriteAsync(message).ConfigureAwait(false)));
                        break;

                    case Event @event:
                        // Each matching end point gets the same event instance, written to the end
                        // points one after another.
                        await _eventHandlers.ForEach(async tuple =>
                        {
                            if (tuple.Predicate(@event))
                            {
                                await tuple.Channel.Writer.WriteAsync(@event).ConfigureAwait(false);
                            }
                        });
                        break;

                    default:
                        await _defaultDeadLetterChannelRegistration
                            .Tap(async ch => await ch.Writer.WriteAsync(message).ConfigureAwait(false))
                            .Ignore();
                        break;
                }
            }
        });
    }

    /// <summary>Sets the dead letter channel, where messages that could not be processed are directed.</summary>
    /// <param name="deadLetterChannel">Defines the handler for the dead letter channel. Add a throw / logging mechanism.</param>
    public void RegisterDeadLetterChannel(Func<Message, Task> deadLetterChannel)
    {
        // Calling this again replaces the channel and task; the earlier channel is completed when
        // this loop ends, after dispatch has drained, and Complete waits for both loops.
        var earlierChannel = _defaultDeadLetterChannelRegistration;
        var earlierTask = _deadLetterTask.GetOrElse(Task.CompletedTask);
        var channel = Channel.CreateUnbounded<Message>(
            new UnboundedChannelOptions { SingleReader = true, SingleWriter = true });
        // The handler runs on its own task, so a slow dead-letter handler does not hold up
        // dispatch. A handler that throws does not end the loop; Complete reports its exceptions.
        _deadLetterTask = Task.WhenAll(earlierTask, Task.Run(async () =>
        {
            var errors = new List<Exception>();
            await foreach (var message in channel.Reader.ReadAllAsync().ConfigureAwait(false))
            {
                try
                {
                    await deadLetterChannel(message).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    errors.Add(ex);
                }
            }

            _ = earlierChannel.Tap(ch => ch.Writer.TryComplete());
            if (errors.Count > 0)
            {
                throw new AggregateException(errors);
            }
        }));
        _defaultDeadLetterChannelRegistration = channel;
    }

    /// <summary>Registers an end point for message handling.</summary>
    /// <param name="endPoint">Defines the end point that handles one or more messages.</param>
    /// <returns>Returns an <see cref="IDisposable"/> object that removes the registration.</returns>
    /// <exception cref="T:System.InvalidOperationException">Throws if the end point's namespace is missing.</exception>
    public IDisposable RegisterHandler(IMessageEndPoint endPoint)
    {
        // Each end point gets its own queue and loop, so it handles its messages one at a time
        // while other end points run in parallel.
        var channel = Channel.CreateUnbounded<Message>(
            new UnboundedChannelOptions { SingleWriter = true, SingleReader = true });
        _ = Task.Run(async () =>
        {
            await foreach (var message in channel.Reader.ReadAllAsync().ConfigureAwait(false))
            {
                try
                {
                    // Exceptions are passed to UnhandledError so one failing message does not end
                    // this end point's loop.
                    await endPoint.Handle(message).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    await endPoint.UnhandledError(ex).ConfigureAwait(false);
                }
            }
        });
        // The bounded context is the first namespace segment, e.g. "Sales.Orders.Handler" gives
        // "Sales". Commands whose namespace's first segment is "Sales" are routed here, so
        // "SalesReports" does not match.
        var boundedContextName = endPoint.GetType().Namespace?.Split('.').First()
                                 ?? throw new InvalidOperationException();
        _commandHandlers = _commandHandlers.AddFirst((channel, command => command.GetType().Namespace?.Split('.').First() == boundedContextName));
        _eventHandlers = _eventHandlers.AddFirst((channel, endPoint.CanHandle));
        // Disposing removes the end point from both handler lists, then completes its queue so
        // its loop can end.
        return new DisposableObject(() =>
        {
            _commandHandlers = _commandHandlers.Filter(tuple => tuple.Channel != channel);
            _eventHandlers = _eventHandlers.Filter(tuple => tuple.Channel != channel);
            channel.Writer.Complete();
        });
    }

    /// <summary>Sends a message.</summary>
    /// <param name="message">Defines the message to send.</param>
    /// <returns>Returns a <see cref="Task"/> object.</returns>
    public async Task Send(Message message) =>
        await _messageProcessor.Writer.WriteAsync(message);

    /// <summary>Completes the message dispatcher.</summary>
    /// <returns>Returns a <see cref="Task"/> object.</returns>
    /// <remarks>Call this method when you only want to terminate the <see cref="MessageBroker"/> object.</remarks>
    public async Task Complete()
    {
        // TryComplete so a second Complete call does not throw.
        _ = _messageProcessor.Writer.TryComplete();
        // The dead-letter channel is completed only after dispatch has drained, so no late message
        // is written to a closed channel.
        _ = await _completed.ContinueWith(_ => _defaultDeadLetterChannelRegistration.Tap(ch => ch.Writer.TryComplete()));
        // Waits for the dead-letter handler to process everything that was queued, and reports a
        // fault of the dispatch loop, which the continuation above does not.
        await Task.WhenAll(_completed, _deadLetterTask.GetOrElse(Task.CompletedTask));
    }
}
