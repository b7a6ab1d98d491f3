/*
 * Provides an editable work plan business object and the collections that load and track work
 * plans. WorkPlan holds keys, work type and source, code, name, description and a time range
 * checked by AddBusinessRules. A plan gets its ID either in Create, from the given value or from a
 * static counter of negative temporary IDs shared by every new plan in the process, or through
 * Fetch from a DataMap, which leaves the plan read-only and old. WorkPlanCollectionBase undoes a
 * deletion when a deleted plan is inserted again and exposes the IDs of pending deletions.
 * MarkAsSaved then stores the given IDs and clears the new state. WorkPlanCollection fetches the
 * current user's rows for their owner and branch.
 */
using AvalancheX;
using AvalancheX.Validation;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Transport.Client;
using AvalancheX.Data;
using BRATEREX.Library.Properties;

using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Collections.Generic;
using AvalancheX.Transport;

namespace VELVITO.Library.Contact
{
    [Serializable]
    public class WorkPlan
          : AvalancheX.BusinessBase<WorkPlan>
	{
        #region Business Methods

        /// <summary>
        /// Shared by every WorkPlan; Create pre-decrements it, so plans created without an ID get
        /// -1, then -2, then -3, and temporary IDs stay negative and distinct.
        /// </summary>
        private static int _lastNewIDWorkPlan;
        
        public int IDWorkPlan
        {
            get
            {
                return this.ReadProperty(IDWorkPlanProperty);
            }
            set
			{ }
        }
        /// <summary>
        /// Registered with Key metadata, which marks IDWorkPlan as this object's key field.
        /// </summary>
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDWorkPlanProperty = RegisterProperty<int>(p => p.IDWorkPlan, new AvalancheX.Business.FieldManager.PropertyMetadata.Key());

        public int IDWorkRequirement
        {
            get
            {
                return this.ReadProperty(IDWorkRequirementProperty);
            }
        }
        /// <summary>
        /// No public setter: the value comes only from loaded data or from MarkAsSaved.
        /// </summary>
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDWorkRequirementProperty = RegisterProperty<int>(p => p.IDWorkRequirement);

        public int IDWorkType
        {
            get
            {
                return this.ReadProperty(IDWorkTypeProperty);
            }
            set
            {
                this.SetProperty(IDWorkTypeProperty, value);
            }
        }
        /// <summary>
        /// The resource string is passed at registration as the property's display name; the other
        /// named properties follow the same pattern.
        /// </summary>
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDWorkTypeProperty = RegisterProperty<int>(p => p.IDWorkType, BRATEREX.Library.Properties.Resources.WorkPlan_IDWorkType);

        public int IDWorkSource
        {
            get
            {
                return this.ReadProperty(IDWorkSourceProperty);
            }
            set
            {
                this.SetProperty(IDWorkSourceProperty, value);
            }
        }
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDWorkSourceProperty = RegisterProperty<int>(p => p.IDWorkSource);

        public string WorkCode
        {
            get
            {
                return this.ReadProperty(WorkCodeProperty);
            }
            set
            {
                this.SetProperty(WorkCodeProperty, value);
            }
        }
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> WorkCodeProperty = RegisterProperty<string>(p => p.WorkCode, BRATEREX.Library.Properties.Resources.WorkPlan_WorkCode);

        public string WorkName
        {
            get
            {
                return this.ReadProperty(WorkNameProperty);
            }
            set
            {
                this.SetProperty(WorkNameProperty, value);
            }
        }
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> WorkNameProperty = RegisterProperty<string>(p => p.WorkName, BRATEREX.Library.Properties.Resources.WorkPlan_WorkName);

        public string Description
        {
            get
            {
                return this.ReadProperty(DescriptionProperty);
            }
            set
            {
                this.SetProperty(DescriptionProperty, value);
            }
        }
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, BRATEREX.Library.Properties.Resources.WorkPlan_Description);

        public DateTime DateTimeFrom
        {
            get
            {
                return this.ReadProperty(DateTimeFromProperty);
            }
            set
            {
				this.SetProperty(DateTimeFromProperty, value);
			}
        }
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<DateTime> DateTimeFromProperty = RegisterProperty<DateTime>(p => p.DateTimeFrom, BRATEREX.Library.Properties.Resources.WorkPlan_DateTimeFrom);

        public DateTime DateTimeTill
        {
            get
            {
                return this.ReadProperty(DateTimeTillProperty);
            }
            set
            {
				this.SetProperty(DateTimeTillProperty, value);
			}
        }
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<DateTime> DateTimeTillProperty = RegisterProperty<DateTime>(p => p.DateTimeTill, BRATEREX.Library.Properties.Resources.WorkPlan_DateTimeTill);


        /// <summary>
        /// Called by the collection when a removed plan is inserted again; MarkNew returns the plan
        /// to the new state so it is treated as a new item.
        /// </summary>
        internal void UndeleteChild()
		{
			MarkNew();
		}

        /// <summary>
        /// MarkOld clears the new and dirty state, and the two notifications are raised explicitly
        /// so listeners bound to IsDirty and IsSavable re-read them.
        /// </summary>
        public void MarkAsSaved()
        {
            MarkOld();
            OnPropertyChanged("IsDirty");
            OnPropertyChanged("IsSavable");
        }

        /// <summary>
        /// The IDs are loaded before the plan is marked old. For example, a plan with temporary ID
        /// -1 saved as 42 ends with IDWorkPlan 42 and is no longer new.
        /// </summary>
        public void MarkAsSaved(int idWorkPlan, int idWorkRequirement)
        {
            this.LoadProperty(IDWorkPlanProperty, idWorkPlan);
            this.LoadProperty(IDWorkRequirementProperty, idWorkRequirement);
            this.MarkAsSaved();
        }

        #endregion

        #region Validation Rules

        protected override void AddBusinessRules()
        {
            // Work type and source are required, while code and name are capped at 50 and 255
            // characters.
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, IDWorkTypeProperty);
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, IDWorkSourceProperty);

            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(WorkCodeProperty, 50));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(WorkNameProperty, 255));

            ValidationRules.AddRule(CommonRules.ValueRequired<DateTime>, DateTimeFromProperty);
            // Each date has both a required rule and a comparison with the other date, so editing
            // either end checks the range again; for example, From 10:00 and Till 09:00 breaks
            // both comparisons, while equal times pass.
            ValidationRules.AddRule(CommonRules.Compare<DateTime>, new CommonRules.CompareRuleArgs(DateTimeFromProperty, DateTimeTillProperty, CommonRules.Operator.LessThanOrEqual), 1);
			
            ValidationRules.AddRule(CommonRules.ValueRequired<DateTime>, DateTimeTillProperty);
            ValidationRules.AddRule(CommonRules.Compare<DateTime>, new CommonRules.CompareRuleArgs(DateTimeTillProperty, DateTimeFromProperty, CommonRules.Operator.GreaterThanOrEqual), 1);
		}
		#endregion

		#region Factory Methods

		internal static WorkPlan New()
        {
            // Int32.MinValue in the criteria means no ID was supplied, so Create assigns the next
            // negative temporary ID.
            return New(new Criteria(Int32.MinValue));
        }

        internal static WorkPlan New(int idWorkPlan)
        {
            return New(new Criteria(idWorkPlan));
        }

        /// <summary>
        /// Runs Create directly on the new instance rather than through the DataPortal, so creating
        /// a child plan stays local.
        /// </summary>
        private static WorkPlan New(Criteria criteria)
        {
            WorkPlan item = new WorkPlan();
            item.Create(criteria);
            return item;
        }

        internal static WorkPlan Get(DataMap map)
        {
            return new WorkPlan(map);
        }

		#endregion

		#region Constructor

		/// <summary>
		/// Chains to the parameterless constructor and then fetches, so a plan built from a DataMap
		/// is already loaded, read-only and old when the factory returns it.
		/// </summary>
		protected WorkPlan(DataMap map)
            : this()
		{
			this.Fetch(map);
		}
		
		protected WorkPlan()
		{
			/* require use of factory method */
		}
		#endregion

        protected WorkPlan(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #region Data Access

        /// <summary>
        /// Carries only the requested ID from the New overloads into Create; the setter is private,
        /// so the ID is fixed at construction.
        /// </summary>
        [Serializable()]
        protected sealed class Criteria : CriteriaBase<Criteria>
        {
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDWorkPlanProperty = RegisterProperty<int>(p => p.IDWorkPlan);
            public int IDWorkPlan
            {
                get { return this.ReadProperty(IDWorkPlanProperty); }
                private set { this.LoadProperty(IDWorkPlanProperty, value); }
            }

            public Criteria(int idWorkPlan)
            {
                this.IDWorkPlan = idWorkPlan;
            }
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
       }

        protected virtual void Create(Criteria criteria)
        {
            // Uses the given ID unless it is Int32.MinValue. For example, New(15) gets 15, while
            // two calls to New() in a fresh process get -1 and then -2.
            LoadProperty(IDWorkPlanProperty, (criteria.IDWorkPlan != (Int32.MinValue) ? criteria.IDWorkPlan : --_lastNewIDWorkPlan) );
        }

        protected virtual void Fetch(DataMap map)
        {
            // Copies the map's values into the properties, then locks the plan against edits and
            // marks it old, because loaded rows are existing records.
            this.FetchValues(map);
            IsReadOnly = true;
            this.MarkOld();
        }
        #endregion

    }

    /// <summary>
    /// Base for work plan lists; constraining items to WorkPlan lets it read IDWorkPlan and call
    /// UndeleteChild.
    /// </summary>
    [Serializable()]
    [RunLocal(DataPortalOperation.None)]
    public abstract class WorkPlanCollectionBase<T, C>
	: AvalancheX.BusinessListBase<T, C>
        where T : WorkPlanCollectionBase<T, C>
        where C : WorkPlan
    {
        /// <summary>
        /// Override to undelete deleted items
        /// </summary>
        protected override void InsertItem(int index, C item)
        {
            // The item is inserted first, and then DeletedList is checked: a plan that was removed
            // and added back leaves the deleted list and becomes new again, so it is never both
            // present and pending deletion.
            base.InsertItem(index, item);

            if (base.DeletedList.Contains(item))
            {
                base.DeletedList.Remove(item);
                item.UndeleteChild();
            }
        }

        public int[] GetDeletedIDWorkPlanList()
        {
            // Projects pending deletions to their IDs and gives an empty array when nothing has
            // been removed.
            return this.DeletedList.Select(i => i.IDWorkPlan).ToArray<int>();
        }

        public void RemoveDeletedItem(C item)
        {
            // Drops a single plan from the pending deletions so it no longer appears in
            // GetDeletedIDWorkPlanList.
            this.DeletedList.Remove(item);
        }

        protected WorkPlanCollectionBase()
        { }

        protected WorkPlanCollectionBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Empty hooks that subclasses override; the factories call them directly on the client,
        /// and the DataPortal overrides below route to them.
        /// </summary>
        protected virtual void Create()
        { }

        protected virtual void Fetch()
        { }

        /// <summary>
        /// The criteria argument is ignored, so both portal operations run the parameterless hooks.
        /// </summary>
        protected override void DataPortalCreate(object criteria)
        {
            Create();
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch();
        }
	}


    [Serializable()]
    public class WorkPlanCollection
    : WorkPlanCollectionBase<WorkPlanCollection, WorkPlan>
    {
        /// <summary>
        /// Creates a plan with the given ID and adds it to the list; passing Int32.MinValue makes
        /// the plan take the next negative temporary ID.
        /// </summary>
        public WorkPlan Add(int idWorkPlan)
        {
            WorkPlan item = WorkPlan.New(idWorkPlan);
            base.Add(item);
            return item;
        }
        
        #region Factory Methods

        public static WorkPlanCollection New()
        {
            // On the client the collection is created in-process; any other location goes through
            // DataPortal.Create.
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Client)
            {
                WorkPlanCollection item = new WorkPlanCollection();
                item.Create();
                return item;
            }

            return DataPortal.Create<WorkPlanCollection>();
        }

        /// <summary>
        /// Unlike New and Get, the async and callback variants always go through the DataPortal,
        /// whatever the execution location.
        /// </summary>
        public static System.Threading.Tasks.Task<WorkPlanCollection> NewAsync()
        {
            return DataPortal.CreateAsync<WorkPlanCollection>();
        }

        public static void Get(EventHandler<DataPortalResult<WorkPlanCollection>> callback)
        {
            DataPortal.BeginFetch<WorkPlanCollection>(callback);
        }

        public static WorkPlanCollection Get()
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Client)
            {
                WorkPlanCollection item = new WorkPlanCollection();
                item.Fetch();
                return item;
            }

            return DataPortal.Fetch<WorkPlanCollection>();
        }

        public static System.Threading.Tasks.Task<WorkPlanCollection> GetAsync()
        {
            return DataPortal.FetchAsync<WorkPlanCollection>();
        }
		protected WorkPlanCollection()
        {/* Require use of factory methods */ }

        protected WorkPlanCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #region Data Access

        protected override void Fetch()
        {
            // Builds a three-entry parameter map from the current user's owner and branch plus a
            // fixed work source type, then runs the base Fetch with WorkPlan.Get, which turns each
            // row into a read-only, old plan.
            DataMap map = new DataMap(3);
            map.Add("IDOwner", AvalancheX.ApplicationContext.User.Identity.IDOwner);
            map.Add("IDBranch", AvalancheX.ApplicationContext.User.Identity.IDBranch);
            map.Add("IDWorkSourceType", 2000);
            Fetch("pWorkPlan_S", map, WorkPlan.Get);
        }

        #endregion
    }
}
