// Stand-in for the AvalancheX framework (not available): registered (managed) property descriptors,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.3).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AvalancheX.Data;

namespace AvalancheX.Business.FieldManager
{
    /// <summary>Marker of the metadata given at registration (PropertyMetadata.*, ObjectLogging.LogHistory).</summary>
    public interface IPropertyMetadata
    {
    }

    /// <summary>A registered property: its name, display name, default, type, column/parameter name and metadata.</summary>
    public interface IPropertyInfo
    {
        string Name { get; }
        string FriendlyName { get; }
        object DefaultValue { get; }
        Type Type { get; }
        DataMapping DataMapping { get; }
        M GetMetadata<M>() where M : class, IPropertyMetadata;
    }

    public interface IPropertyInfo<T> : IPropertyInfo
    {
    }

    /// <summary>What the framework itself needs of a registered property.</summary>
    internal interface IRegisteredProperty
    {
        Type OwnerType { get; }
        int Index { get; }
        IReadOnlyList<IPropertyMetadata> Metadata { get; }
    }

    public class PropertyInfo<T> : IPropertyInfo<T>, IRegisteredProperty
    {
        private readonly string _friendlyName;
        private readonly Func<string> _friendlyNameGetter;
        private readonly IPropertyMetadata[] _metadata;

        internal PropertyInfo(Type ownerType, string name, string friendlyName, Func<string> friendlyNameGetter, T defaultValue, IPropertyMetadata[] metadata)
        {
            OwnerType = ownerType;
            Name = name;
            _friendlyName = friendlyName;
            _friendlyNameGetter = friendlyNameGetter;
            DefaultValue = defaultValue;
            _metadata = (metadata ?? Array.Empty<IPropertyMetadata>()).Where(m => m != null).ToArray();
            PropertyMetadata.Mapping mapping = GetMetadata<PropertyMetadata.Mapping>();
            DataMapping = new DataMapping(mapping != null && !string.IsNullOrEmpty(mapping.Name) ? mapping.Name : name);
            Index = PropertyRegistry.NextIndex();
        }

        public string Name { get; }

        /// <summary>The name given at registration (a text, or a resource key read as its text), else the property name.</summary>
        public string FriendlyName
        {
            get
            {
                string text = _friendlyNameGetter != null ? _friendlyNameGetter() : ResourceText(_friendlyName);
                return string.IsNullOrEmpty(text) ? Name : text;
            }
        }

        /// <summary>The text of a resource key of the maker's libraries (BRATEREX, then VECTON); any other name as it is.</summary>
        private static string ResourceText(string key)
        {
            if (string.IsNullOrEmpty(key)) return key;
            foreach (Type resources in new[] { typeof(BRATEREX.Library.Properties.Resources), typeof(VECTON.Library.Properties.Resources) })
            {
                if (resources.GetProperty(key, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) is string text) return text;
            }
            return key;
        }

        public T DefaultValue { get; }

        object IPropertyInfo.DefaultValue => DefaultValue;

        public Type Type => typeof(T);

        public DataMapping DataMapping { get; }

        public Type OwnerType { get; }

        public int Index { get; }

        public IReadOnlyList<IPropertyMetadata> Metadata => _metadata;

        public M GetMetadata<M>() where M : class, IPropertyMetadata
        {
            return _metadata.OfType<M>().FirstOrDefault();
        }

        public override string ToString() => Name;
    }
}
