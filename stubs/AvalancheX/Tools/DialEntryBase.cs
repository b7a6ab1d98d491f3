// Stand-in for the AvalancheX framework (not available): typed code-list entries and code lists, written from the
// callers in src/ (see ../shared/reference/avalanchex-api.md §4.8).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;

namespace AvalancheX.Tools
{
    /// <summary>A typed dial entry: an editable object with ID, Code, Name and Icon loaded from the columns of those names.</summary>
    [Serializable]
    public abstract class DialEntryBase<T> : BusinessBase<T>, IDialEntry
        where T : DialEntryBase<T>
    {
        protected static readonly PropertyInfo<int> IDProperty = RegisterProperty<int>(p => p.ID);
        private static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code);
        private static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(p => p.Name);
        private static readonly PropertyInfo<string> IconProperty = RegisterProperty<string>(p => p.Icon);
        private static readonly PropertyInfo<bool> IsSelectableProperty = RegisterProperty<bool>(p => p.IsSelectable, string.Empty, true,
            new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        protected DialEntryBase()
        {
        }

        /// <summary>An entry read from a row: FetchValues, then MarkOld.</summary>
        protected DialEntryBase(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        protected DialEntryBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public int ID
        {
            get => ReadProperty(IDProperty);
            set => SetProperty(IDProperty, value);
        }

        public string Code
        {
            get => ReadProperty(CodeProperty);
            set => SetProperty(CodeProperty, value);
        }

        public string Name
        {
            get => ReadProperty(NameProperty);
            set => SetProperty(NameProperty, value);
        }

        public string Icon
        {
            get => ReadProperty(IconProperty);
            set => SetProperty(IconProperty, value);
        }

        public bool IsSelectable
        {
            get => ReadProperty(IsSelectableProperty);
            set => SetProperty(IsSelectableProperty, value);
        }

        public virtual string DisplayText => Name;

        /// <summary>The entry's key value: its ID.</summary>
        public object Value => ID;

        /// <summary>The registered property of that name (case-insensitive), else a public property; null when unknown.</summary>
        public object GetPropertyValue(string name)
        {
            IPropertyInfo property = FindProperty(name);
            if (property != null) return ReadCore(property);
            PropertyInfo clrProperty = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return clrProperty != null && clrProperty.GetIndexParameters().Length == 0 ? clrProperty.GetValue(this) : null;
        }
    }

    /// <summary>A typed code list of C, read by its code.</summary>
    [Serializable]
    public abstract class DialBase<T, C> : BusinessListBase<T, C>, IDial
        where T : DialBase<T, C>
        where C : IDialEntry
    {
        /// <summary>The dial's code.</summary>
        [Serializable]
        public class Criteria : CriteriaBase<Criteria>
        {
            private static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code);

            public Criteria(string code)
            {
                LoadProperty(CodeProperty, code);
            }

            protected Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            public string Code => ReadProperty(CodeProperty);
        }

        protected DialBase()
        {
        }

        protected DialBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>Reads the rows of the dial (<c>pDial_S</c> with the code); each row becomes an entry through GetGetChildMethod().</summary>
        protected virtual void Fetch(Criteria criteria)
        {
            Func<DataMap, C> factory = GetGetChildMethod() ?? throw new NotSupportedException($"{GetType().Name} has no GetGetChildMethod.");
            Fetch("pDial_S", new DataMap { { "Code", criteria.Code } }, factory);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>The factory that builds an entry from a row.</summary>
        protected virtual Func<DataMap, C> GetGetChildMethod() => null;

        /// <summary>Creates and adds a new entry.</summary>
        public virtual IDialEntry GetNewEntry()
        {
            throw new NotSupportedException($"{GetType().Name} does not create new entries.");
        }

        /// <summary>The first entry whose property equals the value, else default(C).</summary>
        public C GetEntry(string propertyName, object value)
        {
            return this.FirstOrDefault(entry => entry != null && ValuesEqual(entry.GetPropertyValue(propertyName), value));
        }

        IDialEntry IDial.GetEntry(string propertyName, object value) => GetEntry(propertyName, value);

        /// <summary>Equal values, also of different numeric types (long 5 and int 5).</summary>
        internal static bool ValuesEqual(object stored, object value)
        {
            if (stored is DBNull) stored = null;
            if (stored == null || value == null) return stored == null && value == null;
            if (stored.Equals(value)) return true;
            if (stored is string || value is string) return string.Equals(Convert.ToString(stored, CultureInfo.InvariantCulture), Convert.ToString(value, CultureInfo.InvariantCulture), StringComparison.Ordinal);
            try
            {
                return stored is IConvertible && value is IConvertible && stored.Equals(ValueConverter.To(value, stored.GetType()));
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                return false;
            }
        }
    }
}
