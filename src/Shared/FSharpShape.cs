using System;
using System.Collections;
using System.Reflection;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Reflection;

namespace Shared
{
    /// <summary>
    /// Base of the records and unions that are written in C# in the shape the F# compiler gives them
    /// (CompilationMapping on the type, its fields and its union cases, a Tag and a Tags class). F#
    /// reflection, and so the JSON coders, see them as F# records and unions; equality, hashing and
    /// ordering are F#'s structural ones: the union tag first, then the fields in order.
    /// </summary>
    [Serializable]
    public abstract class FSharpShape : IStructuralEquatable, IStructuralComparable, IComparable
    {
        private static readonly FSharpOption<BindingFlags> AllMembers = FSharpOption<BindingFlags>.Some(BindingFlags.Public | BindingFlags.NonPublic);

        private Type Shape()
        {
            Type type = GetType();
            while (!type.IsDefined(typeof(CompilationMappingAttribute), false))
            {
                type = type.BaseType;
            }
            return type;
        }

        private object[] Parts()
        {
            Type type = Shape();
            if (FSharpType.IsRecord(type, AllMembers))
            {
                return FSharpValue.GetRecordFields(this, AllMembers);
            }
            Tuple<UnionCaseInfo, object[]> fields = FSharpValue.GetUnionFields(this, type, AllMembers);
            object[] parts = new object[fields.Item2.Length + 1];
            parts[0] = fields.Item1.Tag;
            fields.Item2.CopyTo(parts, 1);
            return parts;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is FSharpShape other && other.Shape() == Shape()
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, Parts(), other.Parts());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            return LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, Parts());
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            if (obj == null)
            {
                return 1;
            }
            object[] mine = Parts();
            object[] theirs = ((FSharpShape)obj).Parts();
            for (int i = 0; i < Math.Min(mine.Length, theirs.Length); i++)
            {
                int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, mine[i], theirs[i]);
                if (num != 0)
                {
                    return num;
                }
            }
            return mine.Length.CompareTo(theirs.Length);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj, LanguagePrimitives.GenericComparer);
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<object, string>, Unit, string, string, object>("%+A")).Invoke(this);
        }
    }
}
