// Stand-in for Fabulous (the MVU library): the widget tree that views build, in the shapes the
// decompiled callers use.
using System;
using Fabulous.StackAllocatedCollections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Fabulous
{
    /// <summary>A compiled widget: the key of its kind and its attributes.</summary>
    public sealed class Widget
    {
        public readonly int Key;
        public readonly ScalarAttribute[] ScalarAttributes;
        public readonly WidgetAttribute[] WidgetAttributes;
        public readonly WidgetCollectionAttribute[] WidgetCollectionAttributes;

        public Widget(int key, ScalarAttribute[] scalars, WidgetAttribute[] widgets, WidgetCollectionAttribute[] collections)
        {
            Key = key;
            ScalarAttributes = scalars;
            WidgetAttributes = widgets;
            WidgetCollectionAttributes = collections;
        }
    }

    /// <summary>A plain value: small values (sizes, flags) travel in NumericValue, others boxed in Value.</summary>
    public readonly struct ScalarAttribute
    {
        public readonly int Key;
        public readonly object Value;
        public readonly ulong NumericValue;

        public ScalarAttribute(int key, object value, ulong numericValue)
        {
            Key = key;
            Value = value;
            NumericValue = numericValue;
        }
    }

    public readonly struct WidgetAttribute
    {
        public readonly int Key;
        public readonly Widget Value;

        public WidgetAttribute(int key, Widget value)
        {
            Key = key;
            Value = value;
        }
    }

    /// <summary>A list of child widgets: the count, then an array that may be longer (or null when empty).</summary>
    public readonly struct WidgetCollectionAttribute
    {
        public readonly int Key;
        public readonly ValueTuple<ushort, Widget[]> Value;

        public WidgetCollectionAttribute(int key, ValueTuple<ushort, Widget[]> value)
        {
            Key = key;
            Value = value;
        }
    }

    public interface IWidgetBuilder
    {
        Widget Compile();
    }

    /// <summary>An immutable builder: every Add returns a new builder.</summary>
    public readonly struct WidgetBuilder<TMsg, TMarker> : IWidgetBuilder
    {
        public int Key { get; }

        public ValueTuple<StackList.StackList<ScalarAttribute>, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>> Attributes { get; }

        public WidgetBuilder(int key, ValueTuple<StackList.StackList<ScalarAttribute>, FSharpValueOption<WidgetAttribute[]>, FSharpValueOption<WidgetCollectionAttribute[]>> attributes)
        {
            Key = key;
            Attributes = attributes;
        }

        public WidgetBuilder(int key, ScalarAttribute scalar)
            : this(key, (StackList.one(scalar), FSharpValueOption<WidgetAttribute[]>.ValueNone, FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone))
        {
        }

        public WidgetBuilder<TMsg, TMarker> AddScalar(ScalarAttribute attribute)
        {
            var scalars = Attributes.Item1;
            return new WidgetBuilder<TMsg, TMarker>(Key, (StackList.StackList<ScalarAttribute>.add(ref scalars, attribute), Attributes.Item2, Attributes.Item3));
        }

        public WidgetBuilder<TMsg, TMarker> AddWidget(WidgetAttribute attribute)
        {
            WidgetAttribute[] widgets = Append(Attributes.Item2, attribute);
            return new WidgetBuilder<TMsg, TMarker>(Key, (Attributes.Item1, FSharpValueOption<WidgetAttribute[]>.NewValueSome(widgets), Attributes.Item3));
        }

        public Widget Compile() =>
            new Widget(Key, Attributes.Item1.ToArray(),
                Attributes.Item2.IsSome ? Attributes.Item2.Value ?? Array.Empty<WidgetAttribute>() : Array.Empty<WidgetAttribute>(),
                Attributes.Item3.IsSome ? Attributes.Item3.Value ?? Array.Empty<WidgetCollectionAttribute>() : Array.Empty<WidgetCollectionAttribute>());

        private static T[] Append<T>(FSharpValueOption<T[]> items, T item)
        {
            T[] old = items.IsSome && items.Value != null ? items.Value : Array.Empty<T>();
            var result = new T[old.Length + 1];
            old.CopyTo(result, 0);
            result[old.Length] = item;
            return result;
        }
    }

    /// <summary>A widget whose children are still to come: Run puts them in its collection attribute.</summary>
    public readonly struct CollectionBuilder<TMsg, TMarker, TItemMarker>
    {
        public int WidgetKey { get; }
        public StackList.StackList<ScalarAttribute> Scalars { get; }
        public WidgetCollectionAttributeDefinition Attr { get; }

        public CollectionBuilder(int widgetKey, StackList.StackList<ScalarAttribute> scalars, WidgetCollectionAttributeDefinition attr)
        {
            WidgetKey = widgetKey;
            Scalars = scalars;
            Attr = attr;
        }

        public WidgetBuilder<TMsg, TMarker> Run(Content<TMsg> content)
        {
            var collection = new WidgetCollectionAttribute(Attr.Key, MutStackArray1.ToSlice(content.Widgets));
            return new WidgetBuilder<TMsg, TMarker>(WidgetKey, (Scalars, FSharpValueOption<WidgetAttribute[]>.ValueNone,
                FSharpValueOption<WidgetCollectionAttribute[]>.NewValueSome(new[] { collection })));
        }
    }

    /// <summary>The children a collection builder receives.</summary>
    public readonly struct Content<TMsg>
    {
        public MutStackArray1.T<Widget> Widgets { get; }

        public Content(MutStackArray1.T<Widget> widgets)
        {
            Widgets = widgets;
        }
    }

    /// <summary>What Program.statefulWithCmd makes and Program.run starts.</summary>
    public sealed class Program<TArg, TModel, TMsg, TMarker>
    {
        public FSharpFunc<TArg, Tuple<TModel, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>>> Init { get; }
        public FSharpFunc<TMsg, FSharpFunc<TModel, Tuple<TModel, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>>>> Update { get; }
        public FSharpFunc<TModel, WidgetBuilder<TMsg, TMarker>> View { get; }

        public Program(
            FSharpFunc<TArg, Tuple<TModel, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>>> init,
            FSharpFunc<TMsg, FSharpFunc<TModel, Tuple<TModel, FSharpList<FSharpFunc<FSharpFunc<TMsg, Unit>, Unit>>>>> update,
            FSharpFunc<TModel, WidgetBuilder<TMsg, TMarker>> view)
        {
            Init = init;
            Update = update;
            View = view;
        }
    }
}
