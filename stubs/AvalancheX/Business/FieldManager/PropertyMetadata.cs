// Stand-in for the AvalancheX framework (not available): the metadata that drives data mapping and status
// tracking of registered properties, written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.3).
using System;
using AvalancheX.Data;

namespace AvalancheX.Business.FieldManager
{
    /// <summary>Metadata with an Allow flag (Insert, Update, Fetch): a property without it counts as allowed.</summary>
    internal interface IAllowMetadata : IPropertyMetadata
    {
        bool Allow { get; }
        IDataConverter Converter { get; }
    }

    public static class PropertyMetadata
    {
        /// <summary>The identity (primary key): sent as an in/out parameter by Update and read back.</summary>
        [Serializable]
        public sealed class Key : IPropertyMetadata
        {
        }

        /// <summary>Whether and how Update sends the property for a new object.</summary>
        [Serializable]
        public sealed class Insert : IAllowMetadata
        {
            public Insert() : this(true) { }
            public Insert(bool allow) { Allow = allow; }
            public bool Allow { get; set; }
            /// <summary>ConvertTarget is applied to the value before it is sent.</summary>
            public IDataConverter Converter { get; set; }
            /// <summary>When set, the parameter is an output and its value is read back.</summary>
            public OutputMapping Output { get; set; }
        }

        /// <summary>Whether and how Update sends the property for an existing object.</summary>
        [Serializable]
        public sealed class Update : IAllowMetadata
        {
            public Update() : this(true) { }
            public Update(bool allow) { Allow = allow; }
            public bool Allow { get; set; }
            public IDataConverter Converter { get; set; }
            public OutputMapping Output { get; set; }
        }

        /// <summary>Whether FetchValues reads the property from a row; ConvertSource is applied to the column value.</summary>
        [Serializable]
        public sealed class Fetch : IAllowMetadata
        {
            public Fetch() : this(true) { }
            public Fetch(bool allow) { Allow = allow; }
            public bool Allow { get; set; }
            public IDataConverter Converter { get; set; }
            public static Fetch Default => new Fetch();
        }

        /// <summary>
        /// Status tracking: <paramref name="isDirtyTracked"/> false = a change (or a dirty child held in the property)
        /// does not make the object dirty; <paramref name="isValidTracked"/> false = a child held in the property
        /// does not count for IsValid; <paramref name="isVisibleMember"/> is a display hint only.
        /// </summary>
        [Serializable]
        public sealed class TrackStatus : IPropertyMetadata
        {
            public TrackStatus(bool isDirtyTracked = true, bool isValidTracked = true, bool isVisibleMember = true)
            {
                IsDirtyTracked = isDirtyTracked;
                IsValidTracked = isValidTracked;
                IsVisibleMember = isVisibleMember;
            }

            public bool IsDirtyTracked { get; }
            public bool IsValidTracked { get; }
            public bool IsVisibleMember { get; }
        }

        /// <summary>The column/parameter name when it differs from the property name.</summary>
        [Serializable]
        public sealed class Mapping : IPropertyMetadata
        {
            public Mapping(string name) { Name = name; }
            public string Name { get; }
        }
    }
}
