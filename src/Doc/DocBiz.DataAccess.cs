/*
 * Builds the data-access side of a generic business document that carries tax settings, a VAT
 * collection, a flow collection and up to four debt-payment flow collections. Create fills the tax
 * settings from the criteria or from a tax-rule stored procedure, then builds the child
 * collections and runs validation. Fetch reads the tax columns through a procedure, reloads the
 * children, then validates reverse charge and resolves read-only state. Update writes the base
 * document, then the tax row, then each loaded child. DeleteSelf empties and saves the flow
 * collections before the base delete. The virtual Before hooks let subclasses act just before a
 * collection is created or fetched.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Validation;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Doc
{
    public abstract partial class DocBiz<T, C, B> : DocEdit, IDocBiz, IDocFlow
        where T : FlowItemCollection<T, C>
        where C : FlowItem<C>
        where B : DocBizCond
    {
        protected DocBiz()
            : base()
        {
        }

        protected DocBiz(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Empty hook that Fetch calls just before FetchFlowCollection.
        /// </summary>
        protected virtual void FetchFlowCollectionBefore()
        {
        }

        #region Flow support

        /// <summary>
        /// Fetches children only when the flow collection is already held in the field manager, so
        /// a document without one skips this step.
        /// </summary>
        protected virtual void FetchFlowChildren()
        {
            if (FieldManager.FieldHasValue(FlowCollectionProperty))
                FlowCollection.FetchChildren();
        }

        #endregion Flow Support

        #region FlowForDebtPayment support

        #region Create

        /// <summary>
        /// Empty hook that Create calls with its criteria just before
        /// CreateFlowForDebtPaymentCollection.
        /// </summary>
        protected virtual void CreateFlowForDebtPaymentCollectionBefore(Doc.Criteria criteria)
        {
        }

        /// <summary>
        /// Each of the four collections is loaded only when its Has flag is set. The document's own
        /// collection is created empty for IDDoc. The debt, payment and payment-add collections are
        /// read as existing rows for their own document and predecessor IDs.
        /// </summary>
        protected void CreateFlowForDebtPaymentCollection()
        {
            if (HasFlowForDebtPaymentCollection)
            {
                LoadProperty(FlowForDebtPaymentCollectionProperty, FlowForDebtPaymentCollection.New(FlowForDebtPaymentTypeCodes, IDDoc));
            }
            if (HasDebtFlowForDebtPaymentCollection)
            {
                LoadProperty(DebtFlowForDebtPaymentCollectionProperty, FlowForDebtPaymentCollection.Get(DebtFlowForDebtPaymentTypeCodes, DebtIDDoc, DebtIDDocPredecessor));
            }
            if (HasPaymentFlowForDebtPaymentCollection)
            {
                LoadProperty(PaymentFlowForDebtPaymentCollectionProperty, FlowForDebtPaymentCollection.Get(PaymentFlowForDebtPaymentTypeCodes, PaymentIDDoc, PaymentIDDocPredecessor));
            }
            if (HasPaymentAddFlowForDebtPaymentCollection)
            {
                LoadProperty(PaymentAddFlowForDebtPaymentCollectionProperty, FlowForDebtPaymentCollection.Get(PaymentAddFlowForDebtPaymentTypeCodes, PaymentAddIDDoc, PaymentAddIDDocPredecessor));
            }
        }

        #endregion Create

        #region Fetch

        protected virtual void FetchFlowForDebtPaymentCollectionBefore(FetchCriteria fetchCriteria)
        {
        }

        /// <summary>
        /// Same as the create path, except that the document's own collection is read from storage,
        /// with int.MinValue passed as the predecessor instead of a document ID.
        /// </summary>
        protected void FetchFlowForDebtPaymentCollection()
        {
            if (HasFlowForDebtPaymentCollection)
            {
                LoadProperty(FlowForDebtPaymentCollectionProperty, FlowForDebtPaymentCollection.Get(FlowForDebtPaymentTypeCodes, IDDoc, int.MinValue));
            }
            if (HasDebtFlowForDebtPaymentCollection)
            {
                LoadProperty(DebtFlowForDebtPaymentCollectionProperty, FlowForDebtPaymentCollection.Get(DebtFlowForDebtPaymentTypeCodes, DebtIDDoc, DebtIDDocPredecessor));
            }
            if (HasPaymentFlowForDebtPaymentCollection)
            {
                LoadProperty(PaymentFlowForDebtPaymentCollectionProperty, FlowForDebtPaymentCollection.Get(PaymentFlowForDebtPaymentTypeCodes, PaymentIDDoc, PaymentIDDocPredecessor));
            }
            if (HasPaymentAddFlowForDebtPaymentCollection)
            {
                LoadProperty(PaymentAddFlowForDebtPaymentCollectionProperty, FlowForDebtPaymentCollection.Get(PaymentAddFlowForDebtPaymentTypeCodes, PaymentAddIDDoc, PaymentAddIDDocPredecessor));
            }
        }

        #endregion Fetch

        #endregion FlowForDebtPayment support

        #region Data Access

        /// <summary>
        /// Adds tax-related values to the base criteria. Because they are registered properties,
        /// they are carried with the criteria when it is serialized.
        /// </summary>
        [Serializable]
        protected class Criteria : Doc.Criteria
        {
            private static IPropertyInfo<Int32> IDTaxBizTypeProperty = RegisterProperty<Int32>(p => ((Criteria)p).IDTaxBizType);
            private static IPropertyInfo<Int32> IDVATCalcTypeProperty = RegisterProperty<Int32>(p => ((Criteria)p).IDVATCalcType);
            private static IPropertyInfo<Int32> IDTaxRuleProperty = RegisterProperty<Int32>(p => ((Criteria)p).IDTaxRule);
            private static IPropertyInfo<Int32> IDCurrencyTaxProperty = RegisterProperty<Int32>(p => ((Criteria)p).IDCurrencyTax);

            public Int32 IDCurrencyTax
            {
                get { return ReadProperty(IDCurrencyTaxProperty); }
                private set { LoadProperty(IDCurrencyTaxProperty, value); }
            }

            public Int32 IDTaxRule
            {
                get { return ReadProperty(IDTaxRuleProperty); }
                private set { LoadProperty(IDTaxRuleProperty, value); }
            }

            public Int32 IDVATCalcType
            {
                get { return ReadProperty(IDVATCalcTypeProperty); }
                private set { LoadProperty(IDVATCalcTypeProperty, value); }
            }

            public Int32 IDTaxBizType
            {
                get { return ReadProperty(IDTaxBizTypeProperty); }
                private set { LoadProperty(IDTaxBizTypeProperty, value); }
            }

            /// <summary>
            /// idTaxRule and idCurrencyTax default to int.MinValue, which Create treats as "not
            /// given" and answers with a database lookup.
            /// </summary>
            public Criteria(
                Int32 idDocType,
                Int32 idOwnerBranch,
                Int32 idOwnerCompany,
                Int32 idTaxBizType,
                Int32 idVATCalcType,
                Int32 idTaxRule = int.MinValue,
                Int32 idCurrencyTax = int.MinValue
            )
                : base(
                    idDocType,
                    idOwnerBranch,
                    idOwnerCompany
                )
            {
                IDTaxBizType = idTaxBizType;
                IDVATCalcType = idVATCalcType;
                IDTaxRule = idTaxRule;
                IDCurrencyTax = idCurrencyTax;
            }

            /// <summary>
            /// Deserialization constructor; the registered properties are restored by the base
            /// class.
            /// </summary>
            protected Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        protected override void Create(Doc.Criteria criteria)
        {
            base.Create(criteria);
            // Callers must pass this class's Criteria. Any other Doc.Criteria makes this cast
            // yield null, and the next line throws a NullReferenceException.
            Criteria castCriteria = criteria as Criteria;
            LoadProperty(IDTaxBizTypeProperty, castCriteria.IDTaxBizType);
            LoadProperty(IDVATCalcTypeProperty, castCriteria.IDVATCalcType);
            // If either value is missing, both are taken from the procedure. For example,
            // IDTaxRule 5 with IDCurrencyTax int.MinValue takes this branch, and the 5 is replaced
            // by whatever rule the procedure returns.
            if (castCriteria.IDTaxRule == int.MinValue || castCriteria.IDCurrencyTax == int.MinValue)
            {
                // The last three entries are typed output slots that start as null for the
                // procedure to fill. A null IDTaxRule raises the resource message; IDCurrencyTax
                // and OSSMode are unboxed directly, so a null in either would throw on the cast.
                DataMap parameters = new DataMap();
                parameters.Add("IDOwner", IDOwnerCompany);
                parameters.Add("IDTaxBizType", IDTaxBizType);
                // VATDate and IDOwnerCompany are read from the document, so base.Create must run
                // first.
                parameters.Add("VATDate", VATDate);
                parameters.Add(new DataMapping("IDTaxRule", typeof(Int32)), null);
                parameters.Add(new DataMapping("IDCurrencyTax", typeof(Int32)), null);
                parameters.Add(new DataMapping("OSSMode", typeof(Boolean)), null);
                ServiceProvider.GetService<IPersister>().Execute("pTaxRule_ID_S", parameters);
                if (parameters["IDTaxRule"] == null)
                    throw new AvalancheException(Resources.TaxRuleIDSelect_IDTaxRuleNotFound);
                LoadProperty(IDTaxRuleProperty, (Int32)parameters["IDTaxRule"]);
                LoadProperty(IDCurrencyTaxProperty, (Int32)parameters["IDCurrencyTax"]);
                LoadProperty(OSSModeProperty, (Boolean)parameters["OSSMode"]);
            }
            else
            {
                LoadProperty(IDTaxRuleProperty, castCriteria.IDTaxRule);
                LoadProperty(IDCurrencyTaxProperty, castCriteria.IDCurrencyTax);
                // When both values are supplied, OSS mode is true only for IDTaxBizType 40; Fetch
                // uses the same rule.
                LoadProperty(OSSModeProperty, IDTaxBizType == 40);
            }
            LoadProperty(DocVATCollectionProperty, VELVITO.Library.Doc.DocVATCollection.New(IDDoc));
            CreateFlowCollection();
            CreateFlowForDebtPaymentCollectionBefore(criteria);
            CreateFlowForDebtPaymentCollection();

            // Runs after every property and collection is loaded, so the rules see the finished
            // state.
            ValidationRules.CheckRules();
        }

        protected override void Fetch(FetchCriteria fetchCriteria)
        {
            base.Fetch(fetchCriteria);
            // Single-entry parameter map; the procedure is looked up by document ID alone.
            DataMap DataMap = new DataMap(1);
            DataMap.Add("IDDoc", fetchCriteria.IDDoc);
            // Only the listed properties are filled from the procedure result; OSSMode is not
            // among them and is set afterwards.
            Fetch("pDocTax_S", DataMapper.GetMappings<Fetch>(
                IDTaxRuleProperty, IDTaxBizTypeProperty, IDCurrencyTaxProperty, IDCurrencyRateTaxProperty, CurrencyRateTaxRateProperty,
                CurrencyRateTaxQuantityProperty, IDVATCalcTypeProperty, ClosedTimeProperty, EETBranchCodeProperty, EETHostNameProperty,
                EETPKPProperty, EETBKPProperty, EETFIKProperty, FiscalNumberProperty
            ), DataMap);
            LoadProperty(OSSModeProperty, IDTaxBizType == 40);
            LoadProperty(DocVATCollectionProperty, VELVITO.Library.Doc.DocVATCollection.Get(fetchCriteria.IDDoc));

            // Flow data loads before the debt-payment collections. Reverse-charge validation and
            // read-only resolution run last, so they see everything loaded.
            FetchFlowCollectionBefore();
            FetchFlowCollection();
            FetchFlowChildren();
            FetchFlowForDebtPaymentCollectionBefore(fetchCriteria);
            FetchFlowForDebtPaymentCollection();

            ValidateVATReverseCharge();
            ResolveIsReadOnly();
        }

        /// <summary>
        /// Loads only the base document, the tax columns and the VAT collection. No flow or
        /// debt-payment collections are read, OSSMode is not set, and no validation or read-only
        /// resolution runs. The criteria object itself is passed as the procedure's parameters.
        /// </summary>
        protected virtual void FetchWithoutFlow(FetchCriteria fetchCriteria)
        {
            base.Fetch(fetchCriteria);
            Fetch("pDocTax_S", fetchCriteria);
            LoadProperty(DocVATCollectionProperty, VELVITO.Library.Doc.DocVATCollection.Get(fetchCriteria.IDDoc));
        }

        /// <summary>
        /// Does nothing when neither the document nor its children are dirty. base.Update runs
        /// first; the children are written after it.
        /// </summary>
        protected internal override void Update()
        {
            if (IsDirty)
            {
                base.Update();
                // The tax row is written only when the document's own fields changed. Only these
                // four values are sent, so the other tax columns loaded by Fetch are not saved
                // here.
                if (IsSelfDirty)
                {
                    IPersister persister = ServiceProvider.GetService<IPersister>();
                    DataMap parameters = new DataMap(4);
                    parameters.Add("IDDoc", IDDoc);
                    parameters.Add("IDTaxRule", IDTaxRule);
                    parameters.Add("IDCurrencyRateTax", IDCurrencyRateTax);
                    parameters.Add("IDVATCalcType", IDVATCalcType);
                    persister.Execute("pDocTax_IU", parameters);
                }
                if (FieldManager.FieldHasValue(FlowCollectionProperty))
                {
                    // A new document hands its IDDoc to each child before the child saves, so the
                    // child rows point at the new document.
                    if (IsNew) FlowCollection.IDDoc = IDDoc;
                    FlowCollection.Update();
                }
                // Only the document's own debt-payment collection is saved; the debt, payment and
                // payment-add collections are read-only here.
                if (HasFlowForDebtPaymentCollection)
                {
                    if (IsNew)
                    {
                        FlowForDebtPaymentCollection.IDDoc = IDDoc;
                    }
                    FlowForDebtPaymentCollection.Update();
                }
                // The VAT collection is updated without a field check, so Create or Fetch must
                // have loaded it.
                if (IsNew) DocVATCollection.IDDoc = IDDoc;
                DocVATCollection.Update();
                if (FieldManager.FieldHasValue(DocPriceCollectionProperty))
                {
                    if (IsNew) DocPriceCollection.IDDoc = IDDoc;
                    DocPriceCollection.Update();
                }
                if (FieldManager.FieldHasValue(DocBizCondProperty))
                {
                    if (IsNew) DocBizCond.IDDoc = IDDoc;
                    DocBizCond.Update();
                }
            }
        }

        /// <summary>
        /// Clearing each flow collection and saving it removes its rows before base.DeleteSelf
        /// deletes the document.
        /// </summary>
        protected internal override void DeleteSelf()
        {
            if (FieldManager.FieldHasValue(FlowCollectionProperty))
            {
                FlowCollection.Clear();
                FlowCollection.Update();
            }
            if (HasFlowForDebtPaymentCollection)
            {
                FlowForDebtPaymentCollection.Clear();
                FlowForDebtPaymentCollection.Update();
            }
            base.DeleteSelf();
        }

        #endregion Data Access

        #region Explicit interface implementation

        DocBizCond IDocBiz.DocBizCond
        {
            get { return DocBizCond; }
        }

        /// <summary>
        /// The typed collection is cast to the interface sequence at run time. The cast succeeds
        /// only if the concrete collection implements IEnumerable&lt;IFlowBiz&gt;; otherwise it
        /// throws InvalidCastException.
        /// </summary>
        IEnumerable<IFlowBiz> IDocFlow.FlowCollection
        {
            get { return (IEnumerable<IFlowBiz>)FlowCollection; }
        }

        #endregion Explicit interface implementation
    }
}
