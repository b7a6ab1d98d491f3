/*
 * Looks up the document id that a work plan id belongs to. Execute and ExecuteAsync build the
 * command with IDWorkPlan, pass it through DataPortal and read IDDoc back from the object the
 * portal returns. DataPortalExecute runs pWorkPlan_Doc_S with an empty IDDoc slot in its DataMap
 * and copies whatever int comes back into IDDoc, or int.MinValue when none does.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Doc
{
    /// <summary>
    /// Select for Document the plan belongs to
    /// </summary>
    [Serializable]
    public sealed class WorkPlanDocSelect : CommandBase<WorkPlanDocSelect>
    {
        #region Properties

        private static IPropertyInfo<int> IDWorkPlanProperty = RegisterProperty<int>(p => p.IDWorkPlan);

        public int IDWorkPlan
        {
            get { return this.ReadProperty(IDWorkPlanProperty); }
            // The setter is private, so IDWorkPlan is fixed once the constructor sets it.
            private set { this.LoadProperty(IDWorkPlanProperty, value); }
        }

        private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);

        public int IDDoc
        {
            get { return this.ReadProperty(IDDocProperty); }
            // Only DataPortalExecute assigns IDDoc; before execution it holds the property's
            // default.
            private set { this.LoadProperty(IDDocProperty, value); }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Executes the process synchronously.
        /// </summary>
        public static void Execute(int idWorkPlan, out int idDoc)
        {            
            var cmd = new WorkPlanDocSelect(idWorkPlan);
            // cmd is reassigned so IDDoc is read from the object the portal hands back, which is
            // the one DataPortalExecute filled.
            cmd = DataPortal.Execute<WorkPlanDocSelect>(cmd);
            // A work plan with no document yields int.MinValue here, not an exception.
            idDoc = cmd.IDDoc;
        }

        public static async Task<int> ExecuteAsync(int idWorkPlan)
        {
            var cmd = new WorkPlanDocSelect(idWorkPlan);
            cmd = await DataPortal.ExecuteAsync<WorkPlanDocSelect>(cmd);
            return cmd.IDDoc;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Used by the DataPortal.
        /// </summary>
        /// <param name="idWorkPlan"></param>
        private WorkPlanDocSelect(int idWorkPlan)
        {            
            this.IDWorkPlan = idWorkPlan;
        }

        /// <summary>
        /// For internal use.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        private WorkPlanDocSelect()
        { /* Require use of factory methods */ }

        /// <summary>
        /// Used by AvalancheX during deserialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        private WorkPlanDocSelect(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { /* Used for deserialization */ }

        #endregion
        #region Data Access

        /// <summary>
        /// Used by the DataPortal
        /// </summary>
        protected override void DataPortalExecute()
        {
            IPersister persister = AvalancheX.Services.ServiceProvider.GetService<IPersister>();

            var map = new DataMap { { "IDWorkPlan", IDWorkPlan }
                                  , { new DataMapping("IDDoc", typeof(int)), null }};

            persister.Execute("pWorkPlan_Doc_S", map, -1, false);

            object value = map["IDDoc"];
            // A null or non-int result becomes int.MinValue; for example, a returned 42 gives
            // IDDoc 42.
            this.IDDoc = value is int ? (int)value : int.MinValue;
        }
        #endregion
    }
}
