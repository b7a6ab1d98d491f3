/*
 * An editable document base that keeps its header values (numbers, dates, texts and contact roles)
 * in child collections held as managed fields, and exposes single entries of them as typed
 * properties. Create and Fetch load the number, date and text collections along with owner
 * company, owner branch and creator info. The state history and contact role collections are
 * loaded only when first read, by IDDoc. Setting IsReadOnly or SuppressReadOnly pushes IsReadOnly
 * down to each header collection already loaded. Update saves the base record first, then each
 * loaded collection, and finally calls SetDocNumber for new documents or a changed document type.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using VELVITO.Library.Core;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public abstract class DocEdit : Doc,
        IDocEdit
    {

        #region BusinessProperties

        /// <summary>
        /// Create and Fetch do not fill this field; the ObjectStateHistoryCollection getter loads
        /// it by IDDoc the first time it is read.
        /// </summary>
        private static IPropertyInfo<ObjectStateHistoryCollection> ObjectStateHistoryCollectionProperty =
            RegisterProperty<ObjectStateHistoryCollection>(p => ((DocEdit)p).ObjectStateHistoryCollection);

        protected static IPropertyInfo<DocNumberCollection> DocNumberCollectionProperty =
            RegisterProperty<DocNumberCollection>(p => ((DocEdit)p).DocNumberCollection);

        protected static IPropertyInfo<DocDateCollection> DocDateCollectionProperty =
            RegisterProperty<DocDateCollection>(p => ((DocEdit)p).DocDateCollection);

        protected static IPropertyInfo<DocTextCollection> DocTextCollectionProperty =
            RegisterProperty<DocTextCollection>(p => ((DocEdit)p).DocTextCollection);

        /// <summary>
        /// Loaded only when the DocContactRoleCollection getter is first read, so Create and Fetch
        /// leave it absent.
        /// </summary>
        protected static IPropertyInfo<DocContactRoleCollection> DocContactRoleCollectionProperty =
            RegisterProperty<DocContactRoleCollection>(p => ((DocEdit)p).DocContactRoleCollection);

        /// <summary>
        /// Fetch loads this with a reference date taken from the date collection, while Create
        /// loads it by ID alone.
        /// </summary>
        private static IPropertyInfo<ContactCompanyInfo> OwnerCompanyInfoProperty =
            RegisterProperty<ContactCompanyInfo>(p => ((DocEdit)p).OwnerCompanyInfo);

        private static IPropertyInfo<ContactInfo> OwnerBranchInfoProperty =
            RegisterProperty<ContactInfo>(p => ((DocEdit)p).OwnerBranchInfo);

        private static IPropertyInfo<ContactInfo> CreateUserInfoProperty =
            RegisterProperty<ContactInfo>(p => ((DocEdit)p).CreateUserInfo);

        #endregion

        #region Properties

        /// <summary>
        /// Stored as the entry of number type Doc inside DocNumberCollection rather than in a field
        /// of its own.
        /// </summary>
        public override string DocNumber
        {
            get { return DocNumberCollection.GetNumber(IDDocNumberType.Doc); }
            protected set
            {
                this.DocNumberCollection.SetNumber(IDDocNumberType.Doc, value);
                // Raised on every set, whether or not the stored number changed.
                OnPropertyChanged("DocNumber");
            }
        }

        public override DateTime DocDate
        {
            get
            {
                // Stays DateTime.MinValue when the collection has no entry of date type Doc.
                DateTime result = DateTime.MinValue;
                DocDate docDate = this.DocDateCollection.FirstOrDefault(dn => dn.IDDateType == IDDateType.Doc);
                if (docDate != null)
                {
                    result = docDate.Date;
                }
                return result;
            }
            set
            {
                // The setter cannot add a date entry; it only updates an existing entry of type
                // Doc.
                DocDate docDate = this.DocDateCollection.FirstOrDefault(dn => dn.IDDateType == IDDateType.Doc);
                if (docDate != null)
                {
                    // Notification is raised only when the value really changes.
                    if (docDate.Date != value)
                    {
                        docDate.Date = value;
                        OnPropertyChanged("DocDate");
                    }
                    return;
                }
                // Reached only when no Doc-type date entry exists, so setting DocDate before the
                // date collection holds one fails.
                throw new InvalidOperationException();
            }
        }

        public string DocNote
        {
            get { return DocTextCollection.GetDocText(IDDocTextType.Note); }
            set
            {
                // Permission check runs before the text is touched; through the override below,
                // DocNote follows AuthorizationRules.IsWriteAllowed.
                CanWriteProperty("DocNote", true);
                // SetDocText's boolean result decides whether a change notification is raised.
                if (DocTextCollection.SetDocText(IDDocTextType.Note, value))
                {
                    OnPropertyChanged("DocNote");
                }
            }
        }

        public string NoteInternal
        {
            get { return DocTextCollection.GetDocText(IDDocTextType.NoteInternal); }
            set
            {
                // No permission check here, in line with CanWriteProperty always allowing
                // NoteInternal.
                if (DocTextCollection.SetDocText(IDDocTextType.NoteInternal, value))
                {
                    OnPropertyChanged("NoteInternal");
                }
            }
        }

        public int IDCustomer
        {
            get
            {
                // int.MinValue marks "no customer role". Reading this property triggers the lazy
                // load of contact roles if they are not loaded yet.
                int result = int.MinValue;
                DocContactRole role = this.DocContactRoleCollection.FirstOrDefault(dcr => dcr.IDDocContactRoleType == IDDocContactRoleType.Customer);
                if (role != null)
                {
                    result = role.IDContact;
                }
                return result;
            }
        }

        public int IDSupplier
        {
            get
            {
                // Same lookup as IDCustomer, for the Supplier role, with the same int.MinValue
                // result when it is absent.
                int result = int.MinValue;
                DocContactRole role = this.DocContactRoleCollection.FirstOrDefault(dcr => dcr.IDDocContactRoleType == IDDocContactRoleType.Supplier);
                if (role != null)
                {
                    result = role.IDContact;
                }
                return result;
            }
        }

        public int IDMediator
        {
            get
            {
                // Same lookup as IDCustomer, for the Mediator role.
                int result = int.MinValue;
                DocContactRole role = this.DocContactRoleCollection.FirstOrDefault(dcr => dcr.IDDocContactRoleType == IDDocContactRoleType.Mediator);
                if (role != null)
                {
                    result = role.IDContact;
                }
                return result;
            }
        }

        public ObjectStateHistoryCollection ObjectStateHistoryCollection
        {
            get
            {
                // Loaded once on first access; later reads return the stored collection without
                // another fetch.
                if (!FieldManager.FieldExists(ObjectStateHistoryCollectionProperty))
                {
                    LoadProperty<ObjectStateHistoryCollection>(ObjectStateHistoryCollectionProperty, ObjectStateHistoryCollection.Get(this.IDDoc));
                }
                return this.ReadProperty<ObjectStateHistoryCollection>(ObjectStateHistoryCollectionProperty);
            }
        }

        public DocNumberCollection DocNumberCollection
        {
            // No lazy load here: this is set only by Create or Fetch.
            get { return this.ReadProperty<DocNumberCollection>(DocNumberCollectionProperty); }
        }

        public DocDateCollection DocDateCollection
        {
            get { return this.ReadProperty<DocDateCollection>(DocDateCollectionProperty); }
        }

        public DocTextCollection DocTextCollection
        {
            get { return this.ReadProperty<DocTextCollection>(DocTextCollectionProperty); }
        }

        [System.ComponentModel.Browsable(false)]
        public DocContactRoleCollection DocContactRoleCollection
        {
            get
            {
                if (!FieldManager.FieldExists(DocContactRoleCollectionProperty))
                {
                    // The obligatory role types come from GetObligatoryIDDocContactRoleTypeList,
                    // which is empty unless a derived type overrides it.
                    LoadProperty<DocContactRoleCollection>(DocContactRoleCollectionProperty, VELVITO.Library.Doc.DocContactRoleCollection.Get(this.IDDoc, this.GetObligatoryIDDocContactRoleTypeList()));
                }
                return this.ReadProperty<DocContactRoleCollection>(DocContactRoleCollectionProperty);
            }
        }


        public ContactCompanyInfo OwnerCompanyInfo
        {
            get { return ReadProperty<ContactCompanyInfo>(OwnerCompanyInfoProperty); }
        }

        public ContactInfo OwnerBranchInfo
        {
            get { return ReadProperty<ContactInfo>(OwnerBranchInfoProperty); }
        }

        public ContactInfo CreateUserInfo
        {
            get { return ReadProperty<ContactInfo>(CreateUserInfoProperty); }
        }

        public override bool SuppressReadOnly
        {
            get
            {
                return base.SuppressReadOnly;
            }
            set
            {
                base.SuppressReadOnly = value;
                // The header collections follow the new flag right away.
                ResolveHeaderReadOnly();
            }
        }
        public override bool IsReadOnly
        {
            get
            {
                return base.IsReadOnly;
            }
            set
            {
                base.IsReadOnly = value;
                ResolveHeaderReadOnly();
            }
        }


        /// <summary>
        /// Virtual so derived documents can set number read-only state with their own rule. The
        /// FieldExists check skips a collection that was never loaded.
        /// </summary>
        protected virtual void ResolveDocNumberReadOnly()
        {
            if (FieldManager.FieldExists(DocNumberCollectionProperty))
            {
                DocNumberCollection.IsReadOnly = IsReadOnly;
            }
        }

        protected virtual void ResolveDocDateReadOnly()
        {
            if (FieldManager.FieldExists(DocDateCollectionProperty))
            {
                DocDateCollection.IsReadOnly = IsReadOnly;
            }
        }

        /// <summary>
        /// Each collection is checked with FieldExists first. For contact roles this matters most,
        /// because reading DocContactRoleCollection would otherwise start its lazy load.
        /// </summary>
        private void ResolveHeaderReadOnly()
        {
            ResolveDocNumberReadOnly();
            ResolveDocDateReadOnly();
            if (FieldManager.FieldExists(DocTextCollectionProperty))
            {
                DocTextCollection.IsReadOnly = IsReadOnly;
            }
            if (FieldManager.FieldExists(DocContactRoleCollectionProperty))
            {
                DocContactRoleCollection.IsReadOnly = IsReadOnly;
            }
        }


        #endregion

        /// <summary>
        /// DocDate is stored in the date collection, so its validation errors are taken from there,
        /// not from the base.
        /// </summary>
        protected override IEnumerable GetErrors(string propertyName)
        {
            IEnumerable result;
            if (propertyName == "DocDate")
            {
                result = DocDateCollection.GetErrors(propertyName);
            }
            else
            {
                result = base.GetErrors(propertyName);
            }
            return result;
        }

        #region IsReadOnly

        /// <summary>
        /// DocNote follows the authorization rules, NoteInternal is always writable, and every
        /// other property defers to the base.
        /// </summary>
        public override bool CanWriteProperty(string propertyName)
        {
            if (propertyName == "DocNote")
            {
                return AuthorizationRules.IsWriteAllowed(propertyName);
            }
            else if (propertyName == "NoteInternal")
            {
                return true;
            }
            return base.CanWriteProperty(propertyName);
        }

        #endregion

        #region Methods

        // Loaders
        public void LoadDocDateCollection()
        {
            // The date entries are built from IDDoc, the owner branch and the configuration list
            // that derived types supply.
            LoadProperty<DocDateCollection>(DocDateCollectionProperty, DocDateCollection.Get(IDDoc, IDOwnerBranch, GetDocDateConfigurationList()));
        }

        public async Task LoadDocDateCollectionAsync()
        {
            // Async counterpart of LoadDocDateCollection. The property is stored only after the
            // fetch completes.
            var prop = DocDateCollectionProperty;
            var result = await DocDateCollection.GetAsync(IDDoc, IDOwnerBranch, GetDocDateConfigurationList());
            LoadProperty<DocDateCollection>(prop, result);
        }

        /// <summary>
        /// Defaults to no configuration. Derived document types override this and the two lists
        /// below to declare their required dates, number types and contact roles.
        /// </summary>
        protected virtual DocDateConfiguration[] GetDocDateConfigurationList()
        {
            return Array.Empty<DocDateConfiguration>();
        }

        protected virtual int[] GetObligatoryIDDocNumberTypeList()
        {
            return Array.Empty<int>();
        }

        protected virtual int[] GetObligatoryIDDocContactRoleTypeList()
        {
            return Array.Empty<int>();
        }


        // Object Lifetime
        #region Data Access

        protected override void Create(Criteria criteria)
        {
            // The base runs first; the loads below then read IDDoc and the owner and user IDs.
            base.Create(criteria);
            LoadProperty<DocNumberCollection>(DocNumberCollectionProperty, DocNumberCollection.Get(this.IDDoc, this.GetObligatoryIDDocNumberTypeList()));
            LoadDocDateCollection();
            LoadProperty<DocTextCollection>(DocTextCollectionProperty, DocTextCollection.Get(this.IDDoc));
            // Unlike Fetch, no reference date is passed for the owner company.
            LoadProperty<ContactCompanyInfo>(OwnerCompanyInfoProperty, ContactCompanyInfo.Get(IDOwnerCompany));
            LoadProperty<ContactInfo>(OwnerBranchInfoProperty, ContactInfo.Get(IDOwnerBranch));
            LoadProperty<ContactInfo>(CreateUserInfoProperty, ContactInfo.Get(IDUserCreate));
        }

        protected override void Fetch(FetchCriteria fetchCriteria)
        {
            base.Fetch(fetchCriteria);
            LoadProperty<DocNumberCollection>(DocNumberCollectionProperty, DocNumberCollection.Get(this.IDDoc, this.GetObligatoryIDDocNumberTypeList()));
            LoadDocDateCollection();
            LoadProperty<DocTextCollection>(DocTextCollectionProperty, DocTextCollection.Get(this.IDDoc));
            // Uses the VAT date if one is set (not MinValue), else the document date. For example,
            // with no VAT date the company info is taken as of DOCDate. This line depends on
            // LoadDocDateCollection having run above.
            var refDate = this.DocDateCollection.VATDate != DateTime.MinValue ? this.DocDateCollection.VATDate : this.DocDateCollection.DOCDate;
            LoadProperty<ContactCompanyInfo>(OwnerCompanyInfoProperty, ContactCompanyInfo.Get(IDOwnerCompany, refDate));
            LoadProperty<ContactInfo>(OwnerBranchInfoProperty, ContactInfo.Get(IDOwnerBranch));
            LoadProperty<ContactInfo>(CreateUserInfoProperty, ContactInfo.Get(IDUserCreate));
        }


        protected internal override void Update()
        {
            // A document with no changes skips saving entirely, children included.
            if (!this.IsDirty) return;
            // The base record is saved before any child collection.
            base.Update();

            if (FieldManager.FieldExists(DocNumberCollectionProperty))
            {
                // New documents hand their IDDoc to each child collection so its rows are saved
                // under this document.
                if (this.IsNew)
                {
                    this.DocNumberCollection.IDDoc = this.IDDoc;
                }
                this.DocNumberCollection.Update();
            }
            if (FieldManager.FieldExists(DocDateCollectionProperty))
            {
                if (this.IsNew)
                {
                    this.DocDateCollection.IDDoc = this.IDDoc;
                }
                this.DocDateCollection.Update();
            }
            if (FieldManager.FieldExists(DocTextCollectionProperty))
            {
                if (this.IsNew)
                {
                    this.DocTextCollection.IDDoc = this.IDDoc;
                }
                this.DocTextCollection.Update();
            }
            if (FieldManager.FieldExists(DocContactRoleCollectionProperty))
            {
                if (this.IsNew)
                {
                    this.DocContactRoleCollection.IDDoc = this.IDDoc;
                }
                this.DocContactRoleCollection.Update();
            }
            // The number is assigned after all children are saved, and only for new documents or
            // when the document type field changed.
            if (this.IsNew || FieldManager.IsFieldDirty(Doc.IDDocTypeProperty))
            {
                SetDocNumber();
            }
        }



        #endregion
        #endregion

        #region DataPortal

        /// <summary>
        /// Protected so instances come from derived factory methods.
        /// </summary>
        protected DocEdit() { /* require use of factory method */ }

        /// <summary>
        /// Constructor used when the object is deserialized.
        /// </summary>
        protected DocEdit(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion


    }
}
