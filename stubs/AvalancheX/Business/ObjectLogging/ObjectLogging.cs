// Stand-in for the AvalancheX framework (not available): change-log metadata and hooks, written from the callers in
// src/ (see ../shared/reference/avalanchex-api.md §4.4). This stand-in writes no change log: it holds what it is given.
using System;
using System.Collections.Generic;
using AvalancheX.Business.FieldManager;

namespace AvalancheX.Business.ObjectLogging
{
    [Flags]
    public enum LogType : long
    {
        None = 0,
        Object = 1L << 0,
        Document = 1L << 1,
        Doc = 1L << 2,
        DocPrice = 1L << 3,
        Item = 1L << 4,
        ItemHierarchy = 1L << 5,
        ItemText = 1L << 6,
        Partner = 1L << 7,
        FlowNumber = 1L << 8,
        FlowPrice = 1L << 9,
        Value = 1L << 10,
        Collection = 1L << 11,
        CollectionChild = 1L << 12,
        ObjectWithoutName = 1L << 13,
        TrackingList = 1L << 14,
        History = 1L << 15,
        FullState = 1L << 16,
        BeforeSave = 1L << 17,
        AfterUpdateBatch = 1L << 18,
        ByParent = 1L << 19,
        Change = 1L << 20,
        Edit = 1L << 21,
        Update = 1L << 22,
        AssignOrUpdate = 1L << 23,
        NewAndUpdateAndDelete = 1L << 24,
        Action = 1L << 25,
        Chargeable = 1L << 26,
        Database = 1L << 27,
        Default = 1L << 28,
        Information = 1L << 29,
        System = 1L << 30,
        Transaction = 1L << 31,
        Workflow = 1L << 32
    }

    /// <summary>An object whose changes go to the change log.</summary>
    public interface ILogChange
    {
        LogType LogType { get; }
    }

    /// <summary>An object that shapes its own log entries.</summary>
    public interface ILogChangeCustomizer
    {
        void LoggingObject(LoggingObjectData data);
        void LogObject(LogObjectData data);
    }

    /// <summary>Metadata: write a history row under <see cref="Code"/> when the property changes.</summary>
    [Serializable]
    public class LogHistory : IPropertyMetadata
    {
        public LogHistory(string code) : this(code, null, Array.Empty<(IPropertyInfo, string)>())
        {
        }

        public LogHistory(string code, IPropertyInfo idObjectProperty) : this(code, idObjectProperty, Array.Empty<(IPropertyInfo, string)>())
        {
        }

        public LogHistory(string code, IPropertyInfo idObjectProperty, (IPropertyInfo Property, string DialCode) qualifier) : this(code, idObjectProperty, new[] { qualifier })
        {
        }

        public LogHistory(string code, IPropertyInfo idObjectProperty, bool flag) : this(code, idObjectProperty, Array.Empty<(IPropertyInfo, string)>())
        {
            Flag = flag;
        }

        public LogHistory(string code, IPropertyInfo idObjectProperty, params (IPropertyInfo Property, string DialCode)[] qualifiers)
        {
            Code = code;
            IDObjectProperty = idObjectProperty;
            Qualifiers = qualifiers ?? Array.Empty<(IPropertyInfo, string)>();
            Flag = true;
        }

        public LogHistory(string code, IPropertyInfo idObjectProperty, Func<object, IPropertyInfo, object> valueBuilder) : this(code, idObjectProperty, Array.Empty<(IPropertyInfo, string)>())
        {
            ValueBuilder = valueBuilder;
        }

        public string Code { get; }
        public IPropertyInfo IDObjectProperty { get; }
        public IReadOnlyList<(IPropertyInfo Property, string DialCode)> Qualifiers { get; }
        public bool Flag { get; }
        public Func<object, IPropertyInfo, object> ValueBuilder { get; }
    }

    /// <summary>One queued history value.</summary>
    public class ObjectPropertyValueQueue
    {
        public ObjectPropertyValueQueue(int idObject, string objectPropertyCode, object value)
        {
            IDObject = idObject;
            ObjectPropertyCode = objectPropertyCode;
            Value = value;
        }

        public int IDObject { get; }
        public string ObjectPropertyCode { get; }
        public object Value { get; set; }
    }

    public class ObjectPropertyValueQueueCollection : List<ObjectPropertyValueQueue>
    {
        public ObjectPropertyValueQueue AddNew(int idObject, string code, object value, bool flag)
        {
            var entry = new ObjectPropertyValueQueue(idObject, code, value);
            Add(entry);
            return entry;
        }
    }

    /// <summary>What is logged for an object: queued history values and the child objects logged with it.</summary>
    public class LogObjectData
    {
        public LogObjectData(object target)
        {
            Target = target;
        }

        public object Target { get; }
        public ObjectPropertyValueQueueCollection ValueQueue { get; } = new ObjectPropertyValueQueueCollection();
        public IList<object> ChildObjects { get; } = new List<object>();

        /// <summary>The standard logging; this stand-in keeps no log, so there is nothing more to do.</summary>
        public void DefaultImplementation()
        {
        }
    }

    public class LoggingObjectData
    {
        public LoggingObjectData(object target)
        {
            Target = target;
        }

        public object Target { get; }

        /// <summary>The standard behaviour; this stand-in keeps no log, so there is nothing more to do.</summary>
        public void DefaultImplementation()
        {
        }
    }
}
