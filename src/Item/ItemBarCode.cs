/*
 * Represents one barcode of an item as a serializable business object whose registered properties
 * hold the item, unit, barcode type, value, sort position and catalog. Validation rules require a
 * value, check its EAN form according to the barcode type, and keep the sort position at 1 or
 * more. New gives a fresh object a temporary negative id from a static counter, and Get loads an
 * existing row from a DataMap and marks it as not new. Update and DeleteSelf are internal and are
 * called by the owning collection when it saves. They write through the stored procedures
 * "pItemBarCode_IU" and "pItemBarCode_D", passing the current user's id.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Validation;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Штриход товара.
    /// </summary>
    [Serializable]
    public sealed class ItemBarCode : BusinessBase<ItemBarCode>
    {
        /// <summary>
        /// Идентификатор.
        /// </summary>
        public int IDItemBarCode => ReadProperty(IDItemBarCodeProperty);
        /// <summary>
        /// Publicly read-only and registered with key metadata. Create loads it with a temporary
        /// negative number, and Update replaces that with the id returned by the insert.
        /// </summary>
        private static IPropertyInfo<int> IDItemBarCodeProperty = RegisterProperty<int>(p => p.IDItemBarCode, new PropertyMetadata.Key());
        /// <summary>
        /// Shared by every instance in the process. Create decrements it before each use, so
        /// successive new barcodes get -1, -2, -3 and so on, and none of them overlaps a positive
        /// stored id.
        /// </summary>
        private static int _lastNewIDItemBarCode;

        /// <summary>
        /// Id товара.
        /// </summary>
        public int IDItem
        {
            get { return ReadProperty(IDItemProperty); }
            // The setter is internal so that ItemBarCodeCollection can push its own item id down
            // to every child.
            internal set { SetProperty(IDItemProperty, value); }
        }
        private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);

        /// <summary>
        /// Тип штриход-кода
        /// </summary>
        public int IDBarCodeType
        {
            get { return ReadProperty(IDBarCodeTypeProperty); }
            set { SetProperty(IDBarCodeTypeProperty, value); }
        }
        private static IPropertyInfo<int> IDBarCodeTypeProperty = RegisterProperty<int>(p => p.IDBarCodeType, Resources.ItemBarCode_IDBarCodeType);

        /// <summary>
        /// Единица измерения.
        /// </summary>
        public int IDUnit
        {
            get { return ReadProperty(IDUnitProperty); }
            set { SetProperty(IDUnitProperty, value); }
        }
        private static IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit);

        /// <summary>
        /// Значение.
        /// </summary>
        public string Value
        {
            get { return ReadProperty(ValueProperty); }
            set { SetProperty(ValueProperty, value); }
        }
        private static IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value, Resources.ItemBarCode_Value);

        /// <summary>
        /// Сортировка.
        /// </summary>
        public short Sort
        {
            get { return ReadProperty(SortProperty); }
            set { SetProperty(SortProperty, value); }
        }
        private static IPropertyInfo<short> SortProperty = RegisterProperty<short>(p => p.Sort, Resources.ItemBarCode_Sort);

        /// <summary>
        /// IDCatalog.
        /// </summary>
        public int IDCatalog
        {
            get { return ReadProperty(IDCatalogProperty); }
            // The setter is internal for the same reason as IDItem: the collection copies its
            // catalog to each child.
            internal set { SetProperty(IDCatalogProperty, value); }
        }
        /// <summary>
        /// Marked as excluded from insert and update, yet it still feeds the duplicate check
        /// through ItemBarCodeExists, and AddBusinessRules ties it to Value.
        /// </summary>
        private static IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog,
            new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        #region Business Methods

        /// <summary>
        /// Registers three rules, in order: Value must be present, Value must be a well-formed
        /// barcode for its type, and Sort must be at least 1.
        /// </summary>
        protected override void AddBusinessRules()
        {
            this.ValidationRules.AddRule(CommonRules.ValueRequired<string>, ValueProperty);
            this.ValidationRules.AddRule(EanWellFormed, new CommonRules.EanRuleArgs(ValueProperty, IDBarCodeTypeProperty));
            this.ValidationRules.AddRule(CommonRules.MinValue<short>, new CommonRules.MinValueRuleArgs<short>(SortProperty, 1));

            // Makes a change of IDCatalog re-run the rules attached to Value.
            this.ValidationRules.AddDependentProperty(IDCatalogProperty, ValueProperty);
        }

        /// <summary>
        /// Picks which EAN check to apply from IDBarCodeType. An unset type (int.MinValue) or a
        /// type in the list is checked through the value-based overload with the EanRuleArgs the
        /// rule was registered with; any other type goes to the overload that takes the whole
        /// object. For example, type 13 takes the first branch and type 5 takes the second. A
        /// failed check is replaced by the resource message, formatted with the property name.
        /// </summary>
        private static RuleResult EanWellFormed(object target, RuleArgs e)
        {
            var itemBarCode = (ItemBarCode)target;
            var value = itemBarCode.Value;
            RuleResult result;

            //https://ru.wikipedia.org/wiki/%D0%A1%D0%BF%D0%B8%D1%81%D0%BE%D0%BA_%D0%B4%D0%B0%D0%BD%D0%BD%D1%8B%D1%85_%D0%BE_%D1%82%D0%B8%D0%BF%D0%B0%D1%85_%D1%88%D1%82%D1%80%D0%B8%D1%85%D0%BA%D0%BE%D0%B4%D0%BE%D0%B2_EANCOM
            int[] ean13Types = { 2, 8, 10, 12, 13, 14, 100 };

            //Если тип не задан, то проверяем как ean13. Если включен в список, то тоже проверяем как ean13.
            if (itemBarCode.IDBarCodeType == int.MinValue || ean13Types.Contains(itemBarCode.IDBarCodeType))
            {
                // The rule is registered with EanRuleArgs.
                CommonRules.EanRuleArgs eanRuleArgs = (CommonRules.EanRuleArgs)e;
                // The cast holds because AddBusinessRules registers this rule only with an
                // EanRuleArgs instance.
                result = CommonRules.EanWellFormed(value, eanRuleArgs);
            }
            else
            {
                result = CommonRules.EanWellFormed(itemBarCode, e);
            }

            if (result.Result == false)
            {
                // Whatever message the common rule produced, the user sees the barcode-specific
                // resource text instead.
                return RuleResult.Failure(string.Format(Resources.ItemBarCode_EanWellFormed, RuleArgs.GetPropertyName(e)));
            }

            return result;
        }

        /// <summary>
        /// Passes when Value is null or empty, or when ItemBarCodeExists finds no barcode with this
        /// value for the item and catalog. Otherwise it fails with the "already exists" message.
        /// </summary>
        private static RuleResult BarCodeNotExists(object target, RuleArgs e)
        {
            var itemBarCode = (ItemBarCode)target;
            if (string.IsNullOrEmpty(itemBarCode.Value) || !ItemBarCodeExists.Execute(itemBarCode.IDItem, itemBarCode.Value, itemBarCode.IDCatalog).Result)
            {
                return true;
            }
            return RuleResult.Failure(Resources.ItemBarCode_EANAlreadyExists);
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Builds a new barcode locally, without the data portal. The sort position is supplied by
        /// the caller; ItemBarCodeCollection.AddNew passes max + 1.
        /// </summary>
        public static ItemBarCode New(int idItem, int idUnit, short sort, int idCatalog)
        {
            var criteria = new Criteria(idItem, idUnit, sort, idCatalog);
            ItemBarCode obj = new ItemBarCode();
            obj.Create(criteria);
            return obj;
        }

        /// <summary>
        /// Called by ItemBarCodeCollection.FetchCore once for each row returned by
        /// "pItemBarCode_S".
        /// </summary>
        internal static ItemBarCode Get(DataMap map)
        {
            return new ItemBarCode(map);
        }

        #endregion

        #region Private Constructor

        private ItemBarCode(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #endregion

        #region Constructors

        private ItemBarCode(DataMap map)
        {
            Fetch(map);
        }

        private ItemBarCode()
        {
        }

        #endregion

        #region Pseudo-Get Methods

        /// <summary>
        /// Carries the four starting values from New into Create.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);

            public int IDItem { get { return ReadProperty(IDItemProperty); } private set { LoadProperty(IDItemProperty, value); } }

            private static IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit);

            public int IDUnit { get { return ReadProperty(IDUnitProperty); } private set { LoadProperty(IDUnitProperty, value); } }

            private static IPropertyInfo<short> SortProperty = RegisterProperty<short>(p => p.Sort);

            public short Sort { get { return ReadProperty(SortProperty); } private set { LoadProperty(SortProperty, value); } }

            private static IPropertyInfo<int> IDCatalogProperty = RegisterProperty<int>(p => p.IDCatalog);

            public int IDCatalog { get { return ReadProperty(IDCatalogProperty); } private set { LoadProperty(IDCatalogProperty, value); } }

            public Criteria(int idItem, int idUnit, short sort, int idCatalog)
            {
                IDItem = idItem;
                IDUnit = idUnit;
                Sort = sort;
                IDCatalog = idCatalog;
            }

            #region Смена сериализатора

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            { }

            #endregion
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Uses LoadProperty so that no rule fires while the fields are filled in. A single
        /// CheckRules at the end then evaluates all rules at once; the empty Value is reported as
        /// broken right away. With the counter at -4, this object gets id -5.
        /// </summary>
        private void Create(Criteria criteria)
        {
            LoadProperty(IDItemBarCodeProperty, _lastNewIDItemBarCode = _lastNewIDItemBarCode - 1);
            LoadProperty(IDItemProperty, criteria.IDItem);
            LoadProperty(IDUnitProperty, criteria.IDUnit);
            LoadProperty(SortProperty, criteria.Sort);
            LoadProperty(IDCatalogProperty, criteria.IDCatalog);
            ValidationRules.CheckRules();
        }

        /// <summary>
        /// MarkOld after the values are loaded makes the object count as stored, so a later Update
        /// sends it as an existing row rather than an insert.
        /// </summary>
        private void Fetch(DataMap map)
        {
            this.FetchValues(map);
            MarkOld();
        }

        /// <summary>
        /// Skips clean objects. A new object also gets an int-typed IDItemBarCode entry with a null
        /// value, and the stored procedure returns the saved id through it.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty) return;

            var barCodeMap = new DataMap
            {
                { "IDUser", ApplicationContext.User.Identity.IDUser }
            };

            if (IsNew)
            {
                barCodeMap.Add((nameof(ItemBarCode.IDItemBarCode), typeof(int)), null);
            }

            Update("pItemBarCode_IU", barCodeMap);

            if (IsNew)
            {
                // This must run before MarkOld below, because IsNew is still true only until then.
                // The value is read back under the "@IDItemBarCode" key.
                LoadProperty(IDItemBarCodeProperty, (int)barCodeMap["@IDItemBarCode"]);
            }

            // Clears the new and dirty state, so a second Update on an unchanged object does
            // nothing.
            MarkOld();
        }

        /// <summary>
        /// Does nothing for a clean object or one that was never saved. Otherwise it deletes the
        /// row by id, passing the user id, and then leaves the object marked as new.
        /// </summary>
        internal void DeleteSelf()
        {
            if (!IsDirty || IsNew) return;

            var barCodeMap = new DataMap
            {
                { (nameof(ItemBarCode.IDItemBarCode), typeof(int)), ReadProperty(IDItemBarCodeProperty) },
                { ("IDUser", typeof(int)), ApplicationContext.User.Identity.IDUser }
            };

            AvalancheX.Services.ServiceProvider.GetService<IPersister>().Execute("pItemBarCode_D", barCodeMap);
            Delete();

            MarkNew();
        }

        #endregion
    }
}
