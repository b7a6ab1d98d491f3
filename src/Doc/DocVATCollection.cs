/*
 * Holds the VAT lines of one document, one line per tax VAT id, and saves them. The factory
 * methods either go through DataPortal when not running on the server, or build the list directly
 * and call Create or Fetch, which store the document id; Fetch also loads the rows through
 * "pDocVAT_S". SetDocVAT overwrites the line for a tax id and AddDocVAT adds to it, and both
 * create the line if it is absent. On save, Update deletes removed children, then sends every
 * dirty child as one table to "pDocVAT_Batch_IU" inside a transaction.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace VELVITO.Library.Doc
{
	[System.Serializable]
	public sealed class DocVATCollection : BusinessListBase<DocVATCollection, DocVAT>
    {
        #region Parent

        public IDocBiz Parent
        {
            get
            {
                // The "as" cast yields null when the parent does not implement IDocBiz.
                return (base.Parent as IDocBiz);
            }
        }
        #endregion
        #region Foreign Key Properties

        public Int32 IDDoc
        {
            get
            {
                return _idDoc;
            }
            internal set
            {
                // The new id is pushed to every child only when it changes, so children keep the
                // same IDDoc as the collection.
                if (!_idDoc.Equals(value))
                {
                    _idDoc = value;
                    foreach (DocVAT child in this)
                        child.IDDoc = _idDoc;
                }
            }
        }
        #endregion

        public void SetDocVAT(int idTaxVAT, decimal taxVATRate, decimal vatBase, decimal vatValue )
        {
			// Matching on both the current document id and the tax id means that if several lines
			// share the tax id, only the first is changed.
			var currentItem = this.Where(p => p.IDDoc == _idDoc && p.IDTaxVAT == idTaxVAT).FirstOrDefault();
            if (currentItem == null)
            {
				currentItem = DocVAT.New( _idDoc, idTaxVAT, taxVATRate, vatBase, vatValue);
				Add(currentItem);
			}
			else
            {
                // Values are replaced rather than added: an existing base of 100 set with 50
                // becomes 50.
                currentItem.VATBase = vatBase;
                currentItem.VATValue = vatValue;
                currentItem.TaxVATRate = taxVATRate;
            }
        }

        public void AddDocVAT(int idTaxVAT, decimal taxVATRate, decimal vatBase, decimal vatValue)
        {
            var currentItem = this.Where(p => p.IDDoc == _idDoc && p.IDTaxVAT == idTaxVAT).FirstOrDefault();
            if (currentItem == null)
            {
                currentItem = DocVAT.New(_idDoc, idTaxVAT, taxVATRate, vatBase, vatValue);
                Add(currentItem);
            }
            else
            {
                // Values accumulate instead: an existing base of 100 plus 50 becomes 150. The rate
                // is left unchanged, so the rate passed in only takes effect for a new line.
                currentItem.VATBase += vatBase;
                currentItem.VATValue += vatValue;
            }
        }

        #region Initialiation

        #region Constructors

        private DocVATCollection() { }

        private DocVATCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
        #endregion

        #region Methods

        #region Implementation of ISerializationState

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            // The document id is not part of the base list state, so it is stored explicitly, and
            // OnSetState reads it back under the same key.
            info.AddValue("_idDoc", _idDoc);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            _idDoc = info.GetValue<Int32>("_idDoc");
        }
        #endregion
        #region Factory Methods

        public static DocVATCollection New(Int32 idDoc)
        {
            return New(new Criteria(idDoc));
        }

        private static DocVATCollection New(Criteria criteria)
        {
            // Off the server, DataPortal runs the creation and reaches Create through
            // DataPortalCreate. On the server, the list is built in place.
            if (ApplicationContext.ExecutionLocation != ApplicationContext.ExecutionLocations.Server)
                return DataPortal.Create<DocVATCollection>(criteria);
            else
            {
                DocVATCollection tmp = new DocVATCollection();
                tmp.Create(criteria);
                return tmp;
            }
        }

        public static void Get(EventHandler<DataPortalResult<DocVATCollection>> callback, Int32 idDoc)
        {
            // Asynchronous fetch; the result or error is delivered to the callback.
            DataPortal.BeginFetch(new Criteria(idDoc), callback);
        }

        public static DocVATCollection Get(Int32 idDoc)
        {
            return Get(new Criteria(idDoc));
        }

        private static DocVATCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation != ApplicationContext.ExecutionLocations.Server)
                return DataPortal.Fetch<DocVATCollection>(criteria);
            else
            {
                DocVATCollection tmp = new DocVATCollection();
                tmp.Fetch(criteria);
                return tmp;
            }
        }

        #endregion
        #region Child Data Access Methods

        private void Create(Criteria criteria)
        {
            _idDoc = criteria.IDDoc;
        }

        private void Fetch(Criteria criteria)
        {
            _idDoc = criteria.IDDoc;
            // DocVAT.Get turns each loaded item into a child.
            Fetch("pDocVAT_S", criteria, v => DocVAT.Get(v));
        }

        internal void FillParameters(Dictionary<string, object> parameters, out DocVAT[] updateList)
        {
            // Only dirty children are sent. The array is returned so the caller can mark them
            // after its own save. When nothing is dirty, no table parameter is added.
            updateList = this.Where(p => p.IsDirty).ToArray();
            if (updateList.Length > 0)
            {
                // The column order must match the value order in Rows.Add. The Rate column holds
                // TaxVATRate.
                DataTable table = new DataTable("dtDocVAT");
                table.Columns.Add("IDDoc", typeof(Int32));
                table.Columns.Add("IDTaxVAT", typeof(Int32));
                table.Columns.Add("Rate", typeof(Decimal));
                table.Columns.Add("VATBase", typeof(Decimal));
                table.Columns.Add("VATValue", typeof(Decimal));

                foreach (DocVAT item in updateList)
                    table.Rows.Add(item.IDDoc, item.IDTaxVAT, item.TaxVATRate, item.VATBase,item.VATValue);

                parameters.Add("DocVATTable", table);
            }
        }

        internal void Update()
        {
            // Nothing is written when neither the list nor any child has changed.
            if (!IsDirty)
                return;

            using (this.CollectionChangedBatch())
            {
                foreach (var child in DeletedList)
                    child.DeleteSelf();
                // Clearing after the deletes keeps them from being repeated on the next save.
                DeletedList.Clear();
			  
				DocVAT[] updateList = this.Where(p => p.IsDirty).ToArray();
				if (updateList.Length > 0)
				{
					DataTable table = new DataTable("dtDocVAT");
					table.Columns.Add("IDDoc", typeof(Int32));
					table.Columns.Add("IDTaxVAT", typeof(Int32));
					table.Columns.Add("Rate", typeof(Decimal));
					table.Columns.Add("VATBase", typeof(Decimal));
					table.Columns.Add("VATValue", typeof(Decimal));

					foreach (DocVAT item in updateList)
						table.Rows.Add(item.IDDoc, item.IDTaxVAT, item.TaxVATRate, item.VATBase, item.VATValue);

					var persister = ServiceProvider.GetService<IPersister>();
					var args = new DataMap
					{
						{"DocVATTable", table }
					};
					// One call writes all dirty lines at once, as inserts or updates.
					persister.Execute("pDocVAT_Batch_IU", args);

					// Children are marked saved only after Execute returns. If it throws, they
					// stay dirty.
					foreach (var item in updateList)
						item.UpdateBatch();
				}
			}
        }


        #endregion
        #endregion

        #region DataPortal Methods

        /// <summary>
        /// Int32.MinValue marks that no document id has been set yet.
        /// </summary>
        private int _idDoc = Int32.MinValue;

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            /// <summary>
            /// The criteria carry only the document id, which Create and Fetch copy into _idDoc.
            /// </summary>
            private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
            public int IDDoc
            {
                get { return ReadProperty(IDDocProperty); }
                private set { LoadProperty(IDDocProperty, value); }
            }

            public Criteria(int idDoc)
            {
                IDDoc = idDoc;
            }
            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

      
		
		protected override void DataPortalCreate(object criteria)
		{
			Create((Criteria)criteria);
		}
		
		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}
		
        protected override void DataPortalUpdate()
        {
			using (var ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Update();
				// Complete is reached only when Update does not throw, so a failed delete or batch
				// leaves the transaction uncommitted.
				ts.Complete();
			}
        }
        #endregion
    }
}
