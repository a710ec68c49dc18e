// Stand-in for Option<T> of the FunctionalProgramming library, which no registry serves: only the
// members that MessageBroker calls, written from those calls.
namespace FunctionalProgramming;

/// <summary>A value that may be missing; the default is empty.</summary>
public readonly struct Option<T>
{
    private readonly T _value;
    private readonly bool _hasValue;

    private Option(T value)
    {
        _value = value;
        _hasValue = true;
    }

    public static implicit operator Option<T>(T value) => new(value);

    /// <summary>Returns some's result for a value, none's result for an empty option.</summary>
    public TResult Match<TResult>(Func<T, TResult> some, Func<TResult> none) => _hasValue ? some(_value) : none();

    /// <summary>Returns the value, or the given default for an empty option.</summary>
    public T GetOrElse(T orElse) => _hasValue ? _value : orElse;

    /// <summary>Runs the action on the value, if there is one, and returns this option.</summary>
    public Option<T> Tap(Action<T> action)
    {
        if (_hasValue)
        {
            action(_value);
        }

        return this;
    }

    /// <summary>Awaits the action on the value, if there is one, and returns this option.</summary>
    public async Task<Option<T>> Tap(Func<T, Task> action)
    {
        if (_hasValue)
        {
            await action(_value);
        }

        return this;
    }
}

/// <summary>Extensions that make and end options.</summary>
public static class Option
{
    /// <summary>Makes an empty option from null, else an option holding the value.</summary>
    public static Option<T> AsOption<T>(this T? value)
        where T : class
        => value is null ? default(Option<T>) : value;

    /// <summary>Drops the option that an awaited Tap returns.</summary>
    public static Task Ignore<T>(this Task<Option<T>> task) => task;
}
