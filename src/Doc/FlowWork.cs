/*
 * Represents one work entry of a document flow: work type and source, code and name, a description
 * and a from/till time range, plus the work requirement and work plan it is linked to and a
 * conflict flag. New entries come from criteria that add the plan and requirement ids to the base
 * flow criteria; stored ones are built from an already-read DataMap. Update saves the entry
 * through pFlowWorkPlan_IU and reads generated ids and the conflict result back from the same
 * argument map. It raises an error when a conflict is reported for changed times or source and
 * AllowConflict is false. Validation rules require type, source and both times and keep From
 * strictly before Till.
 */
namespace VELVITO.Library.Doc
{
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using System.Runtime.Serialization;
    using AvalancheX.Data;
    using AvalancheX;
    using AvalancheX.Services;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Validation;
    using AvalancheX.Transport.Client;
    using BRATEREX.Library.Properties;

    [Serializable]
    public sealed class FlowWork : Flow<FlowWork>
    {
        #region Business Properties

        #region Precedent related properties

        /// <summary>
        /// Loaded only through LoadProperty: from the creation criteria and, for a new entry, from
        /// the procedure output after its first save.
        /// </summary>
        private static IPropertyInfo<int> IDWorkRequirementProperty = RegisterProperty<int>(p => p.IDWorkRequirement,
            new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDWorkRequirement
        {
            get { return ReadProperty<int>(IDWorkRequirementProperty); }
        }

        /// <summary>
        /// Also loaded only internally: from the criteria at creation, and from the procedure
        /// output after any save that returns an int for it.
        /// </summary>
        private static IPropertyInfo<int> IDWorkPlanProperty = RegisterProperty<int>(p => p.IDWorkPlan,
            new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDWorkPlan
        {
            get { return ReadProperty<int>(IDWorkPlanProperty); }
        }

        #endregion

        private static IPropertyInfo<int> IDWorkTypeProperty = RegisterProperty<int>(p => p.IDWorkType, Resources.FlowWork_IDWorkType);
        public int IDWorkType
        {
            get { return ReadProperty<int>(IDWorkTypeProperty); }
            set { SetProperty<int>(IDWorkTypeProperty, value); }
        }

        private static IPropertyInfo<int> IDWorkSourceProperty = RegisterProperty<int>(p => p.IDWorkSource, Resources.FlowWork_IDWorkSource);
        public int IDWorkSource
        {
            get { return ReadProperty<int>(IDWorkSourceProperty); }
            set { SetProperty<int>(IDWorkSourceProperty, value); }
        }

        /// <summary>
        /// A validation rule limits it to 50 characters; Update sends it to the procedure as Code.
        /// </summary>
        private static IPropertyInfo<string> WorkCodeProperty = RegisterProperty<string>(p => p.WorkCode, Resources.FlowWork_WorkCode,
            new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string WorkCode
        {
            get { return ReadProperty<string>(WorkCodeProperty); }
            set { SetProperty<string>(WorkCodeProperty, value); }
        }

        /// <summary>
        /// A validation rule limits it to 255 characters; Update sends it to the procedure as Name.
        /// </summary>
        private static IPropertyInfo<string> WorkNameProperty = RegisterProperty<string>(p => p.WorkName, Resources.FlowWork_WorkName,
            new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string WorkName
        {
            get { return ReadProperty<string>(WorkNameProperty); }
            set { SetProperty<string>(WorkNameProperty, value); }
        }

        private static IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, Resources.FlowWork_Description);
        public string Description
        {
            get { return ReadProperty<string>(DescriptionProperty); }
            set { SetProperty<string>(DescriptionProperty, value); }
        }

        /// <summary>
        /// Required, and compared strictly against DateTimeTill by the rules in AddBusinessRules.
        /// </summary>
        private static IPropertyInfo<DateTime> DateTimeFromProperty = RegisterProperty<DateTime>(p => p.DateTimeFrom, Resources.FlowWork_DateTimeFrom);
        public DateTime DateTimeFrom
        {
            get { return ReadProperty<DateTime>(DateTimeFromProperty); }
            set { SetProperty<DateTime>(DateTimeFromProperty, value); }
        }

        private static IPropertyInfo<DateTime> DateTimeTillProperty = RegisterProperty<DateTime>(p => p.DateTimeTill, Resources.FlowWork_DateTimeTill);
        public DateTime DateTimeTill
        {
            get { return ReadProperty<DateTime>(DateTimeTillProperty); }
            set { SetProperty<DateTime>(DateTimeTillProperty, value); }
        }

        /// <summary>
        /// Decides whether a reported conflict is accepted: Update throws only when the procedure
        /// reports a conflict and this is false. Update here never sends it to the procedure or
        /// reads it back.
        /// </summary>
        private static IPropertyInfo<bool> AllowConflictProperty = RegisterProperty<bool>(p => p.AllowConflict, string.Empty, true, 
            new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false), new PropertyMetadata.TrackStatus(false, false, false)); 
        public bool AllowConflict
        {
            get { return ReadProperty<bool>(AllowConflictProperty); }
            set { SetProperty<bool>(AllowConflictProperty, value); }
        }

        /// <summary>
        /// Read-only. Update writes it from the procedure output, and ClearConflict resets it.
        /// </summary>
        private static IPropertyInfo<bool> HasConflictProperty = RegisterProperty<bool>(p => p.HasConflict,
            new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public bool HasConflict
        {
            get { return ReadProperty<bool>(HasConflictProperty); }
        }

        #endregion

        #region Properties

        private bool HasDateTimeChanged
        {
            get { return FieldManager.IsFieldDirty(DateTimeFromProperty) || FieldManager.IsFieldDirty(DateTimeTillProperty); }
        }

        private bool HasWorkSourceChanged
        {
            get { return FieldManager.IsFieldDirty(IDWorkSourceProperty); }
        }

        /// <summary>
        /// Only dirty time fields or a dirty work source make Update take over the procedure's
        /// conflict result. A save that changes only Description, for example, leaves HasConflict
        /// at its previous value.
        /// </summary>
        private bool ShouldCheckConflict
        {
            get { return HasDateTimeChanged || HasWorkSourceChanged; }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Callable only within this assembly; the new entry gets the document, row number, work
        /// plan and work requirement passed here.
        /// </summary>
        internal static FlowWork New(int idDoc, int rowNumber, int idWorkPlan, int idWorkRequirement)
        {
            Criteria criteria = new Criteria(idDoc, rowNumber, idWorkPlan, idWorkRequirement);

            return New(criteria);
        }

        /// <summary>
        /// On the server, Create runs in place; otherwise the criteria go to DataPortal.Create.
        /// </summary>
        private static FlowWork New(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var newObj = new FlowWork();
                newObj.Create(criteria);
                return newObj;
            }

            return DataPortal.Create<FlowWork>(criteria);
        }

        /// <summary>
        /// Always goes through DataPortal.CreateAsync, also on the server.
        /// </summary>
        internal static Task<FlowWork> NewAsync(int idDoc, int rowNumber, int idWorkPlan, int idWorkRequirement)
        {
            Criteria criteria = new Criteria(idDoc, rowNumber, idWorkPlan, idWorkRequirement);

            return DataPortal.CreateAsync<FlowWork>(criteria);
        }


        /// <summary>
        /// Wraps an already-read row map through the DataMap constructor; no database call is made
        /// here.
        /// </summary>
        internal static FlowWork Get(DataMap map)
        {
            return new FlowWork(map);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// A work entry always reports an amount of 1, and any assigned value is discarded.
        /// </summary>
        public override decimal Amount
        {
            get { return 1; }
            set {  }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resets HasConflict to false and changes nothing else.
        /// </summary>
        internal void ClearConflict()
        {
            LoadProperty<bool>(HasConflictProperty, false);
        }

        #endregion

        #region Validation Rules

        /// <summary>
        /// The base rules are added first, then the work-specific ones.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDWorkTypeProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDWorkSourceProperty));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(WorkCodeProperty, 50));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(WorkNameProperty, 255));
            ValidationRules.AddRule(CommonRules.ValueRequired<DateTime>, new RuleArgs(DateTimeFromProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<DateTime>, new RuleArgs(DateTimeTillProperty));
            // Each time field gets its own compare rule: From against Till with LT, and Till
            // against From with GT. Both are strict, so From 10:00 with Till 10:00 fails just as
            // From 10:00 with Till 09:00 does.
            ValidationRules.AddRule(CommonRules.Compare<DateTime>, new CommonRules.CompareRuleArgs(DateTimeFromProperty, DateTimeTillProperty, CommonRules.Operator.LT));
            ValidationRules.AddRule(CommonRules.Compare<DateTime>, new CommonRules.CompareRuleArgs(DateTimeTillProperty, DateTimeFromProperty, CommonRules.Operator.GT));

            ValidationRules.AddDependentProperty(DateTimeFromProperty, DateTimeTillProperty, true);
        }

        #endregion

        #region Data Access

        /// <summary>
        /// The cast holds for the factories in this class, which always pass a FlowWork.Criteria.
        /// The base Create runs first, then the plan and requirement ids are loaded from the
        /// criteria.
        /// </summary>
        protected override void Create(Flow<FlowWork>.Criteria criteria)
        {
            var cr = (FlowWork.Criteria)criteria;

            base.Create(criteria);

            LoadProperty<int>(IDWorkRequirementProperty, cr.IDWorkRequirement);
            LoadProperty<int>(IDWorkPlanProperty, cr.IDWorkPlan);
        }

        private FlowWork(DataMap map)
            : base(map)
        { }


        #region Update

        /// <summary>
        /// Returns without MarkOld when nothing is dirty. When IsDirty is true but IsSelfDirty is
        /// false, no procedure is called and only MarkOld runs.
        /// </summary>
        internal override void Update()
        {
            if (!IsDirty) return;

            if (IsSelfDirty)
            {
                DataMap args = new DataMap(15);

                // A new entry sends int.MinValue, with an explicit int type, for its id, row
                // number, requirement and plan. After the call, the code reads the returned values
                // from these same args entries.
                args.Add(SimpleDataMapping.Obj("IDFlow", typeof(int), IsNew ? int.MinValue : ID));
                args.Add(SimpleDataMapping.Obj("IDDoc", ReadProperty<int>(IDDocProperty)));
                args.Add(SimpleDataMapping.Obj("IDUser", ApplicationContext.User.Identity.IDUser));
                args.Add(SimpleDataMapping.Obj("RowNumber", typeof(int), IsNew ? int.MinValue : RowNumber));
                args.Add(SimpleDataMapping.Obj("IDWorkRequirement", typeof(int), IsNew ? int.MinValue : ReadProperty<int>(IDWorkRequirementProperty)));
                args.Add(SimpleDataMapping.Obj("IDWorkPlan", typeof(int), IsNew ? int.MinValue : ReadProperty<int>(IDWorkPlanProperty)));
                args.Add(SimpleDataMapping.Obj("IDWorkType", ReadProperty<int>(IDWorkTypeProperty)));
                args.Add(SimpleDataMapping.Obj("Code", ReadProperty<string>(WorkCodeProperty)));
                args.Add(SimpleDataMapping.Obj("Name", ReadProperty<string>(WorkNameProperty)));
                args.Add(SimpleDataMapping.Obj("Description", ReadProperty<string>(DescriptionProperty)));
                args.Add(SimpleDataMapping.Obj("IDWorkSource", ReadProperty<int>(IDWorkSourceProperty)));
                args.Add(SimpleDataMapping.Obj("DateTimeFrom", ReadProperty<DateTime>(DateTimeFromProperty)));
                args.Add(SimpleDataMapping.Obj("DateTimeTill", ReadProperty<DateTime>(DateTimeTillProperty)));
                // A deleted entry sends -1 as its state instead of its stored IDState.
                args.Add(SimpleDataMapping.Obj("IDState", IsDeleted ? -1 : ReadProperty<int>(IDStateProperty)));
                // Sent as a typed null; the value the procedure leaves here is read back after the
                // call.
                args.Add(SimpleDataMapping.Obj("HasConflict", typeof(bool), null));

                Update(ApplicationContext.DefaultConnectionStringCode, "pFlowWorkPlan_IU", -1, true, new DataMapping[0], args);

                // IsNew still describes the state before this save because MarkOld runs only at
                // the end. A new entry takes its generated id, row number and requirement from the
                // procedure.
                if (IsNew)
                {
                    UpdateIDAndReferences((int)args["IDFlow"]);
                    LoadProperty<int>(RowNumberProperty, (int)args["RowNumber"]);
                    LoadProperty<int>(IDWorkRequirementProperty, (int)args["IDWorkRequirement"]); 
                }

                // The plan id is taken back on every save, new or not, but only when the returned
                // value is an int; any other value keeps the current one.
                var o = args["IDWorkPlan"];
                if (o is int idWorkPlan)
                    LoadProperty<int>(IDWorkPlanProperty, idWorkPlan);

                // A non-bool return leaves HasConflict untouched. Worked case: the dates changed,
                // the procedure returns true and AllowConflict is false, so HasConflict becomes
                // true and the exception is raised before MarkOld runs. With AllowConflict true,
                // the flag is stored and the save goes on.
                o = args["HasConflict"];
                if (o is bool hasConflict)
                {
                    if (ShouldCheckConflict)
                    {
                        LoadProperty<bool>(HasConflictProperty, hasConflict);
                        if (hasConflict && !AllowConflict)
                            throw new AvalancheException(Resources.WorkPlan_HasConflictWarning, ExceptionReportMode.Async);
                    }
                }
            }

            MarkOld();
        }

        #endregion

        #endregion

        #region Constructors

        private FlowWork() { /* Use factory methods to create a new instance of this class */ }
        
        private FlowWork(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { /* Required for serialization */ }

        #endregion


        #region Criteria

        /// <summary>
        /// Hides the base Criteria and adds the work plan and work requirement ids to it.
        /// </summary>
        [Serializable]
        private new class Criteria : Flow<FlowWork>.Criteria
        {
            private static IPropertyInfo<int> IDWorkPlanProperty = RegisterProperty<int>(p => ((Criteria)p).IDWorkPlan);
            public int IDWorkPlan
            {
                get { return ReadProperty<int>(IDWorkPlanProperty); }
                private set { LoadProperty<int>(IDWorkPlanProperty, value); }
            }

            private static IPropertyInfo<int> IDWorkRequirementProperty = RegisterProperty<int>(p => ((Criteria)p).IDWorkRequirement);
            public int IDWorkRequirement
            {
                get { return ReadProperty<int>(IDWorkRequirementProperty); }
                private set { LoadProperty<int>(IDWorkRequirementProperty, value); }
            }

            public Criteria(int idDoc, int rowNumber, int idWorkPlan, int idWorkRequirement)
                : base(int.MinValue, 20080, idDoc, rowNumber)    
            {
                IDWorkPlan = idWorkPlan;
                IDWorkRequirement = idWorkRequirement;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { /* Required for serialization */ }
        }

        #endregion
    }
}
