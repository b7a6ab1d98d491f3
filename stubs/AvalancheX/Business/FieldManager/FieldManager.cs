// Stand-in for the AvalancheX framework (not available): the per-object store of managed property values,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.3).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace AvalancheX.Business.FieldManager
{
    /// <summary>The value holder of one field.</summary>
    public interface IFieldData
    {
        object Value { get; }
    }

    internal sealed class FieldData : IFieldData
    {
        public object Value { get; set; }
        public bool IsDirty { get; set; }
    }

    /// <summary>The values of one object's registered properties, with a slot per loaded/set field and a dirty bit.</summary>
    public class FieldManager
    {
        private readonly Type _ownerType;
        private readonly Dictionary<IPropertyInfo, FieldData> _fields = new Dictionary<IPropertyInfo, FieldData>();

        internal FieldManager(Type ownerType)
        {
            _ownerType = ownerType;
        }

        /// <summary>True when the field was loaded or set and holds a value (not null).</summary>
        public bool FieldHasValue(IPropertyInfo propertyInfo)
        {
            return propertyInfo != null && _fields.TryGetValue(propertyInfo, out FieldData data) && data.Value != null;
        }

        /// <summary>True when the field was loaded or set (even to null).</summary>
        public bool FieldExists(IPropertyInfo propertyInfo)
        {
            return propertyInfo != null && _fields.ContainsKey(propertyInfo);
        }

        /// <summary>True when the field was changed through SetProperty since the object was last marked clean.</summary>
        public bool IsFieldDirty(IPropertyInfo propertyInfo)
        {
            return propertyInfo != null && _fields.TryGetValue(propertyInfo, out FieldData data) && data.IsDirty;
        }

        public List<IPropertyInfo> GetRegisteredProperties()
        {
            return new List<IPropertyInfo>(PropertyRegistry.GetProperties(_ownerType));
        }

        /// <summary>The field's holder, or null when the field was never loaded or set.</summary>
        public IFieldData GetFieldData(IPropertyInfo propertyInfo)
        {
            return propertyInfo != null && _fields.TryGetValue(propertyInfo, out FieldData data) ? data : null;
        }

        /// <summary>
        /// Registers a property of <typeparamref name="O"/> whose value type is the type of the named member; returned
        /// as dynamic because callers assign it to IPropertyInfo of that type.
        /// </summary>
        public static dynamic RegisterExtension<O>(Expression<Func<O, object>> propertyLambda)
        {
            MemberInfo member = PropertyRegistry.GetMember(propertyLambda);
            Type valueType = member is PropertyInfo property ? property.PropertyType : ((FieldInfo)member).FieldType;
            MethodInfo register = typeof(PropertyRegistry).GetMethod(nameof(PropertyRegistry.Register), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(valueType);
            object defaultValue = valueType.IsValueType ? Activator.CreateInstance(valueType) : null;
            return register.Invoke(null, new object[] { typeof(O), propertyLambda, null, null, false, defaultValue, Array.Empty<IPropertyMetadata>() });
        }

        internal bool TryGetValue(IPropertyInfo propertyInfo, out object value)
        {
            if (_fields.TryGetValue(propertyInfo, out FieldData data))
            {
                value = data.Value;
                return true;
            }
            value = null;
            return false;
        }

        internal void SetValue(IPropertyInfo propertyInfo, object value, bool markDirty)
        {
            if (!_fields.TryGetValue(propertyInfo, out FieldData data))
            {
                data = new FieldData();
                _fields.Add(propertyInfo, data);
            }
            data.Value = value;
            if (markDirty) data.IsDirty = true;
        }

        internal void MarkClean()
        {
            foreach (FieldData data in _fields.Values) data.IsDirty = false;
        }

        /// <summary>The loaded/set fields with their values.</summary>
        internal IEnumerable<KeyValuePair<IPropertyInfo, FieldData>> Fields => _fields.ToList();
    }
}
