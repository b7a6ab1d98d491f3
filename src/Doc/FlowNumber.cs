/*
 * Holds one number of a given type attached to a flow, as a business object that logs its changes.
 * A rule rejects an empty number when the number is obligatory. Saving and deleting both call
 * pFlowNumber_IUD without waiting for the result; a delete passes only the flow and type ids.
 * Fetched and freshly created objects start marked old, and a delete marks the object new again.
 */
using System;

using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Validation;

using BRATEREX.Library.Properties;
using VELVITO.Library.Core;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed class FlowNumber : AvalancheX.BusinessBase<FlowNumber>, ILogChange
    {
        private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
        public int IDFlow
        {
            get { return ReadProperty(IDFlowProperty); }
            internal set { SetProperty(IDFlowProperty, value); }
        }

        private static IPropertyInfo<int> IDFlowNumberTypeProperty = RegisterProperty<int>(p => p.IDFlowNumberType);
        public int IDFlowNumberType { get { return ReadProperty(IDFlowNumberTypeProperty); } }

        private static IPropertyInfo<string> NumberProperty = RegisterProperty<string>(p => p.Number);
        public string Number
        {
            get { return ReadProperty(NumberProperty); }
            set { SetProperty(NumberProperty, value); }
        }

        /// <summary>
        /// Unlike IDFlow, the internal setter loads the value with LoadProperty instead of
        /// SetProperty.
        /// </summary>
        private static IPropertyInfo<bool> IsObligatoryProperty = RegisterProperty<bool>(p => p.IsObligatory
                                                         , new PropertyMetadata.Fetch()
                                                         , new PropertyMetadata.Insert()
                                                         , new PropertyMetadata.Update());

        public bool IsObligatory
        {
            get { return ReadProperty(IsObligatoryProperty); }
            internal set { LoadProperty(IsObligatoryProperty, value); }
        }
        public LogType LogType { get { return LogType.FlowNumber; } }

        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(ValidateNumberIsNotEmptyWhenObligatory, new RuleArgs(NumberProperty));
        }

        /// <summary>
        /// Passes when the number is not obligatory or Number is non-empty. For example, an
        /// obligatory number set to "" fails with the resource error text.
        /// </summary>
        private static RuleResult ValidateNumberIsNotEmptyWhenObligatory(object target, RuleArgs e)
        {
            FlowNumber flowNumber = target as FlowNumber;

            bool success = !flowNumber.IsObligatory || !string.IsNullOrEmpty(flowNumber.Number);

            if (!success)
                return RuleResult.Failure(Resources.DocNumber_ObligatoryErrorText);

            return success;
        }

        #region retrievers
        internal static FlowNumber Get(DataMap map)
        {
            return new FlowNumber(map);
        }

        /// <summary>
        /// The new object is marked old, as if already stored, and has only its two keys loaded.
        /// </summary>
        internal static FlowNumber Get(int idFlow, int idFlowNumberType)
        {
            return new FlowNumber(idFlow, idFlowNumberType);
        }
        #endregion

        #region constructors
        private FlowNumber(DataMap map)
        {
            Fetch(map);
        }

        private FlowNumber()
        { /* require use of factory methods */ }

        private FlowNumber(int idFlow, int idFlowNumberType) : this()
        {
            LoadProperty(IDFlowProperty, idFlow);
            LoadProperty(IDFlowNumberTypeProperty, idFlowNumberType);
            MarkOld();
        }

        private FlowNumber(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region data access
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        /// <summary>
        /// Does nothing when clean. It writes only when this object itself is dirty, and then marks
        /// it old either way.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty) return;
            if (IsSelfDirty)
                Update("pFlowNumber_IUD", doNotWaitForResult: true);
            MarkOld();
        }

        internal void UpdateBatch() { MarkOld(); }

        internal void DeleteSelf()
        {
            // Clean or new objects are skipped. Afterwards the object is marked new, so it counts
            // as not stored.
            if (!IsDirty || IsNew) return;

            IPersister persister = AvalancheX.Services.ServiceProvider.GetService<IPersister>();
            DataMap map = new DataMap() { { "IDFlow", IDFlow }, { "IDFlowNumberType", IDFlowNumberType } };
            persister.Execute("pFlowNumber_IUD", map, doNotWaitForResult:true);
            MarkNew();
        }

        /// <summary>
        /// Only resets the state flag and does no database call.
        /// </summary>
        internal void DeleteSelfBatch()
        {
            MarkNew();
        }
        #endregion
    }
}
