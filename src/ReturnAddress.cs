using MessageBus.MessageHeaders;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace MessageBus;

/// <summary>Provides a message return address for an instance of the <see cref="ReturnAddress"/> class.</summary>
public sealed class ReturnAddress : IReturnAddress
{
    private readonly Func<Exception, Task> _errorHandle;
    /// <summary>
    /// Weak keys: once a caller drops a channel, its entry can be collected. The Handler finalizer
    /// then completes its queue so the handler task can end.
    /// </summary>
    private readonly ConditionalWeakTable<MessageChannel, Handler> _handles;
    private readonly Channel<ReturnMessage> _channel;
    private readonly Task _runner;

    internal int HandlerCount => _handles.Count();

    /// <summary>
    /// Provides a constructor of the class <see cref="ReturnAddress"/> that takes a handler that is called
    /// asynchronously if an exception is thrown when the return message is processed.
    /// </summary>
    /// <param name="errorHandle">Defines a handler of exceptions thrown during the processing of the return message.</param>
    /// <exception cref="T:System.ArgumentNullException">Is thrown when the supplied handler is <c>null</c>.</exception>
    /// <remarks>The asynchronous code can fail, in which case the handler is called. Therefore you need to take precaution to catch exceptions in the handler.</remarks>
    public ReturnAddress(Func<Exception, Task> errorHandle)
    {
        _errorHandle = errorHandle ?? throw new ArgumentNullException(nameof(errorHandle));
        _handles = new ConditionalWeakTable<MessageChannel, Handler>();
        // One shared queue with a single reader keeps replies in arrival order across all channels
        // of this return address.
        _channel = Channel.CreateUnbounded<ReturnMessage>(new UnboundedChannelOptions { SingleReader = true });
        _runner = Task.Run(async () =>
        {
            await foreach (var returnMessage in _channel.Reader.ReadAllAsync())
            {
                var messageChannel = returnMessage.Channel;
                var message = returnMessage.InternalMessage;
                // Happens when the channel is not registered with this return address, such as one
                // already collected.
                if (!_handles.TryGetValue(messageChannel, out var handler))
                {
                    await errorHandle(new InvalidOperationException());
                    continue;
                }

                try
                {
                    // The write fails with ChannelClosedException once the handler has been
                    // disposed, e.g. a second reply to a single-use channel.
                    await handler.Writer.WriteAsync(message);
                }
                catch (ChannelClosedException)
                {
                    await errorHandle(new MessageQueueCompletedException(string.Format(Properties.Resources.MessageQueueWasClosed, message)));
                    continue;
                }

                // A single-use channel's handler queue is closed after its first reply, so that
                // reply is the last one handled.
                if (messageChannel.IsAutoCompleted())
                {
                    handler.Dispose();
                }
            }
        });
    }

    /// <summary>Creates a single use message channel with an associated message handler.</summary>
    /// <typeparam name="TMessage">Defines the message type to accept from the channel.</typeparam>
    /// <param name="handle">Defines the message handler.</param>
    /// <returns>Returns the message channel such that other code may be associated with the channel.</returns>
    public IMessageChannel<TMessage> CreateSingleMessageChannel<TMessage>(Func<TMessage, Task> handle)
        where TMessage : Message
    {
        // The channel is registered before it is returned, so a reply sent right away already
        // finds its handler.
        var channel = new AutoClosedMessageChannel<TMessage>(_channel.Writer);
        RegisterMessageChannel(channel, handle);
        return channel;
    }

    public IMessageChannel<TMessage> CreateSingleMessageChannel<TMessage>(IReturnMessageConsumer<TMessage> consumer)
        where TMessage : Message
    {
        var channel = new AutoClosedMessageChannel<TMessage>(_channel.Writer);
        RegisterMessageChannel(channel, consumer);
        return channel;
    }

    /// <summary>Creates a message channel with an associated message handler.</summary>
    /// <typeparam name="TMessage">Defines the message type to accept from the channel.</typeparam>
    /// <param name="handle">Defines the message handler.</param>
    /// <returns>Returns the message channel such that other code may be associated with the channel.</returns>
    public IMessageChannel<TMessage> CreateChannel<TMessage>(Func<TMessage, Task> handle)
        where TMessage : Message
    {
        var channel = new MessageChannel<TMessage>(_channel.Writer);
        RegisterMessageChannel(channel, handle);
        return channel;
    }

    public IMessageChannel<TMessage> CreateChannel<TMessage>(IReturnMessageConsumer<TMessage> consumer)
        where TMessage : Message
    {
        var channel = new MessageChannel<TMessage>(_channel.Writer);
        RegisterMessageChannel(channel, consumer);
        return channel;
    }

    /// <summary>Create a return address header by a message channel.</summary>
    /// <typeparam name="TMessage">Defines the message type to handle by the callback.</typeparam>
    /// <param name="channel">Defines the message channel to associate with the header.</param>
    /// <returns>Returns a return address header object that may be posted using the message queue.</returns>
    /// <seealso cref="M:MessageBus.ReturnAddress.CreateChannel``1(System.Func{``0,System.Threading.Tasks.Task})"/>
    public ReturnAddressHeader<TMessage> CreateHeader<TMessage>(IMessageChannel<TMessage> channel)
        where TMessage : Message
    {
        return new ReturnAddressHeader<TMessage>(channel);
    }

    /// <summary>
    /// Order matters: the runner must finish routing queued replies before the handler queues are
    /// closed. Then it waits for every handler task to finish.
    /// </summary>
    public async Task Complete()
    {
        _channel.Writer.Complete();
        await _runner;
        // A snapshot array is taken so Dispose and the later wait act on the same set of handlers.
        var handlers = _handles.Select(item => item.Value).ToArray();
        foreach (var item in handlers)
        {
            item.Dispose();
        }

        await Task.WhenAll(handlers.Select(item => item.Completion));
    }

    private void RegisterMessageChannel<TMessage>(MessageChannel messageChannel, Func<TMessage, Task> handle)
        where TMessage : Message
    {
        // The consumer's loop gets its own queue, so a slow consumer does not block routing for
        // other channels.
        var channel = Channel.CreateUnbounded<Message>(new UnboundedChannelOptions { SingleReader = true });
        var task = Task.Run(async () =>
        {
            await foreach (var item in channel.Reader.ReadAllAsync())
            {
                try
                {
                    await handle((TMessage)item);
                }
                catch (Exception ex)
                {
                    // Handler exceptions go to the error callback so the loop keeps running for
                    // later replies.
                    await _errorHandle(ex);
                }
            }
        });
        _handles.Add(messageChannel, new Handler(channel.Writer, task));
    }

    private void RegisterMessageChannel<TMessage>(MessageChannel messageChannel, IReturnMessageConsumer<TMessage> consumer)
        where TMessage : Message
    {
        // Same as the delegate overload, but each reply is handed to the consumer's Handle.
        var channel = Channel.CreateUnbounded<Message>(new UnboundedChannelOptions { SingleReader = true });
        var task = Task.Run(async () =>
        {
            await foreach (var item in channel.Reader.ReadAllAsync())
            {
                try
                {
                    await consumer.Handle((TMessage)item);
                }
                catch (Exception ex)
                {
                    await _errorHandle(ex);
                }
            }
        });
        _handles.Add(messageChannel, new Handler(channel.Writer, task));
    }

    /// <summary>
    /// Owns the writer of one consumer queue; completing it ends the consumer loop after queued
    /// items are drained.
    /// </summary>
    private sealed class Handler : IDisposable
    {
        private bool _disposed;

        internal ChannelWriter<Message> Writer { get; }

        internal Task Completion { get; }

        internal Handler(ChannelWriter<Message> writer, Task handlerTask)
        {
            Writer = writer;
            Completion = handlerTask;
        }

        public void Dispose()
        {
            DisposePart();
            GC.SuppressFinalize(this);
        }

        private void DisposePart()
        {
            if (!_disposed)
            {
                // TryComplete, because the runner, Complete or the finalizer may each close the
                // writer.
                _ = Writer.TryComplete();
            }

            _disposed = true;
        }

        /// <summary>
        /// Runs when the table entry is collected, so abandoned channels do not leave their handler
        /// loops waiting forever.
        /// </summary>
        ~Handler()
        {
            DisposePart();
        }
    }

    /// <summary>
    /// Struct pairing a reply with its source channel; this pairing is the only routing data the
    /// runner has.
    /// </summary>
    internal readonly struct ReturnMessage
    {
        internal MessageChannel Channel { get; }

        internal Message InternalMessage { get; }

        internal ReturnMessage(MessageChannel channel, Message internalMessage)
        {
            Channel = channel;
            InternalMessage = internalMessage;
        }
    }
}
