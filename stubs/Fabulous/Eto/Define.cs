// Stand-in for the Fabulous binding for Eto.Forms: the helpers that make widget kinds and
// attribute definitions from an Eto property, event or collection. To add an attribute, add one
// line to the module in Widgets.cs with one of these.
using System;
using System.Linq;
using Fabulous.ScalarAttributeDefinitions;
using Microsoft.FSharp.Core;

namespace Fabulous.Eto
{
    /// <summary>
    /// An event attribute: its value is the handler, a curried function of the sender and the
    /// event args that returns the message to dispatch (null for none).
    /// </summary>
    public sealed class EventDefinition<TSender, TArgs> : SimpleScalarAttributeDefinition<FSharpFunc<TSender, FSharpFunc<TArgs, object>>>
    {
        internal EventDefinition(string name, Action<TSender, EventHandler<TArgs>> subscribe)
            : base(name, (node, attribute) =>
            {
                if (node.SetHandler(attribute.Key, attribute.Value))
                    subscribe((TSender)node.Target, (sender, args) => node.Fire(attribute.Key, node.Target, args));
            }, isEvent: true)
        {
        }

        /// <summary>Also takes handlers that return the message type itself rather than object.</summary>
        public ScalarAttribute WithValue<TMsg>(FSharpFunc<TSender, FSharpFunc<TArgs, TMsg>> handler) => new ScalarAttribute(Key, handler, 0UL);
    }

    internal static class Define
    {
        public static int Widget(string name, Func<object> create) => WidgetKinds.Register(name, create);

        public static SimpleScalarAttributeDefinition<T> Property<TTarget, T>(string name, Action<TTarget, T> set) =>
            new SimpleScalarAttributeDefinition<T>(name, (node, attribute) => set((TTarget)node.Target, Values.Read<T>(attribute)));

        public static SmallScalarAttributeDefinition<int> Int<TTarget>(string name, Action<TTarget, int> set) =>
            new SmallScalarAttributeDefinition<int>(name, value => unchecked((ulong)value),
                (node, attribute) => set((TTarget)node.Target, Values.Read<int>(attribute)));

        public static SmallScalarAttributeDefinition<bool> Bool<TTarget>(string name, Action<TTarget, bool> set) =>
            new SmallScalarAttributeDefinition<bool>(name, value => value ? 1UL : 0UL,
                (node, attribute) => set((TTarget)node.Target, Values.Read<bool>(attribute)));

        public static EventDefinition<TSender, TArgs> Event<TSender, TArgs>(string name, Action<TSender, EventHandler<TArgs>> subscribe) =>
            new EventDefinition<TSender, TArgs>(name, subscribe);

        /// <summary>A property with its change event: sets the value when given and different, and reports changes.</summary>
        public static SimpleScalarAttributeDefinition<ValueEventData<T, EventArgs>> ValueEvent<TTarget, T>(
            string name, Func<TTarget, T> get, Action<TTarget, T> set, Action<TTarget, EventHandler<EventArgs>> subscribe) =>
            new SimpleScalarAttributeDefinition<ValueEventData<T, EventArgs>>(name, (node, attribute) =>
            {
                var data = (ValueEventData<T, EventArgs>)attribute.Value;
                var target = (TTarget)node.Target;
                if (node.SetHandler(attribute.Key, data?.Event?.Value))
                    subscribe(target, (sender, args) => node.Fire(attribute.Key, get(target), args));
                if (data?.Value != null && !Equals(get(target), data.Value.Value))
                    set(target, data.Value.Value);
            }, isEvent: true);

        public static WidgetAttributeDefinition Child<TTarget, TChild>(string name, Action<TTarget, TChild> attach) =>
            new WidgetAttributeDefinition(name, (target, child) => attach((TTarget)target, (TChild)child));

        public static WidgetCollectionAttributeDefinition Items<TTarget, TItem>(string name, Action<TTarget, TItem[]> set) =>
            new WidgetCollectionAttributeDefinition(name, (target, items) => set((TTarget)target, items.Cast<TItem>().ToArray()));
    }
}
