/*
 * Holds one price-list entry for an item as a mostly read-only business object, and keeps its
 * three price figures in step: Value as stored, plus net (ValueExclVAT) and gross (ValueInclVAT).
 * Fetch loads the columns from a DataMap and derives net and gross from Value according to value
 * kind and tax type. After that, editing net or gross through OnPropertyChanged recomputes the
 * other two. Update writes the item, list, value type and optional ids and Value through one
 * stored procedure, then reads the generated ids back. CanWriteProperty blocks every write when
 * Editable is false.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Data;
using BRATEREX.Library.Properties;
using VELVITO.Library.Common;
using VELVITO.Library.Item;

namespace VELVITO.Library.PriceList
{
    [Serializable]
    public sealed class PriceListItemDetail : BusinessBase<PriceListItemDetail>
    {
        #region Business Methods

        /// <summary>
        /// Every property is registered with Insert(false) and Update(false). Update therefore
        /// builds its own DataMap field by field instead of relying on these flags.
        /// </summary>
        private static IPropertyInfo<int> IDPriceListItemProperty = RegisterProperty<int>(p => p.IDPriceListItem, new Insert(false), new Update(false));
        private static IPropertyInfo<int> IDPriceListProperty = RegisterProperty<int>(p => p.IDPriceList, new Insert(false), new Update(false));
        private static IPropertyInfo<string> PriceListNameProperty = RegisterProperty<string>(p => p.PriceListName, Resources.PriceListItemDetail_PriceListName, new Insert(false), new Update(false));
        private static IPropertyInfo<int> PriorityProperty = RegisterProperty<int>(p => p.Priority, Resources.PriceList_Priority, new Insert(false), new Update(false));
        private static IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency, new Insert(false), new Update(false));
        private static IPropertyInfo<string> CurrencyCodeProperty = RegisterProperty<string>(p => p.CurrencyCode, Resources.PriceList_IDCurrency, new Insert(false), new Update(false));
        private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact, new Insert(false), new Update(false));
        private static IPropertyInfo<int> ContactWeightProperty = RegisterProperty<int>(p => p.ContactWeight, new Insert(false), new Update(false));
        private static IPropertyInfo<string> ContactNameProperty = RegisterProperty<string>(p => p.ContactName, Resources.PriceListItemDetail_ContactName, new Insert(false), new Update(false));
        private static IPropertyInfo<string> PriceListItemTypeNameProperty = RegisterProperty<string>(p => p.PriceListItemTypeName, Resources.PriceListItemDetail_PriceListItemTypeName, new Insert(false), new Update(false));
        private static IPropertyInfo<bool> IsGiftProperty = RegisterProperty<bool>(p => p.IsGift, Resources.PriceListItemDetail_IsGift, new Insert(false), new Update(false));
        private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem, new Insert(false), new Update(false));
        private static IPropertyInfo<string> ItemNameProperty = RegisterProperty<string>(p => p.ItemName, new Insert(false), new Update(false));
        /// <summary>
        /// ItemNameParent, ValueExclVAT, ValueInclVAT, ValueDescr, Weight and PriorityGroup carry
        /// Fetch(false). Their values come from getters, from the derivation in Fetch, or from
        /// internal setters, not from the fetched row.
        /// </summary>
        private static IPropertyInfo<string> ItemNameParentProperty = RegisterProperty<string>(p => p.ItemNameParent, Resources.PriceListItemDetail_ItemNameParent, new Insert(false), new Update(false), new Fetch(false));
        private static IPropertyInfo<int> IDArticleProperty = RegisterProperty<int>(p => p.IDArticle, new Insert(false), new Update(false));
        private static IPropertyInfo<int> ArticleWeightProperty = RegisterProperty<int>(p => p.ArticleWeight, new Insert(false), new Update(false));
        private static IPropertyInfo<int> IDPriceListValueProperty = RegisterProperty<int>(p => p.IDPriceListValue, new Insert(false), new Update(false));
        private static IPropertyInfo<int> IDPriceListValueTypeProperty = RegisterProperty<int>(p => p.IDPriceListValueType, new Insert(false), new Update(false));
        private static IPropertyInfo<string> PriceListValueTypeCodeProperty = RegisterProperty<string>(p => p.PriceListValueTypeCode, Resources.PriceListItemDetail_PriceListValueTypeCode, new Insert(false), new Update(false));
        private static IPropertyInfo<string> PriceListValueTypeNameProperty = RegisterProperty<string>(p => p.PriceListValueTypeName, Resources.PriceListItemDetail_PriceListValueTypeName, new Insert(false), new Update(false));
        private static IPropertyInfo<int> IDPriceListValueKindProperty = RegisterProperty<int>(p => p.IDPriceListValueKind, new Insert(false), new Update(false));
        private static IPropertyInfo<int> IDPriceListValueDetailProperty = RegisterProperty<int>(p => p.IDPriceListValueDetail, new Insert(false), new Update(false));
        private static IPropertyInfo<decimal> ValueProperty = RegisterProperty<decimal>(p => p.Value, Resources.PriceListValue_Value, new Insert(false), new Update(false));
        private static IPropertyInfo<decimal> ValueExclVATProperty = RegisterProperty<decimal>(p => p.ValueExclVAT, Resources.DocBiz_PriceTotalExclVAT, new Insert(false), new Update(false), new Fetch(false));
        private static IPropertyInfo<decimal> ValueInclVATProperty = RegisterProperty<decimal>(p => p.ValueInclVAT, Resources.DocBiz_PriceTotalInclVAT, new Insert(false), new Update(false), new Fetch(false));
        private static IPropertyInfo<int> IDPriceListValueRoleProperty = RegisterProperty<int>(p => p.IDPriceListValueRole, new Insert(false), new Update(false));
        private static IPropertyInfo<string> PriceListValueRoleNameProperty = RegisterProperty<string>(p => p.PriceListValueRoleName, Resources.PriceListItemDetail_PriceListValueRoleName, new Insert(false), new Update(false));
        private static IPropertyInfo<string> PriceListValueRoleIconProperty = RegisterProperty<string>(p => p.PriceListValueRoleIcon, Resources.PriceListItemDetail_PriceListValueRoleName, new Insert(false), new Update(false));
        private static IPropertyInfo<string> ValueDescrProperty = RegisterProperty<string>(p => p.ValueDescr, Resources.PriceListItemDetail_ValueDescr, new Insert(false), new Update(false), new Fetch(false));
        private static IPropertyInfo<string> WeightProperty = RegisterProperty<string>(p => p.Weight, new Insert(false), new Update(false), new Fetch(false));
        private static IPropertyInfo<int> PriorityGroupProperty = RegisterProperty<int>(p => p.PriorityGroup, Resources.PriceList_Priority, new Insert(false), new Update(false), new Fetch(false));
        private static IPropertyInfo<bool> EditableProperty = RegisterProperty<bool>(p => p.Editable, new Insert(false), new Update(false));
        private static IPropertyInfo<int> IDTaxTypeProperty = RegisterProperty<int>(p => p.IDTaxType, new Insert(false), new Update(false));
        private static IPropertyInfo<decimal> TaxRateProperty = RegisterProperty<decimal>(p => p.TaxRate, new Insert(false), new Update(false));
        private static IPropertyInfo<int> IDSupplierProperty = RegisterProperty<int>(p => p.IDSupplier, Resources.ItemContact_IDContact, new Insert(false), new Update(false));
        private static IPropertyInfo<int> IDPositionPartnerProperty = RegisterProperty<int>(p => p.IDPositionPartner, new Insert(false), new Update(false));

        /// <summary>
        /// PriorityGroup has no source in this class except the internal setter, so it stays at its
        /// default until the owning code loads it.
        /// </summary>
        public int PriorityGroup
        {
            get => ReadProperty(PriorityGroupProperty);
            internal set => LoadProperty(PriorityGroupProperty, value);
        }

        /// <summary>
        /// A sortable composite key made of Priority (2 digits), ContactWeight (2) and
        /// ArticleWeight (6), all zero-padded. For example, Priority 3, ContactWeight 5 and
        /// ArticleWeight 42 give "0305000042". PadLeft never truncates, so a Priority of 123 yields
        /// 11 characters and the fixed widths no longer line up.
        /// </summary>
        public string Weight
        {
            get
            {
                var weight = ReadProperty(WeightProperty);

                if (string.IsNullOrEmpty(weight))
                {
                    // The key is built only once, when the stored value is null or empty, and is
                    // cached with LoadProperty. Later changes to its three parts do not refresh
                    // it.
                    weight = $"{Priority.ToString().PadLeft(2, '0')}{ContactWeight.ToString().PadLeft(2, '0')}{ArticleWeight.ToString().PadLeft(6, '0')}";
                    LoadProperty(WeightProperty, weight);
                }

                return weight;
            }
        }

        /// <summary>
        /// Price-kind values are shown with the currency code; any other kind is treated as a
        /// percentage.
        /// </summary>
        public string ValueDescr => IDPriceListValueKind == (int)DocBizL.EPriceListValueKind.Price ? CurrencyCode : "%";

        public string PriceListValueRoleIcon => ReadProperty(PriceListValueRoleIconProperty);

        public string PriceListValueRoleName => ReadProperty(PriceListValueRoleNameProperty);

        public int IDPriceListValueRole => ReadProperty(IDPriceListValueRoleProperty);

        /// <summary>
        /// Setting Value directly does not touch the net and gross figures, because
        /// OnPropertyChanged reacts only to ValueExclVAT and ValueInclVAT.
        /// </summary>
        public decimal Value
        {
            get => ReadProperty(ValueProperty);
            set => SetProperty(ValueProperty, value);
        }

        public decimal ValueExclVAT
        {
            get => ReadProperty(ValueExclVATProperty);
            set => SetProperty(ValueExclVATProperty, value);
        }

        public decimal ValueInclVAT
        {
            get => ReadProperty(ValueInclVATProperty);
            set => SetProperty(ValueInclVATProperty, value);
        }

        public int IDPriceListValueDetail => ReadProperty(IDPriceListValueDetailProperty);

        public int IDPriceListValueKind => ReadProperty(IDPriceListValueKindProperty);

        public string PriceListValueTypeName => ReadProperty(PriceListValueTypeNameProperty);

        public string PriceListValueTypeCode => ReadProperty(PriceListValueTypeCodeProperty);

        public int IDPriceListValueType => ReadProperty(IDPriceListValueTypeProperty);

        public int IDPriceListValue => ReadProperty(IDPriceListValueProperty);

        public int ArticleWeight => ReadProperty(ArticleWeightProperty);

        public int IDArticle => ReadProperty(IDArticleProperty);

        /// <summary>
        /// This is non-empty only when the row's item differs from its article, and in that case it
        /// repeats ItemName. When IDItem equals IDArticle it is empty.
        /// </summary>
        public string ItemNameParent => IDItem != IDArticle ? ItemName : string.Empty;

        public string ItemName => ReadProperty(ItemNameProperty);

        public int IDItem
        {
            get => ReadProperty(IDItemProperty);
            internal set => LoadProperty(IDItemProperty, value);
        }

        public bool IsGift => ReadProperty(IsGiftProperty);

        public string PriceListItemTypeName => ReadProperty(PriceListItemTypeNameProperty);

        public string ContactName => ReadProperty(ContactNameProperty);

        public int ContactWeight => ReadProperty(ContactWeightProperty);

        public int IDContact => ReadProperty(IDContactProperty);

        public string CurrencyCode => ReadProperty(CurrencyCodeProperty);

        public int IDCurrency => ReadProperty(IDCurrencyProperty);

        public int Priority => ReadProperty(PriorityProperty);

        public string PriceListName => ReadProperty(PriceListNameProperty);

        public int IDPriceList => ReadProperty(IDPriceListProperty);

        public int IDPriceListItem => ReadProperty(IDPriceListItemProperty);

        public bool Editable => ReadProperty(EditableProperty);

        public int IDTaxType => ReadProperty(IDTaxTypeProperty);

        /// <summary>
        /// The setter uses LoadProperty. Changing the rate does not recompute Value, ValueExclVAT
        /// or ValueInclVAT; they pick up the new rate only on their next edit.
        /// </summary>
        public decimal TaxRate
        {
            get => ReadProperty(TaxRateProperty);
            set => LoadProperty(TaxRateProperty, value);
        }
        
        public int IDSupplier => ReadProperty(IDSupplierProperty);

        public int IDPositionPartner => ReadProperty(IDPositionPartnerProperty);

        /// <summary>
        /// The base rules and the row's Editable flag must both allow the write. Editable is read
        /// raw, so a false value locks every property, including Value, ValueExclVAT and
        /// ValueInclVAT.
        /// </summary>
        public override bool CanWriteProperty(string propertyName)
        {
            return base.CanWriteProperty(propertyName) && ReadProperty(EditableProperty);
        }

        /// <summary>
        /// The base handler runs first, then the value that was not edited is derived from the
        /// edited one. The results also use the PriceRoundValueX rounding dial from the container.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == ValueExclVATProperty.Name)
            {
                // For the Price kind, Value follows the tax type: gross when the type is
                // Inclusive, otherwise net. With a non-Inclusive type, setting ValueExclVAT to 100
                // makes Value 100 and puts AddVAT's gross result into ValueInclVAT. With
                // Inclusive, Value gets that same gross figure.
                if (IDPriceListValueKind == (int)DocBizL.EPriceListValueKind.Price)
                {
                    SetProperty(ValueProperty, IDTaxType == (int)EAX_IDTaxType.Inclusive ? BusinessCalc.AddVAT(GetContainerDial<PriceRoundDial>("PriceRoundValueX"), ValueExclVAT, TaxRate, IDCurrency) : ValueExclVAT); 
                    SetProperty(ValueInclVATProperty, BusinessCalc.AddVAT(GetContainerDial<PriceRoundDial>("PriceRoundValueX"), ValueExclVAT, TaxRate, IDCurrency));
                }
                else
                {
                    // Non-price kinds carry no VAT, so the one edited number is copied to all
                    // three figures.
                    SetProperty(ValueProperty, ValueExclVAT);
                    SetProperty(ValueInclVATProperty, ValueExclVAT);
                }
            }
            else if (propertyName == ValueInclVATProperty.Name)
            {
                // This mirrors the net branch. Value keeps the gross figure when the tax type is
                // Inclusive, otherwise it takes the RemoveVAT result, and ValueExclVAT always
                // receives that RemoveVAT result.
                if (IDPriceListValueKind == (int) DocBizL.EPriceListValueKind.Price)
                {
                    SetProperty(ValueProperty, IDTaxType == (int)EAX_IDTaxType.Inclusive ? ValueInclVAT : BusinessCalc.RemoveVAT(GetContainerDial<PriceRoundDial>("PriceRoundValueX"), ValueInclVAT, TaxRate, IDCurrency)); 
                    SetProperty(ValueExclVATProperty, BusinessCalc.RemoveVAT(GetContainerDial<PriceRoundDial>("PriceRoundValueX"), ValueInclVAT, TaxRate, IDCurrency));
                }
                else
                {
                    SetProperty(ValueProperty, ValueInclVAT);
                    SetProperty(ValueExclVATProperty, ValueInclVAT);
                }
            }
        }

        #endregion // Business Methods

        #region Framework Methods

        /// <summary>
        /// Builds an entry from an already-read row; only code in this assembly can create one.
        /// </summary>
        internal static PriceListItemDetail Get(DataMap map)
        {
            return new PriceListItemDetail(map);
        }

        /// <summary>
        /// Lets the serialization machinery rebuild an instance through the base class.
        /// </summary>
        private PriceListItemDetail(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        private PriceListItemDetail(DataMap map)
        {
            Fetch(map);
        }

        private PriceListItemDetail()
        {
        }

        /// <summary>
        /// FetchValues must run first, because the branches below read IDPriceListValueKind,
        /// IDTaxType, Value, TaxRate and IDCurrency from it. Unlike OnPropertyChanged, these AddVAT
        /// and RemoveVAT calls pass no rounding dial.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);

            if (IDPriceListValueKind == (int)DocBizL.EPriceListValueKind.Price)
            {
                // With an Inclusive tax type the stored Value is the gross figure, so net is
                // derived from it. Otherwise Value is net and gross is derived.
                if (IDTaxType == (int)EAX_IDTaxType.Inclusive)
                {
                    LoadProperty(ValueInclVATProperty, Value);
                    LoadProperty(ValueExclVATProperty, BusinessCalc.RemoveVAT(Value, TaxRate, IDCurrency));
                }
                else
                {
                    LoadProperty(ValueInclVATProperty, BusinessCalc.AddVAT(Value, TaxRate, IDCurrency));
                    LoadProperty(ValueExclVATProperty, Value);
                }
            }
            else
            {
                // Percentage-kind rows take the stored number unchanged for both net and gross.
                LoadProperty(ValueInclVATProperty, Value);
                LoadProperty(ValueExclVATProperty, Value);
            }

            // MarkOld runs only after all derived values have been loaded, and Update calls it
            // again after a write.
            MarkOld();
        }

        /// <summary>
        /// Nothing happens unless the object is dirty. The procedure is called only when this
        /// object itself changed, but MarkOld runs in both cases.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty)
                return;

            if (IsSelfDirty)
            {
                // These four entries are always sent. The current user's id comes from the
                // application context, not from the object.
                var map = new DataMap
                {
                    { "IDItem", ReadProperty(IDItemProperty) },
                    { "IDPriceList", ReadProperty(IDPriceListProperty) },
                    { "IDPriceListValueType", ReadProperty(IDPriceListValueTypeProperty) },
                    { "IDUser", ApplicationContext.User.Identity.IDUser },
                };

                // int.MinValue marks an id with no value, so the role is sent only when one is
                // set.
                if (ReadProperty(IDPriceListValueRoleProperty) != int.MinValue)
                {
                    map.Add("IDPriceListValueRole", ReadProperty(IDPriceListValueRoleProperty));
                }

                // A set IDPriceListValueDetail means the detail row already exists, and its three
                // ids are sent as they are. Otherwise the same keys go in as typed int entries
                // holding null, and the procedure fills them in.
                if (ReadProperty(IDPriceListValueDetailProperty) != int.MinValue)
                {
                    map.Add("IDPriceListItem", ReadProperty(IDPriceListItemProperty));
                    map.Add("IDPriceListValue", ReadProperty(IDPriceListValueProperty));
                    map.Add("IDPriceListValueDetail", ReadProperty(IDPriceListValueDetailProperty));
                }
                else
                {
                    map.Add(("IDPriceListItem", typeof(int)), null);
                    map.Add(("IDPriceListValue", typeof(int)), null);
                    map.Add(("IDPriceListValueDetail", typeof(int)), null);
                }

                // decimal.MinValue stands for no value, and in that case the Value key is left out
                // entirely.
                if (ReadProperty(ValueProperty) != decimal.MinValue)
                {
                    map.Add("Value", ReadProperty(ValueProperty));
                }

                // The map is passed to this named procedure. The generated ids are read back from
                // the same map afterwards.
                Update("pPriceListItemDetail_IU", map);

                // This check sees IDPriceListValueDetail as it was before the call, because the
                // detail id is reloaded only two lines later. Swapping those lines would stop a
                // new row from ever getting its item id. The (int) casts throw if the procedure
                // leaves any of these entries null.
                if (ReadProperty(IDPriceListValueDetailProperty) == int.MinValue)
                    LoadProperty(IDPriceListItemProperty, (int) map["IDPriceListItem"]);
                // IDPriceListValue and IDPriceListValueDetail are reloaded after every write,
                // whether the row was new or existing.
                LoadProperty(IDPriceListValueProperty, (int) map["IDPriceListValue"]);
                LoadProperty(IDPriceListValueDetailProperty, (int) map["IDPriceListValueDetail"]);
            }

            MarkOld();
        }

        #endregion // Framework Methods
    }
}
