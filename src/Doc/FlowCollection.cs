/*
 * Holds a document's flows as a tree and ties each one to the document id kept in _idDoc. Create
 * and Fetch take that id from CreateCriteria, the IDDoc setter copies it into every flow, and
 * OnGetState and OnSetState carry it through serialization. Update deletes removed flows first and
 * then saves the remaining ones. DataPortalUpdate runs that work inside a transaction scope.
 */
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Tools;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace VELVITO.Library.Doc
{
    [Serializable()]
    public abstract class FlowCollection<T,C> : TreeCollectionBase<T,C>  
        where T : FlowCollection<T,C>  
        where C : Flow<C>, ITree
    {
        

        /// <summary>
        /// int.MinValue means no document is assigned yet. RootFlows uses the same value on
        /// IDParent to mean a flow has no parent.
        /// </summary>
        protected int _idDoc = int.MinValue;


        internal virtual int GetRowIndex(int rowNumber)
        {
            // An empty collection returns -1. A non-empty collection with no leaf flows returns 0.
            if (this.Count == 0)
            {
                return -1;
            }

            var i = 0;
            // Counts leaf flows (no children) in RowNumber order, up to and including the match,
            // so the result is a 1-based position. For example, leaf rows 10, 20 and 30 with
            // rowNumber 20 return 2. If no leaf matches, the result is the leaf count.
            foreach (var fi in this.Where(f => f.ChildFlows == null || f.ChildFlows.Count() <= 0).OrderBy(f => f.RowNumber))
            {
                i++;
                if(fi.RowNumber == rowNumber)
                {
                    break;
                }
            }

            return i;
        }


        public virtual int GetNewRowNumber()
        {
            if (this.Count == 0)
            {
                return 10;
            }

            // Rows 10 and 30 give 40. The first row of an empty collection is 10.
            return this.Max(fi => fi.RowNumber) + 10;
        }


        public virtual int IDDoc
        {
            get
            {
                return _idDoc;
            }
            set
            {
                _idDoc = value;

                foreach (var item in this)
                {
                    // Each flow's own SuppressReadOnly value is saved, forced to true for the
                    // IDDoc write, and then restored.
                    var suppressReadOnly = item.SuppressReadOnly;
                    item.SuppressReadOnly = true;

                    item.IDDoc = _idDoc;

                    item.SuppressReadOnly = suppressReadOnly;
                }
            }
        }


        public C[] RootFlows
        {
            get { return this.Where(f=>f.IDParent == int.MinValue).ToArray(); }
        }


        protected FlowCollection()
        { }


        protected FlowCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }


        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);

            // This key must match the one read in OnSetState.
            info.AddValue("_idDoc", _idDoc);
        }


        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);

            _idDoc = info.GetValue<int>("_idDoc");
        }


        [Serializable()]
        protected class CreateCriteria : CriteriaBase<CreateCriteria>
        {
            public int IDDoc
            {
                get { return ReadProperty(IDDocProperty); }
                private set { LoadProperty(IDDocProperty, value); }
            }
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);


            public int[] IDFlowList
            {
                get { return ReadProperty(IDFlowListProperty); }
                private set { LoadProperty(IDFlowListProperty, value); }
            }
            private static AvalancheX.Business.FieldManager.IPropertyInfo<int[]> IDFlowListProperty = RegisterProperty<int[]>(p => p.IDFlowList);


            /// <summary>
            /// Without arguments, the criteria hold int.MinValue and a null flow list.
            /// </summary>
            public CreateCriteria(int idDoc = int.MinValue, int[] idFlowList = null)
            {
                IDDoc = idDoc;

                IDFlowList = idFlowList;
            }

            protected CreateCriteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }
        }




        protected virtual void Create(CreateCriteria criteria)
        {
            _idDoc = criteria.IDDoc;
        }


        protected virtual void Fetch(CreateCriteria criteria)
        {
            _idDoc = criteria.IDDoc;
        }


        public virtual void Update()
        {
            using (CollectionChangedBatch())
            {
                // Removed flows are deleted before the others are saved. The list is then cleared
                // so a later Update does not delete them again.
                foreach (var flow in DeletedList)
                {
                    flow.DeleteSelf();
                }
                DeletedList.Clear();

                // Flows are saved in the order GetItemsOrderedForUpdate returns, not their list
                // order.
                foreach (var flow in GetItemsOrderedForUpdate())
                {
                    flow.Update();
                }
            }
        }


        #region Data Access

        protected override void DataPortalCreate(object criteria)
        {
            // Criteria of any other type make this cast throw InvalidCastException.
            Create((CreateCriteria)criteria);
        }


        protected override void DataPortalFetch(object criteria)
        {
            Fetch((CreateCriteria)criteria);
        }


        protected override void DataPortalUpdate()
        {
            using (var tsf = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();

                // Complete is reached only if Update returns normally. If Update throws, the scope
                // is disposed without being completed.
                tsf.Complete();
            }
        }

        #endregion
    }
}
