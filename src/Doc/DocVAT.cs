/*
 * Models one VAT line of a document: a tax id, its rate, the taxable base and the VAT amount, plus
 * totals and tax-currency variants derived from them. Base and amount are rounded through
 * IDocBizService when they go through their setters. Values loaded by New or Fetch are stored as
 * given. The currency variants read the parent document's tax currency and rate through
 * ValueCurrency. Update inserts or updates this line through one procedure, and DeleteSelf removes
 * the row by document and tax id.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Validation;
using System;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;
using static AvalancheX.Business.FieldManager.PropertyMetadata;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed class DocVAT : BusinessBase<DocVAT>
    {
        protected static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
        public int IDDoc
        {
            get
            {
                return ReadProperty(IDDocProperty);
            }
            internal set
            {
                SetProperty(IDDocProperty, value);
            }
        }

        protected static IPropertyInfo<int> IDTaxVATProperty = RegisterProperty<int>(p => p.IDTaxVAT, Resources.DocVAT_TaxVATRate);
        public int IDTaxVAT
        {
            get { return ReadProperty(IDTaxVATProperty); }
        }

        protected static IPropertyInfo<decimal> TaxVATRateProperty = RegisterProperty<decimal>(p => p.TaxVATRate, Resources.DocVAT_TaxVATRate);
        public decimal TaxVATRate
        {
            get
            {
                return ReadProperty(TaxVATRateProperty);
            }
            internal set
            {
                SetProperty(TaxVATRateProperty, value);
            }
        }

        protected static IPropertyInfo<decimal> VATBaseProperty = RegisterProperty<decimal>(p => p.VATBase, Resources.DocVAT_VATBase);
        public decimal VATBase
        {
            get
            {
                return ReadProperty(VATBaseProperty);
            }
            internal set
            {
                // Rounds the value before storing it, passing this line and a fixed rounding code
                // to the document service. VATValue uses a different code.
                SetProperty(VATBaseProperty, ServiceProvider.GetService<IDocBizService>().Round(this, 3011, value));
            }
        }
        public decimal VATBaseCurrency => ValueCurrency(VATBase);

        protected static IPropertyInfo<decimal> VATValueProperty = RegisterProperty<decimal>(p => p.VATValue, Resources.DocVAT_VATValue);
        public decimal VATValue
        {
            get
            {
                return ReadProperty(VATValueProperty);
            }
            internal set
            {
                SetProperty(VATValueProperty, ServiceProvider.GetService<IDocBizService>().Round(this, 3010, value));
            }
        }
        public decimal VATValueCurrency => ValueCurrency(VATValue);

        /// <summary>
        /// Multiplies the stored rate by 100, so a rate of 0.21 reads as 21.
        /// </summary>
        public decimal TaxVATPercent
        {
            get
            {
                return ReadProperty(TaxVATRateProperty) * 100;
            }
        }

        public decimal VATTotal => VATBase + VATValue;
        /// <summary>
        /// Each part is converted and rounded on its own before the two are added. The result can
        /// therefore differ by a rounding step from converting VATTotal as a whole.
        /// </summary>
        public decimal VATTotalCurrency => VATBaseCurrency + VATValueCurrency;


        /// <summary>
        /// Converts into the tax currency only for nonzero values, when there is a parent, its tax
        /// currency differs and the rate is above zero; otherwise the value is returned unchanged.
        /// Example: 21.00 at rate 25.5 gives 535.50 before rounding.
        /// </summary>
        decimal ValueCurrency(decimal value)
        {
            decimal ret = value;
            if (value != decimal.Zero)
            {
                IDocBiz pd = null;

                if (TryGetParent(out pd) &&
                    pd.IDCurrencyTax != pd.IDCurrency &&
                    pd.CurrencyRateTaxRate > decimal.Zero)
                {
                    ret = ServiceProvider.GetService<IDocBizService>().Round(this, 3010, ret * pd.CurrencyRateTaxRate);
                }
            }

            return ret;
        }
        // Construction

        protected override void AddBusinessRules()
        {
            // All five values are required. Create runs CheckRules right after a new line is
            // loaded, so a zero id or value is flagged at once.
            ValidationRules
                .AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDDocProperty))
                .AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDTaxVATProperty))
                .AddRule(CommonRules.ValueRequired<decimal>, new RuleArgs(TaxVATRateProperty))
                .AddRule(CommonRules.ValueRequired<decimal>, new RuleArgs(VATBaseProperty))
                .AddRule(CommonRules.ValueRequired<decimal>, new RuleArgs(VATValueProperty));
        }

        /// <summary>
        /// Unlike Fetch, this path never calls MarkOld.
        /// </summary>
        internal static DocVAT New(int idDoc, int idTaxVAT, decimal taxVATRate, decimal vatBase, decimal vatValue)
        {
            var dvat = new DocVAT();
            dvat.Create(new Criteria(idDoc, idTaxVAT, taxVATRate, vatBase, vatValue));

            return dvat;
        }

        internal static DocVAT Get(DataMap map)
        {
            return new DocVAT(map);
        }

        private DocVAT(DataMap map)
        {
            Fetch(map);
        }

        private DocVAT() { }
        private DocVAT(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// LoadProperty bypasses the VATBase and VATValue setters, so the values passed to New are
        /// stored without the service rounding.
        /// </summary>
        private void Create(Criteria criteria)
        {
            LoadProperty(IDDocProperty, criteria.IDDoc);
            LoadProperty(IDTaxVATProperty, criteria.IDTaxVAT);
            LoadProperty(TaxVATRateProperty, criteria.TaxVATRate);
            LoadProperty(VATBaseProperty, criteria.VATBase);
            LoadProperty(VATValueProperty, criteria.VATValue);

            ValidationRules.CheckRules();
        }

        /// <summary>
        /// Marking fetched rows old means Update's dirty check skips them until something changes.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        /// <summary>
        /// Returns early when the line is clean. The IU procedure runs only for changes to this
        /// object's own fields, and MarkOld follows.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty)
                return;

            if (IsSelfDirty)
                Update("pDocVAT_IU");

            MarkOld();
        }

        /// <summary>
        /// No procedure runs here; writing the row is left to the caller of the batch, and only the
        /// state is reset.
        /// </summary>
        internal void UpdateBatch()
        {
            MarkOld();
        }


        /// <summary>
        /// Acts only on a line that is dirty and not new. It deletes by the IDDoc and IDTaxVAT
        /// pair. MarkNew then makes the object count as unsaved again, so a later Update would
        /// handle it as a new line.
        /// </summary>
        internal void DeleteSelf()
        {
            if (!IsDirty || IsNew)
                return;

            var ep = ServiceProvider.GetService<IPersister>();
            DataMap map = new DataMap() { { nameof(IDDoc), IDDoc },     
                                          { nameof(IDTaxVAT), IDTaxVAT } };

            ep.Execute("pDocVAT_D", map);

            MarkNew();
        }


        /// <summary>
        /// Carries the five values from New into Create. Every setter is private, so the values are
        /// fixed once the criteria is built.
        /// </summary>
        [Serializable]
        class Criteria : CriteriaBase<Criteria>
        {
            protected static IPropertyInfo<int> IDDocProperty
                = RegisterProperty<int>(p => p.IDDoc);

            public int IDDoc
            {
                get { return ReadProperty(IDDocProperty); }
                private set { LoadProperty(IDDocProperty, value); }
            }

            protected static IPropertyInfo<int> IDTaxVATProperty
                = RegisterProperty<int>(p => p.IDTaxVAT);

            public int IDTaxVAT
            {
                get { return ReadProperty(IDTaxVATProperty); }
                private set { LoadProperty(IDTaxVATProperty, value); }
            }

            protected static IPropertyInfo<decimal> TaxVATRateProperty
                = RegisterProperty<decimal>(p => p.TaxVATRate);

            public decimal TaxVATRate
            {
                get { return ReadProperty(TaxVATRateProperty); }
                private set { LoadProperty(TaxVATRateProperty, value); }
            }

            protected static IPropertyInfo<decimal> VATBaseProperty
                = RegisterProperty<decimal>(p => p.VATBase);

            public decimal VATBase
            {
                get { return ReadProperty(VATBaseProperty); }
                private set { LoadProperty(VATBaseProperty, value); }
            }

            protected static IPropertyInfo<decimal> VATValueProperty
                = RegisterProperty<decimal>(p => p.VATValue);

            public decimal VATValue
            {
                get { return ReadProperty(VATValueProperty); }
                private set { LoadProperty(VATValueProperty, value); }
            }

            public Criteria(int idDoc,int idTaxVAT,decimal taxVATRate, decimal vatBase, decimal vatValue)
            {
                IDDoc = idDoc;
                IDTaxVAT = idTaxVAT;
                TaxVATRate = taxVATRate;
                VATBase = vatBase;
                VATValue = vatValue;
            }
            
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
    }
}
