/*
 * Saves a work requirement together with its work plan in a single stored-procedure call, and
 * returns the resulting requirement id, plan id and conflict flag. The static Execute and
 * ExecuteAsync methods build a command holding every input, send it through DataPortal, and read
 * the three outputs off the instance that comes back. DataPortalExecute runs three steps inside
 * one transaction scope. It first refreshes the plan id from the WorkPlan table, then rejects a
 * known requirement that has no live plan row, and then calls pWorkRequirementPlan_IU. The scope
 * is completed only when there is no conflict, or when conflicts are allowed. int.MinValue stands
 * for "no value" in every id and state field.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Contact
{
    [Serializable]
    public sealed class WorkPlanUpdate : CommandBase<WorkPlanUpdate>
    {
        /// <summary>
        /// Marks an id or state as unset. RefreshIDWorkPlan and CheckWorkPlan compare against it,
        /// and the short Execute overloads pass it for requirement, plan and state.
        /// </summary>
        private const int MinValue = int.MinValue;

        private static IPropertyInfo<int> IDWorkRequirementProperty = RegisterProperty<int>(p => p.IDWorkRequirement);
        /// <summary>
        /// Serves as both input and output: the procedure's returned requirement id replaces the
        /// caller's value.
        /// </summary>
        public int IDWorkRequirement
        {
            get => ReadProperty(IDWorkRequirementProperty);
            private set => LoadProperty(IDWorkRequirementProperty, value);
        }

        private static IPropertyInfo<int> IDWorkPlanProperty = RegisterProperty<int>(p => p.IDWorkPlan);
        /// <summary>
        /// Whenever IDWorkRequirement is set, RefreshIDWorkPlan replaces the caller's value with
        /// the id from the database before the procedure runs. Only when no requirement is given
        /// does the caller's value reach the procedure unchanged.
        /// </summary>
        public int IDWorkPlan
        {
            get => ReadProperty(IDWorkPlanProperty);
            private set => LoadProperty(IDWorkPlanProperty, value);
        }

        private static IPropertyInfo<int> IDWorkTypeProperty = RegisterProperty<int>(p => p.IDWorkType);
        public int IDWorkType
        {
            get => ReadProperty(IDWorkTypeProperty);
            private set => LoadProperty(IDWorkTypeProperty, value);
        }

        private static IPropertyInfo<int> IDWorkSourceProperty = RegisterProperty<int>(p => p.IDWorkSource);
        /// <summary>
        /// Keeps the caller's value unless it is MinValue, in which case it is taken from an
        /// existing live plan row.
        /// </summary>
        public int IDWorkSource
        {
            get => ReadProperty(IDWorkSourceProperty);
            private set => LoadProperty(IDWorkSourceProperty, value);
        }

        private static IPropertyInfo<string> WorkCodeProperty = RegisterProperty<string>(p => p.WorkCode);
        public string WorkCode
        {
            get => ReadProperty(WorkCodeProperty);
            private set => LoadProperty(WorkCodeProperty, value);
        }

        private static IPropertyInfo<string> WorkNameProperty = RegisterProperty<string>(p => p.WorkName);
        public string WorkName
        {
            get => ReadProperty(WorkNameProperty);
            private set => LoadProperty(WorkNameProperty, value);
        }

        private static IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description);
        public string Description
        {
            get => ReadProperty(DescriptionProperty);
            private set => LoadProperty(DescriptionProperty, value);
        }

        private static IPropertyInfo<DateTime> DateTimeFromProperty = RegisterProperty<DateTime>(p => p.DateTimeFrom);
        public DateTime DateTimeFrom
        {
            get => ReadProperty(DateTimeFromProperty);
            private set => LoadProperty(DateTimeFromProperty, value);
        }

        private static IPropertyInfo<DateTime> DateTimeTillProperty = RegisterProperty<DateTime>(p => p.DateTimeTill);
        public DateTime DateTimeTill
        {
            get => ReadProperty(DateTimeTillProperty);
            private set => LoadProperty(DateTimeTillProperty, value);
        }

        private static IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState);
        public int IDState
        {
            get => ReadProperty(IDStateProperty);
            private set => LoadProperty(IDStateProperty, value);
        }

        private static IPropertyInfo<string> DataProperty = RegisterProperty<string>(p => p.Data);
        /// <summary>
        /// Sent to the procedure as null when empty, and cleared once the procedure has run.
        /// </summary>
        public string Data
        {
            get => ReadProperty(DataProperty);
            private set => LoadProperty(DataProperty, value);
        }

        private static IPropertyInfo<bool> AllowConflictProperty = RegisterProperty<bool>(p => p.AllowConflict);
        /// <summary>
        /// Decides whether a detected conflict still lets the transaction scope complete.
        /// </summary>
        public bool AllowConflict
        {
            get => ReadProperty(AllowConflictProperty);
            private set => LoadProperty(AllowConflictProperty, value);
        }

        private static IPropertyInfo<bool> HasConflictProperty = RegisterProperty<bool>(p => p.HasConflict);
        /// <summary>
        /// Set only from the procedure's output, so it stays false if that output is not a bool.
        /// </summary>
        public bool HasConflict
        {
            get => ReadProperty(HasConflictProperty);
            private set => LoadProperty(HasConflictProperty, value);
        }

        /// <summary>
        /// Passes MinValue for the requirement, plan and state ids. RefreshIDWorkPlan then skips
        /// its lookup, CheckWorkPlan lets the call through, and the procedure supplies the ids that
        /// are returned.
        /// </summary>
        public static (int idWorkRequirement, int idWorkPlan, bool hasConflict) Execute(int idWorkType, int idWorkSource, string workCode, string workName, string description, DateTime dateTimeFrom, DateTime dateTimeTill, string data, bool allowConflict)
        {
            return Execute(MinValue, MinValue, idWorkType, idWorkSource, workCode, workName, description, dateTimeFrom, dateTimeTill, MinValue, data, allowConflict);
        }

        /// <summary>
        /// For example, a requirement of 42 with a live plan row 7 is sent with plan 7. A
        /// requirement of 42 with no live plan row throws before anything is saved. The ids are
        /// returned even when a conflict kept the scope from completing.
        /// </summary>
        public static (int idWorkRequirement, int idWorkPlan, bool hasConflict) Execute(int idWorkRequirement, int idWorkPlan, int idWorkType, int idWorkSource, string workCode, string workName, string description, DateTime dateTimeFrom, DateTime dateTimeTill, int idState, string data, bool allowConflict)
        {
            var workPlanUpdate = new WorkPlanUpdate(idWorkRequirement, idWorkPlan, idWorkType, idWorkSource, workCode, workName, description, dateTimeFrom, dateTimeTill, idState, data, allowConflict);

            // The returned instance replaces the local one, because the outputs are set on the
            // instance that ran DataPortalExecute.
            workPlanUpdate = DataPortal.Execute(workPlanUpdate);

            return (workPlanUpdate.IDWorkRequirement, workPlanUpdate.IDWorkPlan, workPlanUpdate.HasConflict);
        }

        public static Task<(int idWorkRequirement, int idWorkPlan, bool hasConflict)> ExecuteAsync(int idWorkType, int idWorkSource, string workCode, string workName, string description, DateTime dateTimeFrom, DateTime dateTimeTill, string data, bool allowConflict)
        {
            return ExecuteAsync(MinValue, MinValue, idWorkType, idWorkSource, workCode, workName, description, dateTimeFrom, dateTimeTill, MinValue, data, allowConflict);
        }

        /// <summary>
        /// Same flow as the synchronous overload, awaiting DataPortal.ExecuteAsync instead.
        /// </summary>
        public static async Task<(int idWorkRequirement, int idWorkPlan, bool hasConflict)> ExecuteAsync(int idWorkRequirement, int idWorkPlan, int idWorkType, int idWorkSource, string workCode, string workName, string description, DateTime dateTimeFrom, DateTime dateTimeTill, int idState, string data, bool allowConflict)
        {
            var workPlanUpdate = new WorkPlanUpdate(idWorkRequirement, idWorkPlan, idWorkType, idWorkSource, workCode, workName, description, dateTimeFrom, dateTimeTill, idState, data, allowConflict);

            workPlanUpdate = await DataPortal.ExecuteAsync(workPlanUpdate);

            return (workPlanUpdate.IDWorkRequirement, workPlanUpdate.IDWorkPlan, workPlanUpdate.HasConflict);
        }

        /// <summary>
        /// Loads every input through the private setters; HasConflict is left at its default until
        /// the procedure reports it.
        /// </summary>
        private WorkPlanUpdate(int idWorkRequirement, int idWorkPlan, int idWorkType, int idWorkSource, string workCode, string workName, string description, DateTime dateTimeFrom, DateTime dateTimeTill, int idState, string data, bool allowConflict)
        {
            IDWorkRequirement = idWorkRequirement;
            IDWorkPlan = idWorkPlan;
            IDWorkType = idWorkType;
            IDWorkSource = idWorkSource;
            WorkCode = workCode;
            WorkName = workName;
            Description = description;
            DateTimeFrom = dateTimeFrom;
            DateTimeTill = dateTimeTill;
            IDState = idState;
            Data = data;
            AllowConflict = allowConflict;
        }

        private WorkPlanUpdate()
        { }

        /// <summary>
        /// Reads the live plan row (IDState &gt; -1) for the requirement; when several rows match,
        /// only the first is used. A requirement of MinValue skips the lookup and leaves IDWorkPlan
        /// as the caller passed it.
        /// </summary>
        private void RefreshIDWorkPlan()
        {
            if (IDWorkRequirement == MinValue)
                return;

            var persister = ServiceProvider.GetService<IPersister>();

            var workPlanRow = persister.Fetch("SELECT IDWorkPlan, IDWorkSource FROM WorkPlan WHERE IDWorkRequirement = @IDWorkRequirement AND IDState > -1", "Text",
                new DataMapping[] { ("IDWorkPlan", typeof(int)), ("IDWorkSource", typeof(int)) },
                new DataMap(1) { { "IDWorkRequirement", IDWorkRequirement } });

            var workPlanRowUsed = workPlanRow.Length > 0;

            // No matching row sets IDWorkPlan to MinValue, which CheckWorkPlan then rejects. For
            // example, with row (7, 3) and a caller source of MinValue, the result is plan 7,
            // source 3; with a caller source of 5, the source stays 5.
            IDWorkPlan = workPlanRowUsed ? (int)workPlanRow[0]["IDWorkPlan"] : MinValue;
            IDWorkSource = IDWorkSource == MinValue && workPlanRowUsed ? (int)workPlanRow[0]["IDWorkSource"] : IDWorkSource;
        }

        /// <summary>
        /// Throws only when a requirement id is given but no live plan row was found for it. A new
        /// requirement (MinValue) always passes.
        /// </summary>
        private void CheckWorkPlan()
        {
            if (IDWorkPlan == MinValue && IDWorkRequirement != MinValue)
                throw new AvalancheException(BRATEREX.Library.Properties.Resources.WorkPlanUpdate_WorkPlanDeleted);
        }

        /// <summary>
        /// The entries declared with an explicit type are the three read back after the call. The
        /// capacity of 13 matches the number of entries.
        /// </summary>
        private void UpdateRequirementWorkPlan()
        {
            var persister = ServiceProvider.GetService<IPersister>();

            DataMap parameters = new DataMap(13)
            {
                { "IDUser", ApplicationContext.User.Identity.IDUser },
                { ("IDWorkRequirement", typeof(int)), IDWorkRequirement },
                { ("IDWorkPlan", typeof(int)), IDWorkPlan },
                { "IDWorkType", IDWorkType },
                { "Code", WorkCode },
                { "Name", WorkName },
                { "Description", Description },
                { "IDWorkSource", IDWorkSource },
                { "DateTimeFrom", DateTimeFrom },
                { "DateTimeTill", DateTimeTill },
                { "IDState", IDState },
                { "Data", string.IsNullOrEmpty(Data) ? null : Data },
                { ("HasConflict", typeof(bool)), null },
            };

            persister.Execute("pWorkRequirementPlan_IU", parameters);

            // Each pattern match keeps the current value when the procedure leaves that entry null
            // or of another type.
            if (parameters["IDWorkRequirement"] is int idWorkRequirement)
                IDWorkRequirement = idWorkRequirement;

            if (parameters["IDWorkPlan"] is int idWorkPlan)
                IDWorkPlan = idWorkPlan;

            if (parameters["HasConflict"] is bool hasConflict)
                HasConflict = hasConflict;

            // Clears the payload after the procedure has consumed it.
            Data = string.Empty;
        }

        /// <summary>
        /// The order matters: the update sends IDWorkPlan and IDWorkSource, so the refresh and the
        /// check must run first. An exception from any step leaves the scope uncompleted.
        /// </summary>
        protected override void DataPortalExecute()
        {
            using (var txScope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                RefreshIDWorkPlan();

                CheckWorkPlan();

                UpdateRequirementWorkPlan();

                // With a conflict and AllowConflict false, the scope is disposed without Complete,
                // so the caller still receives HasConflict true but the work is not committed.
                if (!HasConflict || AllowConflict)
                    txScope.Complete();
            }
        }

        private WorkPlanUpdate(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
    }
}
