// Stand-in for the AvalancheX framework (not available): code lists (dials), written from the callers in src/
// (see ../shared/reference/avalanchex-api.md §4.8).
using System.Collections;

namespace AvalancheX.Tools
{
    /// <summary>A code list: its entries, and a lookup of the first entry whose property equals a value.</summary>
    public interface IDial : IEnumerable
    {
        /// <summary>The first entry whose property <paramref name="propertyName"/> equals <paramref name="value"/>, else null.</summary>
        IDialEntry GetEntry(string propertyName, object value);
    }

    /// <summary>One entry of a code list.</summary>
    public interface IDialEntry
    {
        int ID { get; }
        string Code { get; }
        string Name { get; }
        string DisplayText { get; }
        /// <summary>The entry's key value.</summary>
        object Value { get; }
        /// <summary>The value of a named column of the entry, or null.</summary>
        object GetPropertyValue(string name);
    }
}
