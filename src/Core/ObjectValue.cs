/*
 * Holds one decimal value of a given value type for an object, with no validation rules. New loads
 * the three fields from a Criteria, and Get loads them from a DataMap and marks the instance old.
 * Update and DeleteSelf are internal, so saving and deleting are driven by code in the same
 * assembly; there is no data portal override here.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed class ObjectValue : BusinessBase<ObjectValue>
    {
        private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
        public int IDObject
        {
            get => ReadProperty(IDObjectProperty);
            // The internal setter lets assembly code reassign the object id after creation.
            internal set => SetProperty(IDObjectProperty, value);
        }

        private static readonly IPropertyInfo<int> IDValueTypeProperty = RegisterProperty<int>(p => p.IDValueType);
        public int IDValueType
        {
            get => ReadProperty(IDValueTypeProperty);
            set => SetProperty(IDValueTypeProperty, value);
        }

        private static readonly IPropertyInfo<decimal> ValueProperty = RegisterProperty<decimal>(p => p.Value);
        public decimal Value
        {
            get => ReadProperty(ValueProperty);
            set => SetProperty(ValueProperty, value);
        }

        #region Validation Rules
        protected override void AddBusinessRules() { }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Fields are loaded, not set, so the new instance starts with exactly the given id, value
        /// type and value.
        /// </summary>
        internal static ObjectValue New(int idObject, int idValueType, decimal value)
        {
            var obj = new ObjectValue();
            obj.Create(new Criteria(idObject, idValueType, value));
            return obj;
        }

        internal static ObjectValue Get(DataMap map)
        {
            return new ObjectValue(map);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Builds an existing value from fetched columns.
        /// </summary>
        private ObjectValue(DataMap map)
        {
            Fetch(map);
        }

        private ObjectValue()
        {
            // Prevent direct creation.
        }

        private ObjectValue(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        #endregion

        #region Data Access - Create and Fetch

        /// <summary>
        /// Carries the three starting values into Create.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
            public int IDObject
            {
                get => ReadProperty(IDObjectProperty);
                private set => LoadProperty(IDObjectProperty, value);
            }

            private static readonly IPropertyInfo<int> IDValueTypeProperty = RegisterProperty<int>(p => p.IDValueType);
            public int IDValueType
            {
                get => ReadProperty(IDValueTypeProperty);
                private set => LoadProperty(IDValueTypeProperty, value);
            }

            private static readonly IPropertyInfo<decimal> ValueProperty = RegisterProperty<decimal>(p => p.Value);
            public decimal Value
            {
                get => ReadProperty(ValueProperty);
                private set => LoadProperty(ValueProperty, value);
            }

            public Criteria(int idObject, int idValueType, decimal value)
            {
                IDObject = idObject;
                IDValueType = idValueType;
                Value = value;
            }

            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        }

        private void Create(Criteria criteria)
        {
            LoadProperty(IDObjectProperty, criteria.IDObject);
            LoadProperty(IDValueTypeProperty, criteria.IDValueType);
            LoadProperty(ValueProperty, criteria.Value);
        }

        private void Fetch(DataMap map)
        {
            FetchValues(map);
            // MarkOld makes later saves and deletes treat this as an existing row.
            MarkOld();
        }
        #endregion

        #region Data Access - Insert, Update and Delete

        internal void Update()
        {
            // A clean instance is skipped. One that is dirty but not self-dirty writes nothing and
            // only reaches MarkOld.
            if (!IsDirty) return;
            if (IsSelfDirty)
            {
                // The map built here holds only the current user's IDUser. It goes to the call
                // together with the procedure name.
                var map = new DataMap
                {
                    {"IDUser", ApplicationContext.User.Identity.IDUser }
                };
                Update("pObjectValue_IU", map);
            }

            MarkOld();
        }

        internal void DeleteSelf()
        {
            // An instance that is new, or that is not dirty, returns without running the delete.
            if (!IsDirty || IsNew) return;
            var service = ServiceProvider.GetService<IPersister>();
            // The delete call receives the pair of IDObject and IDValueType.
            var map = new DataMap
            {
                {"IDObject", IDObject },
                {"IDValueType", IDValueType }
            };
            service.Execute("pObjectValue_D", map);
            // After the delete the instance is marked new, so a later Update would go through the
            // path for a new row.
            MarkNew();
        }
        #endregion
    }
}
