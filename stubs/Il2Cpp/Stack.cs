// Stand-in for Il2CppSystem.Collections.Generic.Stack<T>: the game's native stack as the plug-in reads it.
using System.Collections;
using System.Collections.Generic;

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>
    /// Forwards push, pop, peek, count and enumeration to a private managed Stack.
    /// </summary>
    public class Stack<T> : IEnumerable<T>
    {
        private readonly System.Collections.Generic.Stack<T> _items = new System.Collections.Generic.Stack<T>();

        public int Count => _items.Count;

        public void Push(T item) => _items.Push(item);

        public T Pop() => _items.Pop();

        public T Peek() => _items.Peek();

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
