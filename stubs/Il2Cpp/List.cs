// Stand-in for Il2CppSystem.Collections.Generic.List<T>: the game's native list as the plug-in reads it.
using System.Collections;
using System.Collections.Generic;

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>
    /// Forwards count, indexing, add, remove, contains and enumeration to a private managed List.
    /// </summary>
    public class List<T> : IEnumerable<T>
    {
        private readonly System.Collections.Generic.List<T> _items = new System.Collections.Generic.List<T>();

        public int Count => _items.Count;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Add(T item) => _items.Add(item);

        public bool Remove(T item) => _items.Remove(item);

        public bool Contains(T item) => _items.Contains(item);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
