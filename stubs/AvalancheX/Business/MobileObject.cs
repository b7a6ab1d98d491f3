// Stand-in for the AvalancheX framework (not available): the serializable bases of business objects and the
// managed-property surface, written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.2).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using FieldStore = AvalancheX.Business.FieldManager.FieldManager;

namespace AvalancheX.Business
{
    /// <summary>
    /// Serializable base: GetObjectData calls OnGetState, the (SerializationInfo, StreamingContext) constructor calls
    /// OnSetState. Objects are cloned through this pair (see ObjectCloner); no formatter is involved.
    /// </summary>
    [Serializable]
    public abstract class MobileObject : ISerializable
    {
        protected MobileObject()
        {
        }

        protected MobileObject(SerializationInfo info, StreamingContext context)
        {
            SetStateCore(info);
        }

        protected virtual void OnGetState(SerializationInfo info)
        {
        }

        protected virtual void OnSetState(SerializationInfo info)
        {
        }

        internal virtual void GetStateCore(SerializationInfo info) => OnGetState(info);

        internal virtual void SetStateCore(SerializationInfo info) => OnSetState(info);

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) => GetStateCore(info);
    }

    /// <summary>Non-generic core of every object with registered properties: the field store and its serialization.</summary>
    [Serializable]
    public abstract class ManagedObjectCore : MobileObject
    {
        /// <summary>The 'no value' sentinel of decimals (decimal.MinValue).</summary>
        public const decimal DecimalEmpty = -79228162514264337593543950335m;

        private const string FieldPrefix = "!f:";
        private const string DirtyFieldsName = "!dirty";

        [NonSerialized]
        private FieldStore _fields;

        protected ManagedObjectCore()
        {
        }

        protected ManagedObjectCore(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        internal FieldStore Fields => _fields ?? (_fields = new FieldStore(GetType()));

        internal List<IPropertyInfo> RegisteredProperties => PropertyRegistry.GetProperties(GetType());

        internal object ReadCore(IPropertyInfo propertyInfo)
        {
            return Fields.TryGetValue(propertyInfo, out object value) ? value : propertyInfo.DefaultValue;
        }

        /// <summary>Stores a value; a business object or list stored in an editable object becomes its child.</summary>
        internal void LoadCore(IPropertyInfo propertyInfo, object value, bool markDirty = false)
        {
            Fields.TryGetValue(propertyInfo, out object old);
            Fields.SetValue(propertyInfo, value, markDirty);
            if (this is IBusinessNode)
            {
                if (!ReferenceEquals(old, value) && old is IBusinessNode oldChild && ReferenceEquals(oldChild.NodeParent, this)) oldChild.NodeParent = null;
                if (value is IBusinessNode child) child.NodeParent = this;
            }
        }

        /// <summary>The registered property of that name (case-insensitive; the most derived one wins), or null.</summary>
        internal IPropertyInfo FindProperty(string name)
        {
            return RegisteredProperties.LastOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The child objects and lists held in registered properties, with the property holding each.</summary>
        internal IEnumerable<(IPropertyInfo Property, IBusinessNode Node)> ChildNodes()
        {
            foreach (var field in Fields.Fields)
            {
                if (field.Value.Value is IBusinessNode node) yield return (field.Key, node);
            }
        }

        internal override void GetStateCore(SerializationInfo info)
        {
            var dirty = new List<string>();
            foreach (var (property, key) in FieldKeys())
            {
                if (!Fields.TryGetValue(property, out object value)) continue;
                info.AddValue(key, value);
                if (Fields.IsFieldDirty(property)) dirty.Add(key);
            }
            info.AddValue(DirtyFieldsName, dirty.ToArray());
            base.GetStateCore(info);
        }

        internal override void SetStateCore(SerializationInfo info)
        {
            SerializationInfoExtensions.NameSet names = info.GetNameSet();
            var dirty = new HashSet<string>(names.Contains(DirtyFieldsName) ? info.GetValue<string[]>(DirtyFieldsName) ?? Array.Empty<string>() : Array.Empty<string>());
            foreach (var (property, key) in FieldKeys())
            {
                if (names.Contains(key)) LoadCore(property, info.GetValue(key, typeof(object)), dirty.Contains(key));
            }
            base.SetStateCore(info);
        }

        /// <summary>A unique serialization name per registered property.</summary>
        private IEnumerable<(IPropertyInfo, string)> FieldKeys()
        {
            var seen = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (IPropertyInfo property in RegisteredProperties)
            {
                seen.TryGetValue(property.Name, out int count);
                seen[property.Name] = count + 1;
                yield return (property, FieldPrefix + property.Name + (count == 0 ? string.Empty : "#" + count));
            }
        }
    }

    /// <summary>Base of objects with registered (managed) properties; <typeparamref name="T"/> is the deriving class.</summary>
    [Serializable]
    public abstract class ManagedObjectBase<T> : ManagedObjectCore
    {
        protected ManagedObjectBase()
        {
        }

        protected ManagedObjectBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambda, params IPropertyMetadata[] metadataParams)
        {
            return PropertyRegistry.Register(typeof(T), propertyLambda, null, null, false, default(P), metadataParams);
        }

        /// <summary><paramref name="resourceName"/> is the display name (a text, or a resource key).</summary>
        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambda, string resourceName, params IPropertyMetadata[] metadataParams)
        {
            return PropertyRegistry.Register(typeof(T), propertyLambda, resourceName, null, false, default(P), metadataParams);
        }

        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambda, Func<string> friendlyName, params IPropertyMetadata[] metadataParams)
        {
            return PropertyRegistry.Register(typeof(T), propertyLambda, null, friendlyName, false, default(P), metadataParams);
        }

        /// <summary><paramref name="defaultValue"/> is what ReadProperty returns before the field is loaded.</summary>
        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambda, string resourceName, P defaultValue, params IPropertyMetadata[] metadataParams)
        {
            return PropertyRegistry.Register(typeof(T), propertyLambda, resourceName, null, true, defaultValue, metadataParams);
        }

        protected FieldStore FieldManager => Fields;

        /// <summary>The stored value, or the registered default when the field was never loaded. No checks.</summary>
        protected P ReadProperty<P>(IPropertyInfo<P> propertyInfo)
        {
            object value = ReadCore(propertyInfo);
            if (value is P typed) return typed;
            return value == null ? default(P) : (P)ValueConverter.To(value, typeof(P));
        }

        protected object ReadProperty(IPropertyInfo propertyInfo)
        {
            return ReadCore(propertyInfo);
        }

        /// <summary>Stores a value without dirty marking, rules or checks; a business object or list becomes a child.</summary>
        protected void LoadProperty<P>(IPropertyInfo<P> propertyInfo, P value)
        {
            LoadCore(propertyInfo, value);
        }

        protected void LoadProperty(IPropertyInfo propertyInfo, object value)
        {
            LoadCore(propertyInfo, ValueConverter.To(value, propertyInfo.Type));
        }
    }
}
