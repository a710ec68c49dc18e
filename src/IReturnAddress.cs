using MessageBus.MessageHeaders;

namespace MessageBus;

/// <summary>
/// Call Complete on the ReturnAddress when done so its handler loops can end.
/// </summary>
public interface IReturnAddress
{
    /// <summary>Creates a single use message channel with an associated message handler.</summary>
    /// <typeparam name="TMessage">Defines the message type to accept from the channel.</typeparam>
    /// <param name="handle">Defines the message handler.</param>
    /// <returns>Returns the message channel such that other code may be associated with the channel.</returns>
    IMessageChannel<TMessage> CreateSingleMessageChannel<TMessage>(Func<TMessage, Task> handle)
        where TMessage : Message;

    /// <inheritdoc cref="CreateSingleMessageChannel{TMessage}(System.Func{TMessage,System.Threading.Tasks.Task})"/>
    IMessageChannel<TMessage> CreateSingleMessageChannel<TMessage>(IReturnMessageConsumer<TMessage> consumer)
        where TMessage : Message;

    /// <summary>Creates a message channel with an associated message handler.</summary>
    /// <typeparam name="TMessage">Defines the message type to accept from the channel.</typeparam>
    /// <param name="handle">Defines the message handler.</param>
    /// <returns>Returns the message channel such that other code may be associated with the channel.</returns>
    IMessageChannel<TMessage> CreateChannel<TMessage>(Func<TMessage, Task> handle)
        where TMessage : Message;

    /// <inheritdoc cref="CreateChannel{TMessage}(System.Func{TMessage,System.Threading.Tasks.Task})"/>
    IMessageChannel<TMessage> CreateChannel<TMessage>(IReturnMessageConsumer<TMessage> consumer)
        where TMessage : Message;

    /// <summary>Create a return address header by a message channel.</summary>
    /// <typeparam name="TMessage">Defines the message type to handle by the callback.</typeparam>
    /// <param name="channel">Defines the message channel to associate with the header.</param>
    /// <returns>Returns a return address header object that may be posted using the message queue.</returns>
    /// <seealso cref="M:MessageBus.ReturnAddress.CreateChannel``1(System.Func{``0,System.Threading.Tasks.Task})"/>
    ReturnAddressHeader<TMessage> CreateHeader<TMessage>(IMessageChannel<TMessage> channel)
        where TMessage : Message;
}
