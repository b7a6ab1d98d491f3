/*
 * Holds one row of store location data for an item, filled from a DataMap by the internal Get
 * factory: store, unit, item, descriptor, location, identifier and amounts. Each scalar property
 * only reads its registered value and has no public setter. LocationItems is the exception: on
 * first read it loads a StoreLocationDescrQueueCollection for the same store and contact location,
 * then keeps it in the field manager. AmountFree is computed from two other amounts when it is
 * read.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using System;
using BRATEREX.Library.Properties;
using VELVITO.Library;
using System.Runtime.Serialization;
using VELVITO.Library.Core;

namespace VELVITO.Library.Store {
	[Serializable]
	public sealed class StoreLocationDescrQueue : BusinessBase<StoreLocationDescrQueue> {

        #region  Attributes

        /// <summary>
        /// Each registration ties a property to its display resource, where one is given, and
        /// passes Insert(false) and Update(false) metadata. The getters below only read these
        /// values.
        /// </summary>
        private static IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => p.IDStore, Resources.DocStore_IDStore, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit, Resources.Item_IDUnit, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem, Resources.FlowItem_IDItem, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<string> ItemCodeProperty = RegisterProperty<string>(p => p.ItemCode, Resources.FlowItem_ItemCode, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<string> ItemNameProperty = RegisterProperty<string>(p => p.ItemName, Resources.FlowItem_ItemName, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<int> IDStoreDescriptorProperty = RegisterProperty<int>(p => p.IDStoreDescriptor, Resources.StoreInCancelFlowDataStore_StoreDescriptorName, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<string> StoreDescriptorNameProperty = RegisterProperty<string>(p => p.StoreDescriptorName, Resources.StoreInCancelFlowDataStore_StoreDescriptorName, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<int> IDContactLocationProperty = RegisterProperty<int>(p => p.IDContactLocation, Resources.FlowItemRestStore_StoreLocation, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<string> LocationCodeProperty = RegisterProperty<string>(p => p.LocationCode, Resources.FlowItemRestStore_StoreLocation, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<int> LocationSortProperty = RegisterProperty<int>(p => p.LocationSort, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<int> LocationUsageFlagProperty = RegisterProperty<int>(p => p.LocationUsageFlag, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<decimal> AmountProperty = RegisterProperty<decimal>(p => p.Amount, Resources.FlowItem_Amount, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<decimal> AmountFlowStoreOutProperty = RegisterProperty<decimal>(p => p.AmountFlowStoreOut, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<decimal> AmountFreeProperty = RegisterProperty<decimal>(p => p.AmountFree, Resources.FlowItemInfo_FreeAmount, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<int> IDStoreIdentProperty = RegisterProperty<int>(p => p.IDStoreIdent, Resources.FlowStoreLocation_StoreIdent, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<string> StoreIdentProperty = RegisterProperty<string>(p => p.StoreIdent, Resources.FlowStoreLocation_StoreIdent, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        private static IPropertyInfo<int> IDIdentTypeProperty = RegisterProperty<int>(p => p.IDIdentType, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        /// <summary>
        /// Registered without metadata. The LocationItems getter fills this field on first read if
        /// it has no value yet.
        /// </summary>
        private static IPropertyInfo<StoreLocationDescrQueueCollection> LocationItemsProperty = RegisterProperty<StoreLocationDescrQueueCollection>(p => p.LocationItems);

        public int IDStore {
            get { return ReadProperty(IDStoreProperty); }
        }

        public int IDUnit {
            get { return ReadProperty(IDUnitProperty); }
        }

        public int IDItem {
            get { return ReadProperty(IDItemProperty); }
        }

        public string ItemCode {
            get { return ReadProperty(ItemCodeProperty); }
        }

        public string ItemName {
            get { return ReadProperty(ItemNameProperty); }
        }

        public int IDStoreDescriptor {
            get { return ReadProperty(IDStoreDescriptorProperty); }
        }

        public string StoreDescriptorName {
            get { return ReadProperty(StoreDescriptorNameProperty); }
        }

        public int IDContactLocation {
            get { return ReadProperty(IDContactLocationProperty); }
        }

        public string LocationCode {
            get {
                return ReadProperty(LocationCodeProperty);
            }
        }

        public int LocationSort {
            get { return ReadProperty(LocationSortProperty); }
        }

        public int LocationUsageFlag {
            get { return ReadProperty(LocationUsageFlagProperty); }
        }

        public decimal Amount {
            get { return ReadProperty(AmountProperty); }
        }

        public decimal AmountFlowStoreOut {
            get { return ReadProperty(AmountFlowStoreOutProperty); }
        }

        public decimal AmountFree {
            // Computed on each read as Amount plus AmountFlowStoreOut. For example, 12 and 3 give
            // 15.
            get { return (ReadProperty(AmountProperty) + ReadProperty(AmountFlowStoreOutProperty)); }
        }

        public int IDStoreIdent {
            get { return ReadProperty(IDStoreIdentProperty); }
        }

        public string StoreIdent {
            get { return ReadProperty(StoreIdentProperty); }
        }

        public int IDIdentType {
            get { return ReadProperty(IDIdentTypeProperty); }
        }

        /// <summary>
        /// The first read loads the collection and later reads return the stored one. With a
        /// contact location, it fetches the rows for IDStore and IDContactLocation. Without one
        /// (int.MinValue), it stores an empty collection and runs no query. The fetch is
        /// synchronous and may go through the DataPortal, so the first read can block.
        /// </summary>
        public StoreLocationDescrQueueCollection LocationItems {
            get {
                if (!FieldManager.FieldHasValue(LocationItemsProperty)) {
                    if (IDContactLocation != int.MinValue) {
                        // Unit and item are passed as int.MinValue, so the collection's Fetch
                        // leaves those filters out. Because no item is given, the result reports
                        // ItemLocations false and LocationItems true.
                        LoadProperty(LocationItemsProperty, StoreLocationDescrQueueCollection.Get(IDStore, int.MinValue, int.MinValue, IDContactLocation));
                    }
                    else {
                        LoadProperty(LocationItemsProperty, StoreLocationDescrQueueCollection.GetEmpty());
                    }
                }
                return (ReadProperty(LocationItemsProperty));
            }
        }

        #endregion

        #region  Validation Rules
        /// <summary>
        /// Nothing is registered here. Values come only from Fetch, and there are no public setters
        /// to validate.
        /// </summary>
        protected override void AddBusinessRules() {
        }
        #endregion

        #region  Factory Methods

        /// <summary>
        /// This is the row factory handed to the collection's Fetch. It builds one object per
        /// DataMap row.
        /// </summary>
        internal static StoreLocationDescrQueue Get(DataMap map) {
            return new StoreLocationDescrQueue(map);
        }


        private StoreLocationDescrQueue(DataMap map) {
            Fetch(map);
        }
        /// <summary>
        /// The parameterless constructor is private, so outside code gets instances only through
        /// Get.
        /// </summary>
        private StoreLocationDescrQueue() { }
        

        /// <summary>
        /// Copies the row's values in through FetchValues and then calls MarkOld, so the object is
        /// marked old only after it holds its data.
        /// </summary>
        private void Fetch(DataMap map) {
            FetchValues(map);
            MarkOld();
        }

        #endregion


        #region  Serialization Constructors
        /// <summary>
        /// Used when the object is deserialized. The base constructor restores the state.
        /// </summary>
        private StoreLocationDescrQueue(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
        #endregion //Serialization Constructors

    }
}
