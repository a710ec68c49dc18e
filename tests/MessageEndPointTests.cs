/*
 * Calls an order end point directly, without a broker, and reads back the errors and messages it
 * recorded, in order.
 */
using MessageBus.MessageHeaders;
using Sales.Orders;
using SalesReports;

namespace MessageBus.Tests;

public class MessageEndPointTests
{
    [Fact]
    public async Task Message_goes_to_its_first_handler_and_errors_go_to_UnhandledError()
    {
        var orders = new OrderEndPoint();
        var unhandled = new OrderAccepted(new HeaderWithEndIndicator(Guid.NewGuid(), 1, true));
        var command = new PlaceOrder();

        await orders.Handle(unhandled);
        await orders.Handle(new RunReport());
        await orders.Handle(command);

        Assert.Same(unhandled, Assert.IsType<InvalidMessageException>(await orders.Next()).InvalidMessage);
        // RunReport falls to the catch-all Command handler, which throws.
        Assert.IsType<InvalidOperationException>(await orders.Next());
        Assert.Same(command, await orders.Next());
    }
}
