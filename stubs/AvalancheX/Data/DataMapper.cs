// Stand-in for the AvalancheX framework (not available): mapping of registered properties to columns and parameters,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.5).
using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;

namespace AvalancheX.Data
{
    public static class DataMapper
    {
        /// <summary>
        /// The column mappings of the given properties that metadata <typeparamref name="M"/> allows: for Insert, Update
        /// and Fetch a property without that metadata counts as allowed and <c>M(false)</c> leaves it out; for other
        /// metadata (Key, Mapping...) only the properties carrying it. Child objects and lists are never columns.
        /// </summary>
        public static DataMapping[] GetMappings<M>(params IPropertyInfo[] properties) where M : IPropertyMetadata
        {
            return GetMappings<M>((IEnumerable<IPropertyInfo>)properties);
        }

        /// <summary>As above for all registered properties of the object; for a list, those of its item type.</summary>
        public static DataMapping[] GetMappings<M>(object businessObject) where M : IPropertyMetadata
        {
            return GetMappings<M>(ObjectMapper.PropertiesOf(businessObject));
        }

        public static DataMapping[] GetMappings<M>(IEnumerable<IPropertyInfo> properties) where M : IPropertyMetadata
        {
            bool allowKind = typeof(IAllowMetadata).IsAssignableFrom(typeof(M));
            var result = new List<DataMapping>();
            foreach (IPropertyInfo property in properties ?? Enumerable.Empty<IPropertyInfo>())
            {
                if (property == null || ObjectMapper.IsChildType(property)) continue;
                M metadata = ((IRegisteredProperty)property).Metadata.OfType<M>().FirstOrDefault();
                bool include = metadata == null ? allowKind : !(metadata is IAllowMetadata allow) || allow.Allow;
                if (include) result.Add(new DataMapping(property, metadata));
            }
            return result.ToArray();
        }

        /// <summary>The object's current values for the mappings (a converter of the mapping's metadata applied), by name.</summary>
        public static DataMap GetMap(object businessObject, DataMapping[] mappings)
        {
            var map = new DataMap();
            var target = businessObject as ManagedObjectCore;
            foreach (DataMapping mapping in mappings ?? Array.Empty<DataMapping>())
            {
                IPropertyInfo property = target?.RegisteredProperties.LastOrDefault(p => string.Equals(p.DataMapping.Name, mapping.Name, StringComparison.OrdinalIgnoreCase));
                object value = property == null ? null : target.ReadCore(property);
                IDataConverter converter = (mapping.Metadata as IAllowMetadata)?.Converter;
                if (converter != null) value = converter.ConvertTarget(value);
                map.Add(mapping, value);
            }
            return map;
        }
    }
}
