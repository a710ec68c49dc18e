/*
 * Wraps the reply channel for a message; ReturnAddress.CreateHeader calls its internal
 * constructor.
 */
namespace MessageBus.MessageHeaders;

public sealed class ReturnAddressHeader<TReturn> where TReturn : Message
{
    public IMessageChannel<TReturn> ResultChannel { get; }

    internal ReturnAddressHeader(IMessageChannel<TReturn> resultChannel)
    {
        ResultChannel = resultChannel;
    }
}
