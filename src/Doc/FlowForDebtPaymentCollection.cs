/*
 * Holds the debt, advance, advance-block, advance-apply, payment and advance-cancel flows that
 * belong to one document. They are loaded per flow type code or built from selected
 * FlowForDebtPaymentData rows. The batch AddNew routes each row first by the parent document's
 * type and then by the row's object type to a factory, and every insert or removal calls the
 * parent's OnFlowForDebtPaymentChanged. The parent's payment callbacks keep advance blocks and
 * remapped flow IDs in step. Update saves in a fixed order, and static New and Get run in place on
 * the server and through DataPortal elsewhere.
 */
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed class FlowForDebtPaymentCollection : FlowBizCollection<FlowForDebtPaymentCollection, FlowForDebtPayment>
    {
        /// <summary>
        /// Parent from the base class, seen as IDocBiz; the batch AddNew and the insert and remove
        /// overrides check it for null, while the payment callbacks dereference it directly.
        /// </summary>
        public IDocBiz Parent =>
            base.Parent;

        /// <summary>
        /// Adds one flow and hands the same instance back, so callers can create, add and keep a
        /// reference in one expression, as the advance-block branch below does with a cast. A null
        /// item raises ArgumentException before anything is added, and the add runs through
        /// InsertItem, so the parent is notified.
        /// </summary>
        public FlowForDebtPayment AddNew(FlowForDebtPayment item)
        {
            if (item == null)
                throw new ArgumentException("item");

            Add(item);

            return item;
        }

        /// <summary>
        /// Turns selected data rows into flows for the parent document, and with no parent nothing
        /// happens and the rows are dropped. The additions run inside a CollectionChangedBatch
        /// scope that is disposed even when a later row throws; rows added before the throw stay in
        /// the collection. Document types outside the two groups raise NotImplementedException
        /// carrying the type number.
        /// </summary>
        public void AddNew(IEnumerable<FlowForDebtPaymentData> flowDataList)
        {
            if (Parent != null)
            {
                using (CollectionChangedBatch(true))
                {
                    switch (Parent.IDDocType)
                    {
                        // Issuing and payment document types create flows from the rows; their
                        // cancel types below create reversals instead.
                        case (int)DocTypes.OrderOut:
                        case (int)DocTypes.ProductionOut:
                        case (int)DocTypes.PurchaseReturn:
                        case (int)DocTypes.Invoice:
                        case (int)DocTypes.AdvanceInvoice:
                        case (int)DocTypes.PaymentDocument:
                            AddNewOnOrderOut(flowDataList, Parent.IDDoc);
                            break;
                        case (int)DocTypes.OrderOutCancel:
                        case (int)DocTypes.ProductionOutCancel:
                        case (int)DocTypes.PurchaseReturnCancel:
                        case (int)DocTypes.PaymentDocumentCancel:
                            AddNewOnOrderOutCancel(flowDataList, Parent.IDDoc);
                            break;
                        default:
                            throw new NotImplementedException(Parent.IDDocType.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Maps each row to a new flow numbered by GetNewRowNumber in input order. An advance row
        /// becomes a FlowForAdvance with the row's VAT data and price, and a debt row becomes a
        /// FlowForDebt with the debt flow type. An advance-block row becomes a FlowForAdvanceApply
        /// that points back to the blocked flow through IDFlow. Any other object type throws,
        /// leaving earlier rows already added.
        /// </summary>
        private void AddNewOnOrderOut(IEnumerable<FlowForDebtPaymentData> flowDataList, int idDoc)
        {
            foreach (var flowData in flowDataList)
            {
                switch (flowData.IDObjectType)
                {
                    case (int)FlowObjectType.FlowForAdvance:
                        {
                            var advance = FlowForAdvance.New(idDoc, GetNewRowNumber(), flowData.IDTaxVAT,
                                flowData.TaxVATRate, flowData.Price, flowData.IDFlow);

                            AddNew(advance);
                            break;
                        }

                    case (int)BRATEREX.Library.FlowObjectType.FlowForDebt:
                        {
                            var debt = FlowForDebt.New(idDoc, GetNewRowNumber(),
                                (int)BRATEREX.Library.FlowType.FlowForDebt, flowData.Price, flowData.IDFlow);

                            AddNew(debt);
                            break;
                        }
                    case (int)FlowObjectType.FlowForAdvanceBlock:
                        {
                            var advanceApply = FlowForAdvanceApply.New(flowData.IDFlow, idDoc, GetNewRowNumber(),
                                flowData.IDTaxVAT, flowData.TaxVATRate, flowData.PriceApply, flowData.Price,
                                flowData.DocNumber, flowData.PaymentDate);

                            AddNew(advanceApply);

                            // The apply total is the applied amount negated and is set once the
                            // item is in the collection; for PriceApply 40 it becomes -40.
                            advanceApply.PriceTotalInclVAT = -flowData.PriceApply;

                            break;
                        }

                    default:
                        throw new NotImplementedException(flowData.IDObjectType.ToString());
                }
            }
        }

        /// <summary>
        /// Same mapping for cancel documents, with only advance and advance-block rows accepted; a
        /// debt row falls to the default branch and throws.
        /// </summary>
        private void AddNewOnOrderOutCancel(IEnumerable<FlowForDebtPaymentData> flowDataList, int idDoc)
        {
            foreach (var data in flowDataList)
            {
                switch (data.IDObjectType)
                {
                    case (int)FlowObjectType.FlowForAdvance:
                        {
                            // The cancel carries the applied amount negated, so applying 120 of an
                            // advance yields a cancel priced -120.
                            var cancel = FlowForAdvanceCancel.New(idDoc, GetNewRowNumber(), -data.PriceApply, data.IDFlow);
                            AddNew(cancel);
                            break;
                        }
                    case (int)FlowObjectType.FlowForAdvanceBlock:
                        {
                            var advanceApply = FlowForAdvanceApply.New(data.IDFlow, idDoc, GetNewRowNumber(),
                                data.IDTaxVAT, data.TaxVATRate, data.PriceApply, data.Price,
                                data.DocNumber, data.PaymentDate);

                            this.AddNew(advanceApply);

                            advanceApply.PriceTotalInclVAT = -data.PriceApply;

                            break;
                        }

                    default:
                        throw new NotImplementedException(data.IDObjectType.ToString());
                }
            }
        }

        /// <summary>
        /// Selects by runtime type, so any subclass of FlowForAdvanceApply is included, while the
        /// cancel list below filters on IDObjectType instead. Both are lazy queries re-evaluated on
        /// each enumeration.
        /// </summary>
        public IEnumerable<FlowForAdvanceApply> FlowForAdvanceApplyList =>
            this.Where(f => f is FlowForAdvanceApply).Cast<FlowForAdvanceApply>();

        public IEnumerable<FlowForDebtPayment> FlowForAdvanceCancelList =>
            this.Where(f => f.IDObjectType == (int)FlowObjectType.FlowForAdvanceCancel);

        /// <summary>
        /// Notifies the parent after the base insert, so the parent sees the collection with the
        /// new item; every Add, including those from AddNew, passes through here.
        /// </summary>
        protected override void InsertItem(int index, FlowForDebtPayment item)
        {
            base.InsertItem(index, item);

            if (Parent != null)
                Parent.OnFlowForDebtPaymentChanged();
        }

        /// <summary>
        /// Same notification after a removal, once the item has left the list.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);

            if (Parent != null)
                Parent.OnFlowForDebtPaymentChanged();
        }

        /// <summary>
        /// Brings advance blocks in line with a payment that was added or deleted. For each debt
        /// entry of the payment, it looks up an advance flow with that flow ID in the parent's debt
        /// collection. It then finds or creates the advance block for it in the parent's payment
        /// collection, moves the entry's price into the block, records the debt flow ID and calls
        /// Update on the block. Entries with no matching advance are skipped.
        /// </summary>
        internal void OnFlowPaymentUpdatedDeleted(FlowPayment flowPayment)
        {
            FlowDebtInfo[] debtInfos = flowPayment.FlowDebtList;
            for (var ind = 0; ind < debtInfos.Length; ind++)
            {
                var debtInfo = debtInfos[ind];
                var flowForAdvance = this.Parent.DebtFlowForDebtPaymentCollection.FirstOrDefault(fd => fd.ID == debtInfo.IDFlow && fd.IDObjectType == (int)FlowObjectType.FlowForAdvance);
                if (flowForAdvance != null)
                {
                    // The cast only runs on items whose object type is FlowForAdvanceBlock,
                    // because the type test comes first in the && chain.
                    var advanceBlock = this.Parent.PaymentFlowForDebtPaymentCollection.FirstOrDefault(fd => fd.IDObjectType == (int)FlowObjectType.FlowForAdvanceBlock && ((FlowForAdvanceBlock)fd).IDFlowAdvance == flowForAdvance.ID) as FlowForAdvanceBlock;
                    if (advanceBlock == null)
                    {
                        // A missing block is created here with price 0, using the advance's tax
                        // from the tax dial; First throws InvalidOperationException when no tax in
                        // it has the advance's IDTaxVAT.
                        var tax = ((VELVITO.Library.Tax.TaxDial)this.GetContainerDial("TaxDialX")).First(t => t.ID == flowForAdvance.IDTaxVAT);

                        var rate = tax.GetValidRate(this.Parent.VATDate);
                        // When the rate valid on the parent's VAT date differs from the tax's
                        // ValidRate, the block takes ValidRate.
                        if (!tax.ValidRate.Equals(rate))
                            rate = tax.ValidRate;

                        advanceBlock =
                            (FlowForAdvanceBlock)
                            this.AddNew(FlowForAdvanceBlock.New(debtInfo.IDFlow, this.Parent.IDDoc,
                                GetNewRowNumber(),
                                flowForAdvance.IDTaxVAT, rate, 0));
                    }
                    // A new, undeleted payment moves its price into the block only when it is
                    // nonzero: with a price of 100 and PriceUnitInclVAT at 0, Price becomes -100
                    // and PriceUnitInclVAT 100. An existing payment being deleted runs the same
                    // two assignments even for zero. Other state combinations leave prices alone
                    // but still set IDFlowDebt and update.
                    if (flowPayment.IsNew && !flowPayment.IsDeleted)
                    {
                        decimal debtPrice = debtInfo.Price;
                        if (debtPrice != 0)
                        {
                            advanceBlock.Price = -debtPrice;
                            advanceBlock.PriceUnitInclVAT += debtPrice;
                        }
                    }
                    else if (!flowPayment.IsNew && flowPayment.IsDeleted)
                    {
                        decimal debtPrice = debtInfo.Price;
                        advanceBlock.Price = -debtPrice;
                        advanceBlock.PriceUnitInclVAT += debtPrice;
                    }

                    advanceBlock.IDFlowDebt = debtInfo.IDFlowDebt;
                    advanceBlock.Update();
                }
            }
        }

        /// <summary>
        /// Called once a new debt flow has been saved, carrying both its former ID in IDOld and its
        /// saved ID. Payment flows in the parent's payment collection, taken in update order, swap
        /// the old ID for the new one in their affected-flow reference. The first advance block
        /// here whose IDFlowAdvance equals the old ID is repointed, and any further matching blocks
        /// are left as they were.
        /// </summary>
        internal void OnFlowForDebtNewSaved(FlowForDebt flowForDebt)
        {
            foreach (var payment in Parent.PaymentFlowForDebtPaymentCollection.GetItemsOrderedForUpdate().Where(p => p is FlowForPayment).Cast<FlowForPayment>())
                payment.UpdateIDFlowAffected(flowForDebt.IDOld, flowForDebt.ID);

            var block = this.FirstOrDefault(fb => fb is FlowForAdvanceBlock && ((FlowForAdvanceBlock) fb).IDFlowAdvance == flowForDebt.IDOld) as FlowForAdvanceBlock;
            if (block != null)
                block.IDFlowAdvance = flowForDebt.ID;
        }

        /// <summary>
        /// Raises change notification for FlowForAdvanceApplyList, whose contents are computed on
        /// each read and have no backing field to signal on their own.
        /// </summary>
        internal void OnFlowForAdvanceApplyChanged() =>
            this.OnPropertyChanged("FlowForAdvanceApplyList");

        /// <summary>
        /// Creation passes int.MinValue as the predecessor, the same value Fetch treats as having
        /// no predecessor filter.
        /// </summary>
        public static FlowForDebtPaymentCollection New(string[] flowTypeCodes, int idDoc)
        {
            var criteria = new CreateCriteria(flowTypeCodes, idDoc, int.MinValue);

            return New(criteria);
        }

        private static FlowForDebtPaymentCollection New(CreateCriteria criteria)
        {
            // On the server the collection is built and created in place; elsewhere DataPortal
            // performs the create and returns the result.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var c = new FlowForDebtPaymentCollection();
                c.Create(criteria);

                return c;
            }

            return DataPortal.Create<FlowForDebtPaymentCollection>(criteria);
        }

        /// <summary>
        /// Asynchronous fetch: the result or error arrives through the callback rather than a
        /// return value.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<FlowForDebtPaymentCollection>> callback,
            string[] flowTypeCodes, int idDoc, int idDocPredecessor = int.MinValue)
        {
            var criteria = new CreateCriteria(flowTypeCodes, idDoc, idDocPredecessor);

            DataPortal.BeginFetch<FlowForDebtPaymentCollection>(criteria, callback);
        }

        public static FlowForDebtPaymentCollection Get(string[] flowTypeCodes, int idDoc, int idDocPredecessor = int.MinValue)
        {
            var criteria = new CreateCriteria(flowTypeCodes, idDoc, idDocPredecessor);

            return Get(criteria);
        }

        /// <summary>
        /// Mirrors the create path, with an in-process Fetch on the server and DataPortal.Fetch
        /// elsewhere.
        /// </summary>
        private static FlowForDebtPaymentCollection Get(CreateCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var c = new FlowForDebtPaymentCollection();
                c.Fetch(criteria);

                return c;
            }

            return DataPortal.Fetch<FlowForDebtPaymentCollection>(criteria);
        }

        /// <summary>
        /// Private, so instances come only from the static New and Get factories or from
        /// deserialization.
        /// </summary>
        private FlowForDebtPaymentCollection()
        {
        }

        private FlowForDebtPaymentCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Adds the flow type codes and the predecessor document ID to the base criteria's IDDoc,
        /// and the base receives null for its second argument. Both properties have private setters
        /// and are filled once in the constructor.
        /// </summary>
        [Serializable]
        private class CreateCriteria : FlowCollection<FlowForDebtPaymentCollection, FlowForDebtPayment>.CreateCriteria
        {
            private static AvalancheX.Business.FieldManager.IPropertyInfo<string[]> FlowTypeCodesProperty =
                            RegisterProperty<string[]>(p => ((CreateCriteria)p).FlowTypeCodes);

            public int IDDocPredecessor
            {
                get
                {
                    return this.ReadProperty<int>(IDDocPredecessorProperty);
                }
                private set
                {
                    this.LoadProperty<int>(IDDocPredecessorProperty, value);
                }
            }
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDDocPredecessorProperty =
                RegisterProperty<int>(p => ((CreateCriteria)p).IDDocPredecessor);

            public string[] FlowTypeCodes
            {
                get
                {
                    return this.ReadProperty(FlowTypeCodesProperty);
                }

                private set
                {
                    this.LoadProperty(FlowTypeCodesProperty, value);
                }
            }

            public CreateCriteria(string[] flowTypeCodes, int idDoc, int idDocPredecessor)
                : base(idDoc, null)
            {
                this.FlowTypeCodes = flowTypeCodes;
                this.IDDocPredecessor = idDocPredecessor;
            }

            private CreateCriteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// Runs one fetch per flow type code, each filtered by IDDoc and, when the predecessor is
        /// not int.MinValue, also by IDDocPredecessor. Every code picks its procedure name and
        /// child factory from _flowTypeFetchConfiguration. A code missing from that dictionary
        /// throws KeyNotFoundException at the lookup, after earlier codes have already been
        /// fetched.
        /// </summary>
        protected override void Fetch(FlowCollection<FlowForDebtPaymentCollection, FlowForDebtPayment>.CreateCriteria criteriaBase)
        {
            foreach (var flowType in ((CreateCriteria)criteriaBase).FlowTypeCodes)
            {
                // A fresh map per code keeps each fetch's filters separate.
                var criteria = new DataMap();

                criteria.Add((DataMapping)"IDDoc", ((CreateCriteria)criteriaBase).IDDoc);

                if (((CreateCriteria)criteriaBase).IDDocPredecessor != int.MinValue)
                    criteria.Add("IDDocPredecessor", ((CreateCriteria)criteriaBase).IDDocPredecessor);

                this.Fetch(_flowTypeFetchConfiguration[flowType].Item1, criteria,
                    _flowTypeFetchConfiguration[flowType].Item2, -1);
            }
        }

        /// <summary>
        /// Saves inside a CollectionChangedBatch scope in a fixed order. Removed flows delete
        /// themselves and DeletedList is cleared, then advance and debt flows update, then advance
        /// applies. Finally every item updates, so advance, debt and apply flows receive Update a
        /// second time in that last pass.
        /// </summary>
        public override void Update()
        {
            using (CollectionChangedBatch(false))
            {
                foreach (var fd in DeletedList)
                    fd.DeleteSelf();

                DeletedList.Clear();

                foreach (var fd in GetItemsOrderedForUpdate().Where(p => p.IDObjectType == (int)FlowObjectType.FlowForAdvance || p.IDObjectType == (int)FlowObjectType.FlowForDebt))
                    fd.Update();

                foreach (var item in GetItemsOrderedForUpdate().Where(p => p.IDObjectType == (int)FlowObjectType.FlowForAdvanceApply))
                    item.Update();

                foreach (var item in GetItemsOrderedForUpdate())
                    item.Update();
            }
        }

        /// <summary>
        /// Children come from the per-type factories that Fetch passes explicitly, so this
        /// single-factory hook throws if called.
        /// </summary>
        protected override Func<DataMap, FlowForDebtPayment> GetGetChildMethod()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Maps each upper-case flow type code accepted by Fetch to the procedure name to call and
        /// to the static Get that turns each returned DataMap into a flow. Lookups use the default
        /// case-sensitive comparer, so codes must match these keys exactly.
        /// </summary>
        private static Dictionary<string, Tuple<string, Func<DataMap, FlowForDebtPayment>>>
            _flowTypeFetchConfiguration =
                new Dictionary<string, Tuple<string, Func<DataMap, FlowForDebtPayment>>>
                    {
                        {
                            "FLOWFORDEBT",
                            new Tuple<string, Func<DataMap, FlowForDebtPayment>>("pFlowForDebt_S", FlowForDebt.Get)
                        },
                        {
                            "FLOWFORADVANCE",
                            new Tuple<string, Func<DataMap, FlowForDebtPayment>>("pFlowForAdvance_S",
                                FlowForAdvance.Get)
                        },
                        {
                            "FLOWFORADVANCEBLOCK",
                            new Tuple<string, Func<DataMap, FlowForDebtPayment>>("pFlowForAdvanceBlock_S",
                                FlowForAdvanceBlock.Get)
                        },
                        {
                            "FLOWFORADVANCEAPPLY",
                            new Tuple<string, Func<DataMap, FlowForDebtPayment>>("pFlowForAdvanceApply_S",
                                FlowForAdvanceApply.Get)
                        },
                        {
                            "FLOWFORPAYMENT",
                            new Tuple<string, Func<DataMap, FlowForDebtPayment>>("pFlowForPayment_S",
                                FlowForPayment.Get)
                        },
                        {
                            "FLOWFORADVANCECANCEL",
                            new Tuple<string, Func<DataMap, FlowForDebtPayment>>("pFlowForDebtCancel_S",
                                FlowForAdvanceCancel.Get)
                        }
                    };
    }
}
