/*
 * Holds one property value of an item, typed by IDPropType as text, number, decimal, date,
 * boolean, a single choice (combo) or a multiple choice whose options live in
 * ItemPropValueCollection. The typed setters (IValue, RValue, DValue, BValue) write their own
 * field and also rewrite the text Value as an invariant string, so Value always carries a text
 * form of the current value. Empty is held as a sentinel (int.MinValue, decimal.MinValue,
 * DateTime.MinValue, a null bool, an empty string), and SetEmptyValues, FormattedValue and the
 * ValueRequired rule all read these sentinels as "no value". Get builds an instance whose
 * constructor fetches the fields and then the option collection for the same item, property and
 * language, and Update saves the collection and, for non-choice types, the row itself. The
 * OnPropertyChanged override keeps the derived display strings in step with every value change.
 */
using System;
using System.Data;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Validation;
using BRATEREX.Library;
using System.Collections.Generic;
using System.Linq;
using AvalancheX.Business.ObjectLogging;
using System.Globalization;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Item property value.
    /// </summary>
    [global::System.Serializable]
    public sealed class ItemProp : AvalancheX.BusinessBase<ItemProp>, ILogChange
    {
        /// <summary>
        /// Cached IDPropValue of the selected combo entry, with int.MinValue meaning none. The
        /// IDSelectedPropValue setter writes it, and the getter fills it by scanning the collection
        /// until _isSetLastIDSelectedPropValue becomes true.
        /// </summary>
        private int _lastIDSelectedPropValue = int.MinValue;

        /// <summary>
        /// Properties whose change makes FormattedValue and SelectedPropValuesAsString stale.
        /// AltValue is not listed because neither derived string reads it.
        /// </summary>
        private static List<string> _formattedValueRelated = new List<string> { nameof(Value), nameof(BValue),
            nameof(IValue), nameof(DValue), nameof(RValue), nameof(IDSelectedPropValue) };
        /// <summary>
        /// Becomes true only when the IDSelectedPropValue getter finds a selected entry. While it
        /// is false the getter rescans the collection on every read, and the setter reapplies the
        /// selection even when the value equals the cache.
        /// </summary>
        private bool _isSetLastIDSelectedPropValue = false;

        #region Business Methods

        /// <summary>
        /// Sets the values.
        /// </summary>
        internal void SetItemPropValueCollectionFromBatch(IEnumerable<ItemPropValue> batchPart)
        {
            // Builds the option collection from rows already fetched in a batch instead of running
            // its own query. It passes the same item, property, language, AllowNull and IsReadOnly
            // values that Fetch uses in its criteria.
            LoadProperty(ItemPropValueCollectionProperty, ItemPropValueCollection.GetFromBatch(IDItem, IDProp, IDLanguage,
                AllowNull, IsReadOnly, batchPart));
        }

        /// <summary>
        /// Copies just the value slot that matches this instance's type, reading the same slot from
        /// source, so source is expected to have the same IDPropType. Combo goes through the
        /// IDSelectedPropValue setter so that the selection flags follow. Multi is delegated to the
        /// collection. An unknown type copies nothing.
        /// </summary>
        internal void CopyValue(ItemProp source)
        {
            if (HasComboValue)
            {
                IDSelectedPropValue = source.IDSelectedPropValue;
                return;
            }

            if (HasMultiValue)
            {
                ItemPropValueCollection.CopyValues(source.ItemPropValueCollection);
                return;
            }

            switch (IDPropType)
            {
                case (int)PropertyType.Text:
                    // Only Text copies Value directly, together with AltValue. The other cases
                    // assign the typed field, and its setter regenerates Value.
                    Value = source.Value;
                    AltValue = source.AltValue;
                    break;
                case (int)PropertyType.Number:
                    IValue = source.IValue;
                    break;
                case (int)PropertyType.Decimal:
                    RValue = source.RValue;
                    break;
                case (int)PropertyType.Date:
                    DValue = source.DValue;
                    break;
                case (int)PropertyType.Boolean:
                    BValue = source.BValue;
                    break;
            }
        }

        /// <summary>
        /// Puts the value back into its empty state using the same sentinels that FormattedValue
        /// shows as an empty string. For example, a Number property gets IValue = int.MinValue, and
        /// the IValue setter then writes "" into Value.
        /// </summary>
        public void SetEmptyValues()
        {
            // The IDSelectedPropValue setter clears the Selected flag on every entry, because no
            // option id matches int.MinValue.
            if (HasComboValue) IDSelectedPropValue = int.MinValue;
            else if (HasMultiValue)
            {
                foreach (ItemPropValue value in ItemPropValueCollection)
                {
                    // This goes through the public Selected setter, unlike the combo path, which
                    // sets SelectedInternal.
                    value.Selected = false;
                }
            }
            else
            {
                switch (IDPropType)
                {
                    case (int)PropertyType.Text:
                        AltValue = Value = "";
                        break;
                    case (int)PropertyType.Number:
                        IValue = int.MinValue;
                        break;
                    case (int)PropertyType.Decimal:
                        RValue = decimal.MinValue;
                        break;
                    case (int)PropertyType.Date:
                        DValue = DateTime.MinValue;
                        break;
                    case (int)PropertyType.Boolean:
                        BValue = null;
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Raising FormattedValue and SelectedPropValuesAsString re-enters this override, but
        /// neither name is in _formattedValueRelated, so the recursion stops after one level. A
        /// typed setter raises both its own field and Value, so these derived notifications can
        /// fire twice for one assignment.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (_formattedValueRelated.Contains(propertyName))
            {
                OnPropertyChanged(nameof(FormattedValue));
                OnPropertyChanged(nameof(SelectedPropValuesAsString));
            }
        }

        internal void SetReadOnly(bool isReadOnly)
        {
            // IsReadOnly is also handed to the option collection when Fetch or
            // SetItemPropValueCollectionFromBatch builds it.
            IsReadOnly = isReadOnly;
        }

        #region Factory Methods
        /// <summary>
        /// Gets the Item property.
        /// </summary>
        internal static ItemProp Get(DataMap map)
        {
            // The DataMap constructor runs Fetch, so the returned object already has its fields
            // and its option collection loaded.
            return new ItemProp(map);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter does nothing when the id is unchanged. When it does change, the setter pushes
        /// the new id into the option collection, but only once that field exists and holds a
        /// collection, so the collection is never touched before loading.
        /// </summary>
        public int IDItem
        {
            get
            {
                return ReadProperty(IDItemProperty);
            }
            internal set
            {
                if (!ReadProperty(IDItemProperty).Equals(value))
                {
                    SetProperty(IDItemProperty, value);
                    if (FieldManager.FieldExists(ItemPropValueCollectionProperty) &&
                        FieldManager.GetFieldData(ItemPropValueCollectionProperty).Value != null)
                    {
                        ItemPropValueCollection.IDItem = ReadProperty(IDItemProperty);
                    }
                }
            }
        }
        /// <summary>
        /// IDItem and IDProp are the only fields registered with PropertyMetadata.Key. Static
        /// initializers run in text order, so this field must stay above ValueProperty, which
        /// passes it to LogHistory and would otherwise receive null.
        /// </summary>
        private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem, new PropertyMetadata.Key());

        public int IDProp
        {
            get
            {
                return ReadProperty(IDPropProperty);
            }
        }
        private static IPropertyInfo<int> IDPropProperty = RegisterProperty<int>(p => p.IDProp, new PropertyMetadata.Key());

        public String CodeProp
        {
            get
            {
                return ReadProperty(CodePropProperty);
            }
        }
        /// <summary>
        /// Descriptive fields such as this one are registered with Update(false) and Insert(false),
        /// and none of them has a setter.
        /// </summary>
        private static IPropertyInfo<String> CodePropProperty = RegisterProperty<String>(p => p.CodeProp, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));

        public string NameProp
        {
            get
            {
                return ReadProperty(NamePropProperty);
            }
        }

        /// <summary>
        /// Appends the unit in parentheses when one exists. Name "Weight" with unit "kg" gives
        /// "Weight (kg)", and a null or empty unit gives just "Weight". LogHistoryValueBuilder uses
        /// this as the label.
        /// </summary>
        public string NamePropWithUnit
        {
            get
            {
                if (!string.IsNullOrEmpty(ReadProperty(NameUnitProperty)))
                {
                    return ReadProperty(NamePropProperty) + " (" + ReadProperty(NameUnitProperty) + ")";
                }
                else return ReadProperty(NamePropProperty);
            }
        }
        private static IPropertyInfo<string> NamePropProperty = RegisterProperty<string>(p => p.NameProp, BRATEREX.Library.Properties.Resources.ItemProp_Name, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));

        /// <summary>
        /// Gets the property type.
        /// Available values are from PropertyType enum
        /// </summary>
        public int IDPropType
        {
            get
            {
                return ReadProperty(IDPropTypeProperty);
            }
        }
        /// <summary>
        /// IDPropType has no setter, so the type is fixed by the fetch. Every Has* flag and every
        /// type switch in the class reads it.
        /// </summary>
        private static IPropertyInfo<int> IDPropTypeProperty = RegisterProperty<int>(p => p.IDPropType, BRATEREX.Library.Properties.Resources.ItemProp_IDPropType);

        /// <summary>
        /// Gets the net property type.
        /// </summary>
        public String NetPropType
        {
            get
            {
                return ReadProperty(NetPropTypeProperty);
            }
        }
        private static IPropertyInfo<String> NetPropTypeProperty = RegisterProperty<String>(p => p.NetPropType, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));

        /// <summary>
        /// Gets the property unit.
        /// </summary>
        public int IDUnit
        {
            get
            {
                return ReadProperty(IDUnitProperty);
            }
        }
        private static IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit, BRATEREX.Library.Properties.Resources.ItemProp_IDUnit, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));

        public string NameUnit
        {
            get
            {
                return ReadProperty(NameUnitProperty);
            }
        }
        private static IPropertyInfo<string> NameUnitProperty = RegisterProperty<string>(p => p.NameUnit, BRATEREX.Library.Properties.Resources.ItemProp_IDUnit, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));

        public string CodeUnit
        {
            get
            {
                return ReadProperty(CodeUnitProperty);
            }
        }
        private static IPropertyInfo<string> CodeUnitProperty = RegisterProperty<string>(p => p.CodeUnit, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));

        /// <summary>
        /// Gets or sets the text value.
        /// </summary>
        public string Value
        {
            get
            {
                return ReadProperty(ValueProperty);
            }
            set
            {
                // Writes straight through without a type check. For typed properties this text is
                // normally produced by the typed setters rather than set here.
                SetProperty(ValueProperty, value);
            }
        }

        /// <summary>
        /// Gets the formatted value.
        /// </summary>
        public string FormattedValue
        {
            // Tests the types in order boolean, date, number, decimal, then choice types, and
            // falls back to Value for Text or any unknown type. Each sentinel yields an empty
            // string. Decimals use ToString() with the current culture and keep their scale, so
            // RValue 12.50 shows "12.50" in an invariant-style culture, while the setter stores
            // "12.5" in Value.
            get
            {
                if (HasBValue)
                {
                    if (ReadProperty(BValueProperty).HasValue)
                    {
                        // The Yes and No texts come from resources, so the display is localized,
                        // while Value holds "True" or "False".
                        return ReadProperty(BValueProperty).Value ? BRATEREX.Library.Properties.Resources.Yes :
                            BRATEREX.Library.Properties.Resources.No;
                    }
                    else return string.Empty;
                }
                if (HasDValue)
                {
                    if (ReadProperty(DValueProperty) == DateTime.MinValue)
                    {
                        return string.Empty;
                    }
                    // The display always includes the time, whereas the DValue setter stores only
                    // the invariant short date in Value.
                    return ReadProperty(DValueProperty).ToString("d.M.yyyy, HH:mm");
                }
                if (HasIValue)
                {
                    if (ReadProperty(IValueProperty) == int.MinValue)
                    {
                        return string.Empty;
                    }
                    else return ReadProperty(IValueProperty).ToString();
                }
                if (HasRValue)
                {
                    if (ReadProperty(RValueProperty) == decimal.MinValue)
                    {
                        return string.Empty;
                    }
                    else return ReadProperty(RValueProperty).ToString();
                }

                if (HasValues)
                {
                    // Combo and multi both list the selected option names ordered by IDPropValue
                    // and joined with ", ". For example, selected ids 7 ("Red") and 3 ("Blue")
                    // give "Blue, Red", and no selection gives "".
                    var values = from t in ItemPropValueCollection.OrderBy(t => t.IDPropValue) where t.Selected select t.NamePropValue;
                    return String.Join(", ", values.ToArray());
                }

                return ReadProperty(ValueProperty);
            }
        }

        /// <summary>
        /// Gets or sets the alternative value for Text type.
        /// </summary>
        public string AltValue
        {
            get
            {
                return ReadProperty(AltValueProperty);
            }
            set
            {
                SetProperty(AltValueProperty, value);
            }
        }
        /// <summary>
        /// LogHistory ties changes of Value to the "ITEM.PROPERTY" history entry for the owning
        /// IDItem, and LogHistoryValueBuilder produces the logged text. Because every typed setter
        /// rewrites Value, changes to a typed value are also captured here.
        /// </summary>
        private static IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value, BRATEREX.Library.Properties.Resources.ItemProp_Value, new LogHistory("ITEM.PROPERTY", IDItemProperty, LogHistoryValueBuilder));

        private static IPropertyInfo<string> AltValueProperty = RegisterProperty<string>(p => p.AltValue);
        /// <summary>
        /// Produces "label:value", for example "Weight (kg):12.5". Choice types use
        /// SelectedPropValuesAsString, and other types use the text in Value. It returns null when
        /// the target is not an ItemProp, or when both candidate strings are empty, such as a combo
        /// with nothing selected and an empty Value.
        /// </summary>
        private static object LogHistoryValueBuilder(object target, IPropertyInfo propertyInfo)
        {
            object returnValue = null;

            if (target is ItemProp item)
            {
                if (item.HasValues && !string.IsNullOrEmpty(item.SelectedPropValuesAsString))
                {
                    returnValue = string.Format("{0}:{1}", item.NamePropWithUnit, item.SelectedPropValuesAsString);
                }
                else if (!string.IsNullOrEmpty(item.Value))
                {
                    returnValue = string.Format("{0}:{1}", item.NamePropWithUnit, item.Value);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Gets or sets the int value.
        /// </summary>
        public int IValue
        {
            get
            {
                return ReadProperty(IValueProperty);
            }
            set
            {
                // The assignment is ignored unless the type is Number, and a value equal to the
                // current one writes nothing. Otherwise 1500 also stores "1500" in Value, and
                // int.MinValue stores "".
                if (HasIValue)
                {
                    if (ReadProperty(IValueProperty) != value)
                    {
                        SetProperty(IValueProperty, value);
                        SetProperty(ValueProperty, value == int.MinValue ? string.Empty :
                            value.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
        }
        private static IPropertyInfo<int> IValueProperty = RegisterProperty<int>(p => p.IValue);

        /// <summary>
        /// Gets or sets the real number value.
        /// </summary>
        public decimal RValue
        {
            get
            {
                return ReadProperty(RValueProperty);
            }
            set
            {
                // The format "0.######" drops trailing zeros and rounds past six decimals. So
                // 12.50 is stored in Value as "12.5", 3.14159265 as "3.141593", and
                // decimal.MinValue as "".
                if (HasRValue)
                {
                    if (ReadProperty(RValueProperty) != value)
                    {
                        SetProperty(RValueProperty, value);
                        SetProperty(ValueProperty, value == decimal.MinValue ? string.Empty :
                            value.ToString("0.######", CultureInfo.InvariantCulture));
                    }
                }
            }
        }
        private static IPropertyInfo<decimal> RValueProperty = RegisterProperty<decimal>(p => p.RValue);

        /// <summary>
        /// Gets or sets the date value.
        /// </summary>
        public DateTime DValue
        {
            get
            {
                return ReadProperty(DValueProperty);
            }
            set
            {
                // Ignored for non-date types. The invariant "d" pattern stores month/day/year
                // without the time, and DateTime.MinValue stores "".
                if (HasDValue)
                {
                    if (ReadProperty(DValueProperty) != value)
                    {
                        SetProperty(DValueProperty, value);
                        SetProperty(ValueProperty, value == DateTime.MinValue ? string.Empty :
                            value.ToString("d", CultureInfo.InvariantCulture));
                    }
                }
            }
        }
        private static IPropertyInfo<DateTime> DValueProperty = RegisterProperty<DateTime>(p => p.DValue);

        /// <summary>
        /// Returns the state for value whether the value is valid or not for the DValue properti, 
        /// so that the user interface display a specific value that defines an invalid value or not.
        /// </summary>
        public bool DValueValid
        {
            get
            {
                // This is false only for the DateTime.MinValue sentinel, and it does not check
                // whether the property is actually a date type.
                return ReadProperty(DValueProperty) == DateTime.MinValue ? false : true;
            }
        }

        /// <summary>
        /// Gets or sets the boolean value.
        /// </summary>
        public bool? BValue
        {
            get
            {
                return ReadProperty(BValueProperty);
            }
            set
            {
                // Ignored for non-boolean types. The nullable comparison treats null as a distinct
                // value, so switching between true, false and null each counts as a change. A
                // non-null value is written to Value as "True" or "False", and null as "".
                if (HasBValue)
                {
                    if (ReadProperty(BValueProperty) != value)
                    {
                        SetProperty(BValueProperty, value);
                        if (value != null)
                        {
                            SetProperty(ValueProperty, value.ToString());
                        }
                        else SetProperty(ValueProperty, string.Empty);
                    }
                }
            }
        }
        private static IPropertyInfo<bool?> BValueProperty = RegisterProperty<bool?>(p => p.BValue);

        /// <summary>
        /// When true, the ValueRequired rule succeeds at once. The flag is also passed into the
        /// option collection's criteria.
        /// </summary>
        public bool AllowNull
        {
            get
            {
                return ReadProperty(AllowNullProperty);
            }
            set
            {
                SetProperty(AllowNullProperty, value);
            }
        }
        private static IPropertyInfo<bool> AllowNullProperty = RegisterProperty<bool>(p => p.AllowNull, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false));

        public int Position
        {
            get
            {
                return ReadProperty(PositionProperty);
            }
        }
        private static IPropertyInfo<int> PositionProperty = RegisterProperty<int>(p => p.Position, new PropertyMetadata.Update(false), new PropertyMetadata.Insert(false)); 

        public int IDLanguage
        {
            get
            {
                return ReadProperty(IDLanguageProperty);
            }
        }
        private static IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);

        #region Property Type

        /// <summary>
        /// Gets a value indicating whether the property has TXT value.
        /// </summary>
        public bool HasTxtValue
        {
            get
            {
                // Each Has* flag compares IDPropType with one PropertyType member, so for a known
                // type exactly one of the seven single-type flags is true.
                return ReadProperty(IDPropTypeProperty) == (int)PropertyType.Text;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the property has INT value.
        /// </summary>
        public bool HasIValue
        {
            get
            {
                return ReadProperty(IDPropTypeProperty) == (int)PropertyType.Number;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the property has REAL value.
        /// </summary>
        public bool HasRValue
        {
            get
            {
                return ReadProperty(IDPropTypeProperty) == (int)PropertyType.Decimal;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the property has DATETIME value.
        /// </summary>
        public bool HasDValue
        {
            get
            {
                return ReadProperty(IDPropTypeProperty) == (int)PropertyType.Date;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the property has BOOL value.
        /// </summary>
        public bool HasBValue
        {
            get
            {
                return ReadProperty(IDPropTypeProperty) == (int)PropertyType.Boolean;
            }
        }

        /// <summary>
        /// Property type is combo
        /// </summary>
        public bool HasComboValue
        {
            get
            {
                return ReadProperty(IDPropTypeProperty) == (int)PropertyType.Combo;
            }
        }
        /// <summary>
        /// Property type is multiselect
        /// </summary>
        public bool HasMultiValue
        {
            get
            {
                return ReadProperty(IDPropTypeProperty) == (int)PropertyType.Multi;
            }
        }
        /// <summary>
        /// Property type is combo or multiselect and thus contains values
        /// </summary>
        public bool HasValues
        {
            get
            {
                return HasComboValue || HasMultiValue;
            }
        }
        /// <summary>
        /// Property type does not contain values - is not combo or multiselect
        /// </summary>
        public bool HasNotValues
        {
            get
            {
                return !(HasComboValue || HasMultiValue);
            }
        }

        /// <summary>
        /// Item property values separated by a comma, if the property has values.
        /// If the property does not have values, it returns FormattedValue.
        /// </summary>
        public string SelectedPropValuesAsString
        {
            get
            {
                // Non-choice types return FormattedValue. Choice types delegate the formatting to
                // the collection.
                if (!HasValues) return FormattedValue;
                else
                {
                    return ItemPropValueCollection.GetSelectedValuesAsString();
                }
            }
        }

        /// <summary>
        /// Count of selected item property values.
        /// </summary>
        public int CountSelectedPropValues
        {
            get
            {
                // This reads the collection whatever the type is, so for non-choice types the
                // result depends only on what the collection holds.
                return ItemPropValueCollection.CountSelectedPropValues;
            }
        }

        /// <summary>
        /// For IDPropType 6 - the IDPropValue of a selected ItemProp value or int.MinValue if none selected.
        /// </summary>
        public int IDSelectedPropValue
        {
            // For combo types, the first selected entry found is cached and later reads skip the
            // scan. If no entry is selected, nothing is cached, and the method returns whatever
            // the field holds (int.MinValue unless the setter wrote an id). Non-combo types always
            // return the field without scanning.
            get
            {
                if (HasComboValue)
                {
                    if (!_isSetLastIDSelectedPropValue)
                    {
                        foreach (ItemPropValue value in ItemPropValueCollection)
                        {
                            if (value.Selected)
                            {
                                _lastIDSelectedPropValue = value.IDPropValue;
                                _isSetLastIDSelectedPropValue = true;
                                break;
                            }
                        }
                    }
                }

                return _lastIDSelectedPropValue;
            }
            set
            {
                if (HasComboValue)
                {
                    // Marks exactly the entries whose IDPropValue equals the new id as selected
                    // and clears the rest. With entries 3, 5 and 8, setting 5 selects only 5. An
                    // id that matches no entry clears them all, yet the getter still returns that
                    // id. The setter leaves the cache flag false, so the next read rescans and
                    // confirms the choice.
                    if (_lastIDSelectedPropValue != value || !_isSetLastIDSelectedPropValue)
                    {
                        _lastIDSelectedPropValue = value;
                        foreach (ItemPropValue valueItem in ItemPropValueCollection)
                        {
                            if (valueItem.IDPropValue == value)
                            {
                                valueItem.SelectedInternal = true;
                            }
                            else
                            {
                                valueItem.SelectedInternal = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For IDPropType 7 - the array of IDPropValue's of selected ItemProp values or empty array if none selected.
        /// </summary>
        public int[] IDSelectedPropValueList
        {
            get
            {
                if (!HasMultiValue) return Array.Empty<int>();
                else
                {
                    // Returns the selected ids in collection order. Non-multi types return an
                    // empty array rather than null.
                    return ItemPropValueCollection.Where(i => i.Selected).Select(i => i.IDPropValue).ToArray();
                }
            }
            set
            {
                if (HasMultiValue)
                {
                    // A null array is treated as empty and so clears every selection. With entries
                    // 2, 4 and 9 and the input [2, 9], entries 2 and 9 become selected and 4 is
                    // cleared, while ids not in the collection are ignored.
                    int[] idArray = value ?? Array.Empty<int>();
                    foreach (ItemPropValue itemValue in ItemPropValueCollection)
                    {
                        itemValue.Selected = idArray.Contains(itemValue.IDPropValue);
                    }
                }

            }
        }

        #endregion
        /// <summary>
        /// Item property values. Source data for combo, or multi selection.
        /// </summary>
        public ItemPropValueCollection ItemPropValueCollection
        {
            get
            {
                return ReadProperty(ItemPropValueCollectionProperty);
            }
        }
        /// <summary>
        /// Populated by Fetch or by SetItemPropValueCollectionFromBatch, and read by all the
        /// choice-type members above.
        /// </summary>
        private static IPropertyInfo<ItemPropValueCollection> ItemPropValueCollectionProperty = RegisterProperty<ItemPropValueCollection>(p => p.ItemPropValueCollection);

        /// <summary>
        /// Log type of the object.
        /// </summary>
        public LogType LogType
        {
            get
            {
                // Always reports History, the same kind of logging that the LogHistory metadata on
                // Value uses.
                return LogType.History;
            }
        }
        #endregion

        #region Object Authorization

        protected override void AddBusinessRules()
        {
        }

        /// <summary>
        /// When AllowNull is true the rule passes at once. Otherwise plain types compare their
        /// field with the empty value for the type, a boolean needs HasValue, a combo needs a
        /// selected id that is not empty, and multi needs at least one selection, reported with
        /// MinValueRule and a minimum of 1. A Text property is judged by Value alone, so AltValue
        /// does not count.
        /// </summary>
        private static RuleResult ValueRequired(Object target, RuleArgs e)
        {
            ItemProp item = (ItemProp)target;
            if (item.AllowNull) return true;
            else
            {
                RuleResult result = true;
                if (item.HasNotValues)
                {
                    switch (item.IDPropType)
                    {
                        case (int)PropertyType.Text:
                            result = ValueRequired(item.Value);
                            break;
                        case (int)PropertyType.Number:
                            result = ValueRequired(item.IValue);
                            break;
                        case (int)PropertyType.Decimal:
                            result = ValueRequired(item.RValue);
                            break;
                        case (int)PropertyType.Date:
                            result = ValueRequired(item.DValue);
                            break;
                        case (int)PropertyType.Boolean:
                            result = item.BValue.HasValue;
                            break;
                    }

                    if (!result.Result)
                    {
                        return RuleResult.Failure(string.Format(AvalancheX.Properties.Resources.ValueRequiredRule,
                            e.PropertyFriendlyName));
                    }
                }
                else if (item.HasComboValue)
                {
                    result = ValueRequired(item.IDSelectedPropValue);
                    if (!result.Result)
                    {
                        return RuleResult.Failure(string.Format(AvalancheX.Properties.Resources.ValueRequiredRule,
                            e.PropertyFriendlyName));
                    }
                }
                else if (item.HasMultiValue)
                {
                    result = item.CountSelectedPropValues > 0;
                    if (!result.Result)
                    {
                        return RuleResult.Failure(string.Format(AvalancheX.Properties.Resources.MinValueRule,
                            e.PropertyFriendlyName, 1));
                    }
                }

                return result;
            }
        }

        private static RuleResult ValueRequired<T>(T value) where T : IComparable
        {
            // EmptyValues supplies the empty value for the type, and a match means the value is
            // missing. The result converts implicitly to a RuleResult.
            T nothingValue = (T)AvalancheX.Data.EmptyValues.Get(typeof(T));
            return value.Equals(nothingValue) ? false : true;
        }
        #endregion

        #region Constructors

        private ItemProp()
        {

        }

        private ItemProp(DataMap map)
        {
            Fetch(map);
        }

        private ItemProp(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {

        }

        #endregion

        #region Data Access

        /// <summary>
        /// FetchValues must run first, because the collection criteria read IDItem, IDProp,
        /// IDLanguage, AllowNull and IsReadOnly from the freshly loaded fields. MarkOld comes last,
        /// after all loading is done.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);

            LoadProperty(ItemPropValueCollectionProperty, ItemPropValueCollection.Get(new ItemPropValueCollection.Criteria(IDItem, IDProp,
                IDLanguage, AllowNull, IsReadOnly)));

            MarkOld();
        }

        /// <summary>
        /// A clean object returns at once. The collection is saved only when it has been loaded and
        /// is dirty. The row is written through "pItemProp_IU" only for non-choice types, because
        /// combo and multi selections are held in the collection. MarkOld runs after both saves.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty) return;

            if (FieldManager.FieldHasValue(ItemPropValueCollectionProperty))
            {
                if (ItemPropValueCollection.IsDirty)
                {
                    ItemPropValueCollection.Update();
                }
            }
            if (!HasValues)
            {
                base.Update("pItemProp_IU", -1, true);
            }
            MarkOld();
        }
        #endregion
    }
}
