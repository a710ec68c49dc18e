/*
 * Handler object that ReturnAddress calls for each message read from its channel.
 */
namespace MessageBus;

public interface IReturnMessageConsumer<in TMessage>
{
    Task Handle(TMessage message);
}
