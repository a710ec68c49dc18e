using MessageBus;
using MessageBus.MessageHeaders;

namespace Shop.Orders;

/// <summary>Asks for an order; the end point replies to the header's return address.</summary>
public sealed class PlaceOrder : Command<ReturnAddressHeader<OrderAccepted>>
{
    public int OrderId { get; }

    public PlaceOrder(int orderId, ReturnAddressHeader<OrderAccepted> header)
        : base(header)
    {
        OrderId = orderId;
    }
}

/// <summary>The reply to <see cref="PlaceOrder"/>, the only one of its series.</summary>
public sealed class OrderAccepted : Message<HeaderWithEndIndicator>
{
    public int OrderId { get; }

    public OrderAccepted(int orderId)
        : base(new HeaderWithEndIndicator(Guid.NewGuid(), 1, true))
    {
        OrderId = orderId;
    }
}

public sealed class CatalogUpdated : Event
{
}

/// <summary>A message that is neither a command nor an event, so the broker hands it to the dead-letter channel.</summary>
public sealed class Note : Message
{
}

/// <summary>The end point of the Shop bounded context.</summary>
public sealed class OrderEndPoint : MessageEndPoint
{
    public OrderEndPoint()
    {
        RegisterCommandHandler<PlaceOrder>(async command =>
        {
            Console.WriteLine($"End point: order {command.OrderId} placed");
            await command.Header.ResultChannel.Send(new OrderAccepted(command.OrderId));
        });
        RegisterEventHandler<CatalogUpdated>(_ =>
        {
            Console.WriteLine("End point: catalog updated");
            return Task.CompletedTask;
        });
    }

    public override Task UnhandledError(Exception exception)
    {
        Console.WriteLine($"End point error: {exception.Message}");
        return Task.CompletedTask;
    }
}
