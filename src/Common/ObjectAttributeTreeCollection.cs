/*
 * Loads and saves the attribute tree for one object. Every factory overload builds a private
 * Criteria from the object ID, the object type, an attribute type (int.MinValue when none is
 * given) and a read-only flag (false unless passed). The rows come from the pObjectAttributeTree_S
 * procedure, and ObjectAttributeTree.Get turns each row into a child node. Assigning IDObject
 * pushes that value into every child. Saving walks the children, and each child decides for itself
 * whether to write. The _idObject field is carried across serialization by the OnGetState and
 * OnSetState overrides.
 */
#region using

using System;
using System.Threading.Tasks;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport.Client;

#endregion

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class ObjectAttributeTreeCollection : AvalancheX.Tools.TreeCollectionBase<ObjectAttributeTreeCollection, ObjectAttributeTree>
    {
        #region Properties

        /// <summary>
        /// Starts at int.MinValue, and the fetch path shown never assigns it, so it keeps that
        /// value until the setter is called.
        /// </summary>
        private int _idObject = int.MinValue;
        public int IDObject
        {
            get { return _idObject; }
            set
            {
                // Runs only when the value actually changes. For example, going from int.MinValue
                // to 42 sets IDObject to 42 on each current child, while assigning 42 again does
                // nothing.
                if (!_idObject.Equals(value))
                {
                    _idObject = value;
                    foreach (var item in this)
                        item.IDObject = _idObject;
                }
            }
        }

        #endregion

        #region Constructors

        private ObjectAttributeTreeCollection()
            : base() { }

        private ObjectAttributeTreeCollection(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
        #endregion

        #region Factory Methods

        /// <summary>
        /// These callback overloads start a fetch and report the result through the callback. This
        /// one passes int.MinValue for the attribute type and false for read-only.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ObjectAttributeTreeCollection>> callback, int idObject, int idObjectType)
        {
            DataPortal.BeginFetch(new Criteria(idObject, idObjectType, int.MinValue, false), callback);
        }

        public static void Get(EventHandler<DataPortalResult<ObjectAttributeTreeCollection>> callback, int idObject, int idObjectType, bool isReadOnly)
        {
            DataPortal.BeginFetch(new Criteria(idObject, idObjectType, int.MinValue, isReadOnly), callback);
        }

        public static void Get(EventHandler<DataPortalResult<ObjectAttributeTreeCollection>> callback, int idObject, int idObjectType, int idAttributeType)
        {
            DataPortal.BeginFetch(new Criteria(idObject, idObjectType, idAttributeType, false), callback);
        }

        /// <summary>
        /// The synchronous overloads go through the private Get(Criteria), which may load the data
        /// in-process instead of through the portal.
        /// </summary>
        public static ObjectAttributeTreeCollection Get(int idObject, int idObjectType)
        {
            return Get(new Criteria(idObject, idObjectType, int.MinValue, false));
        }

        public static Task<ObjectAttributeTreeCollection> GetAsync(int idObject, int idObjectType)
        {
            return DataPortal.FetchAsync<ObjectAttributeTreeCollection>(new Criteria(idObject, idObjectType, int.MinValue, false));
        }

        public static ObjectAttributeTreeCollection Get(int idObject, int idObjectType, bool isReadOnly)
        {
            return Get(new Criteria(idObject, idObjectType, int.MinValue, isReadOnly));
        }

        public static Task<ObjectAttributeTreeCollection> GetAsync(int idObject, int idObjectType, bool isReadOnly)
        {
            return DataPortal.FetchAsync<ObjectAttributeTreeCollection>(new Criteria(idObject, idObjectType, int.MinValue, isReadOnly));
        }

        public static ObjectAttributeTreeCollection Get(int idObject, int idObjectType, int idAttributeType)
        {
            return Get(new Criteria(idObject, idObjectType, idAttributeType, false));
        }

        public static Task<ObjectAttributeTreeCollection> GetAsync(int idObject, int idObjectType, int idAttributeType)
        {
            return DataPortal.FetchAsync<ObjectAttributeTreeCollection>(new Criteria(idObject, idObjectType, idAttributeType, false));
        }


        /// <summary>
        /// On the server, the method builds and fills the collection directly. Anywhere else it
        /// calls DataPortal.Fetch, which leads to DataPortalFetch and then to the same Fetch.
        /// </summary>
        static ObjectAttributeTreeCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var tmp = new ObjectAttributeTreeCollection();
                tmp.Fetch(criteria);
                return tmp;
            }

            return DataPortal.Fetch<ObjectAttributeTreeCollection>(criteria);
        }

        static Task<ObjectAttributeTreeCollection> GetAsync(Criteria criteria)
        {
            return DataPortal.FetchAsync<ObjectAttributeTreeCollection>(criteria);
        }
        #endregion

        #region Serialization

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);
            // Stored under the field's name, and OnSetState reads it back under that same key.
            info.AddValue(nameof(_idObject), _idObject);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            base.OnSetState(info);
            // The presence check means a payload without the key leaves _idObject at its initial
            // int.MinValue instead of failing.
            if (info.GetNameSet().Contains(nameof(_idObject)))
                _idObject = info.GetValue<int>(nameof(_idObject));
        }

        /// <summary>
        /// Gives the base class the same row-to-node factory that FetchCore uses.
        /// </summary>
        protected override Func<DataMap, ObjectAttributeTree> GetGetChildMethod()
        {
            return ObjectAttributeTree.Get;
        }

        #endregion

        #region Data Access

        private void Fetch(Criteria criteria)
        {
            FetchCore(criteria, ObjectAttributeTree.Get);
        }
        /// <summary>
        /// The three identifiers become the procedure parameters, and each returned row is passed
        /// to getChild. IsReadOnly is applied only after the rows have been loaded.
        /// </summary>
        private void FetchCore(Criteria criteria, Func<DataMap, ObjectAttributeTree> getChild)
        {
            var parameters = new DataMap
            {
                {(DataMapping)"IDObject", criteria.IDObject},
                {(DataMapping)"IDObjectType", criteria.IDObjectType},
                {(DataMapping)"IDAttributeType", criteria.IDAttributeType}
            };

            Fetch("pObjectAttributeTree_S", parameters, getChild, -1);
            IsReadOnly = criteria.IsReadOnly;
        }

        /// <summary>
        /// Runs the loop inside CollectionChangedBatch(false). Every child is visited, and the
        /// child's own dirty checks decide whether it writes anything.
        /// </summary>
        public void Update()
        {
            using (CollectionChangedBatch(false))
                foreach (ObjectAttributeTree item in this)
                    item.Update();
        }
        #endregion

        #region Sample Data Portal Method Implementations

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// All child writes share one transaction scope. Complete is reached only if every child
        /// Update returns without throwing.
        /// </summary>
        protected override void DataPortalUpdate()
        {
            using (var ctx = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                ctx.Complete();
            }
        }
        #endregion

        #region Nested Criteria Class

        /// <summary>
        /// Carries the fetch parameters through the data portal. Its setters are private and use
        /// LoadProperty, so the values cannot change after the constructor sets them.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Properties

            private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
            public int IDObject
            {
                get { return ReadProperty(IDObjectProperty); }
                private set { LoadProperty(IDObjectProperty, value); }
            }

            private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
            public int IDObjectType
            {
                get { return ReadProperty(IDObjectTypeProperty); }
                private set { LoadProperty(IDObjectTypeProperty, value); }
            }

            private static IPropertyInfo<int> IDAttributeTypeProperty = RegisterProperty<int>(p => p.IDAttributeType);
            public int IDAttributeType
            {
                get { return ReadProperty(IDAttributeTypeProperty); }
                private set { LoadProperty(IDAttributeTypeProperty, value); }
            }

            private static IPropertyInfo<bool> IsReadOnlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);
            public bool IsReadOnly
            {
                get { return ReadProperty(IsReadOnlyProperty); }
                private set { LoadProperty(IsReadOnlyProperty, value); }
            }

            #endregion

            /// <summary>
            /// The callers pass int.MinValue for idAttributeType when no attribute type is given,
            /// and this value is sent unchanged as the IDAttributeType parameter.
            /// </summary>
            public Criteria(int idObject, int idObjectType, int idAttributeType, bool isReadOnly)
            {
                IDObject = idObject;
                IDObjectType = idObjectType;
                IDAttributeType = idAttributeType;
                IsReadOnly = isReadOnly;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
        }
        #endregion
    }
}
