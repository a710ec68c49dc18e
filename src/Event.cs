namespace MessageBus;

/// <summary>Defines an event.</summary>
public abstract class Event : Message
{
    /// <summary>
    /// Events are delivered to every registered end point whose CanHandle returns true, not to just
    /// one.
    /// </summary>
    protected Event()
    {
    }
}
