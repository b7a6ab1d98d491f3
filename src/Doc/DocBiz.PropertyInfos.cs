/*
 * Registers, as public static fields, the property descriptors of an abstract generic document
 * class. Each field passes RegisterProperty a lambda that casts the object to DocBiz<T, C, B> and
 * picks one instance property, usually along with a display text from Resources and a set of
 * metadata objects. Totals, discounts and flow sums pass Fetch, Insert and Update, all as false.
 * The tax, currency, cancel-reason, partner, closing, EET and fiscal fields pass only Insert and
 * Update as false, while the collections and DocBizCond pass no metadata. The two error-info flags
 * add TrackStatus(false, true, false), and each closed DocBiz<T, C, B> holds its own set of these
 * static fields.
 */
using System;
using BRATEREX.Library.Properties;
using AvalancheX.Business;

namespace VELVITO.Library.Doc
{
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Business.ObjectLogging;

    ///<summary>
    ///Document Flow
    ///</summary>
    public abstract partial class DocBiz<T, C, B> : DocEdit, IDocBiz
        where T : FlowItemCollection<T, C>
        where C : FlowItem<C>
        where B : DocBizCond
    {
        #region Constructor
        /// <summary>
        /// Under C# rules, an explicit static constructor, even an empty one, makes the static
        /// field initializers of this type run when the closed generic type is first used, either
        /// by creating an instance or by reading a static member, rather than at an earlier point
        /// the runtime may choose. That first use is when every RegisterProperty call in this class
        /// runs. It runs once for each closed DocBiz&lt;T, C, B&gt;, so each set of generic
        /// arguments registers its own descriptors, and deleting the constructor could change when
        /// registration happens compared with other type initialization.
        /// </summary>
        static DocBiz()
        {
        }
        #endregion

        #region Static Variable
        /// <summary>
        /// Holds six codes: the four of FiscalPaymentAccountTypes plus 80 and 90. The array is
        /// built once, during the type initialization set off by the static constructor. The field
        /// is static and not readonly, so one array object is shared by every document of the same
        /// closed DocBiz&lt;T, C, B&gt;, and any change to it is seen by all of them. A different
        /// closed generic type gets a separate array with the same initial six values.
        /// </summary>
        public static int[] EETPaymentAccountTypes = new int[]
        {
            10, //hotově
            20, //šek
            40, //kreditní karta
            70, //z účtu
            80, //cavpu
            90  //jiné
        };

        /// <summary>
        /// Fiskální (typfp)
        ///     10 hotově
        ///     20 šek
        ///     40 kredit. karty
        ///     70 z účtu 
        /// </summary>
        public static int[] FiscalPaymentAccountTypes = new int[]
        {
            10, //hotově
            20, //šek
            40, //kreditní karta
            70, //z účtu           
        };
        #endregion


        #region Business properties and methods

        /// <summary>
        /// VATDate
        /// </summary>
        public static readonly PropertyInfo<DateTime> VATDateProperty = RegisterProperty<DateTime>(c => ((DocBiz<T, C, B>)c).VATDate, Resources.DocBiz_VATDate, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        );

        /// <summary>
        /// PriceTotalInclVAT
        /// </summary>
        public static readonly PropertyInfo<decimal> PriceTotalInclVATProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).PriceTotalInclVAT, Resources.DocBiz_PriceTotalInclVAT, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false), 
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// PriceTotalExclVAT
        /// </summary>
        public static readonly PropertyInfo<decimal> PriceTotalExclVATProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).PriceTotalExclVAT, Resources.DocBiz_PriceTotalExclVAT,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// PriceTotalRoundInclVAT
        /// </summary>
        public static readonly PropertyInfo<decimal> PriceTotalRoundInclVATProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).PriceTotalRoundInclVAT, Resources.DocBiz_PriceTotalRoundInclVAT, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// PriceTotalRoundExclVAT
        /// </summary>
        public static readonly PropertyInfo<decimal> PriceTotalRoundExclVATProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).PriceTotalRoundExclVAT, Resources.DocBiz_PriceTotalRoundExclVAT, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// DiscountPriceTotalSTAFFIDDiscountReasonType
        /// </summary>
        public static readonly PropertyInfo<int> DiscountPriceTotalSTAFFIDDiscountReasonTypeProperty = RegisterProperty<int>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalSTAFFIDDiscountReasonType, Resources.DocBiz_DiscountPriceTotalSTAFFIDDiscountReasonType,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// DiscountPriceTotalSTAFFRate
        /// </summary>
        public static readonly PropertyInfo<decimal> DiscountPriceTotalSTAFFRateProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalSTAFFRate, Resources.DocBiz_DiscountPriceTotalSTAFFRate,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// DiscountPriceTotalInclVATSTAFF
        /// </summary>
        public static readonly PropertyInfo<decimal> DiscountPriceTotalInclVATSTAFFProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalInclVATSTAFF, Resources.DocBiz_DiscountPriceTotalInclVATSTAFF, 
            new PropertyMetadata.Fetch(false), 
            new PropertyMetadata.Insert(false), 
            new PropertyMetadata.Update(false));

        /// <summary>
        /// DiscountPriceTotalExclVATSTAFF
        /// </summary>
        public static readonly PropertyInfo<decimal> DiscountPriceTotalExclVATSTAFFProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalExclVATSTAFF, Resources.DocBiz_DiscountPriceTotalExclVATSTAFF, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// Registers the STAFF discount note as a string property with Fetch, Insert and Update
        /// passed as false, matching the rate, InclVAT and ExclVAT STAFF discount descriptors
        /// above. Its display text comes from the resource key DocBiz_DiscountPriceTotalNoteSTAFF,
        /// which puts Note before STAFF while the property name puts it after. A search or rename
        /// based only on the property name will therefore not reach the resource key, and the two
        /// have to be changed together.
        /// </summary>
        public static readonly PropertyInfo<string> DiscountPriceTotalSTAFFNoteProperty = RegisterProperty<string>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalSTAFFNote, Resources.DocBiz_DiscountPriceTotalNoteSTAFF,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// DiscountPriceTotalADDCOSTSRate
        /// </summary>
        public static readonly PropertyInfo<decimal> DiscountPriceTotalADDCOSTSRateProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalADDCOSTSRate, Resources.DocBiz_DiscountPriceTotalADDCOSTSRate, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// DiscountPriceTotalInclVATADDCOSTS
        /// </summary>
        public static readonly PropertyInfo<decimal> DiscountPriceTotalInclVATADDCOSTSProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalInclVATADDCOSTS, Resources.DocBiz_DiscountPriceTotalInclVATADDCOSTS,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// DiscountPriceTotalExclVATADDCOSTS
        /// </summary>
        public static readonly PropertyInfo<decimal> DiscountPriceTotalExclVATADDCOSTSProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalExclVATADDCOSTS, Resources.DocBiz_DiscountPriceTotalExclVATADDCOSTS, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// Registers the ADDCOSTS discount note the same way as the STAFF note: a string property
        /// with Fetch, Insert and Update passed as false, completing the group formed by the
        /// ADDCOSTS rate, InclVAT and ExclVAT descriptors above. The display text comes from
        /// DocBiz_DiscountPriceTotalNoteADDCOSTS, where Note comes before ADDCOSTS, unlike in the
        /// property name. Renaming either the property or the resource entry therefore needs the
        /// other changed by hand.
        /// </summary>
        public static readonly PropertyInfo<string> DiscountPriceTotalADDCOSTSNoteProperty = RegisterProperty<string>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalADDCOSTSNote, Resources.DocBiz_DiscountPriceTotalNoteADDCOSTS,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// DiscountPriceTotalPARTNERRate
        /// </summary>
        public static readonly PropertyInfo<Decimal> DiscountPriceTotalPARTNERRateProperty = RegisterProperty<Decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalPARTNERRate, Resources.DocBiz_DiscountPriceTotalPARTNERRate,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// DiscountPriceTotalInclVATPARTNER
        /// </summary>
        public static readonly PropertyInfo<Decimal> DiscountPriceTotalInclVATPARTNERProperty = RegisterProperty<Decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalInclVATPARTNER, Resources.DocBiz_DiscountPriceTotalInclVATPARTNER, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// DiscountPriceTotalExclVATPARTNER
        /// </summary>
        public static readonly PropertyInfo<Decimal> DiscountPriceTotalExclVATPARTNERProperty = RegisterProperty<Decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalExclVATPARTNER, Resources.DocBiz_DiscountPriceTotalExclVATPARTNER,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );


        /// <summary>
        /// DiscountPriceTotalPAYMENTRate
        /// </summary>
        public static readonly PropertyInfo<Decimal> DiscountPriceTotalPAYMENTRateProperty = RegisterProperty<Decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalPAYMENTRate, Resources.DocBiz_DiscountPriceTotalPAYMENTRate,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// DiscountPriceTotalInclVATPAYMENT
        /// </summary>
        public static readonly PropertyInfo<Decimal> DiscountPriceTotalInclVATPAYMENTProperty = RegisterProperty<Decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalInclVATPAYMENT, Resources.DocBiz_DiscountPriceTotalInclVATPAYMENT, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// DiscountPriceTotalExclVATPAYMENT
        /// </summary>
        public static readonly PropertyInfo<Decimal> DiscountPriceTotalExclVATPAYMENTProperty = RegisterProperty<Decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalExclVATPAYMENT, Resources.DocBiz_DiscountPriceTotalExclVATPAYMENT, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );
	
        /// <summary>
        /// DiscountPriceTotalSUMRate
        /// </summary>
        public static readonly PropertyInfo<Decimal> DiscountPriceTotalSUMRateProperty = RegisterProperty<Decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalSUMRate, Resources.DocBiz_DiscountPriceTotalSUMRate, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// DiscountPriceTotalInclVATSUM
        /// </summary>
        public static readonly PropertyInfo<decimal> DiscountPriceTotalInclVATSUMProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).DiscountPriceTotalInclVATSUM, Resources.DocBiz_DiscountPriceTotalInclVATSTAFF, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// IDTaxRuleProperty
        /// </summary>
        public static readonly PropertyInfo<int> IDTaxRuleProperty = RegisterProperty<int>(c => ((DocBiz<T, C, B>)c).IDTaxRule, Resources.DocBiz_IDTaxRule, 
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// IDTaxBizType
        /// </summary>
        public static readonly PropertyInfo<int> IDTaxBizTypeProperty = RegisterProperty<int>(c => ((DocBiz<T, C, B>)c).IDTaxBizType, Resources.DocBiz_IDTaxBizType, 
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// IDCurrencyTax
        /// </summary>
        public static readonly PropertyInfo<int> IDCurrencyTaxProperty = RegisterProperty<int>(c => ((DocBiz<T, C, B>)c).IDCurrencyTax, Resources.DocBiz_IDCurrencyTax,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );


        /// <summary>
        /// CurrencyRateTaxRate
        /// </summary>
        public static readonly PropertyInfo<Decimal> CurrencyRateTaxRateProperty = RegisterProperty<Decimal>(c => ((DocBiz<T, C, B>)c).CurrencyRateTaxRate, Resources.DocBiz_CurrencyRateTaxRate, 
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// CurrencyRateTaxQuantity
        /// </summary>
        public static readonly PropertyInfo<decimal> CurrencyRateTaxQuantityProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).CurrencyRateTaxQuantity, Resources.DocBiz_CurrencyRateTaxQuantity, 
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// IDCurrencyRateTax
        /// </summary>
        public static readonly PropertyInfo<int> IDCurrencyRateTaxProperty = RegisterProperty<int>(c => ((DocBiz<T, C, B>)c).IDCurrencyRateTax, Resources.DocBiz_IDCurrencyRateTax,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// IDVATCalcType
        /// </summary>
        public static readonly PropertyInfo<int> IDVATCalcTypeProperty = RegisterProperty<int>(c => ((DocBiz<T, C, B>)c).IDVATCalcType, Resources.DocBiz_IDVATCalcType, 
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// OSSMode
        /// </summary>
        public static readonly PropertyInfo<bool> OSSModeProperty = RegisterProperty<bool>(c => ((DocBiz<T, C, B>)c).OSSMode, Resources.DocBiz_OSSMode, 
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowPriceTotalInclVAT
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowPriceTotalInclVATProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowPriceTotalInclVAT, Resources.DocBiz_FlowPriceTotalInclVAT,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowPriceTotalExclVAT
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowPriceTotalExclVATProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowPriceTotalExclVAT, Resources.DocBiz_FlowPriceTotalExclVAT, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowForAdvanceCancelPriceTotalInclVAT
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowForAdvanceCancelPriceTotalInclVATProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowForAdvanceCancelPriceTotalInclVAT, Resources.DocBiz_FlowForAdvanceCancelPriceTotalInclVAT, 
            new PropertyMetadata.Fetch(false), 
            new PropertyMetadata.Insert(false), 
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowForAdvanceCancelPriceTotalExclVAT
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowForAdvanceCancelPriceTotalExclVATProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowForAdvanceCancelPriceTotalExclVAT, Resources.DocBiz_FlowForAdvanceCancelPriceTotalExclVAT, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowForAdvanceBlockPriceTotalInclVAT
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowForAdvanceBlockPriceTotalInclVATProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowForAdvanceBlockPriceTotalInclVAT, Resources.DocBiz_FlowForAdvanceBlockPriceTotalInclVAT,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowForAdvanceBlockPriceTotalExclVAT
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowForAdvanceBlockPriceTotalExclVATProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowForAdvanceBlockPriceTotalExclVAT, Resources.DocBiz_FlowForAdvanceBlockPriceTotalExclVAT,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowForAdvanceApplyPriceTotalInclVAT
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowForAdvanceApplyPriceTotalInclVATProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowForAdvanceApplyPriceTotalInclVAT, Resources.DocBiz_FlowForAdvanceApplyPriceTotalInclVAT,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowForAdvanceApplyPriceTotalExclVAT
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowForAdvanceApplyPriceTotalExclVATProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowForAdvanceApplyPriceTotalExclVAT, Resources.DocBiz_FlowForAdvanceApplyPriceTotalExclVAT, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowForDebtPriceTotal
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowForDebtPriceTotalProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowForDebtPriceTotal, Resources.DocBiz_FlowForDebtPriceTotal, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowForAdvancePriceTotal
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowForAdvancePriceTotalProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowForAdvancePriceTotal, Resources.DocBiz_FlowForAdvancePriceTotal, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );


        /// <summary>
        /// FlowForAdvanceCancelPriceTotal
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowForAdvanceCancelPriceTotalProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowForAdvanceCancelPriceTotal, Resources.DocBiz_FlowForAdvanceCancelPriceTotal,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowForAdvanceBlockPriceTotal
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowForAdvanceBlockPriceTotalProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowForAdvanceBlockPriceTotal, Resources.DocBiz_FlowForAdvanceBlockPriceTotal, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowForAdvanceApplyPriceTotal
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowForAdvanceApplyPriceTotalProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowForAdvanceApplyPriceTotal, Resources.DocBiz_FlowForAdvanceApplyPriceTotal, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowForPaymentPriceTotal
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowForPaymentPriceTotalProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowForPaymentPriceTotal, Resources.DocBiz_FlowForPaymentPriceTotal,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowForPaymentAddPriceTotal
        /// </summary>
        public static readonly PropertyInfo<decimal> FlowForPaymentAddPriceTotalProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).FlowForPaymentAddPriceTotal, Resources.DocBiz_FlowForPaymentPriceTotal, 
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// PaymentLeftPriceTotal
        /// </summary>
        public static readonly PropertyInfo<decimal> PaymentLeftPriceTotalProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).PaymentLeftPriceTotal,
            Resources.DocBiz_PaymentLeftPriceTotal,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));


        /// <summary>
        /// PriceTotalForPayment
        /// </summary>
        public static readonly PropertyInfo<decimal> PriceTotalForPaymentProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).PriceTotalForPayment,
            Resources.DocBiz_PriceTotalForPayment,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));

        /// <summary>
        /// PaymentReturnPriceTotal
        /// </summary>
        public static readonly PropertyInfo<decimal> PaymentReturnPriceTotalProperty = RegisterProperty<decimal>(c => ((DocBiz<T, C, B>)c).PaymentReturnPriceTotal, Resources.DocBiz_PaymentReturnPriceTotal,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// IDDocCancelReasonType
        /// </summary>
        public static readonly PropertyInfo<int> IDDocCancelReasonTypeProperty = RegisterProperty<int>(c => ((DocBiz<T, C, B>)c).IDDocCancelReasonType, Resources.DocBiz_IDDocCancelReasonType, 
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// DocCancelReasonNote 
        /// </summary>
        public static readonly PropertyInfo<string> DocCancelReasonNoteProperty = RegisterProperty<string>(c => ((DocBiz<T, C, B>)c).DocCancelReasonNote, Resources.DocBiz_DocCancelReasonNote, 
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FlowCollection
        /// </summary>
        public static readonly PropertyInfo<T> FlowCollectionProperty = RegisterProperty<T>(c => ((DocBiz<T, C, B>)c).FlowCollection);

        /// <summary>
        /// FlowForDebtPaymentCollection
        /// </summary>
        public static readonly PropertyInfo<FlowForDebtPaymentCollection> FlowForDebtPaymentCollectionProperty = RegisterProperty<FlowForDebtPaymentCollection>(c => ((DocBiz<T, C, B>)c).FlowForDebtPaymentCollection);

        /// <summary>
        ///  DebtFlowForDebtPaymentCollection
        /// </summary>
        public static readonly PropertyInfo<FlowForDebtPaymentCollection> DebtFlowForDebtPaymentCollectionProperty = RegisterProperty<FlowForDebtPaymentCollection>(c => ((DocBiz<T, C, B>)c).DebtFlowForDebtPaymentCollection);
        
        /// <summary>
        ///  PaymentFlowForDebtPaymentCollection
        /// </summary>
        public static readonly PropertyInfo<FlowForDebtPaymentCollection> PaymentFlowForDebtPaymentCollectionProperty = RegisterProperty<FlowForDebtPaymentCollection>(c => ((DocBiz<T, C, B>)c).PaymentFlowForDebtPaymentCollection);

        /// <summary>
        ///  PaymentAddFlowForDebtPaymentCollection;
        /// </summary>
        public static readonly PropertyInfo<FlowForDebtPaymentCollection> PaymentAddFlowForDebtPaymentCollectionProperty = RegisterProperty<FlowForDebtPaymentCollection>(c => ((DocBiz<T, C, B>)c).PaymentAddFlowForDebtPaymentCollection);

        /// <summary>
        /// DocPriceCollection
        /// </summary>
        public static readonly PropertyInfo<DocPriceCollection> DocPriceCollectionProperty = RegisterProperty<DocPriceCollection>(c => ((DocBiz<T, C, B>)c).DocPriceCollection);

        /// <summary>
        /// DocVATCollection
        /// </summary>
        public static readonly PropertyInfo<DocVATCollection> DocVATCollectionProperty = RegisterProperty<DocVATCollection>(c => ((DocBiz<T, C, B>)c).DocVATCollection);

        /// <summary>
        /// DocBizCond
        /// </summary>
        public static readonly PropertyInfo<B> DocBizCondProperty = RegisterProperty<B>(c => ((DocBiz<T, C, B>)c).DocBizCond);
 
        /// <summary>
        /// IsVATReverseChargeErrorInfo
        /// </summary>
        public static readonly PropertyInfo<bool> IsVATReverseChargeErrorInfoProperty = RegisterProperty<bool>(c => ((DocBiz<T, C, B>)c).IsVATReverseChargeErrorInfo, 
            new PropertyMetadata.Fetch(false), 
            new PropertyMetadata.Insert(false), 
            new PropertyMetadata.Update(false),  
            new PropertyMetadata.TrackStatus(false, true, false)
            );

        /// <summary>
        /// IsVATNumCheckErrorInfo
        /// </summary>
        public static readonly PropertyInfo<bool> IsVATNumCheckErrorInfoProperty = RegisterProperty<bool>(c => ((DocBiz<T, C, B>)c).IsVATNumCheckErrorInfo, 
            new PropertyMetadata.Fetch(false), 
            new PropertyMetadata.Insert(false), 
            new PropertyMetadata.Update(false), 
            new PropertyMetadata.TrackStatus(false, true, false)
            );

        /// <summary>
        /// IDCustomerB2BPartnerProperty
        /// </summary>
        public static readonly PropertyInfo<string> IDCustomerB2BPartnerProperty = RegisterProperty<string>(c => ((DocBiz<T, C, B>)c).IDCustomerB2BPartner,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// ClosedTimeProperty
        /// </summary>
        public static readonly PropertyInfo<DateTime> ClosedTimeProperty = RegisterProperty<DateTime>(c => ((DocBiz<T, C, B>)c).ClosedTime,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// EETBranchCode
        /// </summary>
        public static readonly PropertyInfo<string> EETBranchCodeProperty = RegisterProperty<string>(c => ((DocBiz<T, C, B>)c).EETBranchCode,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// EETHostNameProperty 
        /// </summary>
        public static readonly PropertyInfo<string> EETHostNameProperty = RegisterProperty<string>(c => ((DocBiz<T, C, B>)c).EETHostName,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// EETPKPProperty
        /// </summary>
        public static readonly PropertyInfo<string> EETPKPProperty = RegisterProperty<string>(c => ((DocBiz<T, C, B>)c).EETPKP,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// EETBKP
        /// </summary>
        public static readonly PropertyInfo<string> EETBKPProperty = RegisterProperty<string>(c => ((DocBiz<T, C, B>)c).EETBKP,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// EETFIKProperty
        /// </summary> 
        public static readonly PropertyInfo<string> EETFIKProperty = RegisterProperty<string>(c => ((DocBiz<T, C, B>)c).EETFIK,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
            );

        /// <summary>
        /// FiscalNumberProperty
        /// </summary>
        public static readonly PropertyInfo<string> FiscalNumberProperty = RegisterProperty<string>(c => ((DocBiz<T, C, B>)c).FiscalNumber,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false)
        );
        #endregion

    }
}
