// Stand-in for Fabulous (the MVU library): its small collections, in the shapes the decompiled
// callers use (StackList.StackList<T>.add(ref list, x), MutStackArray1.T<Widget>.NewOne(w)...).
using System;

namespace Fabulous.StackAllocatedCollections
{
    /// <summary>
    /// The StackList module. C# forbids a nested type named like its parent, so the type
    /// StackList&lt;T&gt; is declared on the base class; callers still write StackList.StackList&lt;T&gt;.
    /// </summary>
    public abstract class StackList : StackListTypes
    {
        public static StackList<T> one<T>(T value)
        {
            var list = StackList<T>.empty();
            return StackList<T>.add(ref list, value);
        }
    }

    public abstract class StackListTypes
    {
        /// <summary>An immutable list in add order. add stores the longer list in its ref argument and returns it.</summary>
        public readonly struct StackList<T>
        {
            private readonly T[] items;

            private StackList(T[] items)
            {
                this.items = items;
            }

            public int Length => items?.Length ?? 0;

            public static StackList<T> empty() => default;

            public static StackList<T> add(ref StackList<T> list, T value)
            {
                var longer = new T[list.Length + 1];
                list.items?.CopyTo(longer, 0);
                longer[longer.Length - 1] = value;
                list = new StackList<T>(longer);
                return list;
            }

            public T[] ToArray() => items == null ? Array.Empty<T>() : (T[])items.Clone();
        }
    }

    public static class MutStackArray1
    {
        /// <summary>None, one or many values (the F# union: Tag, one, Item).</summary>
        public readonly struct T<V>
        {
            public static class Tags
            {
                public const int Empty = 0;
                public const int One = 1;
                public const int Many = 2;
            }

            public int Tag { get; }
            public V one { get; }
            public ValueTuple<ushort, V[]> Item { get; }

            private T(int tag, V one, ValueTuple<ushort, V[]> item)
            {
                Tag = tag;
                this.one = one;
                Item = item;
            }

            public static T<V> Empty => default;
            public static T<V> NewOne(V one) => new T<V>(Tags.One, one, default);
            public static T<V> NewMany(ValueTuple<ushort, V[]> item) => new T<V>(Tags.Many, default, item);
            public bool IsEmpty => Tag == Tags.Empty;
            public bool IsOne => Tag == Tags.One;
            public bool IsMany => Tag == Tags.Many;
        }

        /// <summary>first followed by second; also stored in first.</summary>
        public static T<V> combineMut<V>(ref T<V> first, T<V> second)
        {
            (ushort count1, V[] items1) = ToSlice(first);
            (ushort count2, V[] items2) = ToSlice(second);
            if (count2 == 0)
                return first;
            if (count1 == 0)
                return first = second;
            var all = new V[count1 + count2];
            Array.Copy(items1, all, count1);
            Array.Copy(items2, 0, all, count1, count2);
            return first = T<V>.NewMany(((ushort)all.Length, all));
        }

        internal static ValueTuple<ushort, V[]> ToSlice<V>(T<V> values) => values.Tag switch
        {
            T<V>.Tags.One => (1, new[] { values.one }),
            T<V>.Tags.Many => values.Item,
            _ => (0, Array.Empty<V>()),
        };
    }
}
