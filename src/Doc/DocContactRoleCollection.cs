/*
 * Holds the contact roles of one document, with at most one item per role type. Fetch reads the
 * stored rows for a positive document id and then makes sure every obligatory role type has an
 * item, creating missing ones and flagging each as obligatory. The AddNew methods reject the unset
 * value and any duplicate role type, build or load an item, and append it. Update sends all
 * deleted and changed items to the database in one batch call and only then resets their state;
 * DataPortalUpdate runs it inside a transaction scope.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Data;
using VECTON.Library.Properties;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;

namespace VELVITO.Library.Doc
{
    /// <summary>
    /// Business list of DocContactRole items that share one document id; IDDocContactRoleType is
    /// the key that keeps items unique.
    /// </summary>
    [Serializable]
    public sealed class DocContactRoleCollection : BusinessListBase<DocContactRoleCollection, DocContactRole>, ILogChange
    {
        /// <summary>
        /// int.MinValue is the "no value" marker in this code, the same marker that AddNew rejects
        /// for role types and that Update turns into DBNull for contacts.
        /// </summary>
        int _idDoc = int.MinValue;
        public int IDDoc
        {
            get => _idDoc;
            internal set
            {
                // Children are pushed the new id only on a real change, and every child gets it,
                // so the rows that Update builds from item.IDDoc all point at this document.
                if (!_idDoc.Equals(value))
                {
                    _idDoc = value;
                    foreach (DocContactRole item in this)
                        item.IDDoc = _idDoc;
                }
            }
        }

        public LogType LogType => LogType.BeforeSave | LogType.FullState;

        #region AddNew
        /// <summary>
        /// Applies the same two guards as the other AddNew overloads: int.MinValue throws
        /// ArgumentException, and an existing role type throws InvalidOperationException, so the
        /// list never holds two items of one type.
        /// </summary>
        public DocContactRole AddNew(int idDocContactRoleType)
        {
            if (idDocContactRoleType == int.MinValue)
                throw new ArgumentException(nameof(idDocContactRoleType));
            if (this.Any(i => i.IDDocContactRoleType == idDocContactRoleType))
                throw new InvalidOperationException($"IDDocContactRoleType {idDocContactRoleType} already exists.");
            DocContactRole result = DocContactRole.Get(IDDoc, idDocContactRoleType);
            Add(result);
            return result;
        }

        /// <summary>
        /// Unlike the one-argument overload, builds the item through DocContactRole.New, supplying
        /// the role type's icon from its dial entry and the object contact type derived from
        /// idContact.
        /// </summary>
        public DocContactRole AddNew(int idDocContactRoleType, int idContact)
        {
            if (idDocContactRoleType == int.MinValue)
                throw new ArgumentException(nameof(idDocContactRoleType));
            if (this.Any(i => i.IDDocContactRoleType == idDocContactRoleType))
                throw new InvalidOperationException($"IDDocContactRoleType {idDocContactRoleType} already exists.");
            DialEntry contactRoleTypeEntry = GetDocContactRoleTypeEntry(idDocContactRoleType);
            int idObjectContactType = GetIDContactObjectType(idContact);
            DocContactRole result = DocContactRole.New(IDDoc, idDocContactRoleType, contactRoleTypeEntry.Icon, idContact, idObjectContactType);
            Add(result);
            return result;
        }

        /// <summary>
        /// The read-only lock is lifted only when the caller asks for it and the list is actually
        /// read-only; otherwise the call goes straight through.
        /// </summary>
        public async Task<DocContactRole> AddNewAsync(int idDocContactRoleType, bool suppressReadOnly)
        {
            if (suppressReadOnly && IsReadOnly)
            {
                // StateBlock receives one lambda that clears IsReadOnly and one that sets it back
                // to true. Because the await sits inside the using, the lock is restored only
                // after the add has finished.
                using (new StateBlock(() => IsReadOnly = false, () => IsReadOnly = true))
                    return await AddNewAsync(idDocContactRoleType);
            }
            else
                return await AddNewAsync(idDocContactRoleType);
        }

        /// <summary>
        /// Asynchronous form of AddNew(int): the same guards apply, and DocContactRole.GetAsync
        /// produces the item.
        /// </summary>
        public async Task<DocContactRole> AddNewAsync(int idDocContactRoleType)
        {
            if (idDocContactRoleType == int.MinValue)
                throw new ArgumentException(nameof(idDocContactRoleType));
            if (this.Any(i => i.IDDocContactRoleType == idDocContactRoleType))
                throw new InvalidOperationException($"IDDocContactRoleType {idDocContactRoleType} already exists.");
            DocContactRole result = await DocContactRole.GetAsync(IDDoc, idDocContactRoleType);
            Add(result);
            return result;
        }

        private DialEntry GetDocContactRoleTypeEntry(int idDocContactRoleType)
        {
            Dial dial = GetContainerDial("DocContactRoleTypeX");
            return (DialEntry)dial.GetEntry("ID", idDocContactRoleType);
        }

        private int GetIDContactObjectType(int idContact)
        {
            // For the anonymous partner id the contact type code comes from the anonymous-partner
            // dial entry. Any other id gets its code from ContactTypeCommand.
            string contactTypeCode = idContact != CoreModule.PartnerIDAnonymous ? ContactTypeCommand.Execute(idContact) : ((PartnerAnonymousEntry)GetContainerDial("PartnerAnonymousX").GetEntry("ID", CoreModule.PartnerIDAnonymous)).ContactTypeCode;
            Dial dial = GetContainerDial("ObjectContactTypeX");
            // The code is then looked up by its "Code" column, and the entry's Value is cast to
            // the integer object contact type.
            return (int)dial.GetEntry("Code", contactTypeCode).Value;
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Non-blocking fetch through DataPortal.BeginFetch; the finished list or the error reaches
        /// the caller only through the callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<DocContactRoleCollection>> callback, int idDoc, int[] obligatoryIDDocContactRoleTypeList)
        {
            DataPortal.BeginFetch<DocContactRoleCollection>(new Criteria(idDoc, obligatoryIDDocContactRoleTypeList), callback);
        }

        public static DocContactRoleCollection Get(int idDoc, int[] obligatoryIDDocContactRoleTypeList)
        {
            return Get(new Criteria(idDoc, obligatoryIDDocContactRoleTypeList));
        }

        /// <summary>
        /// On the local client the list is fetched in-process. Otherwise DataPortal.Fetch is used,
        /// and that path reaches Fetch through the DataPortalFetch override.
        /// </summary>
        static DocContactRoleCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.LocalClient)
            {
                DocContactRoleCollection result = new DocContactRoleCollection();
                result.Fetch(criteria);
                return result;
            }
            return DataPortal.Fetch<DocContactRoleCollection>(criteria);
        }
        #endregion

        #region Constructors/State Serialization

        private DocContactRoleCollection() { /* require use of factory methods */ }

        private DocContactRoleCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }

        /// <summary>
        /// _idDoc is a plain field rather than a registered property, so it has to be written here
        /// and read back in OnSetState under the same "_idDoc" key.
        /// </summary>
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            info.AddValue("_idDoc", _idDoc);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            _idDoc = info.GetValue<int>("_idDoc");
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Carries the document id and the obligatory role-type list through the data portal; both
        /// are registered properties so they serialize with the criteria.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Property Info definitions

            static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
            public int IDDoc
            {
                get { return ReadProperty(IDDocProperty); }
                private set { LoadProperty(IDDocProperty, value); }
            }

            static IPropertyInfo<int[]> ObligatoryIDDocContactRoleTypeListProperty = RegisterProperty<int[]>(p => p.ObligatoryIDDocContactRoleTypeList);
            public int[] ObligatoryIDDocContactRoleTypeList
            {
                get { return ReadProperty(ObligatoryIDDocContactRoleTypeListProperty); }
                private set { LoadProperty(ObligatoryIDDocContactRoleTypeListProperty, value); }
            }
            #endregion

            public Criteria(int idDoc, int[] obligatoryIDDocContactRoleTypeList)
            {
                IDDoc = idDoc;
                ObligatoryIDDocContactRoleTypeList = obligatoryIDDocContactRoleTypeList;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }
        
        private void Fetch(Criteria criteria)
        {
            // A null list is treated as empty, so no obligatory items are added.
            int[] obligatoryIDDocContactRoleTypeList = criteria.ObligatoryIDDocContactRoleTypeList ?? new int[0];
            // Assigned to the field rather than through IDDoc, because no items exist yet that
            // would need the id pushed to them.
            _idDoc = criteria.IDDoc;
            // A non-positive id (for example an unsaved document) skips the database read, so the
            // list ends up holding only the obligatory placeholders.
            if (criteria.IDDoc > 0)
            {
                DataMap map = new DataMap(1)
                {
                    { "IDDoc", criteria.IDDoc }
                };
                // DocContactRole.Get is passed as the factory that turns each returned row into an
                // item.
                base.Fetch("pDocContactRole_Ext_S", map, DocContactRole.Get);
            }
            foreach (int idDocContactRoleType in obligatoryIDDocContactRoleTypeList)
            {
                //ako ne postoji ulog ga radi novi: to je bitno ukoliko nema nijih kadrova sa tipom uloga iz liste
                DocContactRole item = this.FirstOrDefault(i => i.IDDocContactRoleType == idDocContactRoleType);
                // Example: obligatory types [3, 5] with only type 3 stored gives an added item for
                // type 5; both items are then flagged obligatory.
                if (item == null)
                    Add(item = DocContactRole.Get(_idDoc, idDocContactRoleType));
                item.IsObligatory = true;
                // Rules are re-run after IsObligatory is set, so checks that depend on it see the
                // new value.
                item.CheckRules();
            }
        }

        internal void Update()
        {
            if (!IsDirty)
                return;
            // One row per changed role: IDObject is the document, IDType is the role type, and ID
            // is the contact, or DBNull.
            DataTable dtObject2ID = new DataTable("dtObject2ID");
            dtObject2ID.Columns.Add("IDObject", typeof(int));
            dtObject2ID.Columns.Add("IDType", typeof(int));
            dtObject2ID.Columns.Add("ID", typeof(int));
            // Deleted items that were never saved (IsNew) or are clean produce no row.
            DocContactRole[] deletedList = DeletedList.Where(p => p.IsDirty && !p.IsNew).ToArray();
            foreach (DocContactRole item in deletedList)
                dtObject2ID.Rows.Add(item.IDDoc, item.IDDocContactRoleType, DBNull.Value);

            DocContactRole[] dirtyList = this.Where(p => p.IsDirty).ToArray();
            // A kept item whose IDContact is int.MinValue sends DBNull, the same ID shape as a
            // deletion row.
            foreach (DocContactRole item in dirtyList)
                dtObject2ID.Rows.Add(item.IDDoc, item.IDDocContactRoleType, item.IDContact != int.MinValue ? (object)item.IDContact : DBNull.Value);
            // With nothing to send, no database call is made and the item states and DeletedList
            // stay unchanged.
            if (dtObject2ID.Rows.Count > 0)
            {
                IPersister persister = ServiceProvider.GetService<IPersister>();
                DataMap map = new DataMap(1)
                {
                    { "DocContactRoleTable", dtObject2ID }
                };
                // A single stored-procedure call handles the inserts, updates and deletions for
                // the whole list.
                persister.Execute("pDocContactRole_Batch_IUD", map, -1, true);
                // Item states are reset only after Execute returns. If it throws, the deleted and
                // dirty items stay as they were, so the save can be retried.
                foreach (DocContactRole item in deletedList)
                    item.DeleteSelfBatch();
                DeletedList.Clear();
                foreach (DocContactRole item in dirtyList)
                    item.UpdateBatch();
            }
        }
        #endregion

        #region DataPortal Hooks

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// ts.Complete is reached only when Update does not throw, so a failed batch never
        /// completes the scope.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            using (ITransactionScope ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                ts.Complete();
            }
        }
        #endregion
    }
}
