/*
 * Holds the numbers of one document, at most one entry per number type through SetNumber and
 * Fetch, and saves them in a single batch call. Fetch loads stored rows for a positive document
 * id, then makes sure each type in the obligatory list has an entry that is flagged and
 * rule-checked. Update gathers deleted and changed entries into one table and runs
 * pDocNumber_Batch_IUD. After that call returns, it resets each child's state through the Batch
 * methods of DocNumber. The document id is carried through custom serialization.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed class DocNumberCollection : AvalancheX.BusinessListBase<DocNumberCollection, DocNumber>, ILogChange
    {
        /// <summary>
        /// Stays int.MinValue until a fetch or the setter assigns a document id.
        /// </summary>
        private int _idDoc = int.MinValue;
        public int IDDoc
        {
            get { return _idDoc; }
            internal set
            {
                // A changed id is pushed down to every child, so entries created before the id was
                // known pick it up; assigning the same value again does nothing.
                if (!_idDoc.Equals(value))
                {
                    _idDoc = value;
                    foreach (var item in this)
                        item.IDDoc = _idDoc;
                }
            }
        }

        public ObjectLogging.LogType LogType => ObjectLogging.LogType.Document;

        #region Business Methods

        /// <summary>
        /// adds/sets or clears the DocNumber entry
        /// </summary>
        /// <param name="idDocNumberType">IDDocNumberType</param>
        /// <param name="number">may equal 'null' or 'String.Empty', which in case an existing DocNumber entry is cleared and no new entry is added</param>
        /// <param name="markOld">marks the child object old</param>
        public void SetNumber(int idDocNumberType, string number, bool markOld = false)
        {
            // Example: with no entry for type 3, SetNumber(3, "A1") adds and sets one, while
            // SetNumber(3, null) adds nothing; with an entry present, null or empty is written
            // into it and the entry stays.
            var docNumber = this.FirstOrDefault(dn => dn.IDDocNumberType == idDocNumberType);
            if (docNumber == null && !string.IsNullOrEmpty(number))
                Add(docNumber = DocNumber.Get(_idDoc, idDocNumberType));
            docNumber?.SetNumber(number, markOld);
        }

        public string GetNumber(int idDocNumberType)
        {
            // A missing type yields an empty string, but an existing entry's Number may still be
            // null.
            string retVal = string.Empty;
            DocNumber docNumber = this.FirstOrDefault(dn => dn.IDDocNumberType == idDocNumberType);
            if (docNumber != null)
                retVal = docNumber.Number;
            return retVal;
        }
        #endregion

        #region Factory Methods

        public static void Get(EventHandler<DataPortalResult<DocNumberCollection>> callback, int idDoc, int[] obligatoryIDDocNumberTypeList)
        {
            DataPortal.BeginFetch<DocNumberCollection>(new Criteria(idDoc, obligatoryIDDocNumberTypeList), callback);
        }

        public static DocNumberCollection Get(int idDoc, int[] obligatoryIDDocNumberTypeList)
        {
            return Get(new Criteria(idDoc, obligatoryIDDocNumberTypeList));
        }

        private static DocNumberCollection Get(Criteria criteria)
        {
            // On the server the collection is fetched in place; elsewhere the data portal takes
            // the criteria and reaches Fetch through DataPortalFetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                DocNumberCollection child = new DocNumberCollection();
                child.Fetch(criteria);
                return child;
            }
            else
                return DataPortal.Fetch<DocNumberCollection>(criteria);
        }

        private DocNumberCollection() { }
        private DocNumberCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion

        #region Serialization Handling
        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            // The key must match the one read in OnSetState.
            info.AddValue("_idDoc", _idDoc);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            // get private field values
            base.OnSetState(info);
            _idDoc = info.GetValue<int>("_idDoc");
        }
        #endregion

        #region Server interface code
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
            public int IDDoc
            {
                get { return ReadProperty(IDDocProperty); }
                private set { LoadProperty(IDDocProperty, value); }
            }

            private static IPropertyInfo<int[]> ObligatoryIDDocNumberTypeListProperty = RegisterProperty<int[]>(p => p.ObligatoryIDDocNumberTypeList);
            public int[] ObligatoryIDDocNumberTypeList
            {
                get { return ReadProperty(ObligatoryIDDocNumberTypeListProperty); }
                private set { LoadProperty(ObligatoryIDDocNumberTypeListProperty, value); }
            }

            public Criteria(int idDoc, int[] obligatoryIDDocNumberTypeList)
            {
                IDDoc = idDoc;
                ObligatoryIDDocNumberTypeList = obligatoryIDDocNumberTypeList;
            }
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        private void Fetch(Criteria criteria)
        {
            // A null obligatory list is treated as empty.
            var obligatoryIDDocNumberTypeList = criteria.ObligatoryIDDocNumberTypeList ?? new int[0];

            _idDoc = criteria.IDDoc;

            // Ids of zero or below skip the database, so a new document starts with only the
            // obligatory blanks.
            if (criteria.IDDoc > 0)
            {
                var map = new DataMap
                {
                    {"IDDoc", criteria.IDDoc }
                };
                Fetch<DataMap, DocNumber>("pDocNumber_Ext_S", map, DocNumber.Get);
            }

            //add empty entries for the obligatory types
            foreach (int idDocNumberType in obligatoryIDDocNumberTypeList)
            {
                // A duplicate type id in the list finds the entry added on the earlier pass, so no
                // second entry is created.
                DocNumber item = this.FirstOrDefault(i => i.IDDocNumberType == idDocNumberType);
                if (item == null)
                    Add(item = DocNumber.Get(_idDoc, idDocNumberType));
                item.IsObligatory = true;
                // Checking rules now makes an empty obligatory entry fail validation straight
                // after the fetch.
                item.CheckRules();
            }
        }

        internal void Update()
        {
            if (!IsDirty)
                return;

            DataTable dtDocNumber = new DataTable("dtObjectCode");
            dtDocNumber.Columns.Add("IDObject", typeof(int));
            dtDocNumber.Columns.Add("IDType", typeof(int));
            dtDocNumber.Columns.Add("Code", typeof(string));

            // Only deleted entries that are dirty and not new produce a row, and their Code is
            // sent as DBNull.
            var delList = DeletedList.Where(p => p.IsDirty && !p.IsNew).ToArray();
            foreach (var item in delList)
            {
                dtDocNumber.Rows.Add(new object[] { item.IDDoc, item.IDDocNumberType, DBNull.Value });
            }

            // Dirty entries send their Number, which may be null or empty after SetNumber cleared
            // it.
            var updList = this.Where(p => p.IsDirty).ToArray();
            foreach (var item in updList)
            {
                dtDocNumber.Rows.Add(new object[] { item.IDDoc, item.IDDocNumberType, item.Number });
            }

            if (dtDocNumber.Rows.Count <= 0)
                return;

            var persister = ServiceProvider.GetService<IPersister>();
            var map = new DataMap
            {
                {"DocNumberTable", dtDocNumber }
            };
            // Child states are reset only after this call returns; if it throws, entries keep
            // their state and DeletedList is kept.
            persister.Execute("pDocNumber_Batch_IUD", map, timeout: -1, enableRuleProcessing: true);

            foreach (var item in delList)
                item.DeleteSelfBatch();
            // Deleted entries are marked new first and then dropped, so a later Update does not
            // send them again.
            DeletedList.Clear();

            foreach (var item in updList)
                item.UpdateBatch();
        }

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // The scope is completed only if Update finishes without an exception.
            using (ITransactionScope ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                ts.Complete();
            }
        }
        #endregion
    }
}
