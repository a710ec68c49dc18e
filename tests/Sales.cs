/*
 * Declares the Sales.Orders bounded context used by the broker and end point tests. AcceptOrder
 * carries a return-address header whose channel receives an OrderAccepted. OrderEndPoint records
 * through RecordingEndPoint so that tests can await what it handled.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using MessageBus.Tests;

namespace Sales.Orders;

public sealed class PlaceOrder : Command
{
}

public sealed class OrderPlaced : Event
{
}

public sealed class OrderAccepted : Message<HeaderWithEndIndicator>
{
    public OrderAccepted(HeaderWithEndIndicator header)
        : base(header)
    {
    }
}

public sealed class AcceptOrder : Command<ReturnAddressHeader<OrderAccepted>>
{
    public AcceptOrder(ReturnAddressHeader<OrderAccepted> header)
        : base(header)
    {
    }
}

/// <summary>The Sales context: replies to AcceptOrder, records PlaceOrder and every event, throws on other commands.</summary>
public sealed class OrderEndPoint : RecordingEndPoint
{
    public OrderEndPoint()
    {
        RegisterCommandHandler<AcceptOrder>(command =>
            command.Header.ResultChannel.Send(new OrderAccepted(new HeaderWithEndIndicator(Guid.NewGuid(), 1, true))).AsTask());
        RegisterCommandHandler<PlaceOrder>(Record);
        // The catch-all is registered last, and the tests expect each command to go to its first
        // matching handler, so the specific handlers must come before it.
        RegisterCommandHandler<Command>(_ => throw new InvalidOperationException());
        RegisterEventHandler<Event>(Record);
    }
}
