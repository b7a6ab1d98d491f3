/*
 * Writes single task fields and keeps the set of links between tasks. Each of the two update
 * commands carries a task id and one value. It runs its private Execute directly when the code is
 * already on the server, or otherwise travels through DataPortal to DataPortalExecute. Either way
 * it passes a DataMap holding the current user's id to a stored procedure through IPersister.
 * B2BTaskLinkCollection is built for one task id, which it keeps in _idB2BTask, also across
 * serialization, and uses as one end of each link that AddNew creates. Its Update calls DeleteSelf
 * on removed links and then saves each remaining link, inside the transaction that
 * DataPortalUpdate opens.
 */
using System;
using System.Linq;
using AvalancheX.Serialization;
using System.Runtime.Serialization;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Resources;
using AvalancheX.Security;
using AvalancheX.Validation;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.B2B
{
    /// <summary>
    /// Adapts B2BTask.Get to the IB2BTaskFetcher interface, so code that knows only the interface
    /// can load a task by id.
    /// </summary>
    public sealed class B2BTaskFetcher : BRATEREX.Library.B2B.IB2BTaskFetcher
    {
        public BRATEREX.Library.B2B.IB2BTask Fetch(int idB2BTask)
        {
            return B2BTask.Get(idB2BTask);
        }
    }

    #region B2BTaskCaptionUpdate GenCode 2020.07.08

    /// <summary>
    /// Command that stores a new caption for one task; both constructors are private, so callers go
    /// through the static Execute.
    /// </summary>
    [Serializable]
    public sealed class B2BTaskCaptionUpdate : CommandBase<B2BTaskCaptionUpdate>
    {

        #region Properties

        private static IPropertyInfo<int> IDB2BTaskProperty = RegisterProperty<int>(p => p.IDB2BTask);
        public int IDB2BTask
        {
            get { return ReadProperty(IDB2BTaskProperty); }
            private set { LoadProperty(IDB2BTaskProperty, value); }
        }

        private static IPropertyInfo<string> CaptionProperty = RegisterProperty<string>(p => p.Caption);
        public string Caption
        {
            get { return ReadProperty(CaptionProperty); }
            private set { LoadProperty(CaptionProperty, value); }
        }

        #endregion

		#region Factory Methods

		/// <summary>
		/// Builds the command and runs it in place when the code already runs on the server.
		/// Elsewhere DataPortal carries it to the server, where DataPortalExecute calls the same
		/// private Execute. The command that DataPortal returns is assigned but not read, so
		/// callers get no result back.
		/// </summary>
		public static void Execute(int idB2BTask, string caption)
        {
            var cmd = new B2BTaskCaptionUpdate( idB2BTask,  caption);
        	if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
        	{
        		cmd.Execute();
        	}
        	else
        	{
        		cmd = DataPortal.Execute(cmd);
        	}
        }

        #endregion // Factory Methods

        #region Constructors

        private B2BTaskCaptionUpdate(
			int idB2BTask,
			string caption)
        {
        	// int.MinValue is rejected before any database call; B2BTaskLinkCollection uses the
        	// same value as the start value of its task id.
        	if(idB2BTask== int.MinValue)
        		throw new ArgumentException("idB2BTask");

        	IDB2BTask =  idB2BTask;
            Caption = caption;

        }

        #endregion // Constructors

        #region Serialization Notification

        private B2BTaskCaptionUpdate(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
        #endregion //Serialization Notification
        
        #region Data Access

        /// <summary>
        /// Sends the task id, the caption and the current user's id to pB2BTaskCaption_U through
        /// the IPersister taken from ServiceProvider. An empty caption is sent as null, so "" and
        /// null reach the procedure alike.
        /// </summary>
        private void Execute()
        {
            var p = ServiceProvider.GetService<IPersister>();
            var criteria = new DataMap(3){
                {"IDB2BTask", this.IDB2BTask},
                {"Caption", string.IsNullOrEmpty(this.Caption) ? null : this.Caption},
                {"IDUser", ApplicationContext.User.Identity.IDUser},
            };

            p.Execute("pB2BTaskCaption_U", criteria);
        }
        #endregion // Data Access

        #region Sever-side DataPortal
        /// <summary>
        /// Server-side entry that DataPortal calls after carrying the command over; it shares the
        /// private Execute with the local path, so both paths send the same DataMap.
        /// </summary>
        protected override void DataPortalExecute()
        {
            Execute();
        }
        #endregion // Sever-side DataPortal

    }
    #endregion

    #region B2BTaskCreateTimeUpdate GenCode 2020.07.08

    /// <summary>
    /// Command for a task's CreateTime, built like the caption command: same id check, same two
    /// ways to run, same user id in the DataMap.
    /// </summary>
    [Serializable]
    internal sealed class B2BTaskCreateTimeUpdate : CommandBase<B2BTaskCreateTimeUpdate>
    {

        #region Properties

        private static IPropertyInfo<int> IDB2BTaskProperty = RegisterProperty<int>(p => p.IDB2BTask);
        public int IDB2BTask
        {
            get { return ReadProperty(IDB2BTaskProperty); }
            private set { LoadProperty(IDB2BTaskProperty, value); }
        }

        private static IPropertyInfo<DateTime?> CreateTimeProperty = RegisterProperty<DateTime?>(p => p.CreateTime);
        public DateTime? CreateTime
        {
            get { return ReadProperty(CreateTimeProperty); }
            private set { LoadProperty(CreateTimeProperty, value); }
        }

        #endregion

		#region Factory Methods

		/// <summary>
		/// createTime may be left out, in which case null is sent to the procedure.
		/// </summary>
		public static void Execute(int idB2BTask, DateTime? createTime = null)
        {
            var cmd = new B2BTaskCreateTimeUpdate( idB2BTask,  createTime);
        	if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
        	{
        		cmd.Execute();
        	}
        	else
        	{
        		cmd = DataPortal.Execute(cmd);
        	}
        }

        #endregion // Factory Methods

        #region Constructors

        private B2BTaskCreateTimeUpdate(
			int idB2BTask,
			DateTime? createTime = null)
        {
        	if(idB2BTask== int.MinValue)
        		throw new ArgumentException("idB2BTask");

        	IDB2BTask =  idB2BTask;
            CreateTime = createTime;

        }

        #endregion // Constructors

        #region Serialization Notification

        private B2BTaskCreateTimeUpdate(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
        #endregion //Serialization Notification
        
        #region Data Access

        private void Execute()
        {
            var p = ServiceProvider.GetService<IPersister>();
            // A set CreateTime goes in as its DateTime value and an unset one as null; IDUser
            // comes from the current identity, as in the caption command.
            var criteria = new DataMap(3){
                {"IDB2BTask", this.IDB2BTask},
                {"CreateTime", this.CreateTime.HasValue ? (object)this.CreateTime.Value : null},
                {"IDUser", ApplicationContext.User.Identity.IDUser},
            };

            p.Execute("pB2BTaskCreateTime_U", criteria);
        }
        #endregion // Data Access

        #region Sever-side DataPortal
        protected override void DataPortalExecute()
        {
            Execute();
        }
        #endregion // Sever-side DataPortal

    }
    #endregion


	#region B2BTaskLink CSLA_GenCode 2019.09.12 153994
    /// <summary>
    /// A single typed link between two task ids. New links come from B2BTaskLinkCollection.AddNew,
    /// while fetched links are built from a DataMap and marked old; any dirty link is written with
    /// pB2BTaskLink_I.
    /// </summary>
    [Serializable]
    public sealed class B2BTaskLink : BusinessBase<B2BTaskLink>
    {
        #region Properties
        public int IDB2BTaskFrom
        {
            get { return ReadProperty(IDB2BTaskFromProperty); }
            internal set { SetProperty(IDB2BTaskFromProperty, value); }
        }
        private static IPropertyInfo<int> IDB2BTaskFromProperty = RegisterProperty<int>(p => p.IDB2BTaskFrom, BRATEREX.Library.Properties.Resources.B2BTaskLink_IDB2BTaskFrom);

        public int IDB2BTaskTo
        {
            get { return ReadProperty(IDB2BTaskToProperty); }
            internal set { SetProperty(IDB2BTaskToProperty, value); }
        }
        private static IPropertyInfo<int> IDB2BTaskToProperty = RegisterProperty<int>(p => p.IDB2BTaskTo, BRATEREX.Library.Properties.Resources.B2BTaskLink_IDB2BTaskTo);

        /// <summary>
        /// There is no setter, so only Create and the fetch path put a value here, and a link's
        /// type cannot be changed through the property afterwards.
        /// </summary>
        public int IDB2BTaskLinkType
        {
            get { return ReadProperty(IDB2BTaskLinkTypeProperty); }
        }
        private static IPropertyInfo<int> IDB2BTaskLinkTypeProperty = RegisterProperty<int>(p => p.IDB2BTaskLinkType, BRATEREX.Library.Properties.Resources.B2BTaskLink_IDB2BTaskLinkType);

        #endregion //Properties

        #region Business Rules
        /// <summary>
        /// Each id must have a value. The uniqueness rule sits on all three ids and the
        /// self-reference rule on both ends. The dependent-property entries tie the ids together so
        /// that a change to one also rechecks the rules of the others.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDB2BTaskFromProperty));
            base.ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDB2BTaskToProperty));
            base.ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDB2BTaskLinkTypeProperty));

            base.ValidationRules.AddDependentProperty(IDB2BTaskFromProperty, IDB2BTaskToProperty);
            base.ValidationRules.AddDependentProperty(IDB2BTaskFromProperty, IDB2BTaskLinkTypeProperty);
            base.ValidationRules.AddDependentProperty(IDB2BTaskLinkTypeProperty, IDB2BTaskToProperty);

            base.ValidationRules.AddRule(ValidateUniqueness, new RuleArgs(IDB2BTaskFromProperty));
            base.ValidationRules.AddRule(ValidateUniqueness, new RuleArgs(IDB2BTaskToProperty));
            base.ValidationRules.AddRule(ValidateUniqueness, new RuleArgs(IDB2BTaskLinkTypeProperty));

            base.ValidationRules.AddRule(ValidateSelfReference, new RuleArgs(IDB2BTaskFromProperty));
            base.ValidationRules.AddRule(ValidateSelfReference, new RuleArgs(IDB2BTaskToProperty));
        }
        #endregion //Business Rules

        #region Custom Rule Methods
        /// <summary>
        /// Breaks when another link in the same parent collection has equal from, to and type ids.
        /// Links are compared by reference, so a link never matches itself. Example: two links
        /// 10→20 of type 3 clash, while 10→20 of type 4 does not. A link with no
        /// B2BTaskLinkCollection parent always passes. A broken rule returns the resource error
        /// text; otherwise the rule returns true.
        /// </summary>
        private static RuleResult ValidateUniqueness(object target, RuleArgs e)
        {
            bool result = true;
            B2BTaskLink bo = target as B2BTaskLink;
            B2BTaskLinkCollection boc = bo.Parent as B2BTaskLinkCollection;
            if (boc != null)
            {
                result = !boc.Any(tl => !ReferenceEquals(tl, bo)
                    && tl.IDB2BTaskFrom == bo.IDB2BTaskFrom
                    && tl.IDB2BTaskTo == bo.IDB2BTaskTo
                    && tl.IDB2BTaskLinkType == bo.IDB2BTaskLinkType);
            }
            if (!result)
            {
                return BRATEREX.Library.Properties.Resources.B2BTaskLinkUniqueness_ErrorText;
            }

            return result;
        }

        /// <summary>
        /// Breaks when both ends name the same task, for example 10→10; a valid link returns true
        /// and a broken one the resource error text.
        /// </summary>
        private static RuleResult ValidateSelfReference(object target, RuleArgs e)
        {
            bool result = true;
            B2BTaskLink bo = target as B2BTaskLink;
            result = bo.IDB2BTaskFrom != bo.IDB2BTaskTo;
            if (!result)
            {
                return BRATEREX.Library.Properties.Resources.B2BTaskLinkSelfReference_ErrorText;
            }

            return result;
        }

        #endregion // Custom Rule Methods

        #region Factory Methods

        /// <summary>
        /// The third argument becomes IDB2BTaskLinkType. The new link has no parent yet, so its
        /// uniqueness check only means something after AddNew has added it.
        /// </summary>
        internal static B2BTaskLink New(int idB2BTaskFrom, int idB2BTaskTo, int idB2BTaskLink)
        {
            var result = new B2BTaskLink();
            result.Create(new Criteria(idB2BTaskFrom, idB2BTaskTo, idB2BTaskLink));
            return result;
        }

        /// <summary>
        /// Builds a link from one DataMap; the collection's Fetch receives this method as its item
        /// factory.
        /// </summary>
        internal static B2BTaskLink Get(DataMap map)
        {
            return new B2BTaskLink(map);
        }
        #endregion // Factory Methods

        #region Constructors
        private B2BTaskLink(DataMap map)
        {
            this.Fetch(map);
        }


        private B2BTaskLink()
        { /* require use of factory methods */ }

        private B2BTaskLink(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion //Constructors

        #region Data Access

        /// <summary>
        /// Carries the three ids into Create, in the same order as the link's own properties.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Properties
            public int IDB2BTaskFrom
            {
                get { return ReadProperty(IDB2BTaskFromProperty); }
                private set { LoadProperty(IDB2BTaskFromProperty, value); }
            }
            private static IPropertyInfo<int> IDB2BTaskFromProperty = RegisterProperty<int>(p => p.IDB2BTaskFrom);

            public int IDB2BTaskTo
            {
                get { return ReadProperty(IDB2BTaskToProperty); }
                private set { LoadProperty(IDB2BTaskToProperty, value); }
            }
            private static IPropertyInfo<int> IDB2BTaskToProperty = RegisterProperty<int>(p => p.IDB2BTaskTo);

            public int IDB2BTaskLinkType
            {
                get { return ReadProperty(IDB2BTaskLinkTypeProperty); }
                private set { LoadProperty(IDB2BTaskLinkTypeProperty, value); }
            }
            private static IPropertyInfo<int> IDB2BTaskLinkTypeProperty = RegisterProperty<int>(p => p.IDB2BTaskLinkType);
            #endregion //Properties
            public Criteria(int idB2BTaskFrom, int idB2BTaskTo, int idB2BTaskLinkType)
            {
                this.IDB2BTaskFrom = idB2BTaskFrom;
                this.IDB2BTaskTo = idB2BTaskTo;
                this.IDB2BTaskLinkType = idB2BTaskLinkType;
            }

            #region Serialization Notification
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
            #endregion // Serialization Notification
        }

        private void Create(Criteria criteria)
        {
            LoadProperty(IDB2BTaskFromProperty, criteria.IDB2BTaskFrom);
            LoadProperty(IDB2BTaskToProperty, criteria.IDB2BTaskTo);
            LoadProperty(IDB2BTaskLinkTypeProperty, criteria.IDB2BTaskLinkType);
        }

        #region Fetch
        /// <summary>
        /// MarkOld after loading lets a fetched link count as already stored, so Update skips it
        /// until a property changes.
        /// </summary>
        private void Fetch(DataMap map)
        {
            this.FetchValues(map);
            MarkOld();
        }
        #endregion

        #region Update

        /// <summary>
        /// A clean link returns without a database call. A dirty one goes through pB2BTaskLink_I
        /// and is then marked old, so a second Update does nothing until another change.
        /// </summary>
        internal void Update()
        {
            if (!IsDirty)
                return;

            base.Update("pB2BTaskLink_I");
            this.MarkOld();
        }
        #endregion // Update

        #region Delete
        /// <summary>
        /// Clean or never-saved links need no database work and return quietly. Any other link
        /// makes this throw NotSupportedException, which stops the collection's Update before its
        /// transaction is completed.
        /// </summary>
        internal void DeleteSelf()
        {
            if (!IsDirty || this.IsNew)
                return;

           throw new NotSupportedException();
        }
        #endregion // Delete

        #endregion //Data Access
    }
    #endregion //B2BTaskLink

    #region B2BTaskLinkCollection CSLA_GenCode 2019.09.12 153994
    /// <summary>
    /// List of links for one task, whose id sits in _idB2BTask. Create is marked RunLocal, so New
    /// gives an empty list without reading rows, while Get loads the rows with pB2BTaskLink_S.
    /// </summary>
    [Serializable]
    [RunLocal(DataPortalOperation.Create)]
    public sealed class B2BTaskLinkCollection : BusinessListBase<B2BTaskLinkCollection, B2BTaskLink>
    {
        #region Properties
        public int IDB2BTask
        {
            get { return _idB2BTask; }
            // Changing the task id rewrites the end of each link that held the old id: IDB2BTaskTo
            // for links added with isSuperior, IDB2BTaskFrom for the others.
            internal set
            {
                // Example: moving from 10 to 15 turns 20→10 into 20→15 and 10→20 into 15→20;
                // setting the same id again changes nothing.
                if (!_idB2BTask.Equals(value))
                {
                    var oldId = _idB2BTask;
                    _idB2BTask = value;
                    foreach (var item in this)
                    {
                        if (item.IDB2BTaskTo == oldId && item.IDB2BTaskFrom != oldId)
                            item.IDB2BTaskTo = _idB2BTask;
                        else
                            item.IDB2BTaskFrom = _idB2BTask;
                    }
                }
            }
        }
        /// <summary>
        /// Starts at int.MinValue, the value the update commands reject, until Create or Fetch sets
        /// it from the criteria.
        /// </summary>
        private int _idB2BTask = int.MinValue;
        #endregion //Properties

        #region AddNew
        /// <summary>
        /// With isSuperior the given task is the From end and this list's task the To end; without
        /// it the order is reversed. Example: for the list of task 10, AddNew(20, 3, true) gives
        /// 20→10 of type 3, and AddNew(20, 3, false) gives 10→20 of type 3.
        /// </summary>
        public B2BTaskLink AddNew(int idB2BTask, int idB2BTaskLinkType, bool isSuperior)
        {
            B2BTaskLink result = null;
            if (isSuperior)
            {
                result = B2BTaskLink.New(idB2BTask, _idB2BTask, idB2BTaskLinkType);
            }
            else
            {
                result = B2BTaskLink.New(_idB2BTask, idB2BTask, idB2BTaskLinkType);
            }
            // Add comes before CheckRules so the new link already has this list as Parent when
            // uniqueness is checked. Only the new link is rechecked, not the one it may clash
            // with.
            Add(result);
            result.CheckRules();
            return result;
        }
        #endregion //AddNew

        #region Factory Methods

        /// <summary>
        /// idB2BTaskFrom becomes the list's own task id and no rows are read.
        /// </summary>
        public static B2BTaskLinkCollection New(int idB2BTaskFrom)
        {
            return New(new Criteria(idB2BTaskFrom));
        }

        /// <summary>
        /// On the server Create runs directly; elsewhere DataPortal runs it through
        /// DataPortalCreate.
        /// </summary>
        private static B2BTaskLinkCollection New(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new B2BTaskLinkCollection();
                result.Create(criteria);
                return result;
            }
            else
            {
                return DataPortal.Create<B2BTaskLinkCollection>(criteria);
            }
        }

        /// <summary>
        /// Loads the links stored for this task id through the Fetch path, either directly on the
        /// server or through DataPortal.
        /// </summary>
        public static B2BTaskLinkCollection Get(int idB2BTaskFrom)
        {
            return Get(new Criteria( idB2BTaskFrom));
        }

        private static B2BTaskLinkCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var result = new B2BTaskLinkCollection();
                result.Fetch(criteria);
                return result;
            }
            else
            {
                return DataPortal.Fetch<B2BTaskLinkCollection>(criteria);
            }
        }
        #endregion // Factory Methods

        #region Constructors
        private B2BTaskLinkCollection()
        { /* require use of factory methods */ }

        private B2BTaskLinkCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion //Constructors

        #region State Serialize

        /// <summary>
        /// The task id is not a list item, so it is written into serialized state here and read
        /// back in OnSetState.
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue(nameof(_idB2BTask), _idB2BTask);

        }
        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            // State without this entry leaves _idB2BTask at its initial int.MinValue instead of
            // failing.
            if (info.GetNameSet().Contains(nameof(_idB2BTask)))
                _idB2BTask = info.GetValue<int>(nameof(_idB2BTask));
        }
        #endregion //State Serialize

        #region Data Access
        #region Criteria
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Properties
            public int IDB2BTaskFrom
            {
                get { return ReadProperty(IDB2BTaskFromProperty); }
                private set { LoadProperty(IDB2BTaskFromProperty, value); }
            }
            private static IPropertyInfo<int> IDB2BTaskFromProperty = RegisterProperty<int>(p => p.IDB2BTaskFrom);
            #endregion //Properties

            public Criteria(int idB2BTaskFrom)
            {
                IDB2BTaskFrom = idB2BTaskFrom;
            }

            #region Serialization Notification
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
            #endregion // Serialization Notification

        }
        #endregion //Criteria

        #region Create

        private void Create(Criteria criteria)
        {
            _idB2BTask = criteria.IDB2BTaskFrom;
        }
        #endregion // Create

        #region Fetch
        /// <summary>
        /// Sets the task id before loading, so the list knows its task even when no rows come back.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            _idB2BTask = criteria.IDB2BTaskFrom;
            this.Fetch("pB2BTaskLink_S", criteria, B2BTaskLink.Get);
        }
        #endregion // Fetch

        #region Update

        /// <summary>
        /// Removed links are handled first and the deleted list is cleared. Then every remaining
        /// link saves itself, and clean links return without a call.
        /// </summary>
        internal void Update()
        {
            using (CollectionChangedBatch(false))
            {
                foreach (var item in DeletedList)
                {
                    item.DeleteSelf();
                }
                DeletedList.Clear();
                foreach (B2BTaskLink item in this)
                {
                    item.Update();
                }
            }
        }
        #endregion // Update

        #endregion // Data Access

        #region Server-DataPortal partial methods

        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// The transaction is completed only if Update returns normally. An exception from any link
        /// leaves Complete uncalled when the scope is disposed.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            using (ITransactionScope scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                scope.Complete();
            }
        }
        #endregion //Server.DataPortal
    }
    #endregion
}
