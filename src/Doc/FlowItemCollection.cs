/*
 * Keeps the item lines of a document and works out their prices and totals. SearchPrice finds a
 * price for one item and price role. SetPrice writes that price, or prices passed in directly,
 * onto a line through an overridable hook. AddNew ties a line to the document, numbers it and
 * converts its tax value. Create fetches item data when the criteria name items, and FetchChildren
 * then attaches price collections to all lines in one load. Throughout, decimal.MinValue and
 * int.MinValue mean "not set", and the totals skip such values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Tools;

using VELVITO.Library.Common;
using VELVITO.Library.PriceList;
using VELVITO.Library.Core;
using VELVITO.Library.Tax;

namespace VELVITO.Library.Doc
{
    /// <summary>
    /// T is the concrete collection type itself and C its line type, so the inherited base members
    /// can work with the exact subclass types.
    /// </summary>
    [Serializable]
    public abstract class FlowItemCollection<T, C> : FlowBizCollection<T, C>
        where T : FlowItemCollection<T, C>
        where C : FlowItem<C>
    {
        #region data retrievers

        /// <summary>
        /// Wraps the single (item, price role) pair into a one-element parameter collection, scopes
        /// the search by the branch's contact scope and passes partner, ordering type and currency
        /// through unchanged.
        /// </summary>
        internal PriceSearchValueRole SearchPrice(int idItem, int idPriceListValueRole, DateTime docDate, int idBranch, int idContactPartner, int idOrderingType, int idCurrency)
        {
            // The same pair serves as the search input and as the lookup key in the result; Tuple
            // compares by value, so an equal pair built inside the search still matches.
            Tuple<int, int> paramTuple = new Tuple<int, int>(idItem, idPriceListValueRole);
            // The search runs at docDate, or at the current CEST time when the document has no date.
            Dictionary<Tuple<int, int>, PriceSearchValueRole> priceSearchTable = PriceSearch.SearchByRole(
                    PriceSearchValueRoleParamCollection.Get(new List<Tuple<int, int>> { paramTuple }),
                    docDate != DateTime.MinValue ? docDate : DateTimeSupport.CESTNow,
                    10,
                    PriceSearch.SearchScopeForContact(idBranch),
                    null,
                    0,
                    null,
                    null,
                    idContactPartner,
                    idOrderingType,
                    idCurrency);

            // Gives null when the search found nothing for this pair, so callers must handle a
            // missing price.
            return priceSearchTable.ContainsKey(paramTuple) ? priceSearchTable[paramTuple] : null;
        }

        /// <summary>
        /// A search result, when given, replaces the explicit price arguments: its value fills
        /// either the inclusive or the exclusive unit price, and its detail id and list price
        /// replace those arguments. Any value still at MinValue afterwards leaves that field on the
        /// line untouched, so callers can set just some fields.
        /// </summary>
        internal void SetPrice(C flow, int idCurrency, bool hasVAT, PriceSearchBase priceSearchValueRole = null, decimal priceUnitInclVAT = decimal.MinValue, decimal priceUnitExclVAT = decimal.MinValue, int priceUnitIDPriceListDetail = int.MinValue, decimal listPrice = decimal.MinValue)
        {
            if (priceSearchValueRole != null)
            {
                decimal value = priceSearchValueRole.Value;
                int idUnit = priceSearchValueRole.IDUnit;
                int itemIDUnit = flow.IDUnit;
                int currencyID = priceSearchValueRole.IDCurrency;

                // A result in another unit or currency is rejected rather than converted, and
                // because both checks come before any write, the line keeps its old prices.
                if (idUnit != itemIDUnit)
                    throw new NotSupportedException();

                if (currencyID != idCurrency)
                    throw new NotSupportedException();

                // Only one unit price comes from the search. For example, with hasVAT true and a
                // value of 121, priceUnitInclVAT becomes 121 and priceUnitExclVAT keeps whatever
                // the caller passed.
                if (hasVAT)
                    priceUnitInclVAT = value;
                else
                    priceUnitExclVAT = value;

                priceUnitIDPriceListDetail = priceSearchValueRole.IDPriceListValueDetail;
                listPrice = priceSearchValueRole.ListPrice;
            }

            // The hook sees the merged values before the line changes, with MinValue for any field
            // that will not be written. The list price is not passed to it.
            BeforeSetPrice(flow, priceUnitInclVAT, priceUnitExclVAT, priceUnitIDPriceListDetail);

            // Each field is written only when set, so a MinValue argument keeps the line's current
            // value.
            if (priceUnitExclVAT != decimal.MinValue)
                flow.PriceUnitExclVAT = priceUnitExclVAT;

            if (priceUnitInclVAT != decimal.MinValue)
                flow.PriceUnitInclVAT = priceUnitInclVAT;

            if (priceUnitIDPriceListDetail != int.MinValue)
                flow.PriceUnitIDPriceListDetail = priceUnitIDPriceListDetail;

            if (listPrice != decimal.MinValue)
                flow.PriceUnitListPrice = listPrice;
        }

        /// <summary>
        /// Empty by default; subclasses override it to act on the incoming prices before they are
        /// stored.
        /// </summary>
        protected virtual void BeforeSetPrice(C flow
            , decimal priceUnitInclVAT
            , decimal priceUnitExclVAT
            , int priceUnitIDPriceListDetail)
        { }

        /// <summary>
        /// The document id is set first, and the row number is taken only after the line is in the
        /// collection. The PHE unit price is set before the tax value is read.
        /// </summary>
        protected void AddNew(C flow)
        {
            flow.IDDoc = _idDoc;
            Add(flow);
            flow.RowNumber = GetNewRowNumber();
            flow.SetPHEPriceUnit();

            // Only a set tax value is converted. It goes from the parent document's currencies at
            // the current CEST time, and the converted amount replaces the stored one.
            if (flow.TaxPHEValue != decimal.MinValue)
            {
                Issues issues = Issues.None;
                flow.TaxPHEValue = CurrencyRateCalc.Execute(Parent.IDCurrencyComputeRole, Parent.IDCurrencyTax, Parent.IDCurrency, DateTimeSupport.CESTNow, flow.TaxPHEValue, out issues);
            }
        }
        #endregion

        #region totals
        /// <summary>
        /// Each Summable total adds one line property over the lines where it is set. An empty
        /// collection, or one where every value is MinValue, gives 0.
        /// </summary>
        public virtual decimal SummableAmount { get { return this.Where(i => i.SummableAmount != decimal.MinValue).Sum(i => i.SummableAmount); } }
        public virtual decimal SummableDiscountPriceTotalExclVAT { get { return this.Where(i => i.SummableDiscountPriceTotalExclVAT != decimal.MinValue).Sum(i => i.SummableDiscountPriceTotalExclVAT); } }
        public decimal SummableDiscountPriceTotalInclVAT { get { return this.Where(i => i.SummableDiscountPriceTotalInclVAT != decimal.MinValue).Sum(i => i.SummableDiscountPriceTotalInclVAT); } }
        public virtual decimal SummablePriceTotalExclVAT { get { return this.Where(i => i.SummablePriceTotalExclVAT != decimal.MinValue).Sum(i => i.SummablePriceTotalExclVAT); } }
        public decimal SummablePriceTotalInclVAT { get { return this.Where(i => i.SummablePriceTotalInclVAT != decimal.MinValue).Sum(i => i.SummablePriceTotalInclVAT); } }
        public virtual decimal SummableDiscountListPriceInclVATTotal { get { return this.Where(i => i.SummableDiscountListPriceInclVATTotal != decimal.MinValue).Sum(i => i.SummableDiscountListPriceInclVATTotal); } }
        public virtual decimal SummableDiscountListPriceTotal { get { return this.Where(i => i.SummableDiscountListPriceTotal != decimal.MinValue).Sum(i => i.SummableDiscountListPriceTotal); } }

        /// <summary>
        /// Gives the overall discount percent of the lines' exclusive totals against their
        /// reference value, rounded to 0.1. Set items and Sada items are left out. A line's
        /// reference value is Amount × list price, or Amount × exclusive unit price when the list
        /// price is unset or zero.
        /// </summary>
        public virtual decimal SummableDiscountListPriceRateTotal
        {
            get
            {
                // Items need an amount, an exclusive total and either a non-zero list price or an
                // exclusive unit price.
                var items = this.Where(i => !i.IsSetItem
                    && !i.IsSadaItem
                    && i.Amount != decimal.MinValue
                    && i.PriceTotalExclVAT != decimal.MinValue
                    && ((i.PriceUnitListPrice != decimal.MinValue && i.PriceUnitListPrice != 0)
                        || i.PriceUnitExclVAT != decimal.MinValue));

                // items is a deferred query, so this Count and each later Sum run the filter again
                // over the current lines. With no qualifying line the result is 0.
                if (items.Count() > 0)
                {
                    // Example: a line with Amount 2 and list price 50 gives 100, and a line with
                    // Amount 1, list price 0 and exclusive unit price 100 gives 100, so
                    // listPriceTotal is 200.
                    decimal listPriceTotal = items.Sum(i =>
                        i.Amount *
                        (i.PriceUnitListPrice != decimal.MinValue && i.PriceUnitListPrice != 0
                            ? i.PriceUnitListPrice
                            : i.PriceUnitExclVAT));

                    // Returning 0 here prevents a division by zero below. Totals above the
                    // reference value give a negative rate, for example 220 against 200 gives
                    // −10.0.
                    if (listPriceTotal == 0)
                        return 0;

                    // E.g. an exclusive total of 170 against 200 gives (1 − 0.85) × 100 = 15.0.
                    // Items with an unset PriceTotalExclVAT were filtered out above.
                    return PriceRoundDial.Round((1 - items.Sum(i => i.PriceTotalExclVAT) / listPriceTotal) * 100, 0.1m);
                }
                else
                    return 0;
            }
        }

        #endregion

        #region create criteria

        /// <summary>
        /// Adds unit role, tax rule, VAT date, item or item list and branch to the base criteria's
        /// document and flow ids. Create reads these to decide whether to fetch item data and with
        /// which parameters.
        /// </summary>
        [Serializable]
        protected class CreateCriteria : FlowCollection<T, C>.CreateCriteria
        {
            #region properties

            /// <summary>
            /// Each property is registered against the base criteria type, and the lambda casts to
            /// this subclass to reach its own property.
            /// </summary>
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDUnitRoleProperty = AvalancheX.Business.ManagedObjectBase<FlowCollection<T, C>.CreateCriteria>.RegisterProperty<int>(p => ((CreateCriteria)p).IDUnitRole);
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDTaxRuleProperty = AvalancheX.Business.ManagedObjectBase<FlowCollection<T, C>.CreateCriteria>.RegisterProperty<int>(p => ((CreateCriteria)p).IDTaxRule);
            private static AvalancheX.Business.FieldManager.IPropertyInfo<DateTime> VATDateProperty = AvalancheX.Business.ManagedObjectBase<FlowCollection<T, C>.CreateCriteria>.RegisterProperty<DateTime>(p => ((CreateCriteria)p).VATDate);
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDItemProperty = AvalancheX.Business.ManagedObjectBase<FlowCollection<T, C>.CreateCriteria>.RegisterProperty<int>(p => ((CreateCriteria)p).IDItem);
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int[]> IDItemListProperty = AvalancheX.Business.ManagedObjectBase<FlowCollection<T, C>.CreateCriteria>.RegisterProperty<int[]>(p => ((CreateCriteria)p).IDItemList);
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDBranchProperty = AvalancheX.Business.ManagedObjectBase<FlowCollection<T, C>.CreateCriteria>.RegisterProperty<int>(p => ((CreateCriteria)p).IDBranch);
            #endregion

            #region properties

            /// <summary>
            /// The setters are private, so the values are fixed by the constructor.
            /// </summary>
            public int IDBranch
            {
                get { return ReadProperty<int>(IDBranchProperty); }
                private set { LoadProperty(IDBranchProperty, value); }
            }

            public int[] IDItemList
            {
                get { return ReadProperty<int[]>(IDItemListProperty); }
                private set { LoadProperty(IDItemListProperty, value); }
            }

            public int IDItem
            {
                get { return ReadProperty<int>(IDItemProperty); }
                private set { LoadProperty(IDItemProperty, value); }
            }

            public DateTime VATDate
            {
                get { return ReadProperty<DateTime>(VATDateProperty); }
                private set { LoadProperty(VATDateProperty, value); }
            }

            public int IDTaxRule
            {
                get { return ReadProperty<int>(IDTaxRuleProperty); }
                private set { LoadProperty(IDTaxRuleProperty, value); }
            }

            public int IDUnitRole
            {
                get { return ReadProperty<int>(IDUnitRoleProperty); }
                private set { LoadProperty(IDUnitRoleProperty, value); }
            }

            #endregion

            #region constructor
            /// <summary>
            /// Defaults of MinValue, null and new DateTime() (which equals DateTime.MinValue) mean
            /// "not given". Create tests IDItem against int.MinValue and IDItemList for null or
            /// empty.
            /// </summary>
            protected CreateCriteria(int idUnitRole = int.MinValue, int idTaxRule = int.MinValue, DateTime vatDate = new DateTime(), int idItem = int.MinValue, int[] idItemList = null,
                int idBranch = int.MinValue, int idDoc = int.MinValue, int[] idFlowList = null)
                : base(idDoc, idFlowList)
                {
                IDUnitRole = idUnitRole;
                IDTaxRule = idTaxRule;
                VATDate = vatDate;
                IDItem = idItem;
                IDItemList = idItemList;
                IDBranch = idBranch;
                }

            protected CreateCriteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context) { }
            #endregion
        }
        #endregion
        #region ctor
        protected FlowItemCollection() { /* Require use of factory method */ }

        protected FlowItemCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
        #endregion

        #region data access
        /// <summary>
        /// The base create runs first. The criteria must be this subclass's CreateCriteria,
        /// otherwise the cast throws InvalidCastException.
        /// </summary>
        protected override void Create(FlowCollection<T, C>.CreateCriteria criteriaBase)
        {
            base.Create(criteriaBase);

            CreateCriteria criteria = (CreateCriteria)criteriaBase;

            // Without an item or a non-empty item list nothing is fetched, and the collection
            // stays as the base create left it.
            if (criteria.IDItem != int.MinValue || (criteria.IDItemList != null && criteria.IDItemList.Count() > 0))
            {
                // IDItem wins when both are given. The map gets either IDItem or IDItemTable plus
                // five more keys, six entries in all, which matches the capacity.
                DataMap map = new DataMap(6);
                if(criteria.IDItem != int.MinValue)
                    map.Add("IDItem", criteria.IDItem);
                else
                    map.Add("IDItemTable", criteria.IDItemList);

                map.Add("IDBranch", criteria.IDBranch);
                map.Add("IDUnitRole", criteria.IDUnitRole);
                map.Add("IDTaxRule", criteria.IDTaxRule);
                map.Add("VATDate", criteria.VATDate);
                map.Add("IDLanguage", LanguageSupport.GetIDLanguage());
                // Each returned row becomes a line through the factory that the subclass supplies.
                Fetch("pFlowItemData_S", map, GetGetChildMethod());
            }
        }

        /// <summary>
        /// Loads the price collections for all lines in one call using their ids, then gives each
        /// line its own part through GetForFlow. An empty collection skips the load.
        /// </summary>
        internal virtual void FetchChildren()
        {
            if(Count > 0)
            {
                FlowPriceCollection priceCollection = FlowPriceCollection.Get(this.Select(p => p.ID).ToArray());
                foreach (C child in this)
                {
                    child.FlowPriceCollection = priceCollection.GetForFlow(child.ID);
                }
            }
        }

        /// <summary>
        /// Subclasses supply the function that builds one line from one data row.
        /// </summary>
        protected abstract override Func<DataMap, C> GetGetChildMethod();
        #endregion
    }
}
