// Stand-in for the AvalancheX framework (not available): value converters between database and property values,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.5).
using System;
using System.Globalization;
using System.Linq;

namespace AvalancheX.Data
{
    /// <summary>Non-generic view of a converter: source = database value, target = property value.</summary>
    public interface IDataConverter
    {
        object ConvertSource(object source);
        object ConvertTarget(object target);
    }

    /// <summary>Singleton converter base (<c>X.Instance</c>).</summary>
    [Serializable]
    public abstract class DataConverterBase<TSelf, TSource, TTarget> : IDataConverter
        where TSelf : DataConverterBase<TSelf, TSource, TTarget>, new()
    {
        private static TSelf _instance;

        protected DataConverterBase()
        {
        }

        public static TSelf Instance => _instance ?? (_instance = new TSelf());

        /// <summary>Database value -> property value.</summary>
        public abstract TTarget ConvertSource(TSource source);

        /// <summary>Property value -> database value.</summary>
        public abstract TSource ConvertTarget(TTarget target);

        object IDataConverter.ConvertSource(object source) => ConvertSource((TSource)ValueConverter.To(source, typeof(TSource)));

        object IDataConverter.ConvertTarget(object target) => ConvertTarget((TTarget)ValueConverter.To(target, typeof(TTarget)));
    }

    /// <summary>"1,2,3" &lt;-&gt; T[]; a null or empty text gives an empty array.</summary>
    [Serializable]
    public sealed class ListConverter<T> : DataConverterBase<ListConverter<T>, string, T[]>
    {
        public override T[] ConvertSource(string source)
        {
            if (string.IsNullOrWhiteSpace(source)) return Array.Empty<T>();
            return source.Split(',')
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .Select(s => (T)ValueConverter.To(s, typeof(T)))
                .ToArray();
        }

        public override string ConvertTarget(T[] target)
        {
            return target == null ? null : string.Join(",", target.Select(t => Convert.ToString(t, CultureInfo.InvariantCulture)));
        }
    }

    /// <summary>User search text -> SQL LIKE pattern: trimmed, '*' becomes '%', a trailing '%' is added.</summary>
    [Serializable]
    public sealed class SearchStringConverter : DataConverterBase<SearchStringConverter, string, string>
    {
        public override string ConvertSource(string source) => source;

        public override string ConvertTarget(string target)
        {
            if (string.IsNullOrWhiteSpace(target)) return null;
            string pattern = target.Trim().Replace('*', '%');
            return pattern.EndsWith("%", StringComparison.Ordinal) ? pattern : pattern + "%";
        }
    }

    /// <summary>GPS decimal degrees: database text in invariant form &lt;-&gt; property text in the current culture.</summary>
    [Serializable]
    public sealed class DecimalDegreeStringConverter : DataConverterBase<DecimalDegreeStringConverter, string, string>
    {
        public override string ConvertSource(string source)
        {
            if (string.IsNullOrWhiteSpace(source)) return string.Empty;
            return decimal.TryParse(source, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal degrees)
                ? degrees.ToString(CultureInfo.CurrentCulture)
                : source;
        }

        public override string ConvertTarget(string target)
        {
            if (string.IsNullOrWhiteSpace(target)) return null;
            return decimal.TryParse(target, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal degrees)
                || decimal.TryParse(target, NumberStyles.Number, CultureInfo.InvariantCulture, out degrees)
                ? degrees.ToString(CultureInfo.InvariantCulture)
                : target;
        }
    }

    public static class StringConverterExtensions
    {
        /// <summary><c>text.ConvertTarget&lt;SearchStringConverter&gt;()</c> = the converter's ConvertTarget of the text.</summary>
        public static string ConvertTarget<TConverter>(this string value) where TConverter : DataConverterBase<TConverter, string, string>, new()
        {
            return DataConverterBase<TConverter, string, string>.Instance.ConvertTarget(value);
        }
    }
}
