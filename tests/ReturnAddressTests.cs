/*
 * Tests the reply channels of a return address. A multi-message channel handles replies in order,
 * and it passes a handler's throw to the address's error callback without dropping the later
 * replies. A single-message channel accepts one reply and rejects the next.
 */
using MessageBus.MessageHeaders;

namespace MessageBus.Tests;

public class ReturnAddressTests
{
    private sealed class Reply : Message<HeaderWithLengthIndicator>
    {
        public Reply(int number)
            : base(new HeaderWithLengthIndicator(Guid.Empty, 3, number))
        {
        }
    }

    private sealed class Consumer : IReturnMessageConsumer<Reply>
    {
        public List<Reply> Handled { get; } = new();

        public Task Handle(Reply message)
        {
            Handled.Add(message);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task Channel_handles_replies_in_order_and_reports_handler_errors()
    {
        var errors = new List<Exception>();
        var returnAddress = new ReturnAddress(exception =>
        {
            errors.Add(exception);
            return Task.CompletedTask;
        });
        var handled = new List<int?>();
        var channel = returnAddress.CreateChannel<Reply>(reply =>
        {
            // Message 2 throws, so only 1 and 3 are expected in the list, along with one reported
            // error.
            if (reply.Header.MessageNumber == 2)
            {
                throw new InvalidOperationException();
            }

            handled.Add(reply.Header.MessageNumber);
            return Task.CompletedTask;
        });

        for (var number = 1; number <= 3; number++)
        {
            await channel.Send(new Reply(number));
        }

        // The assertions rely on Complete having let the channel finish the queued replies.
        await returnAddress.Complete();

        Assert.Equal(new int?[] { 1, 3 }, handled);
        Assert.IsType<InvalidOperationException>(Assert.Single(errors));
    }

    [Fact]
    public async Task Single_message_channel_takes_one_reply()
    {
        var returnAddress = new ReturnAddress(_ => Task.CompletedTask);
        var consumer = new Consumer();
        var channel = returnAddress.CreateSingleMessageChannel(consumer);
        var reply = new Reply(1);

        await channel.Send(reply);
        // Assert.Throws takes a non-async call, so the second Send is expected to throw at once,
        // not through the value it returns.
        var exception = Assert.Throws<MessageQueueCompletedException>(() => channel.Send(new Reply(2)));
        await returnAddress.Complete();

        Assert.Equal("Message queue was closed in the queue for the message \"MessageBus.Tests.ReturnAddressTests+Reply\".", exception.Message);
        Assert.Same(reply, Assert.Single(consumer.Handled));
    }
}
