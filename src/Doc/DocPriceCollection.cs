/*
 * Holds the price lines of one document as a list of DocPrice objects, with a lazily built index
 * by DocPriceCode for lookups. The document ID is kept on the collection and pushed to every line
 * when it changes; it is serialized by hand, while the index is not serialized at all. Factory
 * methods build or load the list directly when running on the server, and otherwise go through the
 * data portal, whose callbacks route to Create and Fetch. Saving runs Update inside a transaction,
 * deleting removed lines before writing the remaining ones.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELVITO.Library.Doc
{
    [Serializable]
    [RunLocal(DataPortalOperation.Create)]
    public sealed class DocPriceCollection : BusinessListBase<DocPriceCollection, DocPrice>, ILogChange
    {
        /// <summary>
        /// Index by DocPriceCode, built lazily from the list and not serialized. AddNew keeps it
        /// current and removals reset it, but code changes do not update it. Building it throws if two lines
        /// share a code.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, DocPrice> _docPriceDictionary = null;
        
        /// <summary>
        /// Hides the base Parent, and yields null when the parent does not implement IDocBiz.
        /// </summary>
        public new IDocBiz Parent
        {
            get { return base.Parent as IDocBiz; }
        }

        private int _idDoc = int.MinValue;
        public int IDDoc
        {
            get { return _idDoc; }
            internal set 
            {
                // Only a real change touches the lines; each line then receives the new ID through
                // its internal setter.
                if (!_idDoc.Equals(value))
                {
                    _idDoc = value;
                    foreach (DocPrice docPrice in this)
                    {
                        docPrice.IDDoc = _idDoc;
                    }
                }
            }
        }

        public LogType LogType
        {
            get { return LogType.DocPrice; }
        }
       
        private Dictionary<string, DocPrice> DocPriceDictionary
        { 
            get
            {
                // Rebuilt from the current list whenever it has been reset, and after
                // deserialization.
                if (_docPriceDictionary == null)
                {
                    _docPriceDictionary = new Dictionary<string, DocPrice>();
                    foreach (DocPrice docPrice in this)
                    {
                        _docPriceDictionary.Add(docPrice.DocPriceCode, docPrice);
                    }
                }
                
                return _docPriceDictionary;
            } 
        }

        #region Indexer and Methods

        public bool DocPriceExists(string code)
        {
            return DocPriceDictionary.ContainsKey(code);
        }

        /// <summary>
        /// Unknown codes throw ArgumentOutOfRangeException, so call DocPriceExists first when a
        /// code may be missing.
        /// </summary>
        public DocPrice this[string code]
        {
            get
            {
                if (DocPriceExists(code))
                {
                    return DocPriceDictionary[code];
                }
                else
                {
                    throw new ArgumentOutOfRangeException("code");
                }
            }
        }

        /// <summary>
        /// Both amounts start at zero, and then at most one is set through its rounding setter:
        /// ValueInclVAT wins if given, otherwise ValueExclVAT. For example, AddNew(code, 10m, 8m)
        /// sets only ValueInclVAT, and AddNew(code) leaves both at zero.
        /// </summary>
        public DocPrice AddNew(string code, decimal valueInclVAT = decimal.MinValue, decimal valueExclVAT = decimal.MinValue)
        {
            DocPrice docPrice = DocPrice.New(_idDoc, code, decimal.Zero, decimal.Zero);
            // The index is updated before the list, so a code that already exists throws here and
            // the line is never added.
            DocPriceDictionary.Add(docPrice.DocPriceCode, docPrice);
            Add(docPrice);

            if (valueInclVAT != decimal.MinValue)
            {
                docPrice.ValueInclVAT = valueInclVAT;
            }
            else if (valueExclVAT != decimal.MinValue)
            {
                docPrice.ValueExclVAT = valueExclVAT;
            }

            return docPrice;
        }

        protected override void RemoveItem(int index)
        {
            // Dropping the index after a removal forces a rebuild from the remaining lines on the
            // next lookup.
            base.RemoveItem(index);
            _docPriceDictionary = null;
        }

        /// <summary>
        /// A code with no line counts as valid; otherwise the line's own validity is returned.
        /// </summary>
        public bool IsValidProperty(string code)
        {
            if (!DocPriceExists(code))
            {
                return true;
            }
            return this[code].IsValid;
        }
        #endregion

        #region Serialization Support

        /// <summary>
        /// _idDoc is not a registered property, so it is written and read by hand to survive
        /// transport.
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

        #region Factory Methods

        public static DocPriceCollection New(int idDoc)
        {
            return New(new Criteria(idDoc));
        }

        /// <summary>
        /// On the server the object is built directly. Elsewhere the data portal creates it, and
        /// that path ends in DataPortalCreate.
        /// </summary>
        private static DocPriceCollection New(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                DocPriceCollection obj = new DocPriceCollection();
                obj.Create(criteria);
                return obj;
            }
            else
            {
                return DataPortal.Create<DocPriceCollection>(criteria);
            }
        }

        /// <summary>
        /// Asynchronous variant: the result arrives through the callback.
        /// </summary>
        public static void Get(System.EventHandler<DataPortalResult<DocPriceCollection>> callback, int idDoc)
        {
            DataPortal.BeginFetch(new Criteria(idDoc), callback);
        }

        public static DocPriceCollection Get(int idDoc)
        {
            return Get(new Criteria(idDoc));
        }

        private static DocPriceCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                DocPriceCollection obj = new DocPriceCollection();
                obj.Fetch(criteria);
                return obj;
            }
            else
            {
                return DataPortal.Fetch<DocPriceCollection>(criteria);
            }
        }

        #endregion

        #region Constructors

        private DocPriceCollection() { /* require use of factory method */ }

        #endregion

        #region Serialization Support

        private DocPriceCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Factory methods (server side)

        private void Create(Criteria criteria)
        {
            _idDoc = criteria.IDDoc;
        }

        /// <summary>
        /// Rows from pDocPrice_S are turned into lines by DocPrice.Get, which marks each one as
        /// already stored.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            _idDoc = criteria.IDDoc;

            Fetch("pDocPrice_S", criteria, DocPrice.Get);
        }

        /// <summary>
        /// Deletions come first, and DeletedList is cleared so the same lines are not deleted
        /// again. Then every remaining line saves itself if it is dirty. Both loops run inside one
        /// CollectionChangedBatch.
        /// </summary>
        internal void Update()
        {
            using (CollectionChangedBatch())
            {
                foreach (DocPrice docPrice in DeletedList)
                {
                    docPrice.DeleteSelf();
                }

                DeletedList.Clear();

                foreach (DocPrice docPrice in this)
                {
                    docPrice.Update();
                }
            }
        }
        #endregion       

        #region DataPortal partial methods
              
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
            // tx.Complete runs only after Update returns, so an exception from any line leaves the
            // transaction uncompleted.
            using (var tx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();

                tx.Complete();
            }
        }
        #endregion

        #region Criteria

        /// <summary>
        /// Carries only the document ID, for both create and fetch.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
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
        #endregion
    }
}
