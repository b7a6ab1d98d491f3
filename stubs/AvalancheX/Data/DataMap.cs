// Stand-in for the AvalancheX framework (not available): the parameter/row bag of the data layer,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.5).
using System;
using System.Collections;
using System.Collections.Generic;
using AvalancheX.Business.FieldManager;

namespace AvalancheX.Data
{
    /// <summary>Output-parameter description: a CLR type plus size or precision and scale.</summary>
    [Serializable]
    public class OutputMapping
    {
        public OutputMapping(Type type, int size)
        {
            Type = type;
            Size = size;
        }

        public OutputMapping(Type type, int precision, int scale)
        {
            Type = type;
            Precision = precision;
            Scale = scale;
        }

        public Type Type { get; }
        public int Size { get; }
        public int Precision { get; }
        public int Scale { get; }

        public static implicit operator OutputMapping(Type type) => new OutputMapping(type, 0);
        public static implicit operator OutputMapping((Type Type, int Size) t) => new OutputMapping(t.Type, t.Size);
    }

    /// <summary>Name of a parameter or column; a mapping with an output description is an output parameter.</summary>
    [Serializable]
    public class DataMapping : IEquatable<DataMapping>
    {
        public DataMapping(string name)
        {
            Name = name;
        }

        public DataMapping(string name, Type type) : this(name, type == null ? null : new OutputMapping(type, 0)) { }

        public DataMapping(string name, OutputMapping output)
        {
            Name = name;
            Output = output;
        }

        public DataMapping(IPropertyInfo propertyInfo, IPropertyMetadata metadata) : this(propertyInfo.DataMapping.Name, propertyInfo.DataMapping.Output)
        {
            Metadata = metadata;
        }

        public string Name { get; }
        public OutputMapping Output { get; }
        /// <summary>The metadata (e.g. PropertyMetadata.Fetch with a converter) the mapping was built from, if any.</summary>
        public IPropertyMetadata Metadata { get; }
        public bool IsOutput => Output != null;

        public static implicit operator DataMapping(string name) => new DataMapping(name);
        public static implicit operator DataMapping((string Name, Type Type) t) => new DataMapping(t.Name, t.Type);
        public static implicit operator DataMapping((string Name, OutputMapping Output) t) => new DataMapping(t.Name, t.Output);

        // Names compare case-insensitively and without a leading '@' (callers read outputs as map["@IDx"] too).
        private string Key => (Name ?? string.Empty).TrimStart('@');
        public bool Equals(DataMapping other) => other != null && string.Equals(Key, other.Key, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => Equals(obj as DataMapping);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Key);
        public override string ToString() => Name;
    }

    /// <summary>
    /// Parameters of a procedure call, or one result row. Keys are compared by name, case-insensitively;
    /// an entry whose key carries an output description is an output parameter that the persister writes back.
    /// </summary>
    [Serializable]
    public class DataMap : IEnumerable<KeyValuePair<DataMapping, object>>
    {
        private readonly Dictionary<DataMapping, object> _values;

        public DataMap()
        {
            _values = new Dictionary<DataMapping, object>();
        }

        public DataMap(int capacity)
        {
            _values = new Dictionary<DataMapping, object>(Math.Max(0, capacity));
        }

        public int Count => _values.Count;

        public IEnumerable<DataMapping> Keys => _values.Keys;

        /// <summary>Value by name; null when the name is missing. Setting keeps an existing key's output description.</summary>
        public object this[string name]
        {
            get { return _values.TryGetValue(new DataMapping(name), out object value) ? value : null; }
            set
            {
                DataMapping key = GetMapping(name) ?? new DataMapping(name);
                _values[key] = value;
            }
        }

        /// <summary>Adds or replaces an entry (a later entry of the same name wins, and keeps the newer description).</summary>
        public void Add(DataMapping mapping, object value)
        {
            _values.Remove(mapping);
            _values[mapping] = value;
        }

        public void Add(KeyValuePair<DataMapping, object> item) => Add(item.Key, item.Value);

        public void Add(string name, OutputMapping output, object value) => Add(new DataMapping(name, output), value);

        public void Add(string name, Type type, object value) => Add(new DataMapping(name, type), value);

        public DataMap Add(IPropertyInfo propertyInfo, object value)
        {
            Add(propertyInfo.DataMapping, value);
            return this;
        }

        public bool TryGetValue(string name, out object value) => _values.TryGetValue(new DataMapping(name), out value);

        public bool ContainsKey(string name) => _values.ContainsKey(new DataMapping(name));

        public bool Remove(string name) => _values.Remove(new DataMapping(name));

        /// <summary>The stored key of that name (with its output description), or null.</summary>
        public DataMapping GetMapping(string name)
        {
            DataMapping wanted = new DataMapping(name);
            foreach (DataMapping key in _values.Keys)
            {
                if (key.Equals(wanted)) return key;
            }
            return null;
        }

        public IEnumerator<KeyValuePair<DataMapping, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
