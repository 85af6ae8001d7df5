// Stand-in for Fabulous (the MVU library): the runtime side of a widget. A view node holds the
// platform object made for a widget and updates it in place when the next view gives a widget of
// the same shape (same kind, same attribute keys); otherwise it is made anew.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fabulous
{
    internal sealed class ViewNode
    {
        private readonly Dictionary<int, ViewNode> children = new Dictionary<int, ViewNode>();
        private readonly Dictionary<int, ViewNode[]> items = new Dictionary<int, ViewNode[]>();
        private readonly Dictionary<int, object> handlers = new Dictionary<int, object>();
        private readonly HashSet<int> subscribed = new HashSet<int>();
        private readonly Action<object> dispatch;
        private Widget widget;
        private bool applying;

        /// <summary>The platform object (an Eto control, layout item, menu item, the application...).</summary>
        public object Target { get; }

        private ViewNode(Widget widget, Action<object> dispatch)
        {
            this.widget = widget;
            this.dispatch = dispatch;
            Target = WidgetKinds.Create(widget.Key);
        }

        /// <summary>Makes the platform object for the widget and its children. Handlers' messages go to dispatch.</summary>
        public static ViewNode Create(Widget widget, Action<object> dispatch)
        {
            var node = new ViewNode(widget, dispatch);
            node.Apply(null);
            return node;
        }

        /// <summary>Returns this node updated, or a new node when the shape changed; changed tells whether the target was touched.</summary>
        public ViewNode Update(Widget next, out bool changed)
        {
            if (!SameShape(widget, next))
            {
                changed = true;
                return Create(next, dispatch);
            }
            Widget previous = widget;
            widget = next;
            changed = Apply(previous);
            return this;
        }

        /// <summary>Stores the handler an event attribute carries; true the first time, when the caller must subscribe.</summary>
        internal bool SetHandler(int key, object handler)
        {
            handlers[key] = handler;
            return subscribed.Add(key);
        }

        /// <summary>Runs the handler stored under key with two arguments and dispatches the message it returns.</summary>
        internal void Fire(int key, object first, object second)
        {
            if (applying || !handlers.TryGetValue(key, out object handler) || handler == null)
                return;
            object message = Values.Call(Values.Call(handler, first), second);
            if (message != null)
                dispatch(message);
        }

        private bool Apply(Widget previous)
        {
            bool changed = false;
            Dictionary<int, ScalarAttribute> before = previous == null ? null : LastByKey(previous.ScalarAttributes);
            applying = true; // setting a value must not send the change event's message
            try
            {
                foreach (ScalarAttribute scalar in LastByKey(widget.ScalarAttributes).Values)
                {
                    if (before != null && before.TryGetValue(scalar.Key, out ScalarAttribute old)
                        && old.NumericValue == scalar.NumericValue && Equals(old.Value, scalar.Value))
                        continue;
                    var definition = AttributeDefinition.Get<ScalarDefinition>(scalar.Key);
                    definition.Apply(this, scalar);
                    changed |= !definition.IsEvent;
                }
            }
            finally
            {
                applying = false;
            }

            foreach (WidgetAttribute attribute in widget.WidgetAttributes)
            {
                children.TryGetValue(attribute.Key, out ViewNode child);
                ViewNode next = child == null ? Create(attribute.Value, dispatch) : child.Update(attribute.Value, out _);
                if (next == child)
                    continue;
                children[attribute.Key] = next;
                AttributeDefinition.Get<WidgetAttributeDefinition>(attribute.Key).Attach(Target, next.Target);
                changed = true;
            }

            foreach (WidgetCollectionAttribute collection in widget.WidgetCollectionAttributes)
            {
                (ushort count, Widget[] widgets) = collection.Value;
                items.TryGetValue(collection.Key, out ViewNode[] old);
                var nodes = new ViewNode[count];
                bool dirty = old == null || old.Length != count;
                for (int i = 0; i < count; i++)
                {
                    if (old != null && i < old.Length)
                    {
                        nodes[i] = old[i].Update(widgets[i], out bool itemChanged);
                        dirty |= itemChanged;
                    }
                    else
                        nodes[i] = Create(widgets[i], dispatch);
                }
                items[collection.Key] = nodes;
                if (!dirty)
                    continue;
                AttributeDefinition.Get<WidgetCollectionAttributeDefinition>(collection.Key).Set(Target, nodes.Select(n => n.Target).ToArray());
                changed = true;
            }
            return changed;
        }

        private static Dictionary<int, ScalarAttribute> LastByKey(ScalarAttribute[] scalars)
        {
            var byKey = new Dictionary<int, ScalarAttribute>();
            foreach (ScalarAttribute scalar in scalars)
                byKey[scalar.Key] = scalar;
            return byKey;
        }

        private static bool SameShape(Widget a, Widget b) =>
            a.Key == b.Key
            && Keys(a.ScalarAttributes.Select(x => x.Key)).SequenceEqual(Keys(b.ScalarAttributes.Select(x => x.Key)))
            && Keys(a.WidgetAttributes.Select(x => x.Key)).SequenceEqual(Keys(b.WidgetAttributes.Select(x => x.Key)))
            && Keys(a.WidgetCollectionAttributes.Select(x => x.Key)).SequenceEqual(Keys(b.WidgetCollectionAttributes.Select(x => x.Key)));

        private static IEnumerable<int> Keys(IEnumerable<int> keys) => keys.Distinct().OrderBy(k => k);
    }
}
