/*
 * Typed send side of a reply channel; MessageChannel classes wrap each message for ReturnAddress.
 */
namespace MessageBus;

public interface IMessageChannel<in TMessage>
{
    ValueTask Send(TMessage message);
}
