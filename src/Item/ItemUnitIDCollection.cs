/*
 * Loads a list of ItemUnitID objects for one or more item-unit requests and two role bounds. Every
 * public Get and GetAsync overload packs its arguments into the nested Criteria, which turns the
 * requests into one XML string. The synchronous path builds the collection itself when already on
 * the server and otherwise goes through DataPortal, whose fetch override ends in the same private
 * Fetch. Fetch puts the XML and both role bounds into a DataMap and hands it, together with
 * "pItemUnit_ID_S" and ItemUnitID.Get, to the inherited Fetch. int.MinValue is the default for the
 * role bounds and for each request's unit ids.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;


namespace VELVITO.Library.Item
{
    [Serializable]
    public sealed class ItemUnitIDCollection : BusinessListBase<ItemUnitIDCollection, ItemUnitID>
    {
        #region Methods

        /// <summary>
        /// Callback form for one request: the collection or error is delivered through callback
        /// instead of being returned.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<ItemUnitIDCollection>> callback, ItemUnitIDData itemUnitIDData, int idUnitRoleFrom = int.MinValue, int idUnitRoleTo = int.MinValue)
        {
            DataPortal.BeginFetch<ItemUnitIDCollection>(new Criteria(itemUnitIDData, idUnitRoleFrom, idUnitRoleTo), callback);
        }

        public static void Get(EventHandler<DataPortalResult<ItemUnitIDCollection>> callback, List<ItemUnitIDData> itemUnitIDData, int idUnitRoleFrom = int.MinValue, int idUnitRoleTo = int.MinValue)
        {
            DataPortal.BeginFetch<ItemUnitIDCollection>(new Criteria(itemUnitIDData, idUnitRoleFrom, idUnitRoleTo), callback);
        }

        public static ItemUnitIDCollection Get(ItemUnitIDData itemUnitIDData, int idUnitRoleFrom = int.MinValue, int idUnitRoleTo = int.MinValue)
        {
            return Get(new Criteria(itemUnitIDData, idUnitRoleFrom, idUnitRoleTo));
        }

        public static ItemUnitIDCollection Get(List<ItemUnitIDData> itemUnitIDData, int idUnitRoleFrom = int.MinValue, int idUnitRoleTo = int.MinValue)
        {
            return Get(new Criteria(itemUnitIDData, idUnitRoleFrom, idUnitRoleTo));
        }

        /// <summary>
        /// When ExecutionLocation is Server, the collection is created and filled in this process
        /// with no DataPortal call; any other location sends the criteria through DataPortal.Fetch.
        /// </summary>
        private static ItemUnitIDCollection Get(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                ItemUnitIDCollection itemUnitIDCollection = new ItemUnitIDCollection();
                itemUnitIDCollection.Fetch(criteria);
                return itemUnitIDCollection;
            }
            else
            {
                return DataPortal.Fetch<ItemUnitIDCollection>(criteria);
            }
        }

        /// <summary>
        /// Unlike the synchronous Get, this never checks ExecutionLocation and always goes through
        /// DataPortal.FetchAsync.
        /// </summary>
        public static Task<ItemUnitIDCollection> GetAsync(ItemUnitIDData itemUnitIDData, int idUnitRoleFrom = int.MinValue, int idUnitRoleTo = int.MinValue)
        {
            Criteria criteria = new Criteria(itemUnitIDData, idUnitRoleFrom, idUnitRoleTo);

            return DataPortal.FetchAsync<ItemUnitIDCollection>(criteria);
        }

        public static Task<ItemUnitIDCollection> GetAsync(List<ItemUnitIDData> itemUnitIDData, int idUnitRoleFrom = int.MinValue, int idUnitRoleTo = int.MinValue)
        {
            Criteria criteria = new Criteria(itemUnitIDData, idUnitRoleFrom, idUnitRoleTo);

            return DataPortal.FetchAsync<ItemUnitIDCollection>(criteria);
        }

        #endregion

        #region Constructors

        private ItemUnitIDCollection()
        { /* Require use of factory methods */ }

        private ItemUnitIDCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The three keys are the names the inherited Fetch receives with "pItemUnit_ID_S"; the
        /// role bounds pass through unchanged, so int.MinValue arrives when a caller omits them.
        /// </summary>
        private void Fetch(ItemUnitIDCollection.Criteria criteria)
        {
            DataMap map = new DataMap() {
                { "ItemUnitIDDataXml", criteria.ItemUnitIDDataXml },
                { "IDUnitRoleFrom", criteria.IDUnitRoleFrom },
                { "IDUnitRoleTo", criteria.IDUnitRoleTo },
            };

            Fetch("pItemUnit_ID_S", map, ItemUnitID.Get);
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Casts back to Criteria, so any other criteria type throws InvalidCastException here.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        /// <summary>
        /// Holds only the finished XML and the two role bounds, not the ItemUnitIDData objects, so
        /// what travels through DataPortal is one string and two ints.
        /// </summary>
        [Serializable()]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            public string ItemUnitIDDataXml
            {
                get { return ReadProperty(ItemUnitIDDataXmlProperty); }
                private set { LoadProperty(ItemUnitIDDataXmlProperty, value); }
            }
            private static IPropertyInfo<string> ItemUnitIDDataXmlProperty = RegisterProperty<string>(p => p.ItemUnitIDDataXml);

            public int IDUnitRoleFrom
            {
                get { return ReadProperty(IDUnitRoleFromProperty); }
                private set { LoadProperty(IDUnitRoleFromProperty, value); }
            }
            private static IPropertyInfo<int> IDUnitRoleFromProperty = RegisterProperty<int>(p => p.IDUnitRoleFrom);

            public int IDUnitRoleTo
            {
                get { return ReadProperty(IDUnitRoleToProperty); }
                private set { LoadProperty(IDUnitRoleToProperty, value); }
            }
            private static IPropertyInfo<int> IDUnitRoleToProperty = RegisterProperty<int>(p => p.IDUnitRoleTo);

            public Criteria(ItemUnitIDData itemUnitIDData, int idUnitRoleFrom, int idUnitRoleTo)
            {
                // The single request is wrapped in a one-element list so both constructors share
                // one XML builder.
                ItemUnitIDDataXml = GetItemUnitIDDataXml(new List<ItemUnitIDData>() { itemUnitIDData });

                IDUnitRoleFrom = idUnitRoleFrom;
                IDUnitRoleTo = idUnitRoleTo;
            }

            public Criteria(List<ItemUnitIDData> itemUnitIDData, int idUnitRoleFrom, int idUnitRoleTo)
            {
                ItemUnitIDDataXml = GetItemUnitIDDataXml(itemUnitIDData);

                IDUnitRoleFrom = idUnitRoleFrom;
                IDUnitRoleTo = idUnitRoleTo;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            /// <summary>
            /// Builds one ItemUnitIDData element per request under an ItemUnitIDDataList root, and
            /// AmountFrom is not written. A null list or a null entry throws
            /// NullReferenceException, and an empty list yields a root with no children.
            /// </summary>
            private static string GetItemUnitIDDataXml(List<ItemUnitIDData> itemUnitIDData)
            {
                XDocument xDoc = new XDocument(new XElement("ItemUnitIDDataList"));

                foreach (ItemUnitIDData itemUnitIDDataElement in itemUnitIDData)
                {
                    // IDItem is always written, while a unit id equal to int.MinValue becomes null
                    // content, which XElement skips. For example, IDItem 5, IDUnitFrom 3 and
                    // IDUnitTo left at int.MinValue give an element holding only IDItem 5 and
                    // IDUnitFrom 3.
                    xDoc.Root.Add(new XElement("ItemUnitIDData",
                        new XElement("IDItem", itemUnitIDDataElement.IDItem),
                        itemUnitIDDataElement.IDUnitFrom != int.MinValue ? new XElement("IDUnitFrom", itemUnitIDDataElement.IDUnitFrom) : null,
                        itemUnitIDDataElement.IDUnitTo != int.MinValue ? new XElement("IDUnitTo", itemUnitIDDataElement.IDUnitTo) : null
                    ));
                }

                return xDoc.ToString();
            }
        }

        #endregion
    }
}
