// Stand-in for the AvalancheX framework (not available): deep copies of business objects (Clone), written from the
// callers in src/ (see ../shared/reference/avalanchex-api.md §4.1). BinaryFormatter is gone from .NET, so an object is
// copied through its own ISerializable pair: GetObjectData, then the (SerializationInfo, StreamingContext) constructor.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace AvalancheX.Business
{
    internal static class ObjectCloner
    {
        private static readonly StreamingContext Context = new StreamingContext(StreamingContextStates.Clone);

        internal static object Clone(object source)
        {
            return CloneCore(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        private static object CloneCore(object source, Dictionary<object, object> done)
        {
            if (source == null || source is string || source.GetType().IsValueType) return source;
            if (done.TryGetValue(source, out object copy)) return copy;
            if (source is Array array)
            {
                var arrayCopy = (Array)array.Clone();
                done[source] = arrayCopy;
                for (int i = 0; i < arrayCopy.Length && arrayCopy.Rank == 1; i++) arrayCopy.SetValue(CloneCore(arrayCopy.GetValue(i), done), i);
                return arrayCopy;
            }
            if (!(source is ISerializable serializable) || !IsFrameworkObject(source)) return source;

            Type type = source.GetType();
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null)
                ?? throw new InvalidOperationException($"{type.FullName} has no (SerializationInfo, StreamingContext) constructor.");
            var info = new SerializationInfo(type, new FormatterConverter());
            serializable.GetObjectData(info, Context);
            var cloneInfo = new SerializationInfo(type, new FormatterConverter());
            foreach (SerializationEntry entry in info)
            {
                cloneInfo.AddValue(entry.Name, CloneCore(entry.Value, done), entry.ObjectType);
            }
            object clone = constructor.Invoke(new object[] { cloneInfo, Context });
            done[source] = clone;
            return clone;
        }

        private static bool IsFrameworkObject(object value)
        {
            return value is MobileObject || value is IBusinessNode;
        }
    }
}
