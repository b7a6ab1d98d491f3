// Stand-in for the AvalancheX framework (not available): how registered properties are read from result rows and
// sent as procedure parameters, written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.1, §5c).
using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;

namespace AvalancheX.Business
{
    internal static class ObjectMapper
    {
        /// <summary>Properties holding child objects or lists are not columns.</summary>
        internal static bool IsChildType(IPropertyInfo property)
        {
            return typeof(IBusinessNode).IsAssignableFrom(property.Type);
        }

        /// <summary>The registered properties of an object; of a list, those of its item type.</summary>
        internal static IEnumerable<IPropertyInfo> PropertiesOf(object businessObject)
        {
            if (businessObject is ManagedObjectCore managed) return managed.RegisteredProperties;
            for (Type type = businessObject?.GetType(); type != null; type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(BusinessListBase<,>))
                {
                    return PropertyRegistry.GetProperties(type.GetGenericArguments()[1]);
                }
            }
            return Enumerable.Empty<IPropertyInfo>();
        }

        /// <summary>The parameters of a criteria argument: a DataMap as it is, a criteria object's GetParameters(), else none.</summary>
        internal static DataMap ToParameters(object criteria)
        {
            if (criteria is DataMap map) return map;
            if (criteria is ICriteria parameters) return parameters.GetParameterMap() ?? new DataMap();
            if (criteria is ManagedObjectCore managed)
            {
                var result = new DataMap();
                foreach (IPropertyInfo property in managed.RegisteredProperties)
                {
                    if (!IsChildType(property) && managed.Fields.FieldExists(property)) result.Add(property.DataMapping, managed.ReadCore(property));
                }
                return result;
            }
            return new DataMap();
        }

        /// <summary>
        /// Loads every registered property that Fetch metadata allows from the column of its mapping name (or its
        /// name); Fetch.Converter.ConvertSource is applied; a missing column leaves the field alone, a NULL loads the
        /// type's empty value (EmptyValues).
        /// </summary>
        internal static void FetchValues(ManagedObjectCore target, DataMap map)
        {
            if (map == null) return;
            foreach (IPropertyInfo property in target.RegisteredProperties)
            {
                if (IsChildType(property)) continue;
                PropertyMetadata.Fetch fetch = property.GetMetadata<PropertyMetadata.Fetch>();
                if (fetch != null && !fetch.Allow) continue;
                if (!map.TryGetValue(property.DataMapping.Name, out object value)
                    && !(property.DataMapping.Name != property.Name && map.TryGetValue(property.Name, out value)))
                {
                    continue;
                }
                if (value is DBNull) value = null;
                if (fetch?.Converter != null) value = fetch.Converter.ConvertSource(value);
                else if (value == null) value = EmptyValues.Get(property.Type);
                target.LoadCore(property, ValueConverter.To(value, property.Type));
            }
        }

        /// <summary>
        /// Runs an insert/update procedure for the object: the parameters are its registered properties allowed by
        /// Insert (new) or Update (existing) metadata, named by their mapping, converted by the metadata's converter;
        /// the Key and Output properties are in/out; then IDUser and the entries of <paramref name="map"/> (which
        /// override). Afterwards every output value is loaded into its property and copied into <paramref name="map"/>.
        /// </summary>
        internal static void Update(ManagedObjectCore target, bool isNew, string procedureName, DataMap map, int timeout, bool enableRuleProcessing, bool doNotWaitForResult)
        {
            var parameters = new DataMap();
            var properties = new Dictionary<string, (IPropertyInfo Property, IDataConverter Converter)>(StringComparer.OrdinalIgnoreCase);
            foreach (IPropertyInfo property in target.RegisteredProperties)
            {
                if (IsChildType(property)) continue;
                object value = target.ReadCore(property);
                if (value is IBusinessNode) continue;
                IAllowMetadata allow = isNew ? (IAllowMetadata)property.GetMetadata<PropertyMetadata.Insert>() : property.GetMetadata<PropertyMetadata.Update>();
                if (allow != null && !allow.Allow) continue;
                OutputMapping output = isNew ? property.GetMetadata<PropertyMetadata.Insert>()?.Output : property.GetMetadata<PropertyMetadata.Update>()?.Output;
                if (output == null && property.GetMetadata<PropertyMetadata.Key>() != null) output = new OutputMapping(property.Type, 0);
                if (allow?.Converter != null) value = allow.Converter.ConvertTarget(value);
                string name = property.DataMapping.Name;
                parameters.Add(output != null ? new DataMapping(name, output) : new DataMapping(name), value);
                properties[name] = (property, allow?.Converter);
            }
            if (map != null)
            {
                foreach (KeyValuePair<DataMapping, object> entry in map) parameters.Add(entry.Key, entry.Value);
            }
            if (!parameters.ContainsKey("IDUser")) parameters.Add("IDUser", ApplicationContext.User?.Identity?.IDUser ?? int.MinValue);

            ServiceProvider.GetService<IPersister>().Execute(procedureName, parameters, timeout, enableRuleProcessing, doNotWaitForResult: doNotWaitForResult);

            foreach (KeyValuePair<DataMapping, object> entry in parameters.ToList())
            {
                if (!entry.Key.IsOutput) continue;
                if (map != null) map.Add(map.GetMapping(entry.Key.Name) ?? entry.Key, entry.Value);
                if (entry.Value == null || entry.Value is DBNull || !properties.TryGetValue(entry.Key.Name, out var target2)) continue;
                object value = target2.Converter != null ? target2.Converter.ConvertSource(entry.Value) : entry.Value;
                target.LoadCore(target2.Property, ValueConverter.To(value, target2.Property.Type));
            }
        }

        /// <summary>Runs a procedure with exactly the given values (plus the listed outputs) and leaves the outputs in <paramref name="values"/>.</summary>
        internal static void Execute(string procedureName, int timeout, DataMapping[] outputs, DataMap values)
        {
            values = values ?? new DataMap();
            foreach (DataMapping output in outputs ?? Array.Empty<DataMapping>())
            {
                if (!values.ContainsKey(output.Name)) values.Add(output, null);
            }
            ServiceProvider.GetService<IPersister>().Execute(procedureName, values, timeout);
        }

        /// <summary>The rows of a procedure for the given criteria (DataMap or criteria object).</summary>
        internal static DataMap[] FetchRows(string procedureName, DataMapping[] columns, object criteria, int timeout)
        {
            return ServiceProvider.GetService<IPersister>().Fetch(procedureName, columns, ToParameters(criteria), timeout) ?? Array.Empty<DataMap>();
        }
    }
}
