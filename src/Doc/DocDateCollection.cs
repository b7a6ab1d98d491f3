using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using VELVITO.Library.Core;

namespace VELVITO.Library.Doc {
    /// <summary>
    /// Represents the "pDocDate_Ext_S" database procedure result, as a collection
    /// of <see cref="DocDate" />.
    /// </summary>
    [Serializable]
    public sealed class DocDateCollection : BusinessListBase<DocDateCollection, DocDate>, ILogChange {

        #region Member Variables ###############################################

        /// <summary>
        /// int.MinValue marks a collection whose document id has not been set yet; Fetch overwrites
        /// it with the criteria id, which may itself be zero or negative for a new document.
        /// </summary>
        private int _idDoc = int.MinValue;

        /// <summary>
        /// Stays int.MinValue when the collection was fetched without a branch (IDBranch equal to
        /// int.MinValue), so callers must treat that value as "no limit loaded".
        /// </summary>
        private int _vatDateChangeMinDay = int.MinValue;

        #endregion

        #region Properties #####################################################

        /// <summary>
        /// Gets or internally sets the alue of the <c>IDDoc</c> property.
        /// The property is maintained in the complex object graph and is
        /// maintained by the dociment object.
        /// </summary>
        public int IDDoc {
            get => _idDoc;
            internal set {
                // Only a real change is pushed to the children, so assigning the same id twice
                // does not touch every DocDate and mark it dirty.
                if (!_idDoc.Equals(value)) {
                    _idDoc = value;
                    // 1) ITS CHANGED, ITS AN UPDATE
                    foreach (var i in this)
                        i.IDDoc = _idDoc;
                }
            }
        }

        /// <summary>
        /// Read-only; it is filled only in Fetch and is kept across serialization by OnGetState
        /// and OnSetState.
        /// </summary>
        public int VATDateChangeMinDay {
            get => _vatDateChangeMinDay;
        }

        #endregion

        #region Properties IDDateType ##########################################

        /// <summary>
        /// Gets or sets the value of the document date.
        /// 
        /// Corresponds to the database value [DOCDATE].
        /// </summary>
        public DateTime DOCDate {
            // All the typed date properties go through the string indexer, so an unknown code
            // reads as DateTime.MinValue and writing it adds an item with IDDateType int.MinValue.
            get => this["DOCDATE"];
            set => this["DOCDATE"] = value;
        }

        /// <summary>
        /// Gets or sets the value of the document tax date.
        /// 
        /// Corresponds to the database value [VATDATE].
        /// </summary>
        public DateTime VATDate {
            get => this["VATDATE"];
            set => this["VATDATE"] = value;
        }

        /// <summary>
        /// Gets or sets the value of the document due date.
        /// 
        /// Corresponds to the database value [PAYDATE].
        /// </summary>
        public DateTime PayDate {
            get => this["PAYDATE"];
            set => this["PAYDATE"] = value;
        }

        /// <summary>
        /// Gets or sets the value of the document validity date.
        /// 
        /// Corresponds to the database value [VALIDITYDATE].
        /// </summary>
        public DateTime ValidityDate {
            get => this["VALIDITYDATE"];
            set => this["VALIDITYDATE"] = value;
        }

        /// <summary>
        /// Gets or sets the value of the document delivery date.
        /// 
        /// Corresponds to the database value [DELIVERYDATE].
        /// </summary>
        public DateTime DeliveryDate {
            get => this["DELIVERYDATE"];
            set => this["DELIVERYDATE"] = value;
        }

        public DateTime B2BSendDate {
            get => this["B2BSENDDATE"];
            set => this["B2BSENDDATE"] = value;
        }

        #endregion

        #region Indexor ########################################################

        /// <summary>
        /// Sets or gets the value of the date of the document for
        /// the specified type of the document date.
        /// 
        /// For the possible values of the document date type see table [DocDateType]
        /// (/VelviTo_Library/Server/Business_Logic_Layer/VELVITO_DB/Scripts/Table/DocDateType.sql).
        /// </summary>
        public DateTime this[string code] {
            get {
                // DateTime.MinValue stands for "no date of this type", both when the code is
                // unknown and when no item exists for a known type.
                var result = DateTime.MinValue;
                var idDateType = GetDateTypeID(code);
                var docDate = this.FirstOrDefault(n => n.IDDateType == idDateType);
                if (docDate != null)
                    result = docDate.Date;
                return result;
            }
            set {
                var idDateType = GetDateTypeID(code);
                var docDate = this.FirstOrDefault(n => n.IDDateType == idDateType);
                // Setting a date for a missing type adds an item that is not obligatory and has no
                // upper bound (DateTime.MaxValue), unlike items added in Fetch from a
                // configuration.
                if (docDate == null) {
                    // 0) NOT EXISTS, NOT UPDATE, BUT ADD
                    Add(DocDate.Get(IDDoc, idDateType, value, false, DateTime.MaxValue));
                } else {
                    // 1) EXISTS , ITS UPDATE
                    docDate.Date = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the value <see cref="LogType.AfterUpdateBatch"/> from
        /// the <see cref="LogType">log type</see> enumeration.
        /// </summary>
        public LogType LogType => LogType.AfterUpdateBatch;

        /// <summary>
        /// Gets a document date 
        /// </summary>
        /// <returns>DateTime.MinValue if none exists</returns>
        public async Task<DateTime> GetDateAsync(string code) {
            // Unlike the indexer, this looks the type up through the asynchronous dial and takes
            // entry.ID instead of entry.Value, so the two paths resolve the id from different
            // fields of the entry.
            var idDateType = await GetDateTypeIDAsync(code);
            var d = this.FirstOrDefault(i => i.IDDateType == idDateType);
            return (d != null) ? d.Date : DateTime.MinValue;
        }

        /// <summary>
        /// Returns the identification code of the document date type for the specified code.
        /// </summary>
        private int GetDateTypeID(string code) {
            var entry = GetContainerDial("DocDateTypeX").GetEntry("Code", code);
            // int.MinValue is returned for an unknown code; it never matches a loaded item, so
            // lookups fall back to their "not found" result.
            return (entry != null) ? (int) entry.Value : Int32.MinValue;

        }

        /// <summary>
        /// Returns the identification code of the document date type for the specified code.
        /// </summary>
        private async Task<int> GetDateTypeIDAsync(string code) {
            var dial = await ToolSupport.GetDialAsync("DocDateTypeX");
            var entry = dial.GetEntry("Code", code);
            return (entry != null) ? entry.ID : Int32.MinValue;

        }

        /// <summary>
        /// Returns the dictionary of the document date type for the specified code.
        /// </summary>
        private DialEntry GetDateTypeEntry(string code) {
            var entry = GetContainerDial("DocDateTypeX").GetEntry("Code", code);
            return (DialEntry) entry;
        }

        /// <summary>
        /// Returns the collection of the error message for a such a field.
        /// </summary>
        /// <remarks>Corresponds to the <seealso cref="DocDate"/> business entity class.</remarks>
        internal IEnumerable GetErrors(string propertyName) {
            // The property name is upper-cased to match codes such as "VATDATE"; an unknown name
            // throws here because the entry is dereferenced without a null check.
            var idDateType = GetDateTypeEntry(propertyName.ToUpper()).ID;
            INotifyDataErrorInfo inner = this.FirstOrDefault(i => i.IDDateType == idDateType);
            // Errors are taken from the child's "Date" property, since each DocDate holds a single
            // date whatever its type.
            if (inner != null)
                return inner.GetErrors("Date");
            return Enumerable.Empty<string>();
        }

        #region Data Access ####################################################

        /// <summary>
        /// Asynchronously loads the document date collection for the specified document
        /// and branch and passes the result to the callback method.
        /// </summary>
        /// <param name="callback">Callback method.</param>
        /// <param name="idDoc">The identification code of the document.</param>
        public static void Get(EventHandler<DataPortalResult<DocDateCollection>> callback,
            int idDoc, int idBranch, DocDateConfiguration[] docDateConfigurationList) {
            var criteria = new Criteria(idDoc, idBranch, docDateConfigurationList);
            DataPortal.BeginFetch(criteria, callback);
        }

        /// <summary>
        /// Loads the document date collection for the specified document and branch.
        /// </summary>
        /// <param name="idDoc">The identification code of the document.</param>
        public static DocDateCollection Get(int idDoc, int idBranch, DocDateConfiguration[] docDateConfigurationList) {
            return Get(new Criteria(idDoc, idBranch, docDateConfigurationList));
        }

        /// <summary>
        /// Loads the document date collection directly on the server or through the data portal.
        /// </summary>
        private static DocDateCollection Get(Criteria criteria) {
            // On the server the fetch runs in-process; elsewhere it goes through the data portal,
            // which ends in DataPortalFetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) {
                var result = new DocDateCollection();
                result.Fetch(criteria);
                return result;
            }
            return DataPortal.Fetch<DocDateCollection>(criteria);
        }

        /// <summary>
        /// Asynchronously loads the document date collection for the specified document and branch.
        /// </summary>
        /// <param name="idDoc">The identification code of the document.</param>
        public static Task<DocDateCollection> GetAsync(int idDoc, int idBranch, DocDateConfiguration[] docDateConfigurationList) {
            var criteria = new Criteria(idDoc, idBranch, docDateConfigurationList);
            return DataPortal.FetchAsync<DocDateCollection>(criteria);
        }

        private DocDateCollection() {
            // prevent direct creation
        }

        #endregion

        #region Serialization ##################################################

        private DocDateCollection(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        protected override void OnGetState(SerializationInfo info) {
            base.OnGetState(info);
            info.AddValue("_idDoc", _idDoc);
            info.AddValue("_vatDateChangeMinDay", _vatDateChangeMinDay);
        }

        protected override void OnSetState(SerializationInfo info) {
            base.OnSetState(info);
            _idDoc = info.GetValue<int>("_idDoc");
            _vatDateChangeMinDay = info.GetValue<int>("_vatDateChangeMinDay");
        }

        #endregion

        #region Data Access - Criteria #########################################

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria> {

            private static readonly IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);

            public int IDDoc {
                get => ReadProperty(IDDocProperty);
                private set => LoadProperty(IDDocProperty, value);
            }

            private static readonly IPropertyInfo<int> IDBranchProperty = RegisterProperty<int>(p => p.IDBranch);

            public int IDBranch {
                get => ReadProperty(IDBranchProperty);
                private set => LoadProperty(IDBranchProperty, value);
            }

            private static readonly IPropertyInfo<DocDateConfiguration[]> DocDateConfigurationListProperty = RegisterProperty<DocDateConfiguration[]>(p => p.DocDateConfigurationList);

            public DocDateConfiguration[] DocDateConfigurationList {
                get => ReadProperty(DocDateConfigurationListProperty);
                private set => LoadProperty(DocDateConfigurationListProperty, value);
            }

            public Criteria(int idDoc, int idBranch, DocDateConfiguration[] docDateConfigurationList) {
                IDDoc = idDoc;
                IDBranch = idBranch;
                DocDateConfigurationList = docDateConfigurationList;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) {
            }
        }

        #endregion

        #region Data Access - Fetch ############################################

        private void Fetch(Criteria criteria) {
            
            var docDateConfigurationList = criteria.DocDateConfigurationList;
            // A null configuration list is treated as empty, so only the stored dates are loaded.
            if (docDateConfigurationList == null)
                docDateConfigurationList = new DocDateConfiguration[0];

            // Set the document's IDDoc
            _idDoc = criteria.IDDoc;

            // The tax date change limit is looked up only when a branch is given; int.MinValue
            // means no branch.
            if(criteria.IDBranch != int.MinValue)
                _vatDateChangeMinDay = DocDate.GetVATDateChangeMinDay(criteria.IDBranch);

            // Ids of zero or less mean the document is not stored yet, so the database is skipped
            // and only configured dates can be added.
            if (criteria.IDDoc > 0) {
                var args = new DataMap {
                    {"IDDoc", criteria.IDDoc},
                    {"LanguageCode", LanguageSupport.GetLanguageCode()}
                };

                Fetch("pDocDate_Ext_S", args, DocDate.Get);
            }

            foreach (var par in docDateConfigurationList) {
                var idDateType = par.IDDateType;
                var date = par.Date;
                var isObligatory = par.IsObligatory;
                var maxDate = par.MaxDate;
                var item = this.FirstOrDefault(i => i.IDDateType == idDateType);
                // A configured type without a stored date is added only when it carries a rule or
                // value: obligatory, a default date, or an upper bound. Example: not obligatory,
                // MinValue date and MaxValue bound adds nothing.
                var add = (item == null) && (isObligatory || date != DateTime.MinValue || maxDate != DateTime.MaxValue);
                if (item != null) {
                    // A stored date is kept; the configured date only fills a date that is still
                    // empty.
                    if (item.Date == DateTime.MinValue)
                        item.Date = date;
                    item.IsObligatory = isObligatory;
                    item.MaxDate = maxDate;
                    // Items already stored skip the tax date validation, while newly added items
                    // keep it; CheckRules then reruns the rules with the new obligation and bound.
                    item.SuppressVATDateValidation = true;
                    item.CheckRules();
                } else if (add) {
                    item = DocDate.Get(_idDoc, idDateType, date, isObligatory, maxDate);
                    Add(item);
                    item.CheckRules();
                }
            }
        }

        #endregion

        #region Data Access - Update ###########################################

        /// <summary>
        /// Deletes and saves are sent in one table to a single procedure call; a clean collection
        /// makes no database call.
        /// </summary>
        internal void Update() {
            //First check for changes in the collection
            if (!IsDirty) {
                return;
            }

            var dtObjectDate = new DataTable("dtObjectDate");
            dtObjectDate.Columns.Add("IDObject", typeof(int));
            dtObjectDate.Columns.Add("IDType", typeof(int));
            dtObjectDate.Columns.Add("Date", typeof(DateTime));

            //Then find all toBeDeleted records
            var toBeDeleted = DeletedList
                .Where(p => p.IsDirty && !(p.IsNew))
                .ToArray();

            foreach (var item in toBeDeleted) {
                // Table type parameter
                dtObjectDate.Rows.Add(item.IDDoc, item.IDDateType, DBNull.Value);
            }

            var toBeSaved = this
                .Where(p => p.IsDirty)
                .ToArray();

            foreach (var item in toBeSaved) {
                dtObjectDate.Rows.Add(item.IDDoc, item.IDDateType, item.Date);
            }

            // An empty table means no procedure call and no child state changes, even if the
            // collection reports dirty.
            if (dtObjectDate.Rows.Count > 0) {
                // Prepare db arguments
                var args = new DataMap {
                    { "DocDateTable", dtObjectDate }
                };

                var persister = ServiceProvider.GetService<IPersister>();
                persister.Execute("pDocDate_Batch_IUD", args);

                // Child states are reset only after the batch call returns, so a failing call
                // leaves deletes and dirty flags for a retry.
                foreach (var item in toBeDeleted) {
                    item.DeleteSelfBatch();
                }
                DeletedList.Clear();

                foreach (var item in toBeSaved) {
                    item.UpdateBatch();
                }
            }
        }

        protected override void DataPortalFetch(object criteria) {
            Fetch((Criteria) criteria);
        }

        protected override void DataPortalUpdate() {
            // Update runs inside a transaction scope; if Update throws, Complete is not reached.
            using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create()) {
                Update();
                ctx.Complete();
            }
        }

        #endregion
    }
}
