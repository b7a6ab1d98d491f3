// Stand-in for the AvalancheX framework (not available): the untyped code list and its entries,
// written from the callers in src/ (see ../shared/reference/avalanchex-api.md §4.8).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using AvalancheX.Data;

namespace AvalancheX.Tools
{
    /// <summary>A code list built from the rows of its table (columns ID, Code, Name, Icon, DisplayText and any other).</summary>
    [Serializable]
    public class Dial : IDial, IEnumerable<DialEntry>
    {
        private readonly List<DialEntry> _entries = new List<DialEntry>();

        internal Dial(IEnumerable<DataMap> rows)
        {
            if (rows == null) return;
            foreach (DataMap row in rows)
            {
                _entries.Add(new DialEntry(row));
            }
        }

        /// <summary>The first entry whose property (or column) <paramref name="propertyName"/> equals <paramref name="value"/>, else null.</summary>
        public IDialEntry GetEntry(string propertyName, object value)
        {
            foreach (DialEntry entry in _entries)
            {
                if (ValuesEqual(entry.GetPropertyValue(propertyName), value)) return entry;
            }
            return null;
        }

        public IEnumerator<DialEntry> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Equal values, also when the row holds another type than the one asked with (e.g. long 5 and int 5).</summary>
        private static bool ValuesEqual(object stored, object value)
        {
            if (stored == null || value == null) return stored == null && value == null;
            if (stored.Equals(value)) return true;
            if (stored is IConvertible && value is IConvertible)
            {
                try
                {
                    return stored.Equals(Convert.ChangeType(value, stored.GetType(), CultureInfo.InvariantCulture));
                }
                catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
                {
                    return false;
                }
            }
            return false;
        }
    }

    /// <summary>One entry of an untyped code list: one row of the dial's table.</summary>
    [Serializable]
    public class DialEntry : IDialEntry
    {
        private readonly DataMap _row;

        internal DialEntry(DataMap row)
        {
            _row = row ?? new DataMap();
            object id = Column("ID");
            ID = id == null ? int.MinValue : Convert.ToInt32(id, CultureInfo.InvariantCulture);
            Code = ColumnText("Code");
            Name = ColumnText("Name");
            Icon = ColumnText("Icon");
            string displayText = ColumnText("DisplayText");
            DisplayText = string.IsNullOrEmpty(displayText) ? Name : displayText;
        }

        public int ID { get; }
        public string Code { get; }
        public string Name { get; }
        public string Icon { get; }
        public string DisplayText { get; }

        /// <summary>The entry's key value: its ID.</summary>
        public object Value => ID;

        /// <summary>The entry's own properties by name (ID, Code, Name, Icon, DisplayText, Value), else the row's column of that name; null when missing. Case-insensitive.</summary>
        public object GetPropertyValue(string name)
        {
            switch ((name ?? string.Empty).ToUpperInvariant())
            {
                case "ID": return ID;
                case "CODE": return Code;
                case "NAME": return Name;
                case "ICON": return Icon;
                case "DISPLAYTEXT": return DisplayText;
                case "VALUE": return Value;
                default: return Column(name);
            }
        }

        private object Column(string name)
        {
            object value = _row[name];
            return value is DBNull ? null : value;
        }

        private string ColumnText(string name)
        {
            object value = Column(name);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
