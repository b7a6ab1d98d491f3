/*
 * Abstract base for document business objects: it registers the fields every document shares
 * (identity, type, state, version, owner company and branch, audit stamps) and runs a state cycle
 * in which IDState 0 means open, 1 closed and -1 deleted. Create fills a new instance from a
 * Criteria and gives it a temporary negative IDDoc. Fetch loads a stored document through
 * "pDoc_S", works out whether it belongs to the current user's branch, and applies the data access
 * scope. Saves go through DataPortalUpdate and DataPortalDeleteSelf, which wrap Update or
 * DeleteSelf in a transaction scope. Close and DeleteDoc are allowed only when ownership (or
 * SuppressReadOnly), validity and the open state all hold.
 */
using AvalancheX;
using AvalancheX.Business;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Validation;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BRATEREX.Library.Core;

namespace VELVITO.Library.Doc
{
    using Properties = BRATEREX.Library.Properties;

    [Serializable]
    public abstract class Doc : BusinessBase<Doc>, IDoc, IObjectFlag, ILogChange
    {
        /// <summary>
        /// Static counter shared by all Doc instances in the process; Create pre-decrements it, so
        /// the first new document gets IDDoc -1, the second -2, and so on, keeping temporary IDs
        /// apart from each other.
        /// </summary>
        private static int _lastNewIDDoc = 0;

        #region Properties

        public abstract string DocNumber { get; protected set; }

        /// <summary>
        /// Carries Key metadata and has only a getter; its value is set by Create or by the fetch.
        /// </summary>
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc, new Key());

        public int IDDoc
        {
            get { return ReadProperty<int>(IDDocProperty); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDDocTypeProperty = RegisterProperty<int>(p => p.IDDocType, Properties.Resources.Doc_IDDocType);
        public int IDDocType
        {
            get { return ReadProperty<int>(IDDocTypeProperty); }
        }

        /// <summary>
        /// Carries LogHistory("DOC.IDSTATE") metadata; the value selects IsOpened (0), IsClosed (1)
        /// and IsDocDeleted (-1).
        /// </summary>
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState, Properties.Resources.Doc_IDState, new LogHistory("DOC.IDSTATE"));

        public int IDState
        {
            get { return ReadProperty<int>(IDStateProperty); }
            set { SetProperty<int>(IDStateProperty, value); }
        }
                
        /// <summary>
        /// Marked with Insert and Update metadata that have an int Output; CloseCore and SetVersion
        /// also reload it directly.
        /// </summary>
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> VersionProperty = RegisterProperty<int>(p => p.Version, Properties.Resources.Doc_Version, new Insert { Output = typeof(int)}, new Update { Output = typeof(int) });

        public int Version
        {
            get { return ReadProperty<int>(VersionProperty); }
        }

        public abstract DateTime DocDate { get; set; }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDOwnerCompanyProperty = RegisterProperty<int>(p => p.IDOwnerCompany, Properties.Resources.Doc_IDOwnerCompany);

        public int IDOwnerCompany
        {
            get { return ReadProperty<int>(IDOwnerCompanyProperty); }
        }
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDOwnerBranchProperty = RegisterProperty<int>(p => p.IDOwnerBranch, Properties.Resources.Doc_IDOwnerBranch);

        public int IDOwnerBranch
        {
            get { return ReadProperty<int>(IDOwnerBranchProperty); }
        }

        /// <summary>
        /// The audit fields here, and the name and flag fields below, carry Insert(false) and
        /// Update(false) metadata; Create fills IDUserCreate and CreateTime itself.
        /// </summary>
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDUserCreateProperty = RegisterProperty<int>(p => p.IDUserCreate, Properties.Resources.Object_IDUserCreate, new Insert(false), new Update(false));

        public int IDUserCreate
        {
            get { return ReadProperty<int>(IDUserCreateProperty); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, Properties.Resources.Object_CreateTime, new Insert(false), new Update(false));

        public DateTime CreateTime
        {
            get { return ReadProperty<DateTime>(CreateTimeProperty); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDUserModifyProperty = RegisterProperty<int>(p => p.IDUserModify, Properties.Resources.Object_IDUserModify, new Insert(false), new Update(false));

        public int IDUserModify
        {
            get { return ReadProperty<int>(IDUserModifyProperty); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<DateTime> ModifyTimeProperty = RegisterProperty<DateTime>(p => p.ModifyTime, Properties.Resources.Object_ModifyTime, new Insert(false), new Update(false));

        public DateTime ModifyTime
        {
            get { return ReadProperty<DateTime>(ModifyTimeProperty); }
        }

        /// <summary>
        /// Reuses the Doc_IDOwnerCompany resource as its label, just as OwnerBranchName reuses
        /// Doc_IDOwnerBranch.
        /// </summary>
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> OwnerCompanyNameProperty = RegisterProperty<string>(p => p.OwnerCompanyName, Properties.Resources.Doc_IDOwnerCompany, new Insert(false), new Update(false));

        public string OwnerCompanyName
        {
            get { return ReadProperty<string>(OwnerCompanyNameProperty); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<string> OwnerBranchNameProperty = RegisterProperty<string>(p => p.OwnerBranchName, Properties.Resources.Doc_IDOwnerBranch, new Insert(false), new Update(false));

        public string OwnerBranchName
        {
            get { return ReadProperty<string>(OwnerBranchNameProperty); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<bool> IsCurrentOwnerBranchProperty = RegisterProperty<bool>(p => p.IsCurrentOwnerBranch, new Insert(false), new Update(false));
        public bool IsCurrentOwnerBranch
        {
            // True when either the loaded flag or the suppress flag is set; for example, a
            // document fetched from another branch (flag false) with SuppressIsCurrentOwnerBranch
            // true reports true, so CanClose, CanDeleteDoc and IsDataAccessScope treat it as
            // owned.
            get { return ReadProperty<bool>(IsCurrentOwnerBranchProperty) || ReadProperty<bool>(SuppressIsCurrentOwnerBranchProperty); }
        }

        /// <summary>
        /// Registered with TrackStatus(false, false, false) metadata; CanWriteProperty lets it be
        /// written even when other properties cannot be.
        /// </summary>
        protected static AvalancheX.Business.FieldManager.IPropertyInfo<bool> SuppressIsCurrentOwnerBranchProperty = RegisterProperty<bool>(p => p.SuppressIsCurrentOwnerBranch, new Insert(false), new Update(false), new TrackStatus(false, false, false));

        public bool SuppressIsCurrentOwnerBranch
        {
            get { return ReadProperty<bool>(SuppressIsCurrentOwnerBranchProperty); }
            set { SetProperty<bool>(SuppressIsCurrentOwnerBranchProperty, value); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDB2BJobProperty = RegisterProperty<int>(p => p.IDB2BJob, Properties.Resources.DocBizCondSupplier_OrderSendIDB2BJob);
        public int IDB2BJob
        {
            get { return ReadProperty<int>(IDB2BJobProperty); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDB2BTaskProperty = RegisterProperty<int>(p => p.IDB2BTask);
        public int IDB2BTask
        {
            get { return ReadProperty<int>(IDB2BTaskProperty); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDAccTemplProperty = RegisterProperty<int>(p => p.IDAccTempl, Properties.Resources.Doc_IDAccTempl);
        public int IDAccTempl
        {
            get { return ReadProperty<int>(IDAccTemplProperty); }
            set { SetProperty<int>(IDAccTemplProperty, value); }
        }

        protected static AvalancheX.Business.FieldManager.IPropertyInfo<int> FlagProperty = RegisterProperty<int>(p => p.Flag, Properties.Resources.Doc_Flag);
        
        public int Flag
        {
            get { return ReadProperty<int>(FlagProperty); }
            set { SetProperty<int>(FlagProperty, value); }
        }

        /// <summary>
        /// Virtual and true by default; derived document types may return false.
        /// </summary>
        public virtual bool HasRelatedDoc { get { return true; } }

        #endregion Properties

        #region Business methods

        #region Close

        /// <summary>
        /// Stored procedure name handed to DocClose; derived types override it to close through
        /// their own procedure.
        /// </summary>
        protected virtual string CloseProcedureName { get { return "pDoc_Close"; } }

        public virtual bool IsClosable
        {
            get
            {
                // Requires the validation rules from AddBusinessRules to pass and the document to
                // be open (state 0).
                return IsValid && ReadProperty<int>(IDStateProperty) == 0;
            }
        }

        public bool IsClosed
        {
            get { return ReadProperty<int>(IDStateProperty) == 1; }
        }

        public LogType LogType
        {
            get
            {
                return LogType.Information;
            }
        }        

        protected virtual async Task CloseCore(ParameterMap additionalParameters = null)
        {
            // DocClose gets the document ID, the currently loaded Version, the procedure name and
            // any extra parameters, and returns a version that replaces the loaded one so later
            // saves send the current value.
            int version = await DocClose.ExecuteAsync(IDDoc, Version, this.CloseProcedureName, additionalParameters);
            LoadProperty<int>(VersionProperty, version);
        }

        protected virtual void AfterClose()
        {
            // Runs only after CloseCore has finished, so if CloseCore throws, the state stays open
            // and the object stays writable.
            LoadProperty<int>(IDStateProperty, 1);
            IsReadOnly = true;
        }

        public virtual async Task Close(ParameterMap additionalParameters = null)
        {
            // The permission and state check comes first, then the dirty check; a document with
            // unsaved changes is refused because closing works on the stored Version.
            if (!CanClose())
            {
                throw new InvalidOperationException($"Cannot close document.");
            }
            if (IsDirty)
            {
                throw new InvalidOperationException("Cannot close unsaved document.");
            }            
            await this.CloseCore(additionalParameters);
            this.AfterClose();
        }
       
        public bool CanClose()
        {
            // Either SuppressReadOnly or ownership of the branch is enough, but IsClosable must
            // also hold.
            return (SuppressReadOnly || IsCurrentOwnerBranch) && this.IsClosable;
        }
        #endregion Close

        #region Open

        public virtual bool IsOpenable
        {
            get
            {
                return true;
            }
        }

        public bool IsOpened
        {
            get { return ReadProperty<int>(IDStateProperty) == 0; }
        }

        public virtual void Open()
        {
            if (!IsOpenable)
            {
                throw new InvalidOperationException($"Cannot open document.");
            }           

            // Sets state 0 and makes the object writable again only in memory; no stored procedure
            // is called.
            LoadProperty<int>(IDStateProperty, 0);
            IsReadOnly = false;
        }

#endregion Open

#region Delete

        public virtual bool IsDocDeletable
        {
            get
            {
                // Deletable only while open (state 0) and valid.
                return ReadProperty<int>(IDStateProperty) == 0 && this.IsValid;
            }
        }

        public bool IsDocDeleted
        {
            get { return ReadProperty<int>(IDStateProperty) == -1; }
        }

        public virtual void DeleteDoc()
        {
            if (!CanDeleteDoc())
            {
                throw new InvalidOperationException($"Cannot delete document.");
            }
            // Delete is the inherited method; DeleteDoc only puts the CanDeleteDoc gate in front
            // of it.
            Delete();
        }
       
        public virtual bool CanDeleteDoc()
        {
            return (SuppressReadOnly || IsCurrentOwnerBranch) && this.IsDocDeletable;
        }
#endregion Delete

#endregion Business methods

        #region Methods

        /// <summary>
        /// Lets other types in the assembly load a Version value without going through a save.
        /// </summary>
        internal void SetVersion(int version)
        {
            LoadProperty<int>(VersionProperty, version);
        }

        public override bool CanWriteProperty(string propertyName)
        {
            // Always allows writing SuppressIsCurrentOwnerBranch, for example on a closed,
            // read-only document; every other property falls through to the base check.
            if (propertyName == SuppressIsCurrentOwnerBranchProperty.Name)
            {
                return true;
            }
            return base.CanWriteProperty(propertyName);
        }

        protected override void AddBusinessRules()
        {
            // Required-value rules on type, state, owner company and owner branch; they feed
            // IsValid, which IsClosable and IsDocDeletable depend on.
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDDocTypeProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDStateProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDOwnerCompanyProperty));
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDOwnerBranchProperty));
        }

        #endregion Methods

        #region Constructors

        /// <summary>
        /// Protected constructors: instances come from derived types, and the serialization
        /// constructor rebuilds field state through the base class.
        /// </summary>
        protected Doc()
        {
            
        }

        protected Doc(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }

        /// <summary>
        /// Set code value according to idDocType
        /// </summary>
        protected virtual void SetCode(int idDocType)
        {            
        }

        #endregion Constructors

        #region Data access

        /// <summary>
        /// Input for DataPortalCreate: doc type, owner branch and owner company, fixed at
        /// construction because the setters are private.
        /// </summary>
        [Serializable]
        protected class Criteria : CriteriaBase<Criteria>
        {
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDDocTypeProperty = RegisterProperty<int>(p => p.IDDocType);

            public int IDDocType
            {
                get { return ReadProperty<int>(IDDocTypeProperty); }
                private set { LoadProperty<int>(IDDocTypeProperty, value); }
            }

            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDOwnerBranchProperty = RegisterProperty<int>(p => p.IDOwnerBranch);

            public int IDOwnerBranch
            {
                get { return ReadProperty<int>(IDOwnerBranchProperty); }
                private set { LoadProperty<int>(IDOwnerBranchProperty, value); }
            }

            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDOwnerCompanyProperty = RegisterProperty<int>(p => p.IDOwnerCompany);

            public int IDOwnerCompany
            {
                get { return ReadProperty<int>(IDOwnerCompanyProperty); }
                private set { LoadProperty<int>(IDOwnerCompanyProperty, value); }
            }


            /// <summary>
            /// Stores the three values through the private setters, which load them into the
            /// criteria's registered fields.
            /// </summary>
            public Criteria(int idDocType, int idOwnerBranch, int idOwnerCompany)
            {
                this.IDDocType = idDocType;
                this.IDOwnerBranch = idOwnerBranch;
                this.IDOwnerCompany = idOwnerCompany;
            }

            /// <summary>
            /// Serialization constructor; field values are restored by the base class.
            /// </summary>
            protected Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }

        protected virtual void Create(Criteria criteria)
        {
            // SetCode runs first, with the doc type from the criteria; in the base class it does
            // nothing.
            this.SetCode(criteria.IDDocType);
            // Pre-decrement: a counter at 0 becomes -1, and -1 is the ID loaded.
            LoadProperty<int>(IDDocProperty, --_lastNewIDDoc);
            LoadProperty<int>(IDDocTypeProperty, criteria.IDDocType);
            LoadProperty<int>(IDStateProperty, 0);
            // The creator is the current user identity; the creation time comes from
            // DateTimeSupport.CESTNow.
            LoadProperty<int>(IDUserCreateProperty, ApplicationContext.User.Identity.IDUser);
            LoadProperty<DateTime>(CreateTimeProperty, DateTimeSupport.CESTNow);
            LoadProperty<int>(IDOwnerCompanyProperty, criteria.IDOwnerCompany);
            LoadProperty<int>(IDOwnerBranchProperty, criteria.IDOwnerBranch);
            // A new document always counts as belonging to the current branch, whatever
            // criteria.IDOwnerBranch holds.
            LoadProperty<bool>(IsCurrentOwnerBranchProperty, true);
        }

        /// <summary>
        /// Carries only the IDDoc that DataPortalFetch passes on to Fetch.
        /// </summary>
        [Serializable]
        protected class FetchCriteria : CriteriaBase<FetchCriteria>
        {
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);

            public int IDDoc
            {
                get { return ReadProperty<int>(IDDocProperty); }
                private set { LoadProperty<int>(IDDocProperty, value); }
            }

            public FetchCriteria(int idDoc)
            {
                this.IDDoc = idDoc;
            }

            private FetchCriteria(SerializationInfo info, StreamingContext context) : base(info, context)
            {                
            }
        }

        protected virtual void Fetch(FetchCriteria fetchCriteria)
        {
            // Loads the fields through the inherited Fetch overload with "pDoc_S", then calls
            // SetCode with the type that was loaded.
            Fetch("pDoc_S", fetchCriteria);
            SetCode(ReadProperty<int>(IDDocTypeProperty));
            // The ownership flag comes from comparing the loaded branch with the user's IDBranch,
            // and it must be set before CheckDataAccessScope reads it.
            LoadProperty<bool>(IsCurrentOwnerBranchProperty, IDOwnerBranch.Equals(ApplicationContext.User.Identity.IDBranch));

            // Under the "Owner" scope, a document from another branch ends in ThrowNotFound here,
            // before MarkOld is reached.
            CheckDataAccessScope();
            MarkOld();
        }

        protected internal virtual void Update()
        {
            // A clean object returns without a database call.
            if (!IsDirty)
            {
                return;
            }
            // The current user ID goes with the field values to "pDoc_IU".
            DataMap parameters = new DataMap()
            {
                {"IDUser", ApplicationContext.User.Identity.IDUser}
            };
            Update("pDoc_IU", parameters);
        }

        protected void SetDocNumber()
        {
            // Runs "pDocNumberAuto_IU" with IDDoc and an output "Number" mapped as a string of
            // size 50; after Execute the value is read back from the same map into DocNumber.
            IPersister persister = ServiceProvider.GetService<IPersister>();
            DataMap parameters = new DataMap
            {
                {"IDDoc", this.IDDoc},
                {new System.ValueTuple<string, OutputMapping>("Number", (typeof(string), 50)), null }
            };
            persister.Execute("pDocNumberAuto_IU", parameters);
            this.DocNumber = (string)parameters["Number"];
        }

        protected internal virtual void DeleteSelf()
        {
            // A clean object, or one never stored (IsNew), returns without a database call.
            if (!IsDirty || this.IsNew)
            {
                return;
            }
            // Pending changes go through Update first; when called from DataPortalDeleteSelf, this
            // shares the delete's transaction.
            this.Update();
            IPersister persister = ServiceProvider.GetService<IPersister>();
            DataMap parameters = new DataMap
            {
                {"IDDoc", this.IDDoc},
                {"IDUser", ApplicationContext.User.Identity.IDUser},
                {new DataMapping("Version", typeof(int)), FieldManager.FieldHasValue(VersionProperty) ? Version : (object)null }
            };
            persister.Execute("pDoc_D", parameters);
            // After the delete the object is marked new again.
            MarkNew();
        }

        protected bool IsDataAccessScope()
        {
            // Ownership matters only when the "DataAccessScope" setting is exactly "Owner"; a
            // missing setting defaults to an empty string and gives true. Example: "Owner" with
            // IsCurrentOwnerBranch false gives false.
            return !(ApplicationContext.ConfigurationManager.GetValue<string>("DataAccessScope", string.Empty) == "Owner") || IsCurrentOwnerBranch;
        }

        protected void CheckDataAccessScope()
        {
            if (!IsDataAccessScope())
            {
                ThrowNotFound();
            }
        }

        /// <summary>
        /// Casts the criteria to the nested types; any other criteria type throws
        /// InvalidCastException.
        /// </summary>
        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((FetchCriteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // Complete is reached only if Update returns normally, so an exception leaves the
            // scope uncompleted when it is disposed.
            using (ITransactionScope transactionScope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                transactionScope.Complete();
            }
        }
        protected override void DataPortalDeleteSelf()
        {
            // Same pattern as DataPortalUpdate: DeleteSelf and its inner Update run in one scope,
            // which is completed only on success.
            using (ITransactionScope transactionScope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                DeleteSelf();
                transactionScope.Complete();
            }
        }
        #endregion Data access
    }
}
