/*
 * Defines a FlowForDebt variant that never calculates VAT and is not counted in the document
 * price, yet still requires a VAT tax id. New builds criteria with the FlowForAdvance object type.
 * On the server it creates the flow in place, and elsewhere it goes through DataPortal. Get loads
 * a flow from a data map. Loaded flows and saved flows are both switched to read-only.
 */
namespace VELVITO.Library.Doc
{
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Data;
    using AvalancheX.Serialization;
    using AvalancheX.Services;
    using AvalancheX.Transport.Client;
    using AvalancheX.Validation;
    using System;
    using System.Runtime.Serialization;
    using BRATEREX.Library.Properties;

    [Serializable]
    public sealed class FlowForAdvance : FlowForDebt
    {
        public override bool CalcVAT { get { return false; } }
        public override bool IsIncludedInDocPrice { get { return false; } }

        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();
            // The base rules are kept and IDTaxVAT is added as a required value, so a tax id must
            // be supplied even though CalcVAT is false.
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDTaxVATProperty));
        }

        [Serializable]
        private class Criteria : FlowForDebt.Criteria
        {
            /// <summary>
            /// Sets the object type to FlowForAdvance and the last base argument to int.MinValue,
            /// and passes the caller's values through unchanged.
            /// </summary>
            public Criteria(int idDoc, int rowNumber, int idTaxVAT, decimal taxVATRate, decimal price, int idFlowOrigin)
                : base(idDoc, rowNumber, 10, idTaxVAT, taxVATRate, price, (int)FlowObjectType.FlowForAdvance, idFlowOrigin, int.MinValue)
            {

            }
        }

        internal static FlowForAdvance New(int idDoc, int rowNumber, int idTaxVAT = int.MinValue, decimal taxVATRate = decimal.MinValue, decimal price = 0, int idFlowOrigin = int.MinValue)
        {
            return New(new Criteria(idDoc, rowNumber, idTaxVAT, taxVATRate, price, idFlowOrigin));
        }

        private static FlowForAdvance New(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new FlowForAdvance();
                result.Create(criteria);
                return result;
            }
            else
            {
                return DataPortal.Create<FlowForAdvance>(criteria);
            }
        }

        internal static FlowForAdvance Get(DataMap map)
        {
            return new FlowForAdvance(map);
        }

        static FlowForAdvance() { }

        private FlowForAdvance(DataMap map)
            : base(map) { }

        private FlowForAdvance() { }

        private FlowForAdvance(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        protected override void Create(Flow<FlowForDebtPayment>.Criteria criteria)
        {
            base.Create(criteria);
            // Rules are checked right after base creation, so missing required values are flagged
            // on a brand-new flow.
            ValidationRules.CheckRules();
        }

        protected override void Fetch(DataMap map)
        {
            base.Fetch(map);
            this.IsReadOnly = true;
        }

        internal override void Update()
        {
            if (!IsDirty)
                return;
            // A clean flow returns before any write and keeps its current read-only state. After a
            // save the flow becomes read-only and is marked old.
            base.Update();
            this.IsReadOnly = true;
            MarkOld();
        }
    }
}
