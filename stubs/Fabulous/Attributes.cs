// Stand-in for Fabulous (the MVU library): attribute definitions and the registries that give
// widget kinds and attributes their int keys. A definition also knows how to apply its value to
// the platform object that a view node holds.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.FSharp.Core;

namespace Fabulous
{
    /// <summary>Widget kinds: a key is an index into the list of factories.</summary>
    internal static class WidgetKinds
    {
        private static readonly List<(string Name, Func<object> Create)> kinds = new List<(string, Func<object>)>();

        public static int Register(string name, Func<object> create)
        {
            lock (kinds)
            {
                kinds.Add((name, create));
                return kinds.Count - 1;
            }
        }

        public static object Create(int key)
        {
            lock (kinds)
                return kinds[key].Create();
        }
    }

    /// <summary>Every attribute definition gets the next key when it is made.</summary>
    public abstract class AttributeDefinition
    {
        private static readonly List<AttributeDefinition> all = new List<AttributeDefinition>();

        public int Key { get; }
        public string Name { get; }

        private protected AttributeDefinition(string name)
        {
            Name = name;
            lock (all)
            {
                Key = all.Count;
                all.Add(this);
            }
        }

        internal static T Get<T>(int key) where T : AttributeDefinition
        {
            lock (all)
                return (T)all[key];
        }

        public override string ToString() => Name;
    }

    /// <summary>A scalar attribute. Events only swap the node's handler, so they do not count as a change.</summary>
    public abstract class ScalarDefinition : AttributeDefinition
    {
        private readonly Action<ViewNode, ScalarAttribute> apply;

        internal bool IsEvent { get; }

        private protected ScalarDefinition(string name, Action<ViewNode, ScalarAttribute> apply, bool isEvent) : base(name)
        {
            this.apply = apply;
            IsEvent = isEvent;
        }

        internal void Apply(ViewNode node, ScalarAttribute attribute) => apply(node, attribute);
    }

    /// <summary>A single child widget, attached to its parent's platform object.</summary>
    public sealed class WidgetAttributeDefinition : AttributeDefinition
    {
        internal Action<object, object> Attach { get; }

        internal WidgetAttributeDefinition(string name, Action<object, object> attach) : base(name)
        {
            Attach = attach;
        }

        public WidgetAttribute WithValue(Widget value) => new WidgetAttribute(Key, value);
    }

    /// <summary>A list of child widgets; Set replaces the whole list on the parent's platform object.</summary>
    public sealed class WidgetCollectionAttributeDefinition : AttributeDefinition
    {
        internal Action<object, object[]> Set { get; }

        internal WidgetCollectionAttributeDefinition(string name, Action<object, object[]> set) : base(name)
        {
            Set = set;
        }
    }

    internal static class Values
    {
        /// <summary>The value of a scalar, from the boxed slot or else from the numeric one.</summary>
        public static T Read<T>(ScalarAttribute attribute)
        {
            if (attribute.Value is T value)
                return value;
            if (typeof(T) == typeof(bool) || typeof(T) == typeof(bool?))
                return (T)(object)(attribute.NumericValue != 0);
            if (typeof(T) == typeof(int) || typeof(T) == typeof(int?))
                return (T)(object)unchecked((int)attribute.NumericValue);
            return default;
        }

        /// <summary>Calls any FSharpFunc&lt;A, B&gt; with one argument.</summary>
        public static object Call(object func, object argument)
        {
            Type type = func.GetType();
            while (!(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(FSharpFunc<,>)))
                type = type.BaseType ?? throw new ArgumentException($"{func.GetType()} is not an F# function");
            try
            {
                return type.GetMethod("Invoke").Invoke(func, new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}

namespace Fabulous.ScalarAttributeDefinitions
{
    /// <summary>A scalar whose value is boxed into ScalarAttribute.Value.</summary>
    public class SimpleScalarAttributeDefinition<T> : ScalarDefinition
    {
        internal SimpleScalarAttributeDefinition(string name, Action<ViewNode, ScalarAttribute> apply, bool isEvent = false)
            : base(name, apply, isEvent)
        {
        }

        public ScalarAttribute WithValue(T value) => new ScalarAttribute(Key, value, 0UL);
    }

    /// <summary>A scalar whose value fits in ScalarAttribute.NumericValue (ints, flags).</summary>
    public sealed class SmallScalarAttributeDefinition<T> : ScalarDefinition
    {
        private readonly Func<T, ulong> encode;

        internal SmallScalarAttributeDefinition(string name, Func<T, ulong> encode, Action<ViewNode, ScalarAttribute> apply)
            : base(name, apply, false)
        {
            this.encode = encode;
        }

        public ScalarAttribute WithValue(T value) => new ScalarAttribute(Key, null, encode(value));
    }
}
