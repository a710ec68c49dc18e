/*
 * Tests the broker's routing by registering recording end points from the Sales.Orders and
 * SalesReports namespaces and reading back what each one recorded. The tests expect each command
 * to reach one end point of its bounded context, and each event to reach every end point that
 * handles it. Unrouted commands and plain messages go to the dead-letter channel, and Complete
 * awaits that handling and throws when a dead-letter handler failed.
 */
using Sales.Orders;
using SalesReports;

namespace MessageBus.Tests;

public class MessageBrokerTests
{
    /// <summary>A command of the MessageBus context, which has no end point.</summary>
    private sealed class Unrouted : Command
    {
    }

    /// <summary>
    /// Neither a command nor an event, so the tests expect it among the dead letters.
    /// </summary>
    private sealed class Note : Message
    {
    }

    [Fact]
    public async Task Command_goes_to_the_newest_end_point_of_its_bounded_context()
    {
        var broker = new MessageBroker();
        var older = new OrderEndPoint();
        var newer = new OrderEndPoint();
        broker.RegisterHandler(older);
        broker.RegisterHandler(newer);
        var command = new PlaceOrder();

        await broker.Send(command);

        // Next times out after five seconds if the command went to the older end point instead.
        Assert.Same(command, await newer.Next());
    }

    [Fact]
    public async Task Command_is_not_routed_to_a_context_whose_name_is_its_prefix()
    {
        var broker = new MessageBroker();
        var reports = new ReportEndPoint();
        broker.RegisterHandler(reports);
        // The Sales end point is registered last, so if a name prefix were enough it would be the
        // newest match for RunReport, and the reports end point would get nothing.
        broker.RegisterHandler(new OrderEndPoint());
        var report = new RunReport();

        await broker.Send(report);

        Assert.Same(report, await reports.Next());
    }

    [Fact]
    public async Task Event_reaches_every_end_point_that_handles_it()
    {
        var broker = new MessageBroker();
        var first = new OrderEndPoint();
        var second = new OrderEndPoint();
        var reports = new ReportEndPoint();
        broker.RegisterHandler(first);
        broker.RegisterHandler(second);
        broker.RegisterHandler(reports);
        var @event = new OrderPlaced();
        var report = new RunReport();

        await broker.Send(@event);
        // ReportEndPoint has no event handler, so the report comes first from reports.Next only if
        // the event was never handed to it and recorded as an error.
        await broker.Send(report);

        Assert.Same(@event, await first.Next());
        Assert.Same(@event, await second.Next());
        Assert.Same(report, await reports.Next());
    }

    [Fact]
    public async Task Complete_waits_for_the_dead_letters_of_unrouted_commands_and_plain_messages()
    {
        var broker = new MessageBroker();
        var letters = new List<Message>();
        broker.RegisterDeadLetterChannel(async message =>
        {
            // The delay makes handling outlast Send, so the letters are all there only if Complete
            // waits for pending dead letters.
            await Task.Delay(10);
            letters.Add(message);
        });
        var command = new Unrouted();
        var note = new Note();

        await broker.Send(command);
        // No end point handles this event, and the expected list shows that it does not become a
        // dead letter.
        await broker.Send(new OrderPlaced());
        await broker.Send(note);
        await broker.Complete();

        Assert.Equal(new Message[] { command, note }, letters);
    }

    [Fact]
    public async Task Dead_letters_after_one_whose_handler_throws_are_handled_and_Complete_reports_the_throw()
    {
        var broker = new MessageBroker();
        var letters = new List<Message>();
        broker.RegisterDeadLetterChannel(message =>
        {
            letters.Add(message);
            // Only the first letter throws; the note, sent second, must still be handled.
            return letters.Count == 1 ? throw new InvalidOperationException() : Task.CompletedTask;
        });
        var note = new Note();

        await broker.Send(new Unrouted());
        await broker.Send(note);

        await Assert.ThrowsAnyAsync<Exception>(broker.Complete);
        Assert.Same(note, letters[^1]);
    }

    [Fact]
    public async Task Unroutable_messages_are_dropped_without_a_dead_letter_channel()
    {
        var broker = new MessageBroker();
        var orders = new OrderEndPoint();
        broker.RegisterHandler(orders);
        var command = new PlaceOrder();

        // With no dead-letter channel, these two are dropped and must not block the command sent
        // after them.
        await broker.Send(new Unrouted());
        await broker.Send(new Note());
        await broker.Send(command);

        Assert.Same(command, await orders.Next());
    }

    [Fact]
    public async Task Disposing_a_registration_hands_its_context_to_the_older_end_point_then_to_dead_letters()
    {
        var broker = new MessageBroker();
        var letters = new List<Message>();
        broker.RegisterDeadLetterChannel(message =>
        {
            letters.Add(message);
            return Task.CompletedTask;
        });
        var older = new OrderEndPoint();
        var olderRegistration = broker.RegisterHandler(older);
        // Registered and disposed at once, so the older end point is again the newest live Sales
        // registration.
        broker.RegisterHandler(new OrderEndPoint()).Dispose();
        var first = new PlaceOrder();
        var second = new PlaceOrder();

        await broker.Send(first);
        Assert.Same(first, await older.Next());
        // With the last Sales registration disposed, the second command has no end point and
        // becomes the only dead letter.
        olderRegistration.Dispose();
        await broker.Send(second);
        await broker.Complete();

        Assert.Same(second, Assert.Single(letters));
    }

    [Fact]
    public void RegisterHandler_rejects_an_end_point_in_the_global_namespace()
        => Assert.Throws<InvalidOperationException>(() => new MessageBroker().RegisterHandler(new GlobalEndPoint()));

    [Fact]
    public async Task End_point_replies_to_the_return_address_of_a_command()
    {
        var broker = new MessageBroker();
        broker.RegisterHandler(new OrderEndPoint());
        var returnAddress = new ReturnAddress(_ => Task.CompletedTask);
        var reply = new TaskCompletionSource<OrderAccepted>();
        var channel = returnAddress.CreateSingleMessageChannel<OrderAccepted>(accepted =>
        {
            reply.SetResult(accepted);
            return Task.CompletedTask;
        });

        await broker.Send(new AcceptOrder(returnAddress.CreateHeader(channel)));

        // AcceptOrder's handler replies with a single message that has the end indicator set; the
        // test waits up to five seconds for it.
        Assert.True((await reply.Task.WaitAsync(TimeSpan.FromSeconds(5))).Header.IsLastMessage);
    }
}
