/*
 * Immutable header holding a sequence id, a message count and an optional message number, stored
 * as given without checks.
 */
using System;

namespace MessageBus.MessageHeaders;

public sealed class HeaderWithLengthIndicator
{
    public Guid MessageSequenceId { get; }

    public int? MessageNumber { get; }

    public int MessageCount { get; }

    /// <summary>
    /// messageNumber defaults to null when the caller omits it.
    /// </summary>
    public HeaderWithLengthIndicator(Guid messageSequenceId, int messageCount, int? messageNumber = default)
    {
        MessageSequenceId = messageSequenceId;
        MessageNumber = messageNumber;
        MessageCount = messageCount;
    }
}
