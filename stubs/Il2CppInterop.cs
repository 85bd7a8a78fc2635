// Stand-in for Il2CppInterop's managed view of an IL2CPP array: a read-only wrapper of a managed array.
using System.Collections;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public class Il2CppArrayBase<T> : IEnumerable<T>
{
    private readonly T[] items;
    public Il2CppArrayBase(T[] items) => this.items = items;
    public int Length => items.Length;
    public T this[int index] => items[index];
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
}
