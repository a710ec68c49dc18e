/*
 * Posts a message; MessageBroker implements Send by queueing it for dispatch.
 */
namespace MessageBus;

public interface IMessageBus
{
    Task Send(Message message);
}
