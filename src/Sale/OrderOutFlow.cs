/*
 * Models one line of an outgoing order as a business object. It keeps the ordered Amount split
 * into out, blocked, backordered and shifted parts, and it derives profit, discount and icon
 * values from the line's prices. Instances are built only from a data map through Get, because
 * Create throws. The override hooks OnAmountChanged, OnAmountShiftChanged and
 * OnAmountBackorderBlockChanged rebalance those parts in memory. The public AmountBlock and
 * AmountBackorder setters record the previous value that OnAmountBackorderBlockChanged later
 * reads, and they notify IDocBizService. Update then writes links, service purchase prices and
 * reserves through stored procedures and loads the corrected amounts back, while the registered
 * rules keep block and backorder at or above zero and block within Amount.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Validation;
using BRATEREX.Library.Properties;
using VELVITO.Library.Common;
using VELVITO.Library.Doc;
using VELVITO.Library.Store;

namespace VELVITO.Library.Sale
{
    /// <summary>
    /// Uitgaande position.
    /// </summary>
    [Serializable]
    public sealed class OrderOutFlow : FlowItemRestStore<OrderOutFlow>
    {
        /// <summary>
        /// Код общего товара.
        /// </summary>
        private const string GeneralArticleItemCode = "OSTZB";

        #region business properties

        #region IDFlowParent

        /// <summary>
        /// Идентификатор родительской флоу позиции.
        /// </summary>
        private static IPropertyInfo<int> IDFlowParentProperty =
            RegisterProperty<int>(p => p.IDFlowParent, new PropertyMetadata.Insert(false),
                                  new PropertyMetadata.Update(false));

        /// <summary>
        /// Идентификатор родительской флоу позиции.
        /// </summary>
        /// <value>
        /// Int32.
        /// </value>
        public int IDFlowParent
        {
            // int.MinValue means no parent. Update sends this id to pOrderOutFlowRestStore_IU only
            // when it is set and the line is not a storno, and it sends it to pInvoiceFlowRest_IU
            // whenever it is set. Writes are internal and go through LoadProperty.
            get { return ReadProperty(IDFlowParentProperty); }
            internal set { LoadProperty(IDFlowParentProperty, value); }
        }

        #endregion

        #region IsParentForInvoice

        /// <summary>
        /// Признак что позиция является родительской для расходной накладной.
        /// </summary>
        private static IPropertyInfo<bool> IsParentForInvoiceProperty =
            RegisterProperty<bool>(p => p.IsParentForInvoice, new PropertyMetadata.Insert(false),
                                   new PropertyMetadata.Update(false));

        /// <summary>
        /// Признак что позиция является родительской для расходной накладной.
        /// </summary>
        /// <value>
        /// Boolean
        /// </value>
        public bool IsParentForInvoice
        {
            // When true, OnAmountChanged stores Amount into AmountInvoice instead of splitting it
            // into block and backorder. Update then uses pInvoiceFlowRest_IU, and
            // StoreLocationRequired turns false.
            get { return ReadProperty(IsParentForInvoiceProperty); }
        }

        #endregion

        #region PriceUnitInclVAT

        /// <summary>
        /// Цена за единицу с учетом НДС до внесения изменения.
        /// </summary>
        private static IPropertyInfo<decimal> PriceUnitInclVATCurrentProperty =
            RegisterProperty<decimal>(p => p.PriceUnitInclVATCurrent,
                                      new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false),
                                      new PropertyMetadata.Fetch(false),
                                      new PropertyMetadata.TrackStatus(false, false, true));

        /// <summary>
        /// Цена за единицу с учетом НДС до внесения изменения.
        /// </summary>
        internal decimal PriceUnitInclVATCurrent
        {
            // This is the reference price that ValidatePriceUnitInclVATDecreaseAllowed compares
            // the current gross unit price against. A value of -1 switches that comparison off.
            get { return ReadProperty(PriceUnitInclVATCurrentProperty); }
            set { LoadProperty(PriceUnitInclVATCurrentProperty, value); }
        }

        #endregion

        #region IDFlowOrderIn

        /// <summary>
        /// Идентификатор флоу позиции входящего заказа.
        /// </summary>
        private static IPropertyInfo<int> IDFlowOrderInProperty =
            RegisterProperty<int>(p => p.IDFlowOrderIn, new PropertyMetadata.Insert(false),
                                  new PropertyMetadata.Update(false));

        /// <summary>
        /// Идентификатор флоу позиции входящего заказа.
        /// </summary>
        /// <value>
        /// Int32.
        /// </value>
        public int IDFlowOrderIn
        {
            // On the first Update of a new line, a value other than int.MinValue is sent as
            // IDFlowOrderIn to pOrderOutFlow_I.
            get { return ReadProperty(IDFlowOrderInProperty); }
            set
            {
                SetProperty(IDFlowOrderInProperty, value);
            }
        }

        #endregion

        #region StorePriceListPriceRate

        /// <summary>
        /// Процент скидки.
        /// </summary>
        public decimal StorePriceListPriceRate
        {
            get
            {
                // Both prices must be positive, otherwise the rate is 0. Example: list price 200
                // and store price 150 give (1 - 0.75) * 100 = 25, which is then passed to
                // PriceRoundDial.Round with step 0.1.
                if (PriceUnitListPrice > 0 && StorePrice > 0)
                    return
                        PriceRoundDial.Round((1 - StorePrice / PriceUnitListPrice) * 100, 0.1m);

                return 0;
            }
        }

        #endregion

        #region PriceUnitListPriceExternal

        /// <summary>
        /// Цена за единицу с учетом НДС по которой выдается клиенту.
        /// </summary>
        private static IPropertyInfo<decimal> PriceUnitListPriceExternalProperty =
            RegisterProperty<decimal>(p => p.PriceUnitListPriceExternal, Resources.FlowBizPriceUnit_PriceUnitListPrice,
                                      new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false),
                                      new PropertyMetadata.Update(false));

        ///<summary>
        /// Цена за единицу с учетом НДС по которой выдается клиенту.
        /// </summary>
        public decimal PriceUnitListPriceExternal
        {
            // Reads the base list price, so this name acts as a writable alias whose value is
            // stored in FlowPriceCollection.
            get { return PriceUnitListPrice; }

            set
            {
                // The permission check for this property name runs before the price collection is
                // touched.
                CanWriteProperty(PriceUnitListPriceExternalProperty.Name, true);

                // A missing "PriceUnit" entry is created with the new list price. An existing
                // entry is written only when its ListPrice differs, so setting the same value
                // changes nothing in the collection.
                if (!FlowPriceCollection.FlowPriceExists("PriceUnit"))
                    FlowPriceCollection.AddNew("PriceUnit", int.MinValue, -1, 0, value);
                else if (FlowPriceCollection["PriceUnit"].ListPrice != value)
                    FlowPriceCollection["PriceUnit"].SetListPrice(value);

                // The value lives in FlowPriceCollection and not in a registered field, so change
                // notifications are raised by hand for every name that reads the list price,
                // allowing bound views to refresh.
                OnPropertyChanged("PriceUnitListPrice");
                OnPropertyChanged(PriceUnitListPriceExternalProperty.Name);
                OnPropertyChanged("DiscountListPriceRate");
                OnPropertyChanged("PriceUnitListPriceInclVAT");
                OnPropertyChanged("DiscountRateTotal");
                OnPropertyChanged("DiscountListPriceTotal");
                OnPropertyChanged("DiscountListPriceInclVATTotal");
            }
        }

        #endregion

        #region Profit

        /// <summary>
        /// Прибыль в валюте.
        /// </summary>
        private static IPropertyInfo<decimal> ProfitProperty =
            RegisterProperty<decimal>(p => p.Profit, Resources.OrderOutFlow_Profit, new PropertyMetadata.Fetch(false),
                                      new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// Прибыль в валюте.
        /// </summary>
        public decimal Profit
        {
            get
            {
                // -1 is the marker for "no net price". SummableProfitTotal and the setter both
                // treat -1 specially.
                if (PriceUnitExclVAT <= 0)
                    return -1;

                // A non-positive store price counts as 0. Example: net price 120 with store price
                // 100 gives 20. Net price 120 with store price -1 gives 120.
                return PriceUnitExclVAT - (StorePrice > 0 ? StorePrice : 0);
            }

            set
            {
                // Assigning the marker -1 is read as a profit of 0.
                if (value == -1)
                    value = 0;

                // Works only when a purchase price is known. Example: store price 100 and profit
                // 30 set the net price to 130. With a store price of 0 or -1 the assignment is
                // ignored.
                if (StorePrice > 0)
                    PriceUnitExclVAT = StorePrice + value;
            }
        }

        #region SummableProfitTotal

        /// <summary>
        /// Сумма прибыли
        /// </summary>
        public decimal SummableProfitTotal
        {
            get
            {
                // Either marker turns the line's contribution into 0 so that sums are not skewed.
                // Example: profit 20 and amount 3 give 60. A real profit of exactly -1 also yields
                // 0.
                if (this.Profit == -1 || this.Amount == -1)
                    return 0;

                return this.Profit * this.Amount;
            }
        }

        #endregion

        #endregion

        #region ProfitPercent

        /// <summary>
        /// Прибыль в процентах.
        /// </summary>
        private static IPropertyInfo<decimal> ProfitPercentProperty =
            RegisterProperty<decimal>(p => p.ProfitPercent, Resources.OrderOutFlow_ProfitPercent,
                                      new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false),
                                      new PropertyMetadata.Update(false));

        /// <summary>
        /// Прибыль в процентах.
        /// </summary>
        public decimal ProfitPercent
        {
            get
            {
                if (PriceUnitExclVAT <= 0)
                    return -1;

                // Example: net price 130 over store price 100 gives (1.3 - 1) * 100 = 30. Without
                // a positive store price the divisor is half the net price, so the result is
                // always 100.
                return (PriceUnitExclVAT/(StorePrice > 0 ? StorePrice : PriceUnitExclVAT/2) - 1)*100;
            }

            set
            {
                if (value == -1)
                    value = 0;

                // Example: store price 100 and 30 percent set the net price to 100 * 1.3 = 130,
                // passed to PriceRoundDial.Round with step 0.01. A store price of 0 or less
                // ignores the assignment.
                if (StorePrice > 0)
                    PriceUnitExclVAT = PriceRoundDial.Round(StorePrice*(value/100 + 1), 0.01m);
            }
        }

        #endregion

        #region AmountOrderIn

        /// <summary>
        /// Доступное количество по заказу.
        /// </summary>
        private static IPropertyInfo<decimal> AmountOrderInProperty =
            RegisterProperty<decimal>(p => p.AmountOrderIn, Resources.ItemStoreInfo_OrderIn, new PropertyMetadata.Insert(false),
                                      new PropertyMetadata.Update(false));

        /// <summary>
        /// Доступное количество по заказу.
        /// </summary>
        /// <value>
        /// Decimal.
        /// </value>
        public decimal AmountOrderIn
        {
            get { return ReadProperty(AmountOrderInProperty); }
        }

        #endregion

        #region AmountInvoice

        /// <summary>
        /// Доступное количество по накладной.
        /// </summary>
        private static IPropertyInfo<decimal> AmountInvoiceProperty =
            RegisterProperty<decimal>(p => p.AmountInvoice, Resources.OrderOutFlow_AmountInvoice, new PropertyMetadata.Insert(false),
                                      new PropertyMetadata.Update(false));

        /// <summary>
        /// Доступное количество по накладной.
        /// </summary>
        /// <value>
        /// Decimal.
        /// </value>
        public decimal AmountInvoice
        {
            // OnAmountChanged writes this for invoice-parent and service lines. Update sends it to
            // pInvoiceFlowRest_IU, with -1 sent as 0.
            get { return ReadProperty(AmountInvoiceProperty); }
        }

        #endregion

        #region AmountOut

        /// <summary>
        /// Выданное количество.
        /// </summary>
        private static IPropertyInfo<decimal> AmountOutProperty =
            RegisterProperty<decimal>(p => p.AmountOut, Resources.OrderOutFlow_AmountOut, new PropertyMetadata.Insert(false),
                                      new PropertyMetadata.Update(false));

        /// <summary>
        /// Выданное количество.
        /// </summary>
        /// <value>
        /// Decimal.
        /// </value>
        public decimal AmountOut
        {
            // OnAmountChanged and OnAmountShiftChanged subtract this from Amount before spreading
            // the rest. FetchInternal resets it to 0.
            get { return ReadProperty(AmountOutProperty); }
        }

        #endregion

        #region AmountBackorder

        /// <summary>
        /// Недостающее количество.
        /// </summary>
        private static IPropertyInfo<decimal> AmountBackorderProperty =
            RegisterProperty<decimal>(p => p.AmountBackorder, Resources.OrderOutFlow_AmountBackorder,
                                      new PropertyMetadata.Insert(false),
                                      new PropertyMetadata.Update(false));

        /// <summary>
        /// Недостающее количество.
        /// </summary>
        /// <value>
        /// Decimal.
        /// </value>
        public decimal AmountBackorder
        {
            get { return ReadProperty(AmountBackorderProperty); }
            set
            {
                // The old value is captured before the write so that it can be kept for
                // OnAmountBackorderBlockChanged.
                decimal amountBackorderOld = ReadProperty(AmountBackorderProperty);
                SetProperty(AmountBackorderProperty, value);

                // The comparison uses the stored value after SetProperty, not the incoming value.
                // A write that leaves the field unchanged therefore neither records an old value
                // nor notifies the service.
                if (!amountBackorderOld.Equals(ReadProperty(AmountBackorderProperty)))
                {
                    AmountBackorderOld = amountBackorderOld;
                    // The old value is stored first, so the service callback and
                    // OnAmountBackorderBlockChanged see the size of this change.
                    ServiceProvider.GetService<IDocBizService>().FlowAmountBackorderChanged(this);
                }
            }
        }

        /// <summary>
        /// Недостающее количество до внесения изменения.
        /// </summary>
        private static IPropertyInfo<decimal> AmountBackorderOldProperty =
            RegisterProperty<decimal>(p => p.AmountBackorderOld, new PropertyMetadata.Insert(false),
                                      new PropertyMetadata.Update(false),
                                      new PropertyMetadata.Fetch(false),
                                      new PropertyMetadata.TrackStatus(false, false, false));

        /// <summary>
        /// Недостающее количество до внесения изменения.
        /// </summary>
        private decimal AmountBackorderOld
        {
            // OnAmountBackorderBlockChanged reads this to compute how much the backorder moved.
            // Only the AmountBackorder setter and LoadAmounts write it.
            get { return ReadProperty(AmountBackorderOldProperty); }
            set { LoadProperty(AmountBackorderOldProperty, value); }
        }
        #endregion

        #region AmountBlock

        /// <summary>
        /// Забронированное количество.
        /// </summary>
        private static IPropertyInfo<decimal> AmountBlockProperty =
            RegisterProperty<decimal>(p => p.AmountBlock, Resources.OrderOutFlow_AmountBlock, new PropertyMetadata.Insert(false),
                                      new PropertyMetadata.Update(false));

        /// <summary>
        /// Забронированное количество.
        /// </summary>
        /// <value>
        /// Decimal.
        /// </value>
        public decimal AmountBlock
        {
            get { return ReadProperty(AmountBlockProperty); }
            set
            {
                // Works the same way as the AmountBackorder setter: the old value is kept and
                // IDocBizService is notified only when the stored value really changes.
                decimal amountBlockOld = ReadProperty(AmountBlockProperty);
                SetProperty(AmountBlockProperty, value);

                if (!amountBlockOld.Equals(ReadProperty(AmountBlockProperty)))
                {
                    AmountBlockOld = amountBlockOld;
                    ServiceProvider.GetService<IDocBizService>().FlowAmountBlockChanged(this);
                }
            }
        }

        /// <summary>
        /// Забронированное количество до внесения изменения.
        /// </summary>
        private static IPropertyInfo<decimal> AmountBlockOldProperty =
            RegisterProperty<decimal>(p => p.AmountBlockOld, new PropertyMetadata.Insert(false),
                                      new PropertyMetadata.Update(false),
                                      new PropertyMetadata.Fetch(false),
                                      new PropertyMetadata.TrackStatus(false, false, false));

        /// <summary>
        /// Забронированное количество до внесения изменения.
        /// </summary>
        private decimal AmountBlockOld
        {
            // OnAmountBackorderBlockChanged reads this to compute how much the block moved. Only
            // the AmountBlock setter and LoadAmounts write it.
            get { return ReadProperty(AmountBlockOldProperty); }
            set { LoadProperty(AmountBlockOldProperty, value); }
        }
        #endregion

        #region AmountMissing

        /// <summary>
        /// Количество отсутсвующего товара..
        /// </summary>
        private static IPropertyInfo<decimal> AmountMissingProperty =
            RegisterProperty<decimal>(p => p.AmountMissing, Resources.OrderOutFlow_AmountMissing, new PropertyMetadata.Insert(false),
                                      new PropertyMetadata.Update(false));

        /// <summary>
        /// Количество отсутсвующего товара..
        /// </summary>
        /// <value>
        /// Decimal.
        /// </value>
        public decimal AmountMissing
        {
            get
            {
                // Mirrors AmountBackorder, so AmountMissingIcon and
                // CanOpenFlowStoreLocationBrowser follow the backorder.
                return AmountBackorder;
            }          
        }

        /// <summary>
        /// Иконка количества отсутсвующего товара.
        /// </summary>
        private static IPropertyInfo<string> AmountMissingIconProperty =
            RegisterProperty<string>(p => p.AmountMissingIcon, Resources.OrderOutFlow_AmountMissing, new PropertyMetadata.Fetch(false),
                             new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// Иконка количества отсутсвующего товара.
        /// </summary>
        public string AmountMissingIcon
        {
            get
            {
                // Any non-zero backorder shows the icon, including the -1 marker.
                if (AmountMissing != 0)
                    return "ID:5061";

                return null;
            }
        }

        #endregion

        #region StoreAmount

        /// <summary>
        /// Остаток товара на складе.
        /// </summary>
        private static IPropertyInfo<decimal> StoreAmountProperty =
            RegisterProperty<decimal>(p => p.StoreAmount, Resources.OrderOutItemInfo_StoreAmount);

        /// <summary>
        /// Остаток товара на складе.
        /// </summary>
        public decimal StoreAmount
        {
            // Filled through the fetch mappings. Update replaces it with StoreAmountNew from the
            // reserve procedure when that value is present and not -1.
            get { return ReadProperty(StoreAmountProperty); }
        }

        #endregion

        #region IDStoreShift

        /// <summary>
        /// Идентификатор склада назначения.
        /// </summary>
        private static IPropertyInfo<int> IDStoreShiftProperty =
            RegisterProperty<int>(p => p.IDStoreShift, Resources.OrderOutFlow_IDStoreShift, new PropertyMetadata.Insert(false),
                                  new PropertyMetadata.Update(false));

        /// <summary>
        /// Идентификатор склада назначения.
        /// </summary>
        /// <value>
        /// Int32.
        /// </value>
        public int IDStoreShift
        {
            // Update sends the shift block to pOrderOutFlowRestStore_IU only when this is set and
            // both AmountShift and PriceShiftUnit differ from -1.
            get { return ReadProperty(IDStoreShiftProperty); }
            set { SetProperty(IDStoreShiftProperty, value); }
        }

        #endregion

        #region AmountShift

        /// <summary>
        /// Перемещенное количество.
        /// </summary>
        private static IPropertyInfo<decimal> AmountShiftProperty =
            RegisterProperty<decimal>(p => p.AmountShift, Resources.OrderOutFlow_AmountShift, new PropertyMetadata.Insert(false),
                                      new PropertyMetadata.Update(false));

        /// <summary>
        /// Перемещенное количество.
        /// </summary>
        /// <value>
        /// Decimal.
        /// </value>
        public decimal AmountShift
        {
            get { return ReadProperty(AmountShiftProperty); }
            set
            {
                // Unlike block and backorder, no old value is kept here. The service is notified
                // only when the stored value changed.
                decimal amountShiftOld = ReadProperty(AmountShiftProperty);
                SetProperty(AmountShiftProperty, value);

                if (!amountShiftOld.Equals(ReadProperty(AmountShiftProperty)))
                    ServiceProvider.GetService<IDocBizService>().FlowAmountShiftChanged(this);
            }
        }

        #endregion

        #region PriceShiftUnit

        /// <summary>
        /// Цена перемещения за товар.
        /// </summary>
        private static IPropertyInfo<decimal> PriceShiftUnitProperty =
            RegisterProperty<decimal>(p => p.PriceShiftUnit, Resources.OrderOutFlow_PriceShiftUnit, new PropertyMetadata.Insert(false),
                                      new PropertyMetadata.Update(false));

        /// <summary>
        /// Цена перемещения за товар.
        /// </summary>
        /// <value>
        /// Decimal.
        /// </value>
        public decimal PriceShiftUnit
        {
            get { return ReadProperty(PriceShiftUnitProperty); }
            set { SetProperty(PriceShiftUnitProperty, value); }
        }

        /// <summary>
        /// Цена перемещения всего количества товара.
        /// </summary>
        /// <value>
        /// Decimal.
        /// </value>
        public decimal PriceShiftTotal
        {
            // The -1 markers are not handled here. Update sends this total only when neither
            // factor is -1. Example: 12.5 per unit times 4 units gives 50.
            get { return PriceShiftUnit*AmountShift; }
        }
        #endregion

        #region PriceShiftEvaluationMethodName

        /// <summary>
        /// Способ определения цены перемещения.
        /// </summary>
        private static IPropertyInfo<string> PriceShiftEvaluationMethodNameProperty =
            RegisterProperty<string>(p => p.PriceShiftEvaluationMethodName, new PropertyMetadata.Insert(false),
                                     new PropertyMetadata.Update(false));

        /// <summary>
        /// Способ определения цены перемещения.
        /// </summary>
        /// <value>
        /// String.
        /// </value>
        public string PriceShiftEvaluationMethodName
        {
            get { return ReadProperty(PriceShiftEvaluationMethodNameProperty); }
            set { SetProperty(PriceShiftEvaluationMethodNameProperty, value); }
        }

        #endregion

        #region NoteShift

        /// <summary>
        /// NoteShift.
        /// </summary>
        private static IPropertyInfo<string> NoteShiftProperty =
            RegisterProperty<string>(p => p.NoteShift, new PropertyMetadata.Insert(false),
                                     new PropertyMetadata.Update(false));

        /// <summary>
        /// NoteShift.
        /// </summary>
        /// <value>
        /// String.
        /// </value>
        public string NoteShift
        {
            get { return ReadProperty(NoteShiftProperty); }
            set { SetProperty(NoteShiftProperty, value); }
        }

        #endregion

        #region StorePrice

        /// <summary>
        /// Цена покупки в валюте.
        /// </summary>
        private static IPropertyInfo<decimal> StorePriceProperty =
            RegisterProperty<decimal>(p => p.StorePrice, Resources.OrderOutFlow_StorePrice, new PropertyMetadata.Insert(false),
                                      new PropertyMetadata.Update(false));

        /// <summary>
        /// Цена покупки в валюте.
        /// </summary>
        /// <value>
        /// Decimal.
        /// </value>
        public decimal StorePrice
        {
            // CanWriteProperty allows this name only for service items, on top of the base write
            // rules.
            get { return ReadProperty(StorePriceProperty); }
            set { SetProperty(StorePriceProperty, value); }
        }

        public void SetStorePrice(decimal value)
        {
            // Writes the field through LoadProperty instead of the SetProperty call used by the
            // StorePrice setter.
            LoadProperty(StorePriceProperty, value);
        }

        /// <summary>
        /// Признак возможности подтягивания цены покупки и остатка склада продаваймого товара, который является услугой
        /// </summary>
        public bool CanSearchServiceNC
        {
            get
            {
                // Reads the stored field directly. Only a new service line (state 0) whose
                // purchase price is still the -1 marker qualifies.
                return IsServiceItem && IDState == 0 &&
                       ReadProperty(StorePriceProperty) == -1;
            }
        }

        #endregion

        #region BonusI

        /// <summary>
        /// Премия I.
        /// </summary>
        private static IPropertyInfo<decimal> BonusIProperty =
            RegisterProperty<decimal>(p => p.BonusI, new PropertyMetadata.Fetch(false),
                                      new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// Премия I.
        /// </summary>
        /// <value>
        /// Decimal.
        /// </value>
        public decimal BonusI
        {
            get { return ReadProperty(BonusIProperty); }
        }
        #endregion

        #region BonusICZK

        /// <summary>
        /// Премия I в местной валюте.
        /// </summary>
        private static IPropertyInfo<decimal> BonusICZKProperty =
            RegisterProperty<decimal>(p => p.BonusICZK, new PropertyMetadata.Fetch(false),
                                      new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// Премия I в местной валюте.
        /// </summary>
        /// <value>
        /// Decimal.
        /// </value>
        public decimal BonusICZK
        {
            get { return ReadProperty(BonusICZKProperty); }
        }

        #endregion

        #region AttributeIcon

        /// <summary>
        /// Код иконки атрибута позиции.
        /// </summary>
        private static IPropertyInfo<string> AttributeIconProperty =
            RegisterProperty<string>(p => p.AttributeIcon, Resources.OrderOutFlow_AttributeIcon, new PropertyMetadata.Fetch(false),
                             new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        /// <summary>
        /// Код иконки атрибута позиции.
        /// </summary>
        /// <value>
        /// String.
        /// </value>
        public string AttributeIcon
        {
            get
            {
                // Only these five attribute values look up an icon. Every other value, including
                // int.MinValue, gets the default icon.
                switch (IDAttribute)
                {
                    case 10010100:
                    case 10010200:
                    case 10010250:
                    case 10010450:
                    case 10010500:
                        // Looks up the entry with ID equal to IDAttribute in the "AttributeX"
                        // container and reads its Icon property. An empty result falls back to the
                        // same default icon.
                        string iconUriString = GetContainerDial("AttributeX").GetEntry("ID", IDAttribute).GetPropertyValue("Icon").ToString();
                        if (string.IsNullOrEmpty(iconUriString))
                            return "ID:0016";
                        else
                            return iconUriString;

                    default:
                        return "ID:0016";
                }
            }
        }

        #endregion

        #region IDAttribute

        /// <summary>
        /// Атрибут позиции.
        /// </summary>
        private static IPropertyInfo<int> IDAttributeProperty =
            RegisterProperty<int>(p => p.IDAttribute, new PropertyMetadata.Insert(false),
                                  new PropertyMetadata.Update(false));

        /// <summary>
        /// Атрибут позиции.
        /// </summary>
        /// <value>
        /// Int32.
        /// </value>
        public int IDAttribute
        {
            get { return ReadProperty(IDAttributeProperty); }
            set
            {
                SetProperty(IDAttributeProperty, value);

                // For a new line that receives attribute 10010450, both unit price rules are
                // re-run at once, because the attribute changes nothing else that would trigger
                // them.
                if (value == 10010450 && IsNew)
                {
                    ValidationRules.CheckRules(FlowBiz<OrderOutFlow>.PriceUnitExclVATProperty.Name);
                    ValidationRules.CheckRules(FlowBiz<OrderOutFlow>.PriceUnitInclVATProperty.Name);
                }

                // QuickSale is computed from IDAttribute, so its notification is raised on every
                // assignment.
                OnPropertyChanged("QuickSale");
            }
        }

        #endregion

        #region QuickSale

        /// <summary>
        /// Признак того, что позиция быстрой продажи.
        /// </summary>
        /// <value>
        /// Boolean.
        /// </value>
        public bool QuickSale
        {
            // Several members branch on this: IsFlowDeletable, HasStoreLocationForDelete, the
            // write rules for block and backorder, and Update, which skips all reserve work for
            // quick-sale lines.
            get { return IDAttribute == 10010500; }
        }

        #endregion

        #region IDFlowAccessoryParent

        /// <summary>
        /// Идентификатор родительской флоу позиции дополнительного товара.
        /// </summary>
        private static IPropertyInfo<int> IDFlowAccessoryParentProperty =
            RegisterProperty<int>(p => p.IDFlowAccessoryParent, new PropertyMetadata.Insert(false),
                                  new PropertyMetadata.Update(false));

        /// <summary>
        /// Идентификатор родительской флоу позиции дополнительного товара.
        /// </summary>
        /// <value>
        /// Int32.
        /// </value>
        public int IDFlowAccessoryParent
        {
            // On the first Update of a new line, a value other than int.MinValue is written to
            // pOrderOutFlow_I.
            get { return ReadProperty(IDFlowAccessoryParentProperty); }
            set { SetProperty(IDFlowAccessoryParentProperty, value); }
        }

        #endregion

        #region IsCanceled

        /// <summary>
        /// Статус позиции выданного товара.
        /// </summary>
        private static IPropertyInfo<bool> IsCanceledProperty =
            RegisterProperty<bool>(p => p.IsCanceled, new PropertyMetadata.Insert(false),
                                   new PropertyMetadata.Update(false),
                                   new PropertyMetadata.Fetch(false),
                                   new PropertyMetadata.TrackStatus(false, true, false));

        internal bool IsCanceled
        {
            get { return ReadProperty(IsCanceledProperty); }
            set
            {
                // Rules are checked right after the load, so the Information-level
                // ValidateIsCanceled result always reflects the current flag.
                LoadProperty(IsCanceledProperty, value);
                ValidationRules.CheckRules(IsCanceledProperty);
            }
        }

        #endregion

        #region ItemDescription

        /// <summary>
        /// Название товара.
        /// </summary>
        private static IPropertyInfo<string> ItemDescriptionProperty =
                RegisterProperty<string>(p => p.ItemDescription, Resources.FlowItem_ItemName,
                                         new PropertyMetadata.Fetch(false),
                                         new PropertyMetadata.Insert(false),
                                         new PropertyMetadata.Update(false),
                                         new PropertyMetadata.TrackStatus(false, false, false));

        /// <summary>
        /// Описание товара.
        /// </summary>
        public string ItemDescription
        {
            get
            {
                // Resolution order is the stored description, then the alternative name, then
                // ItemName. Example: no description and alternative name "X" give "X". If both are
                // empty, ItemName is used.
                if (!string.IsNullOrEmpty(ReadProperty(ItemDescriptionProperty)))
                    return ReadProperty(ItemDescriptionProperty);

                if (!string.IsNullOrEmpty(ItemNameAlt))
                    return ItemNameAlt;

                return ItemName;
            }

            set
            {
                // Loaded directly and announced by hand, so the getter's fallback chain is re-read
                // by listeners.
                LoadProperty(ItemDescriptionProperty, value);
                OnPropertyChanged(ItemDescriptionProperty.Name);
            }
        }

        #endregion

        #region HasItemDescription
        /// <summary>
        /// Содержит ли название товара.
        /// </summary>
        public bool HasItemDescription
        {
            // True only when the stored description or the alternative name is present. A value
            // that falls back to ItemName alone counts as false.
            get { return !string.IsNullOrEmpty(ReadProperty(ItemDescriptionProperty)) || !string.IsNullOrEmpty(ItemNameAlt); }
        }

        #endregion
        #region VoucherCardCode
        /// <summary>
        /// Номер карты салона красоты.
        /// </summary>
        public string VoucherCardCode
        {
            // Always returns an empty string, and assignments are discarded.
            get { return string.Empty; }
            set { }
        }
        #endregion

        #region IDFlowStore

        /// <summary>
        /// Идентификатор флоу позиции склада.
        /// </summary>
        private static IPropertyInfo<int> IDFlowStoreProperty =
            RegisterProperty<int>(p => p.IDFlowStore, new PropertyMetadata.Insert(false),
                                  new PropertyMetadata.Update(false));

        /// <summary>
        /// Идентификатор флоу позиции склада.
        /// </summary>
        /// <value>
        /// Int32.
        /// </value>
        public int IDFlowStore
        {
            // int.MinValue means the line has no store flow. While it is set, CanWriteProperty
            // limits Amount, AmountBlock and AmountBackorder on open lines to
            // SuppressAmountCanWrite or IsFlowDeleteInProgress. Update reserves stock only while
            // it is unset, with the exceptions given in its condition.
            get { return ReadProperty(IDFlowStoreProperty); }
            internal set { LoadProperty(IDFlowStoreProperty, value); }
        }

        #endregion

        #region IDItemServiceKind

        /// <summary>
        /// Идентификатор типа сервиса товара.
        /// </summary>
        private static IPropertyInfo<int> IDItemServiceKindProperty =
            RegisterProperty<int>(p => p.IDItemServiceKind, new PropertyMetadata.Insert(false),
                                  new PropertyMetadata.Update(false));

        /// <summary>
        /// Идентификатор типа сервиса товара.
        /// </summary>
        /// <value>
        /// Int32.
        /// </value>
        public int IDItemServiceKind
        {
            get { return ReadProperty(IDItemServiceKindProperty); }
            internal set { LoadProperty(IDItemServiceKindProperty, value); }
        }

        #endregion

        #region IDItemArticleKind

        /// <summary>
        /// Идентификатор типа артикула товара.
        /// </summary>
        private static IPropertyInfo<int> IDItemArticleKindProperty =
            RegisterProperty<int>(p => p.IDItemArticleKind, new PropertyMetadata.Insert(false),
                                  new PropertyMetadata.Update(false));

        /// <summary>
        /// Идентификатор типа артикула товара.
        /// </summary>
        /// <value>
        /// Int32.
        /// </value>
        public int IDItemArticleKind
        {
            get { return ReadProperty(IDItemArticleKindProperty); }
            internal set { LoadProperty(IDItemArticleKindProperty, value); }
        }

        #endregion

        #region CategoryPropCode

        /// <summary>
        /// Код группы свойств позиции.
        /// </summary>
        private static IPropertyInfo<string> CategoryPropCodeProperty =
            RegisterProperty<string>(p => p.CategoryPropCode, new PropertyMetadata.Insert(false),
                                     new PropertyMetadata.Update(false));

        /// <summary>
        /// Код группы свойств позиции.
        /// </summary>
        /// <value>
        /// String.
        /// </value>
        public string CategoryPropCode
        {
            get { return ReadProperty(CategoryPropCodeProperty); }
        }

        #endregion

        #region B2CFlowStateCode

        /// <summary>
        /// Код состояния позиции в интернет-магазине.
        /// </summary>
        private static IPropertyInfo<string> B2CFlowStateCodeProperty =
            RegisterProperty<string>(p => p.B2CFlowStateCode, new PropertyMetadata.Insert(false),
                                     new PropertyMetadata.Update(false),
                                     new PropertyMetadata.TrackStatus(false, false, false));

        /// <summary>
        /// Код состояния позиции в интернет-магазине.
        /// </summary>
        /// <value>
        /// String.
        /// </value>
        public string B2CFlowStateCode
        {
            get { return ReadProperty(B2CFlowStateCodeProperty); }
            set { SetProperty(B2CFlowStateCodeProperty, value); }
        }

        #endregion

        #region ItemCodeAlt

        /// <summary>
        /// Код товара альтернатива.
        /// </summary>
        public string ItemCodeDescr
        {
            get
            {
                // The alternative code takes precedence over ItemCode whenever it is non-empty.
                if (!string.IsNullOrEmpty(ItemCodeAlt))
                    return ItemCodeAlt;
                else
                    return ItemCode;
            }
        }

        /// <summary>
        /// Содержит ли код товара.
        /// </summary>
        public bool HasItemCodeDescr
        {
            get { return !string.IsNullOrEmpty(ItemCodeAlt); }
        }

        /// <summary>
        /// Код товара альтернатива.
        /// </summary>
        /// <value>
        /// String.
        /// </value>
        public string ItemCodeAlt
        {
            // Kept as text 20060 in FlowTextCollection and not as a registered field. The setter
            // therefore raises notifications for itself and for ItemCodeDescr, which depends on
            // it.
            get { return FlowTextCollection.GetText(20060); }
            set
            {
                FlowTextCollection.SetText(20060, value);
                OnPropertyChanged("ItemCodeAlt");
                OnPropertyChanged("ItemCodeDescr");
            }
        }

        #endregion

        #region ItemNameAlt

        /// <summary>
        /// Наименование товара альтернатива.
        /// </summary>
        /// <value>
        /// String.
        /// </value>
        public string ItemNameAlt
        {
            // Kept as text 20070 in FlowTextCollection. ItemDescription falls back to it, so that
            // name is notified as well.
            get { return FlowTextCollection.GetText(20070); }
            set
            {
                FlowTextCollection.SetText(20070, value);
                OnPropertyChanged("ItemNameAlt");
                OnPropertyChanged("ItemDescription");
            }
        }

        #endregion

        #region VATChanged

        /// <summary>
        /// Флаг того, что при внесении изменения была изменена ставка НДС.
        /// </summary>
        private static IPropertyInfo<bool> VATChangedProperty =
            RegisterProperty<bool>(p => p.VATChanged, new PropertyMetadata.Fetch(false),
                                   new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false),
                                   new PropertyMetadata.TrackStatus(false, false, false));

        /// <summary>
        /// Флаг того, что при внесении изменения была изменена ставка НДС.
        /// </summary>
        public bool VATChanged
        {
            // When true, ValidatePriceUnitInclVATDecreaseAllowed accepts a lower gross price even
            // without the decrease permission. The setter is private.
            get { return ReadProperty(VATChangedProperty); }
            private set { LoadProperty(VATChangedProperty, value); }
        }
        #endregion

        #endregion

        #region flow

        #region IflowX implementation

        #region IsFlowDeletable

        /// <summary>
        /// Можно ли удалить позицию из флоу?
        /// </summary>
        /// <value>
        /// <c>true</c> если позицию можно удалить; иначе <c>false</c>.
        /// </value>
        public override bool IsFlowDeletable
        {
            get
            {
                // Quick-sale lines replace the base decision. They are deletable only when the
                // state is not -1, the line is the main flow, and a parent list exists that is not
                // read-only.
                if (QuickSale)
                {
                    IEditableBusinessObjectList parent;

                    return (ReadProperty(IDStateProperty) != -1) && IsMainFlow &&
                           TryGetParent(out parent) && !parent.IsReadOnly;
                }

                return base.IsFlowDeletable;
            }
        }

        #endregion

        #region IsFlowStornable

        /// <summary>
        /// Признак возможности сторно позиции.
        /// </summary>
        public override bool IsFlowStornable
        {
            get
            {
                // Only gift or accessory lines can be reversed. Every other line returns false
                // before any further check.
                if (!IsGiftItem && !IsAccessoryItem)
                    return false;

                if (!IsValid)
                    return false;

                if (IDState == -1)
                    return false;

                // In state 1 a reversal also needs an outstanding backorder with nothing blocked.
                // Example: backorder 2 and block 0 allow it, while backorder 2 with block 1 does
                // not.
                if (IDState == 1)
                {
                    if (AmountBackorder == 0 || AmountBlock > 0)
                        return false;
                }

                return true;
            }
        }

        #endregion

        #region IsFlowWorkSourceRelevant

        /// <summary>
        /// Признак релевантности работы.
        /// </summary>
        public bool IsFlowWorkSourceRelevant
        {
            // Service items qualify unless their code is the general article code held in
            // GeneralArticleItemCode.
            get { return IsServiceItem && ItemCode != GeneralArticleItemCode; }
        }
        #endregion

        #endregion

        #endregion

        #region CanOpenFlowStoreLocationBrowser
        /// <summary>
        /// Можно ли открыть обозреватель мест хранения.
        /// </summary>
        /// <value>
        ///   <c>true</c> если можно открыть; иначе <c>false</c>.
        /// </value>
        public override bool CanOpenFlowStoreLocationBrowser
        {
            get
            {
                // Browsing storage locations is also refused while any quantity is missing, that
                // is, while AmountBackorder is not 0.
                return base.CanOpenFlowStoreLocationBrowser && AmountMissing == 0;
            }
        }
        #endregion

        #region overrides

        /// <summary>
        /// Пересчитывать ли НДС.
        /// </summary>
        public override bool CalcVAT
        {
            // The VAT recalculation flag is forced to false for this type.
            get { return false; }
        }

        /// <summary>
        /// Есть ли место хранения для удаления.
        /// </summary>
        public override bool HasStoreLocationForDelete
        {
            // Quick-sale lines never report a storage location for deletion.
            get { return base.HasStoreLocationForDelete && !QuickSale; }
        }

        /// <summary>
        /// Обязательно ли место хранения.
        /// </summary>
        public override bool StoreLocationRequired
        {
            // Lines that are parents of an invoice never require a storage location.
            get { return base.StoreLocationRequired && !IsParentForInvoice; }
        }

        public override bool PHEHandle
        {
            get { return true; }
        }

        /// <summary>
        /// Обязателен ли тип причины скидки сотрудника.
        /// </summary>
        public override bool DiscountStaffReasonTypeRequired
        {
            // A staff-discount reason type is always required for this type.
            get { return true; }
        }

        #endregion

        #region on change
        /// <summary>
        /// Вызывается при изменении количества.
        /// </summary>
        /// <param name="isAmountRestStoreEnabled"></param>
        public override void OnAmountChanged(bool isAmountRestStoreEnabled)
        {
            // The base runs first. The split below happens only when rest-store handling is
            // enabled by the caller.
            base.OnAmountChanged(isAmountRestStoreEnabled);
            if (!isAmountRestStoreEnabled) return;
            // The -1 markers are read as 0 for the arithmetic. amountShift keeps its raw value, so
            // a -1 shift is written back unchanged at the end.
            decimal amount = Amount == -1 ? 0 : Amount;
            decimal amountBlock = AmountBlock == -1 ? 0 : AmountBlock;
            decimal amountBackorder = AmountBackorder == -1 ? 0 : AmountBackorder;
            decimal amountOut = AmountOut == -1 ? 0 : AmountOut;
            decimal amountShift = AmountShift;

            // Set items and Sada child items keep their split, and for them even AmountInvoice is
            // not touched.
            if (!IsSetItem && !IsSadaChildItem)
            {
                if (!IsParentForInvoice && !IsServiceItem)
                {
                    // The unreserved amount is what remains after out, block, backorder and shift.
                    // Example: amount 10, out 2, block 3, backorder 1 and shift 0 give 10 - 2 - 4
                    // = 4.
                    decimal unReservedAmount = amount - amountOut - (amountBlock + amountBackorder + (AmountShift == -1 ? 0 : AmountShift));

                    if (unReservedAmount > 0)
                    {
                        // Any surplus is blocked. In the example above the block grows from 3 to
                        // 7.
                        amountBlock += unReservedAmount;
                    }
                    else if (unReservedAmount < 0)
                    {
                        // A shortfall is taken back first from the backorder, then from the shift,
                        // then from the block. Example: amount cut to 3 gives -3. The backorder of
                        // 1 covers 1 and leaves -2, the shift of 0 covers nothing, and the block
                        // falls from 3 to 1.
                        if (amountBackorder < Math.Abs(unReservedAmount))
                        {
                            unReservedAmount += amountBackorder;
                            amountBackorder = 0;

                            // The shift is drawn on only when it holds a real value and not the -1
                            // marker.
                            if (AmountShift != -1)
                            {
                                if (amountShift < Math.Abs(unReservedAmount))
                                {
                                    unReservedAmount += amountShift;
                                    amountShift = 0;
                                }
                                else
                                {
                                    amountShift += unReservedAmount;
                                    unReservedAmount = 0;
                                }
                            }

                            // If even the block cannot cover the rest, it drops to 0 and the
                            // remaining negative amount is simply discarded.
                            if (amountBlock < Math.Abs(unReservedAmount))
                            {
                                unReservedAmount += amountBlock;
                                amountBlock = 0;
                            }
                            else
                            {
                                amountBlock += unReservedAmount;
                                unReservedAmount = 0;
                            }
                        }
                        else
                        {
                            // When the backorder alone is large enough, only it shrinks. Example:
                            // backorder 5 and shortfall -3 leave a backorder of 2.
                            amountBackorder += unReservedAmount;
                            unReservedAmount = 0;
                        }

                    }

                    // The values are written through the registered fields and not through the
                    // public AmountBlock and AmountBackorder setters, so no old values are
                    // recorded here.
                    SetProperty(AmountShiftProperty, amountShift);
                    SetProperty(AmountBlockProperty, amountBlock);
                    SetProperty(AmountBackorderProperty, amountBackorder);
                }
                else
                {
                    // Invoice-parent and service lines do not reserve stock. Their whole amount is
                    // stored as the invoice amount instead.
                    SetProperty(AmountInvoiceProperty, amount);
                }
            }

        }
        /// <summary>
        /// Вызывается при изменении количества перемещения.
        /// </summary>
        /// <param name="isAmountRestStoreEnabled"></param>
        public override void OnAmountShiftChanged(bool isAmountRestStoreEnabled)
        {
            // The base runs first. The recalculation happens only when rest-store handling is
            // enabled.
            base.OnAmountShiftChanged(isAmountRestStoreEnabled);
            if (!isAmountRestStoreEnabled) return;
            decimal amountShift = AmountShift == -1 ? 0 : AmountShift;
            // Any negative block is treated as 0, not just the -1 marker.
            decimal amountBlock = AmountBlock < 0 ? 0 : AmountBlock;

            // Вычисляем количество товара в заказе за вычетом отгруженного и забронированного
            decimal unReservedAmount = Amount - AmountOut - amountShift - amountBlock;

            // Товар в большем количестве выдан, поэтому недозаказанное отсутствует
            if (unReservedAmount < 0)
                unReservedAmount = 0;

            // В любом случае обновляем значение AmountBackorder, либо нуля либо какого-то числа
            SetProperty(AmountBackorderProperty, unReservedAmount);
        }

        /// <summary>
        /// Вызывается при изменении количества недостающего и забронированного товара.
        /// </summary>
        /// <param name="propertyName">Имя поля.</param>
        /// <param name="idDocType">Тип документа.</param>
        public override void OnAmountBackorderBlockChanged(string propertyName, int idDocType)
        {
            // Uses the old values stored by the setters or by LoadAmounts to move the difference
            // between block and backorder, keeping their sum steady.
            base.OnAmountBackorderBlockChanged(propertyName, idDocType);

            decimal amountBlock = AmountBlock == -1 ? 0 : AmountBlock;
            decimal amountBlockOld = AmountBlockOld == -1 ? 0 : AmountBlockOld;
            decimal amountBackorder = AmountBackorder == -1 ? 0 : AmountBackorder;
            decimal amountBackorderOld = AmountBackorderOld == -1 ? 0 : AmountBackorderOld;

            // Example for "AmountBlock": the block went from 5 to 3, so 2 is added to the
            // backorder. Example for "AmountBackorder": the backorder went from 4 to 1, so 3 is
            // added to the block. Any other name changes nothing except turning -1 into 0.
            switch (propertyName)
            {
                case "AmountBlock":

                    // Вычисляем доступное количество
                    decimal amountToBlock = amountBlockOld - amountBlock;

                    // Добавляем его к количеству недостающего товара
                    amountBackorder += amountToBlock;
                    break;

                case "AmountBackorder":

                    // Вычисляем доступное количество
                    decimal amountToBackorder = amountBackorderOld - amountBackorder;

                    // Добавляем его к количеству забранированного товара
                    amountBlock += amountToBackorder;
                    break;
            }

            // Both values are written even when only one moved, which also replaces -1 markers
            // with 0.
            SetProperty(AmountBackorderProperty, amountBackorder);
            SetProperty(AmountBlockProperty, amountBlock);

            // A closed, valid line of document type 10003 or 10036 is reconciled at once with the
            // store and does not wait for Update.
            if (IsClosed && IsValid)
            {
                if (idDocType == 10003 || idDocType == 10036)
                {
                    decimal amountBlockNew;
                    decimal amountBackorderNew;

                    // The procedure returns the block and backorder it actually applied, and these
                    // replace the values computed above.
                    OrderOutFlowRestStore.Execute(ID, IDStore, IDUnit, amountBlock, amountBackorder,
                                                            out amountBlockNew, out amountBackorderNew);

                    LoadProperty(AmountBackorderProperty, amountBackorderNew);
                    LoadProperty(AmountBlockProperty, amountBlockNew);
                    // The result already reflects the stored state, so the line is marked old and
                    // Update will not send it again.
                    MarkOld();
                }
            }
        }

        /// <summary>
        /// Вызывается при изменении цены за единицу с учетом НДС.
        /// </summary>
        public override void OnPriceUnitInclVATChanged()
        {
            // The three minimum-price members depend on the broken rules for the gross price, so
            // they are re-announced whenever it changes.
            base.OnPriceUnitInclVATChanged();
            OnPropertyChanged("MinSalePriceHasWarning");
            OnPropertyChanged("MinSalePriceIcon");
            OnPropertyChanged("MinSalePriceDescription");
        }

        /// <summary>
        /// Вызывается при изменении цены за единицу без учета НДС.
        /// </summary>
        public override void OnPriceUnitExclVATChanged()
        {
            // Profit and ProfitPercent are computed from the net price, so they are re-announced
            // whenever it changes.
            base.OnPriceUnitExclVATChanged();
            OnPropertyChanged(ProfitProperty.Name);
            OnPropertyChanged(ProfitPercentProperty.Name);
        }

        /// <summary>
        /// Загрузка забронированного и недостающего количества с сохранением прежних значений.
        /// </summary>
        /// <param name="amountBlock">Забронированное количество.</param>
        /// <param name="amountBackorder">Недостающее количество.</param>
        public void LoadAmounts(decimal amountBlock, decimal amountBackorder)
        {
            // Each value is replaced only when it differs, and its previous value becomes the
            // stored old value. The public setters are not used, so no IDocBizService notification
            // is sent from here.
            if (AmountBlock != amountBlock)
            {
                AmountBlockOld = AmountBlock;
                LoadProperty(AmountBlockProperty, amountBlock);
            }

            if (AmountBackorder != amountBackorder)
            {
                AmountBackorderOld = AmountBackorder;
                LoadProperty(AmountBackorderProperty, amountBackorder);
            }
        }
        #endregion

        #region Factory

        /// <summary>
        /// The only factory. It builds the line from a data map through the private constructor.
        /// </summary>
        internal static OrderOutFlow Get(DataMap map)
        {
            return new OrderOutFlow(map);
        }

        #endregion

        #region ctors

        #region private

        private OrderOutFlow(DataMap map)
        {
            // Fetch runs the base fetch, which fills the registered fields from the map.
            Fetch(map);
        }

        #endregion

        #region protected

        /// <summary>
        /// Инициализаця объекта данными.
        /// </summary>
        protected override void FetchValues(DataMap map)
        {
            base.FetchValues(map);
            // Code is set again after every value load, so the map cannot leave it with a
            // different value.
            Code = "OrderOutFlow";
        }

        private OrderOutFlow()
        {
            // ограничитель публичного создания объекта
            Code = "OrderOutFlow";
        }

        /// <summary>
        /// Used only for deserialization. The base restores all state.
        /// </summary>
        private OrderOutFlow(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        /// <summary>
        /// Создание объекта.
        /// </summary>
        protected override void Create(Flow<OrderOutFlow>.Criteria criteria)
        {
            // Lines cannot be created from criteria. The only entry points are Get and the
            // data-map constructor.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Инициализация объекта данными.
        /// </summary>
        protected override void Fetch(DataMap map)
        {
            base.Fetch(map);
        }


        #endregion

        #endregion

        #region business methods

        #region misc

        /// <summary>
        /// Процесс копирования.
        /// </summary>
        /// <param name="flowData">Данные для копирования.</param>
        internal override void Copy(IFlowData flowData)
        {
            base.Copy(flowData);
        }

        #endregion

        #region Amount

        /// <summary>
        /// Безопасно меняем количество для услуг.
        /// </summary>
        internal void SetAmount(decimal amount)
        {
            // The value loaded first always differs from the new amount (0 when the amount is
            // non-zero, 1 when it is 0), so the Amount setter always replaces a different value.
            LoadProperty(AmountProperty, amount != 0 ? 0 : 1);
            Amount = amount;
        }

        #endregion

        #region Fetch

        /// <summary>
        /// Маппинг выборки массива значений.
        /// </summary>
        internal static DataMapping[] GetFetchInternalMappings()
        {
            // Covers only item, store, store amount, service kind, article kind and category code.
            // Each property uses its own Fetch metadata, or the default when it has none.
            PropertyMetadata.Fetch fetch = PropertyMetadata.Fetch.Default;

            return new DataMapping[]
                {
                    new DataMapping(IDItemProperty, IDItemProperty.GetMetadata<PropertyMetadata.Fetch>() ?? fetch),
                    new DataMapping(IDStoreProperty, IDStoreProperty.GetMetadata<PropertyMetadata.Fetch>() ?? fetch),
                    new DataMapping(StoreAmountProperty, StoreAmountProperty.GetMetadata<PropertyMetadata.Fetch>() ?? fetch),
                    new DataMapping(IDItemServiceKindProperty,
                                    IDItemServiceKindProperty.GetMetadata<PropertyMetadata.Fetch>() ?? fetch),
                    new DataMapping(IDItemArticleKindProperty,
                                    IDItemArticleKindProperty.GetMetadata<PropertyMetadata.Fetch>() ?? fetch),
                    new DataMapping(CategoryPropCodeProperty,
                                    CategoryPropCodeProperty.GetMetadata<PropertyMetadata.Fetch>() ?? fetch),
                };
        }

        /// <summary>
        /// Загрузка внутренних значений с обнулением количеств.
        /// </summary>
        /// <param name="map"></param>
        internal void FetchInternal(DataMap map)
        {
            // After the values are loaded, every tracked quantity is reset to 0, and the backorder
            // rules are re-run so that the broken-rule state matches the reset.
            FetchValues(map);

            LoadProperty(AmountBlockProperty, 0m);
            LoadProperty(AmountBackorderProperty, 0m);
            LoadProperty(AmountOutProperty, 0m);
            LoadProperty(AmountMissingProperty, 0m);

            ValidationRules.CheckRules(AmountBackorderProperty);
        }

        #endregion

        #region Update

        /// <summary>
        /// Process Update.
        /// </summary>
        internal override void Update()
        {
            // Clean lines are skipped entirely, so neither the procedures nor the rule recheck at
            // the end run.
            if (!IsDirty) return;

            // IsNew is captured before base.Update, so the branches below use the state the line
            // had when Update was entered.
            bool isNew = IsNew;

            // обновляем данными по флоу
            base.Update();

            IPersister persister = ServiceProvider.GetService<IPersister>();

            // The link row is written once, for new lines only, and only when at least one of the
            // three references is set.
            if (isNew)
            {
                // если новая то ссылка на заказ и родитеский флоу или атрибут

                if (IDFlowOrderIn != int.MinValue ||
                    IDFlowAccessoryParent != int.MinValue ||
                    IDAttribute != int.MinValue)
                {

                    // добавляем одну новую связь для ссылки на флоу
                    DataMap map = new DataMap(5);
                    // int.MinValue references are left out of the map instead of being sent.
                    map.Add("IDFlow", ID);
                    map.Add("IDUser", IDUserCreate);

                    if (IDFlowOrderIn != int.MinValue)
                        map.Add("IDFlowOrderIn", IDFlowOrderIn);

                    if (IDFlowAccessoryParent != int.MinValue)
                        map.Add("IDFlowAccessoryParent", IDFlowAccessoryParent);

                    if (IDAttribute != int.MinValue)
                        map.Add("IDAttribute", IDAttribute);

                    // Выполняем хранимку
                    persister.Execute("pOrderOutFlow_I", map, -1, true);
                }

            }

            // For service lines the purchase price is stored as flow value type 20200. This
            // happens when a new line already has a price, or when the price field is dirty.
            if (IsServiceItem)
            {
                // Example: a new line with store price -1 is skipped. If the price is later edited
                // to 50, the field becomes dirty and 50 is written. An edit back to -1 writes 0.
                if ((isNew && StorePrice != -1) || FieldManager.IsFieldDirty(StorePriceProperty))
                {
                    // Создаем карту с именованными параметрами
                    DataMap map = new DataMap
                        {
                            {"IDFlow", ID},
                            {"IDValueType", 20200},
                            {"Value", StorePrice != -1 ? StorePrice : 0},
                            {"IDUser", ApplicationContext.User.Identity.IDUser}
                        };

                    // выполняем хранимку
                    persister.Execute("pFlowValue_IU", map, -1, true);
                }
            }

            // Quick-sale lines skip all reserve handling.
            if (!QuickSale)
            {
                // обновляем резервы если таковое есть для флоу
                if (IsSelfDirty && !IsSetItem && !IsSadaChildItem)
                {
                    // && binds tighter than ||. The branch runs when there is no store flow, when
                    // the line is in state 0 with Amount 0, or when it is an invoice parent.
                    if (IDFlowStore == int.MinValue || IDState == 0 && Amount == 0 || IsParentForInvoice)
                    {
                        DataMap map = null;

                        if (!IsParentForInvoice && !IsServiceItem)
                        {

                            // The block, the backorder and the New values are output parameters.
                            // The procedure may correct the reserve and may also change the item
                            // or the store.
                            map = new DataMap(15)
                            {
                                {"IDFlow", ID},
                                {"IDStore", IDStore},
                                {"IDUnit", IDUnit},
                                {"AmountBlock", new OutputMapping(typeof (decimal), 16, 5), AmountBlock},
                                {"AmountBackorder", new OutputMapping(typeof (decimal), 16, 5), AmountBackorder},
                                {"IDItemNew", typeof (int), null},
                                {"ItemCodeNew", new OutputMapping(typeof (string), 50), null},
                                {"StoreAmountNew", new OutputMapping(typeof (decimal), 16, 5), null},
                                {"StorePriceNew", new OutputMapping(typeof (decimal), 16, 5), null},
                                {"IDItem", IDItem},
                                {"IDDoc", IDDoc},
                                {"IDStoreNew", typeof (int), null}
                            };

                            // IDFlowStore is passed only in the case of state 0 with amount 0,
                            // where a store flow already exists.
                            if (IDFlowStore != int.MinValue && IDState == 0 && Amount == 0)
                                map.Add("IDFlowStore", IDFlowStore);

                            // Storno lines do not send their parent link. They send SkipStateCheck
                            // instead.
                            if (IDFlowParent != int.MinValue && !IsFlowStorno)
                                map.Add("IDFlowParent", IDFlowParent);

                            // A missing attribute is sent as 0 and not as int.MinValue.
                            map.Add("IDAttribute", IDAttribute != int.MinValue ? IDAttribute : 0);

                            // флоу является инициатором перемещения
                            if (IDStoreShift != int.MinValue && AmountShift != -1 && PriceShiftUnit != -1)
                            {
                                // AmountShift is added as an output, so the corrected shift can be
                                // read back further down.
                                map.Add("IDStoreShift", IDStoreShift);
                                map.Add("AmountShift", new OutputMapping(typeof (decimal), 16, 5), AmountShift);
                                map.Add("PriceShift", PriceShiftTotal);
                                map.Add("PriceShiftEvaluationMethodName", PriceShiftEvaluationMethodName);
                                map.Add("NoteShift", NoteShift);
                            }

                            // Флаг использования технического сторно.
                            if (IsFlowStorno)
                                map.Add("SkipStateCheck", true);

                            // выполняем хранимку
                            persister.Execute("pOrderOutFlowRestStore_IU", map, -1, true);

                            // The corrected reserve from the procedure overwrites the in-memory
                            // split.
                            LoadProperty(AmountBlockProperty, (decimal)map["AmountBlock"]);
                            LoadProperty(AmountBackorderProperty, (decimal)map["AmountBackorder"]);

                            // The shift is read back only when it was sent, that is, when this
                            // line started a shift.
                            if (map.ContainsKey("AmountShift"))
                                LoadProperty(AmountShiftProperty, (decimal)map["AmountShift"]);

                            // обновляем связки отображения быстрой продажи
                            object outputValue = map["IDItemNew"];

                            // A returned item id other than int.MinValue swaps the item and its
                            // code. Store amount and price are taken as well when they are present
                            // and not -1.
                            if (outputValue is int)
                            {
                                int idItem = (int)outputValue;
                                if (idItem != int.MinValue)
                                {
                                    LoadProperty(IDItemProperty, idItem);
                                    LoadProperty(ItemCodeProperty, (string)map["ItemCodeNew"]);

                                    outputValue = map["StoreAmountNew"];

                                    if (outputValue is decimal)
                                    {
                                        decimal storeAmount = (decimal)outputValue;

                                        if (storeAmount != -1)
                                            LoadProperty(StoreAmountProperty, storeAmount);
                                    }

                                    outputValue = map["StorePriceNew"];

                                    if (outputValue is decimal)
                                    {
                                        decimal storePrice = (decimal)outputValue;

                                        if (storePrice != -1)
                                            LoadProperty(StorePriceProperty, storePrice);
                                    }
                                }
                            }

                            // A returned store id other than int.MinValue replaces IDStore.
                            outputValue = map["IDStoreNew"];

                            if (outputValue is int)
                            {
                                int idStore = (int)outputValue;
                                if (idStore != int.MinValue)
                                    LoadProperty(IDStoreProperty, idStore);
                            }

                        }
                        else
                        {
                            // The invoice path sends only the invoice amount, with -1 sent as 0.
                            // Nothing is read back.
                            map = new DataMap(6)
                            {
                                {"IDFlow", ID},
                                {"IDStore", IDStore},
                                {"IDUnit", IDUnit},
                                {"IDItem", IDItem},
                                {"AmountInvoice", AmountInvoice != -1 ? AmountInvoice : 0}
                            };

                            if (IDFlowParent != int.MinValue)
                                map.Add("IDFlowParent", IDFlowParent);

                            // выполняем хранимку
                            persister.Execute("pInvoiceFlowRest_IU", map, -1, true);
                        }
                    }
                }
            }

            // The line is marked old after all writes, so a second Update call returns at the
            // dirty check.
            MarkOld();

            // Rechecked after saving because the storage-location rules can depend on state that
            // the save just changed.
            ValidationRules.CheckRules(StoreLocationProperty);
        }

        #endregion

        #region CanWriteProperty

        /// <summary>
        /// Можно ли изменять значение поля.
        /// </summary>
        /// <param name="propertyName">Имя поля.</param>
        public override bool CanWriteProperty(string propertyName)
        {
            bool result;

            switch (propertyName)
            {
                // With a store flow, Amount is writable only while suppression is on or a delete
                // is running. Otherwise the base rules decide.
                case "Amount":
                    if (IDFlowStore != int.MinValue)
                        result = SuppressAmountCanWrite || IsFlowDeleteInProgress;
                    else
                        result = base.CanWriteProperty(propertyName);
                    break;

                case "AmountBackorder":
                case "AmountBlock":
                    // Closed lines follow different rules. A quick sale is editable while its
                    // parent order is still open. Other lines are editable only when the parent
                    // has document type 10003 or 10036, the same types
                    // OnAmountBackorderBlockChanged reconciles. Without a parent OrderOut, writing
                    // is refused.
                    if (IsClosed)
                    {
                        OrderOut orderOut;

                        if (QuickSale)
                            result = TryGetParent<OrderOut>(out orderOut) && !orderOut.IsClosed;
                        else
                            result = TryGetParent<OrderOut>(out orderOut) &&
                                     (orderOut.IDDocType == 10003 || orderOut.IDDocType == 10036);
                    }
                    else if (IDFlowStore != int.MinValue)
                        result = SuppressAmountCanWrite || IsFlowDeleteInProgress;
                    else
                        result = base.CanWriteProperty(propertyName);
                    break;

                case "Profit":
                case "PriceUnitInclVATExternal":
                case "PriceUnitExclVATExternal":
                case "ProfitPercent":
                case "PriceUnitListPriceExternal":
                    // Price and profit inputs are refused for Sada items. Sada child items allow
                    // them only at LinkPosition 10.
                    result = base.CanWriteProperty(propertyName) && !IsSadaItem && (!IsSadaChildItem || LinkPosition == 10);
                    break;

                case "StorePrice":
                    // Only service items may take a manual purchase price.
                    result = base.CanWriteProperty(propertyName) && IsServiceItem;
                    break;

                default:
                    result = base.CanWriteProperty(propertyName);
                    break;
            }

            return result;
        }

        #endregion

        #region validation

        /// <summary>
        /// Adds the business rules.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            // The rules keep block and backorder at or above 0, so the -1 marker fails validation
            // if it is ever stored in these fields.
            ValidationRules.AddRule(CommonRules.MinValue<decimal>, new CommonRules.MinValueRuleArgs<decimal>(AmountBlockProperty, 0m));
            ValidationRules.AddRule(CommonRules.MinValue<decimal>, new CommonRules.MinValueRuleArgs<decimal>(AmountBackorderProperty, 0m));

            // Block must not exceed Amount. Example: Amount 5 with block 6 is broken.
            ValidationRules.AddRule(ValidateBlockAmount, new RuleArgs(AmountBlockProperty));

            // Attached to the gross unit price, so lowering it can break validation.
            ValidationRules.AddRule(ValidatePriceUnitInclVATDecreaseAllowed, FlowBiz<OrderOutFlow>.PriceUnitInclVATProperty);

            // Information severity reports a cancelled line without making it invalid the way an
            // error would.
            ValidationRules.AddRule(ValidateIsCanceled, new RuleArgs(IsCanceledProperty, RuleSeverity.Information));
        }

        public bool MinSalePriceHasWarning
        {
            get
            {
                // Warning-only mode must be active, and a Warning-level broken rule must exist on
                // the gross price. Under Error severity this member stays false.
                if (MinSalePriceValidationSeverity == RuleSeverity.Warning)
                {
                    var brokenRule = BrokenRulesCollection.GetBrokenRules(FlowBiz<OrderOutFlow>.PriceUnitInclVATProperty.Name).
                        Where(p => p.Severity == RuleSeverity.Warning).FirstOrDefault();

                    if (brokenRule != null)
                        return true;

                    return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Код иконки цены с учетом НДС.
        /// </summary>
        public string MinSalePriceIcon
        {
            get
            {
                if (!MinSalePriceHasWarning)
                    return string.Empty;

                return "ID:5052";
            }
        }

        /// <summary>
        /// Описание цены с учетом НДС.
        /// </summary>
        public string MinSalePriceDescription
        {
            get
            {
                // Gives the text of the first Warning-level broken rule on the gross price.
                // Without such a rule, or outside warning mode, the result is empty.
                if (MinSalePriceValidationSeverity == RuleSeverity.Warning)
                {
                    var brokenRule = BrokenRulesCollection.GetBrokenRules(FlowBiz<OrderOutFlow>.PriceUnitInclVATProperty.Name).
                        Where(p => p.Severity == RuleSeverity.Warning).FirstOrDefault();

                    if (brokenRule == null)
                        return string.Empty;

                    return brokenRule.Description;
                }

                return string.Empty;
            }
        }

        protected override RuleSeverity MinSalePriceValidationSeverity
        {
            get
            {
                // Without the "MinSalePriceWarningOnly" permission, a price below the minimum
                // counts as an error.
                if (!CanExecuteMethod("MinSalePriceWarningOnly"))
                    return RuleSeverity.Error;

                return RuleSeverity.Warning;
            }
        }

        #region rules

        /// <summary>
        /// валидация сумм блокировок.
        /// </summary>
        private static RuleResult ValidateBlockAmount(object target, RuleArgs e)
        {
            bool valid = false;
            OrderOutFlow item = target as OrderOutFlow;

            if (item != null)
            {
                // Example: Amount 4 with block 4 passes, and block 5 fails. A target that is not
                // OrderOutFlow gives the false result.
                valid = item.AmountBlock <= item.Amount;

                if (!valid)
                    return RuleResult.Failure(Resources.OrderOutFlow_AmountBlockErrorText);
            }

            return valid;
        }

        /// <summary>
        /// Правило запрещающее уменьшение окончательной цены товара в продаже.
        /// </summary>
        private static RuleResult ValidatePriceUnitInclVATDecreaseAllowed(object target, RuleArgs e)
        {
            // по умолчанию разрешено.
            bool valid = true;
            OrderOutFlow item = target as OrderOutFlow;

            // Gift, set and Sada items are exempt, and a reference price of -1 disables the check.
            // Example: reference 100 and new price 90 trigger the check, while 110 does not.
            if (item != null && !item.IsGiftItem && !item.IsSetItem && !item.IsSadaItem && item.PriceUnitInclVATCurrent != -1 && item.PriceUnitInclVAT < item.PriceUnitInclVATCurrent)
            {
                // A decrease passes with the "PriceUnitInclVATDecrease" permission or when
                // VATChanged is set. Otherwise the failure text shows the reference price.
                valid = item.CanExecuteMethod("PriceUnitInclVATDecrease") || item.VATChanged;

                if (!valid)
                    return
                        RuleResult.Failure(String.Format(Resources.OrderOutFlow_PriceUnitInclVATDecreaseAllowedErrorText,
                                                         item.PriceUnitInclVATCurrent));
            }

            return valid;
        }

        /// <summary>
        /// Правило, сообщающее об отмененной позиции.
        /// </summary>
        private static RuleResult ValidateIsCanceled(object target, RuleArgs e)
        {
            bool valid = false;
            OrderOutFlow item = target as OrderOutFlow;

            if (item != null)
            {
                // Fails, at Information level, whenever the line is cancelled. A target that is
                // not OrderOutFlow gives the false result.
                valid = !item.IsCanceled;

                if (!valid)
                    return RuleResult.Failure(Resources.OrderOutFlow_ValidateIsCanceledErrorText);
            }

            return valid;
        }

        /// <summary>
        /// Проверка ненулевой цены за единицу.
        /// </summary>
        protected override RuleResult ValidatePriceUnitNotEqualsZero(RuleArgs e)
        {
            // For ItemIDObjectType 2020 a zero unit price is always accepted, and the base check
            // is skipped.
            if (ItemIDObjectType == 2020)//Подарочные сертификаты
                return true;

            return base.ValidatePriceUnitNotEqualsZero(e);
        }
        #endregion

        #endregion

        #region Volume Discount by Reward X
        /// <summary>
        /// Перерасчитывает себестоимость и сумму премии I.
        /// </summary>
        public override void RewardReCalc()
        {
            // товар уже был в продаже дополнительные отчисления не начисляются
            return;
        }

        #endregion

        #endregion
    }
}
