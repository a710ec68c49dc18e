using MessageBus;

/// <summary>An end point in the global namespace, which has no bounded context.</summary>
public sealed class GlobalEndPoint : MessageEndPoint
{
    public override Task UnhandledError(Exception exception) => Task.CompletedTask;
}
