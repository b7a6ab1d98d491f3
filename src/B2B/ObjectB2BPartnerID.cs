/*
 * Represents one partner identifier of a given type attached to an object, holding its value plus
 * read-only state, version and partner type code. Instances come from two places. New loads the
 * owner id, the id type and the value from a private Criteria. Get fills an instance from a
 * DataMap and marks it old. Value changes go through SetValue. Update writes a changed object
 * through the pObjectB2BPartnerID_IUD procedure and then marks it old.
 */
namespace VELVITO.Library.B2B
{
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Serialization;
    using AvalancheX.Data;
    using System;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;

    #region Element

    [Serializable]
    public sealed class ObjectB2BPartnerID : BusinessBase<ObjectB2BPartnerID>
    {
        #region Business Methods

        #region Properties

        #region IDObject

        private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
        public int IDObject
        {
            get { return ReadProperty<int>(IDObjectProperty); }
            internal set { SetProperty<int>(IDObjectProperty, value); }
        }

        #endregion

        #region IDState

        /// <summary>
        /// IDState, Version and B2BPartnerTypeCode carry Insert(false) and Update(false) metadata
        /// and have no setter. In this code they receive values only from FetchValues when a row is
        /// fetched.
        /// </summary>
        private static IPropertyInfo<int> IDStateProperty = RegisterProperty<int>(p => p.IDState, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDState
        {
            get { return ReadProperty<int>(IDStateProperty); }
        }

        #endregion

        #region Version

        private static IPropertyInfo<int> VersionProperty = RegisterProperty<int>(p => p.Version, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int Version
        {
            get { return ReadProperty<int>(VersionProperty); }
        }

        #endregion

        #region IDB2BPartnerIDType

        /// <summary>
        /// This has no setter, so it is fixed either by Create or by a fetch.
        /// </summary>
        private static IPropertyInfo<int> IDB2BPartnerIDTypeProperty = RegisterProperty<int>(p => p.IDB2BPartnerIDType);
        public int IDB2BPartnerIDType
        {
            get { return ReadProperty<int>(IDB2BPartnerIDTypeProperty); }
        }

        #endregion

        #region B2BPartnerTypeCode

        private static IPropertyInfo<string> B2BPartnerTypeCodeProperty = RegisterProperty<string>(p => p.B2BPartnerTypeCode, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string B2BPartnerTypeCode
        {
            get { return ReadProperty<string>(B2BPartnerTypeCodeProperty); }
        }

        #endregion

        #region Value

        private static IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value);
        public string Value
        {
            get { return ReadProperty<string>(ValueProperty); }
        }

        /// <summary>
        /// Compares with string.Equals first, so an equal value, including null against null, never
        /// reaches SetProperty. Outside Create and fetch, this method is the only writer of Value.
        /// </summary>
        public void SetValue(string value)
        {
            if (!string.Equals(ReadProperty(ValueProperty), value))
            {
                SetProperty<string>(ValueProperty, value);
            }
        }

        #endregion


        #region Calculations

        /// <summary>
        /// No business rules are registered for this type.
        /// </summary>
        protected override void AddBusinessRules()
        { }

        #endregion

        #endregion

        #region Factory Methods

        /// <summary>
        /// Builds the object locally without DataPortal. The owner id, id type and value are put in
        /// a Criteria, which Create then loads into the properties with LoadProperty.
        /// </summary>
        internal static ObjectB2BPartnerID New(int idObject, int idB2BPartnerIDType, string value)
        {
            var obj = new ObjectB2BPartnerID();

            obj.Create(new Criteria(idObject, idB2BPartnerIDType, value));

            return obj;
        }

        /// <summary>
        /// Wraps a row map supplied by the caller's own fetch. The constructor passes it to Fetch,
        /// which marks the result old.
        /// </summary>
        internal static ObjectB2BPartnerID Get(DataMap map)
        {
            return new ObjectB2BPartnerID(map);
        }

        #endregion

        #region Construction

        private ObjectB2BPartnerID()
        { }

        private ObjectB2BPartnerID(DataMap map)
        {
            this.Fetch(map);
        }

        #endregion

        #endregion

        #region Data Access

        #region Serialization
        private ObjectB2BPartnerID(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion
        #region DataPortal Criteria

        /// <summary>
        /// Carries the three creation values from New into Create.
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
            private static IPropertyInfo<int> IDB2BPartnerIDTypeProperty = RegisterProperty<int>(p => p.IDB2BPartnerIDType);
            public int IDB2BPartnerIDType
            {
                get { return ReadProperty(IDB2BPartnerIDTypeProperty); }
                private set { LoadProperty(IDB2BPartnerIDTypeProperty, value); }
            }

            private static IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value);
            public string Value
            {
                get { return ReadProperty<string>(ValueProperty); }
                private set { LoadProperty<string>(ValueProperty, value); }
            }

            #endregion
            #region Construction

            public Criteria(int idObject, int idB2BPartnerIDType, string value)
            {
                this.IDObject = idObject;
                this.IDB2BPartnerIDType = idB2BPartnerIDType;
                this.Value = value;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            { }

            #endregion
        }

        #endregion

        #region Create

        private void Create(Criteria criteria)
        {
            this.LoadProperty<int>(IDObjectProperty, criteria.IDObject);
            this.LoadProperty<int>(IDB2BPartnerIDTypeProperty, criteria.IDB2BPartnerIDType);
            this.LoadProperty<string>(ValueProperty, criteria.Value);
        }

        #endregion

        #region Fetch

        /// <summary>
        /// MarkOld follows FetchValues, so a freshly read row counts as an existing record rather
        /// than a new one.
        /// </summary>
        private void Fetch(DataMap map)
        {
            this.FetchValues(map);
            this.MarkOld();
        }

        #endregion

        #region Update

        /// <summary>
        /// A clean object returns at once. Only a self-dirty object calls the procedure, but
        /// MarkOld runs for any dirty object, so after this call the object is treated as saved.
        /// </summary>
        internal void Update()
        {
            if (!this.IsDirty) return;

            if (this.IsSelfDirty)
            {
                this.Update("pObjectB2BPartnerID_IUD", -1, true);
            }

            this.MarkOld();
        }

        #endregion

        #endregion
    }

    #endregion
}
