// Stand-in for FList<T> of the FunctionalProgramming library, which no registry serves: only the
// members that MessageBroker calls, written from those calls.
using System.Collections;

namespace FunctionalProgramming;

/// <summary>An immutable list; AddFirst returns a new list with the item in front.</summary>
public sealed class FList<T> : IEnumerable<T>
{
    private readonly T _head;
    private readonly FList<T>? _tail;

    private FList(T head, FList<T>? tail)
    {
        _head = head;
        _tail = tail;
    }

    /// <summary>Gets the empty list.</summary>
    public static FList<T> Empty { get; } = new(default!, null);

    /// <summary>Returns a new list with the item first and this list after it.</summary>
    public FList<T> AddFirst(T item) => new(item, this);

    /// <summary>Returns a new list of the items that match the predicate, in the same order.</summary>
    public FList<T> Filter(Func<T, bool> predicate)
        => this.Where(predicate).Reverse().Aggregate(Empty, (list, item) => list.AddFirst(item));

    /// <summary>Runs the action on each item in order, awaiting each before the next.</summary>
    public async Task ForEach(Func<T, Task> action)
    {
        foreach (var item in this)
        {
            await action(item);
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (var list = this; list._tail is not null; list = list._tail)
        {
            yield return list._head;
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
