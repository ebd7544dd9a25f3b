using System.Collections;

namespace App.Analysis;

/// <summary>
/// A read-only list over an array that callers cannot cast back to the array and change.
/// </summary>
internal sealed class ArrayReadOnlyView<T> : IReadOnlyList<T>
{
    private readonly T[] items;

    public ArrayReadOnlyView(T[] items)
    {
        this.items = items ?? throw new ArgumentNullException(nameof(items));
    }

    public T this[int index] => items[index];

    public int Count => items.Length;

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
