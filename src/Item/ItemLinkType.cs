/*
 * Defines one entry in a dial of item link types, with a read-only key, a code, from and to names,
 * a link-type string and a rate flag. An entry comes from one of three routes: New for an empty
 * entry, the internal Get(DataMap) used when a collection builds its rows, or Get/GetAsync by key.
 * Get/GetAsync wrap the key in the nested Criteria and load the entry either in this process or
 * through the data portal. After the base has read a map, FetchValues copies the key and code into
 * the base entry's ID and Code.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using System;
using System.Linq.Expressions;

namespace VELVITO.Library.Item
{
    [Serializable]
    public sealed class ItemLinkType : AvalancheX.Tools.DialEntryBase<ItemLinkType>
    {
        #region Business Properties

        #region IDItemLinkType

        /// <summary>
        /// Marked as the key through PropertyMetadata.Key. The public property has no setter, so
        /// its value only arrives when the entry is loaded.
        /// </summary>
        private static IPropertyInfo<int> IDItemLinkTypeProperty = RegisterProperty<int>(p => p.IDItemLinkType, new PropertyMetadata.Key());

        public int IDItemLinkType
        {
            get { return ReadProperty<int>(IDItemLinkTypeProperty); }
        }

        #endregion

        #region CodeItemLinktype

        private static IPropertyInfo<string> CodeItemLinkTypeProperty = RegisterProperty<string>(p => p.CodeItemLinkType);

        public string CodeItemLinkType
        {
            get { return ReadProperty<string>(CodeItemLinkTypeProperty); }
            set { SetProperty<string>(CodeItemLinkTypeProperty, value); }
        }

        #endregion

        #region NameFrom

        private static IPropertyInfo<string> NameFromProperty = RegisterProperty<string>(p => p.NameFrom);

        public string NameFrom
        {
            get { return ReadProperty(NameFromProperty); }
            set { SetProperty<string>(NameFromProperty, value); }
        }

        #endregion

        #region NameTo

        private static IPropertyInfo<string> NameToProperty = RegisterProperty<string>(p => p.NameTo);

        public string NameTo
        {
            get { return ReadProperty<string>(NameToProperty); }
            set { SetProperty<string>(NameToProperty, value); }
        }

        #endregion

        #region LinkType

        private static IPropertyInfo<string> LinkTypeProperty = RegisterProperty<string>(p => p.LinkType);

        public string LinkType
        {
            get { return ReadProperty<string>(LinkTypeProperty); }
            set { SetProperty<string>(LinkTypeProperty, value); }
        }

        #endregion

        #region HasRate

        private static IPropertyInfo<bool> HasRateProperty = RegisterProperty<bool>(p => p.HasRate);

        public bool HasRate
        {
            get { return ReadProperty<bool>(HasRateProperty); }
            set { SetProperty<bool>(HasRateProperty, value); }
        }

        #endregion

        /// <summary>
        /// Joins the two names with a spaced dash. For example, NameFrom "A" and NameTo "B" give "A
        /// - B". A null name is formatted as empty text, so a null NameFrom gives " - B".
        /// </summary>
        public override string DisplayText
        {
            get
            {
                return string.Format("{0} - {1}", NameFrom, NameTo);
            }
        }

        #endregion

        #region Factory Methods

        public static ItemLinkType New()
        {
            return new ItemLinkType();
        }


        /// <summary>
        /// The collection uses this overload to build each entry from a data row, and the map
        /// constructor passes the row on to the base.
        /// </summary>
        internal static ItemLinkType Get(AvalancheX.Data.DataMap map)
        {
            return new ItemLinkType(map);
        }

        public static ItemLinkType Get(int idItemLinkType) 
        {
            return Get(new Criteria(idItemLinkType));
        }

        public static System.Threading.Tasks.Task<ItemLinkType> GetAsync(int idItemLinkType)
        {
            return AvalancheX.Transport.Client.DataPortal.FetchAsync<ItemLinkType>(new Criteria(idItemLinkType));
        }

        /// <summary>
        /// On the client the object is created and fetched in this process. In any other location,
        /// the same criteria are handed to the data portal instead.
        /// </summary>
        private static ItemLinkType Get(Criteria criteria)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Client)
            {
                var obj = new ItemLinkType();
                obj.Fetch(criteria);
                return obj;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Fetch<ItemLinkType>(criteria);
            }
        }

        private static System.Threading.Tasks.Task<ItemLinkType> GetAsync(Criteria criteria)
        {
            return AvalancheX.Transport.Client.DataPortal.FetchAsync<ItemLinkType>(criteria);
        }
        #endregion

        #region Constructors

        private ItemLinkType() 
        {/* require use of factory method */}

        private ItemLinkType(AvalancheX.Data.DataMap map) : base(map) 
        {}

        /// <summary>
        /// This type is marked Serializable, so it needs this constructor; it only forwards to the
        /// base.
        /// </summary>
        private ItemLinkType(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {}

        #endregion

        #region Data Access

        private void Fetch(Criteria criteria)
        {
            // Loads the entry through the base using a named source and the key criteria. MarkOld
            // follows, so the loaded object is flagged as old rather than new.
            base.Fetch("pItemLinkType_S", criteria);
            MarkOld();
        }

        protected override void FetchValues(AvalancheX.Data.DataMap map)
        {
            // The base fills the registered properties first. Only after that do IDItemLinkType
            // and CodeItemLinkType hold the loaded values, which are then copied into the base ID
            // and Code.
            base.FetchValues(map);
            this.ID = IDItemLinkType;
            this.Code = CodeItemLinkType;
            MarkOld();
        }


        #endregion

        #region Data Access Portal

        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
        #endregion

        #region Criteria

        /// <summary>
        /// Carries only the key. Its setter is private and uses LoadProperty, so the value is fixed
        /// when the constructor runs.
        /// </summary>
        [Serializable]
        sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Business Methods

            #region IDItemLinkType

            private static IPropertyInfo<int> IDItemLinkTypeProperty = RegisterProperty<int>(p => p.IDItemLinkType);

            public int IDItemLinkType
            {
                get { return ReadProperty<int>(IDItemLinkTypeProperty); }
                private set { LoadProperty<int>(IDItemLinkTypeProperty, value); }
            }

            #endregion

            #endregion

            #region Constructors

            public Criteria(int idItemLinkType)
            {
                this.IDItemLinkType = idItemLinkType;
            }

            private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {

            }
            #endregion
        }

        #endregion
    }
}
