/*
 * Represents a document payment row whose amount is the sum of its payment children and cannot be
 * set directly. It exposes the debt totals and an aggregate of settled debts grouped by flow. When
 * a payment's price changes, or a payment is added or removed, it notifies the document business
 * service. The row becomes read-only once it is fetched or saved. New creates a row, locally on
 * the server or through DataPortal, and Get wraps an existing data map.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed class FlowForPayment : FlowForDebtPayment
    {
        /// <summary>
        /// This row type never takes part in VAT calculation.
        /// </summary>
        public override bool CalcVAT { get { return false; } }

        public FlowDebtInfo[] FlowDebtTotalList { get; internal set; }

        public FlowDebtInfo[] FlowDebtSettledList
        {
            get
            {
                // Debt entries from all payments are grouped by IDFlow and their prices summed,
                // and payments with a null FlowDebtList are skipped. The currency is the smallest
                // IDCurrency in each group, and both debt links in the result are int.MinValue.
                // For example, entries (flow 3, 100) and (flow 3, 50) yield one entry for flow 3
                // priced 150.
                return FlowPaymentCollection.Where(fp => fp.FlowDebtList != null)
                    .SelectMany(fp => fp.FlowDebtList)
                    .GroupBy(fd => fd.IDFlow)
                    .Select(g => new FlowDebtInfo(g.Key, g.Min(fd => fd.IDCurrency), g.Sum(fd => fd.Price))).ToArray();
            }
        }

        public override decimal Price
        {
            get
            {
                // Price is derived from the payments and the setter throws, so the amount can only
                // change through the payment children.
                if (FlowPaymentCollection.Count > 0)
                {
                    return FlowPaymentCollection.Sum(f => f.PriceTotal);
                }
                return decimal.Zero;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        internal void UpdateIDFlowAffected(int idFlowAffectedOld, int idFlowAffectedNew)
        {
            foreach (var item in FlowPaymentCollection)
            {
                item.UpdateIDFlowAffected(idFlowAffectedOld, idFlowAffectedNew);
            }
        }

        protected override void OnChildChanged(ChildChangedEventArgs e)
        {
            // A payment's Price edit, or a payment added to or removed from the collection,
            // triggers the service-side price handling. A Reward edit only recalculates the
            // reward. Every event is still passed on to the base class.
            if (e.ChildObject is FlowPayment && e.PropertyChangedArgs != null)
            {
                if (e.PropertyChangedArgs.PropertyName == "Price")
                {
                    ServiceProvider.GetService<IDocBizService>().FlowForDebtPaymentPriceChanged(this);
                }
                else if (e.PropertyChangedArgs.PropertyName == "Reward")
                {
                    RewardReCalc();
                }
            }
            else if (e.ChildObject is FlowPaymentCollection && e.CollectionChangedArgs != null)
            {
                if (e.CollectionChangedArgs.Action == NotifyCollectionChangedAction.Add || e.CollectionChangedArgs.Action == NotifyCollectionChangedAction.Remove)
                {
                    ServiceProvider.GetService<IDocBizService>().FlowForDebtPaymentPriceChanged(this);
                }
            }
            base.OnChildChanged(e);
        }

        public override void RewardReCalc()
        {
        }

        /// <summary>
        /// Price has no working setter, so its change notification is raised here explicitly after
        /// the base handling.
        /// </summary>
        public override void OnPriceChanged()
        {
            base.OnPriceChanged();
            OnPropertyChanged("Price");
            RewardReCalc();
        }


        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
        }


        internal static FlowForPayment New(int idDoc, int rowNumber)
        {
            return New(new FlowForDebtPayment.Criteria(20060, idDoc, rowNumber, int.MinValue, int.MinValue, decimal.Zero, int.MinValue));
        }
        private static FlowForPayment New(FlowForDebtPayment.Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new FlowForPayment();
                obj.Create(criteria);
                return obj;
            }
            return DataPortal.Create<FlowForPayment>(criteria);
        }


        internal static FlowForPayment Get(DataMap map)
        {
            return new FlowForPayment(map);
        }


        private FlowForPayment(DataMap map) : base(map) { }

        private FlowForPayment() { }

        private FlowForPayment (SerializationInfo info, StreamingContext context) : base(info, context) { }


        protected override void Create(Flow<FlowForDebtPayment>.Criteria criteria)
        {
            base.Create(criteria);
            // Rules are checked immediately, so a newly created row already carries its validation
            // state.
            ValidationRules.CheckRules();
        }

        protected override void Fetch(DataMap map)
        {
            base.Fetch(map);
            // Rows loaded from storage are locked against editing.
            IsReadOnly = true;
        }
        
        internal override void Update()
        {
            // An unchanged row skips saving. After a save the row is locked and marked old, so a
            // repeated Update does nothing until the row changes again.
            if (!IsDirty)
            {
                return;
            }
            base.Update();
            IsReadOnly = true;
            MarkOld();
        }

        internal override void DeleteSelf()
        {
            // New or unchanged rows have nothing stored to delete. The payments are cleared before
            // the base delete runs.
            if (!IsDirty || IsNew)
            {
                return;
            }
            FlowPaymentCollection.Clear();
            base.DeleteSelf();
        }
    }
}
