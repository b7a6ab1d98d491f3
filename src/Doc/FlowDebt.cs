/*
 * Holds one debt record that links a flow to an affected flow, with a debt type, price, currency
 * and creation time, and handles creating, loading and saving it. New starts an unsaved record
 * that carries only the owning flow id and runs validation at once, so the other required values
 * show as broken rules until they are set. Get builds a record from a data map and marks it old.
 * Update writes only when the record itself has changes, then marks it old.
 */
namespace VELVITO.Library.Doc
{
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Data;
    using AvalancheX.Serialization;
    using AvalancheX.Services;
    using AvalancheX.Transport.Client;
    using AvalancheX.Validation;
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public sealed class FlowDebt : BusinessBase<FlowDebt>
    {
        /// <summary>
        /// IDFlow and IDFlowAffected have internal setters, so only code in this assembly, such as
        /// FlowDebtCollection when its flow id changes, can point a debt at other flows.
        /// </summary>
        private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
        private static IPropertyInfo<int> IDFlowAffectedProperty = RegisterProperty<int>(p => p.IDFlowAffected);
        private static IPropertyInfo<int> IDDebtTypeProperty = RegisterProperty<int>(p => p.IDDebtType);
        private static IPropertyInfo<decimal> PriceProperty = RegisterProperty<decimal>(p => p.Price);
        private static IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency);
        private static IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime);

        public int IDFlow
        {
            get { return ReadProperty(IDFlowProperty); }
            internal set { SetProperty(IDFlowProperty, value); }
        }

        public int IDFlowAffected
        {
            get { return ReadProperty(IDFlowAffectedProperty); }
            internal set { SetProperty(IDFlowAffectedProperty, value); }
        }

        public int IDDebtType
        {
            get { return ReadProperty(IDDebtTypeProperty); }
            set { SetProperty(IDDebtTypeProperty, value); }
        }

        public decimal Price
        {
            get { return ReadProperty(PriceProperty); }
            set { SetProperty(PriceProperty, value); }
        }

        public int IDCurrency
        {
            get { return ReadProperty(IDCurrencyProperty); }
            set { SetProperty(IDCurrencyProperty, value); }
        }

        public DateTime CreateTime
        {
            get { return ReadProperty(CreateTimeProperty); }
            set { SetProperty(CreateTimeProperty, value); }
        }

        protected override void AddBusinessRules()
        {
            // Each of the six properties gets the ValueRequired rule, and Create evaluates all of
            // them right after loading the flow id.
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, IDFlowProperty);
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, IDFlowAffectedProperty);
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, IDDebtTypeProperty);
            ValidationRules.AddRule(CommonRules.ValueRequired<decimal>, PriceProperty);
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, IDCurrencyProperty);
            ValidationRules.AddRule(CommonRules.ValueRequired<DateTime>, CreateTimeProperty);
        }

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
            public int IDFlow
            {
                get { return ReadProperty(IDFlowProperty); }
                private set { LoadProperty(IDFlowProperty, value); }
            }

            public Criteria(int idFlow)
            {
                this.IDFlow = idFlow;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }

        internal static FlowDebt New(int idFlow)
        {
            var result = new FlowDebt();
            result.Create(new Criteria(idFlow));
            return result;
        }

        internal static FlowDebt Get(DataMap map)
        {
            return new FlowDebt(map);
        }

        private FlowDebt(DataMap map)
        {
            Fetch(map);
        }

        private FlowDebt() { }

        private FlowDebt(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        private void Create(Criteria criteria)
        {
            // Only IDFlow is filled from the criteria, and the remaining properties keep their
            // defaults when CheckRules runs.
            LoadProperty(IDFlowProperty, criteria.IDFlow);
            ValidationRules.CheckRules();
        }

        private void Fetch(DataMap map)
        {
            // Values are read from the map first and the record is marked old afterwards, so the
            // loaded state is the starting point for later change checks.
            FetchValues(map);
            MarkOld();
        }

        internal void Update()
        {
            // A clean record returns at once without reaching the data layer. IsDirty can be true
            // while IsSelfDirty is false, and in that case nothing is written but the record is
            // still marked old.
            if (!IsDirty)
                return;
            if (IsSelfDirty)
            {
                // Writes this record through the inherited Update using the pFlowDebt_UI name.
                Update("pFlowDebt_UI", -1, true);
            }
            // The record is marked old after every path that gets past the IsDirty check, whether
            // or not a write happened.
            MarkOld();
        }
    }
}
