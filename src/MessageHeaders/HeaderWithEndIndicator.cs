/*
 * Immutable header holding a sequence id, a message number and an end flag, all stored as given at
 * construction with no range checks.
 */
using System;

namespace MessageBus.MessageHeaders;

public sealed class HeaderWithEndIndicator
{
    public Guid MessageSequenceId { get; }

    public int MessageNumber { get; }

    public bool IsLastMessage { get; }

    public HeaderWithEndIndicator(Guid messageSequenceId, int messageNumber, bool isLastMessage)
    {
        MessageSequenceId = messageSequenceId;
        MessageNumber = messageNumber;
        IsLastMessage = isLastMessage;
    }
}
