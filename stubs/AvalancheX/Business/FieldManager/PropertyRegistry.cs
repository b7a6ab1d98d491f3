// Stand-in for the AvalancheX framework (not available): the per-type registry of managed properties,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.2, §5c).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace AvalancheX.Business.FieldManager
{
    /// <summary>
    /// All registered properties. A property belongs to the type named by its lambda (the lambda's parameter type,
    /// or the cast type in <c>p => ((Derived)p).X</c>) and applies to every instance of that type.
    /// </summary>
    internal static class PropertyRegistry
    {
        private static readonly object _lock = new object();
        private static readonly List<IPropertyInfo> _all = new List<IPropertyInfo>();
        private static readonly Dictionary<Type, (int Count, List<IPropertyInfo> List)> _byType = new Dictionary<Type, (int, List<IPropertyInfo>)>();
        private static int _index;

        internal static int NextIndex() => Interlocked.Increment(ref _index);

        internal static PropertyInfo<P> Register<P>(Type lambdaType, LambdaExpression lambda, string friendlyName, Func<string> friendlyNameGetter, bool hasDefault, P defaultValue, IPropertyMetadata[] metadata)
        {
            MemberInfo member = GetMember(lambda);
            Type owner = member.DeclaringType != null && !member.DeclaringType.IsAssignableFrom(lambdaType) && lambdaType.IsAssignableFrom(member.DeclaringType)
                ? member.DeclaringType
                : lambdaType;
            // Unset strings read empty and unset ints read int.MinValue, the code's "not set" value.
            if (!hasDefault && typeof(P) == typeof(string)) defaultValue = (P)(object)string.Empty;
            if (!hasDefault && typeof(P) == typeof(int)) defaultValue = (P)(object)int.MinValue;
            var info = new PropertyInfo<P>(owner, member.Name, friendlyName, friendlyNameGetter, defaultValue, metadata);
            lock (_lock)
            {
                _all.Add(info);
            }
            return info;
        }

        /// <summary>The member a property lambda names: <c>p => p.X</c>, <c>p => (object)p.X</c>, <c>p => ((D)p).X</c>.</summary>
        internal static MemberInfo GetMember(LambdaExpression lambda)
        {
            Expression body = lambda.Body;
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked || unary.NodeType == ExpressionType.TypeAs))
            {
                body = unary.Operand;
            }
            if (body is MemberExpression memberExpression) return memberExpression.Member;
            throw new ArgumentException("The property lambda must name a property: " + lambda);
        }

        /// <summary>The properties that apply to instances of <paramref name="type"/>, base types' first, in registration order.</summary>
        internal static List<IPropertyInfo> GetProperties(Type type)
        {
            lock (_lock)
            {
                if (_byType.TryGetValue(type, out var cached) && cached.Count == _all.Count) return cached.List;
            }
            // Static field initializers register the properties: run them for the type and its bases first.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (!t.ContainsGenericParameters) RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            }
            lock (_lock)
            {
                List<IPropertyInfo> list = _all
                    .Where(p => ((IRegisteredProperty)p).OwnerType.IsAssignableFrom(type))
                    .OrderBy(p => Depth(((IRegisteredProperty)p).OwnerType))
                    .ThenBy(p => ((IRegisteredProperty)p).Index)
                    .ToList();
                _byType[type] = (_all.Count, list);
                return list;
            }
        }

        private static int Depth(Type type)
        {
            int depth = 0;
            for (Type t = type; t != null; t = t.BaseType) depth++;
            return depth;
        }
    }
}
