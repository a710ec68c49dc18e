/*
 * Runs one request through a broker with a dead-letter printer and the order end point. It sends
 * an event, then a command carrying a single-message reply channel, then a plain message. It waits
 * for the reply before completing the broker and the return address.
 */
using MessageBus;
using Shop.Orders;

var broker = new MessageBroker();
broker.RegisterDeadLetterChannel(message =>
{
    Console.WriteLine($"Dead letter: {message}");
    return Task.CompletedTask;
});
using var registration = broker.RegisterHandler(new OrderEndPoint());

var returnAddress = new ReturnAddress(exception =>
{
    Console.WriteLine($"Reply error: {exception.Message}");
    return Task.CompletedTask;
});
// The reply handler sets this, so the program can await the reply before completing anything.
var replied = new TaskCompletionSource();
var replyChannel = returnAddress.CreateSingleMessageChannel<OrderAccepted>(reply =>
{
    Console.WriteLine($"Reply: order {reply.OrderId} accepted");
    replied.SetResult();
    return Task.CompletedTask;
});

// The end point handles its messages in order, so the event is handled before the reply is sent.
await broker.Send(new CatalogUpdated());
Console.WriteLine("Request: place order 42");
await broker.Send(new PlaceOrder(42, returnAddress.CreateHeader(replyChannel)));
await broker.Send(new Note());

await replied.Task;
await broker.Complete();
await returnAddress.Complete();
