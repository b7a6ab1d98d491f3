/*
 * Holds the URLs of one object as a list of ObjectURL children and loads and saves them as a
 * group. Factory methods wrap the object id and a read-only flag in a Criteria. On the client they
 * create or fetch the list directly; otherwise they go through the DataPortal, whose Create and
 * Fetch overrides cast back to Criteria. The object id is kept in a plain field that is serialized
 * by hand and pushed to every child when it changes. Update deletes the removed children before
 * saving the rest, and DataPortalUpdate wraps the whole pass in one transaction scope.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System.Runtime.Serialization;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ObjectURLCollection : BusinessListBase<ObjectURLCollection, ObjectURL>, ILogChange
    {
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
            public int IDObject
            {
                get => ReadProperty(IDObjectProperty);
                private set => LoadProperty(IDObjectProperty, value);
            }

            private static readonly IPropertyInfo<bool> IsReadOnlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);
            public bool IsReadOnly
            {
                get => ReadProperty(IsReadOnlyProperty);
                private set => LoadProperty(IsReadOnlyProperty, value);
            }

            public Criteria(int idObject, bool isReadOnly)
            {
                IDObject = idObject;
                IsReadOnly = isReadOnly;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// int.MinValue marks a list that has not yet been created or fetched. AddNew called before
        /// that gives the child this id.
        /// </summary>
        private int _idObject = int.MinValue;
        public int IDObject
        {
            get => _idObject;
            set
            {
                // Setting the same id again returns early, so the children are not touched.
                if (_idObject.Equals(value)) return;
                _idObject = value;
                // Every current child is moved to the new id through ObjectURL's internal setter.
                foreach (var o in Items) o.IDObject = _idObject;
            }
        }

        public LogType LogType => LogType.Object;

        public ObjectURL AddNew()
        {
            // The child is created for the list's current object id and owned by the current user.
            var obj = ObjectURL.New(_idObject);
            Add(obj);
            return obj;
        }

        public static ObjectURLCollection New(int idObject)
        {
            // New lists are always writable; only Get takes a read-only flag.
            return New(new Criteria(idObject, false));
        }

        public static Task<ObjectURLCollection> NewAsync(int idObject)
        {
            // The async path always uses the DataPortal, whatever the execution location.
            return DataPortal.CreateAsync<ObjectURLCollection>(new Criteria(idObject, false));
        }

        private static ObjectURLCollection New(Criteria criteria)
        {
            // On the client the list is built locally without a DataPortal round trip.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var list = new ObjectURLCollection();
                list.Create(criteria);
                return list;
            }
            return DataPortal.Create<ObjectURLCollection>(criteria);
        }

        #region Get

        public static void Get(EventHandler<DataPortalResult<ObjectURLCollection>> callback, int idObject)
        {
            DataPortal.BeginFetch<ObjectURLCollection>(new Criteria(idObject, false), callback);
        }

        public static void Get(EventHandler<DataPortalResult<ObjectURLCollection>> callback, int idObject, bool isReadOnly)
        {
            DataPortal.BeginFetch<ObjectURLCollection>(new Criteria(idObject, isReadOnly), callback);
        }

        public static ObjectURLCollection Get(int idObject)
        {
            return Get(new Criteria(idObject, false));
        }

        public static Task<ObjectURLCollection> GetAsync(int idObject)
        {
            return DataPortal.FetchAsync<ObjectURLCollection>(new Criteria(idObject, false));
        }

        public static ObjectURLCollection Get(int idObject, bool isReadOnly)
        {
            return Get(new Criteria(idObject, isReadOnly));
        }

        public static Task<ObjectURLCollection> GetAsync(int idObject, bool isReadOnly)
        {
            return DataPortal.FetchAsync<ObjectURLCollection>(new Criteria(idObject, isReadOnly));
        }

        private static ObjectURLCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var list = new ObjectURLCollection();
                list.Fetch(criteria);
                return list;
            }
            // Off the client the DataPortal is called with the Criteria. DataPortalFetch casts it
            // back, so only Criteria instances are valid.
            return DataPortal.Fetch<ObjectURLCollection>(criteria);
        }

        private static Task<ObjectURLCollection> GetAsync(Criteria criteria)
        {
            return DataPortal.FetchAsync<ObjectURLCollection>(criteria);
        }
        #endregion

        #region Constructors

        private ObjectURLCollection() { }

        private ObjectURLCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            // _idObject is a plain field, not a registered property, so it has to be written to
            // the state explicitly.
            info.AddValue("_idObject", _idObject);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            // Older state without the entry leaves _idObject unchanged, which is int.MinValue in a
            // fresh instance.
            if (info.GetNameSet().Contains("_idObject")) _idObject = info.GetValue<int>("_idObject");
        }
        #endregion

        #region Data Access

        private void Create(Criteria criteria)
        {
            // Creating only records the object id; the list starts empty.
            _idObject = criteria.IDObject;
        }

        private void Fetch(Criteria criteria)
        {
            _idObject = criteria.IDObject;

            // The fetch sends the current user's IDOwner along with the object id.
            var map = new DataMap
            {
                {"IDObject", criteria.IDObject },
                {"IDOwner", ApplicationContext.User.Identity.IDOwner }
            };
            // ObjectURL.Get builds each row as an existing child.
            Fetch("pObjectURL_S", map, ObjectURL.Get);
            // The read-only flag is applied only after the rows have been loaded.
            IsReadOnly = criteria.IsReadOnly;
        }

        public void Update()
        {
            using (CollectionChangedBatch(false))
            {
                // Delete any removed child objects.
                foreach (ObjectURL child in DeletedList) child.DeleteSelf();
                // Clearing the list after the deletes means a second Update does not issue them
                // again.
                DeletedList.Clear();

                // Update any remaining items.
                foreach (var obj in this)
                {
                    // Each child skips itself when it is clean. New children receive their
                    // generated keys here.
                    obj.Update();
                }
            }
        }
        #endregion

        #region Data Portal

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
            // The deletes and the child saves share this one scope, because the children's Update
            // opens no scope of its own.
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                scope.Complete();
            }
        }
        #endregion
    }
}
