/*
 * Holds one read-only record that joins a stored tyre or wheel item with its flow document, store,
 * season, vehicle, owner, driver, quantities and planned work time. Code in the same assembly
 * creates it through Get, which hands a DataMap to the private constructor; Fetch then loads the
 * values and marks the object old. Each property pairs a static registered info field with an
 * accessor that reads it back through ReadProperty. IsSelected is the one property that can be
 * set, and WorkPlanDate is the one that is computed from another property instead of read.
 */
using System;
using AvalancheX.Business;
using AvalancheX.Data;

namespace VELVITO.Library.Store
{
    using Properties = VECTON.Library.Properties;

    /// <summary>
    /// The attribute and the serialization constructor further down together let instances be
    /// serialized; the static property info fields belong to the type, not to each instance.
    /// </summary>
    [Serializable]
    public sealed class VehicleWheelStore : AvalancheX.BusinessBase<VehicleWheelStore>
    {
        #region BusinessBase.

        /// <summary>
        /// The lambda names the property the info belongs to, so a renamed property stays matched
        /// to its registration; identifier fields like this one are registered without a resource
        /// string.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);

        public int IDFlow
        {
            get { return base.ReadProperty<int>(IDFlowProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDFlowStoreProperty = RegisterProperty<int>(p => p.IDFlowStore);

        public int IDFlowStore
        {
            get { return base.ReadProperty<int>(IDFlowStoreProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDFlowStoreTypeProperty = RegisterProperty<int>(p => p.IDFlowStoreType);

        public int IDFlowStoreType
        {
            get { return base.ReadProperty<int>(IDFlowStoreTypeProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);

        public int IDDoc
        {
            get { return base.ReadProperty<int>(IDDocProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => p.IDStore);

        public int IDStore
        {
            get { return base.ReadProperty<int>(IDStoreProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDStoreDescriptorProperty = RegisterProperty<int>(p => p.IDStoreDescriptor);

        public int IDStoreDescriptor
        {
            get { return base.ReadProperty<int>(IDStoreDescriptorProperty); }
        }

        /// <summary>
        /// Registered without a resource string, unlike the other text fields that follow.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> NameStoreDescriptorProperty = RegisterProperty<string>(p => p.NameStoreDescriptor);

        public string NameStoreDescriptor
        {
            get { return base.ReadProperty<string>(NameStoreDescriptorProperty); }
        }

        /// <summary>
        /// From here the tyre and store fields take their resource strings from the
        /// PartnerVehicleStoreInfo set.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDContactLocationProperty = RegisterProperty<int>(p => p.IDContactLocation, Properties.Resources.PartnerVehicleStoreInfo_IDContactLocation);

        public int IDContactLocation
        {
            get { return base.ReadProperty<int>(IDContactLocationProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDStoreExternalTypeProperty = RegisterProperty<int>(p => p.IDStoreExternalType, Properties.Resources.PartnerVehicleStoreInfo_IDStoreExternalType);

        public int IDStoreExternalType
        {
            get { return base.ReadProperty<int>(IDStoreExternalTypeProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDSeasonProperty = RegisterProperty<int>(p => p.IDSeason, Properties.Resources.PartnerVehicleStoreInfo_IDSeason);

        public int IDSeason
        {
            get { return base.ReadProperty<int>(IDSeasonProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);

        public int IDItem
        {
            get { return base.ReadProperty<int>(IDItemProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> DocNumberProperty = RegisterProperty<string>(p => p.DocNumber, Properties.Resources.PartnerVehicleStoreInfo_DocNumber);

        public string DocNumber
        {
            get { return base.ReadProperty<string>(DocNumberProperty); }
        }

        /// <summary>
        /// StoreDate is a full DateTime read as stored; no date truncation is applied here, unlike
        /// WorkPlanDate below.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<System.DateTime> StoreDateProperty = RegisterProperty<System.DateTime>(p => p.StoreDate, Properties.Resources.PartnerVehicleStoreInfo_StoreDate);

        public System.DateTime StoreDate
        {
            get { return base.ReadProperty<System.DateTime>(StoreDateProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> PneuBrandModelProperty = RegisterProperty<string>(p => p.PneuBrandModel, Properties.Resources.PartnerVehicleStoreInfo_PneuBrandModel);

        public string PneuBrandModel
        {
            get { return base.ReadProperty<string>(PneuBrandModelProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> PneuDimensionProperty = RegisterProperty<string>(p => p.PneuDimension, Properties.Resources.PartnerVehicleStoreInfo_PneuDimension);

        public string PneuDimension
        {
            get { return base.ReadProperty<string>(PneuDimensionProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> PneuDescriptionProperty = RegisterProperty<string>(p => p.PneuDescription, Properties.Resources.PartnerVehicleStoreInfo_PneuDescription);

        public string PneuDescription
        {
            get { return base.ReadProperty<string>(PneuDescriptionProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> DOTProperty = RegisterProperty<string>(p => p.DOT, Properties.Resources.PartnerVehicleStoreInfo_DOT);

        public string DOT
        {
            get { return base.ReadProperty<string>(DOTProperty); }
        }

        /// <summary>
        /// Decimal so that fractional depth values pass through unchanged from the map.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> TreadDepthProperty = RegisterProperty<decimal>(p => p.TreadDepth, Properties.Resources.PartnerVehicleStoreInfo_TreadDepth);

        public decimal TreadDepth
        {
            get { return base.ReadProperty<decimal>(TreadDepthProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> DiscTypeCodeProperty = RegisterProperty<string>(p => p.DiscTypeCode, Properties.Resources.PartnerVehicleStoreInfo_DiscTypeCode);

        public string DiscTypeCode
        {
            get { return base.ReadProperty<string>(DiscTypeCodeProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> DiscDescriptionProperty = RegisterProperty<string>(p => p.DiscDescription, Properties.Resources.PartnerVehicleStoreInfo_DiscDescription);

        public string DiscDescription
        {
            get { return base.ReadProperty<string>(DiscDescriptionProperty); }
        }

        /// <summary>
        /// Reads as false when the map supplies no value, since that is the bool default.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<bool> HasWheelCoverProperty = RegisterProperty<bool>(p => p.HasWheelCover, Properties.Resources.PartnerVehicleStoreInfo_HasWheelCover);

        public bool HasWheelCover
        {
            get { return base.ReadProperty<bool>(HasWheelCoverProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDVehicleProperty = RegisterProperty<int>(p => p.IDVehicle);

        public int IDVehicle
        {
            get { return base.ReadProperty<int>(IDVehicleProperty); }
        }

        /// <summary>
        /// The vehicle fields take their resource strings from the ContactVehicle set rather than
        /// the store set.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> VehicleSPZProperty = RegisterProperty<string>(p => p.VehicleSPZ, Properties.Resources.ContactVehicle_SPZ);

        public string VehicleSPZ
        {
            get { return base.ReadProperty<string>(VehicleSPZProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> VehicleKMStateProperty = RegisterProperty<int>(p => p.VehicleKMState, Properties.Resources.ContactVehicle_KMState);

        public int VehicleKMState
        {
            get { return base.ReadProperty<int>(VehicleKMStateProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> VehicleBrandProperty = RegisterProperty<string>(p => p.VehicleBrand, Properties.Resources.ContactVehicle_IDVehicleBrand);

        public string VehicleBrand
        {
            get { return base.ReadProperty<string>(VehicleBrandProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> VehicleModelSerieProperty = RegisterProperty<string>(p => p.VehicleModelSerie, Properties.Resources.ContactVehicle_IDVehicleModelSerie);

        public string VehicleModelSerie
        {
            get { return base.ReadProperty<string>(VehicleModelSerieProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> VehicleModelProperty = RegisterProperty<string>(p => p.VehicleModel, Properties.Resources.ContactVehicle_IDVehicleModel);

        public string VehicleModel
        {
            get { return base.ReadProperty<string>(VehicleModelProperty); }
        }

        /// <summary>
        /// This id and VehicleOwnerName are registered with the same resource string,
        /// ContactVehicle_IDContactOwner, so both share one label.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDVehicleOwnerProperty = RegisterProperty<int>(p => p.IDVehicleOwner, Properties.Resources.ContactVehicle_IDContactOwner);

        public int IDVehicleOwner
        {
            get { return base.ReadProperty<int>(IDVehicleOwnerProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> VehicleOwnerNameProperty = RegisterProperty<string>(p => p.VehicleOwnerName, Properties.Resources.ContactVehicle_IDContactOwner);

        public string VehicleOwnerName
        {
            get { return base.ReadProperty<string>(VehicleOwnerNameProperty); }
        }

        /// <summary>
        /// Same pairing as the owner: the driver id and VehicleDriverName share
        /// ContactVehicle_IDContactDriver.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDVehicleDriverProperty = RegisterProperty<int>(p => p.IDVehicleDriver, Properties.Resources.ContactVehicle_IDContactDriver);

        public int IDVehicleDriver
        {
            get { return base.ReadProperty<int>(IDVehicleDriverProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<string> VehicleDriverNameProperty = RegisterProperty<string>(p => p.VehicleDriverName, Properties.Resources.ContactVehicle_IDContactDriver);

        public string VehicleDriverName
        {
            get { return base.ReadProperty<string>(VehicleDriverNameProperty); }
        }

        /// <summary>
        /// This is the only registration with metadata, passing false to Fetch, Insert, Update and
        /// all three TrackStatus arguments, and it backs the only property with a setter.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<bool> IsSelectedProperty = RegisterProperty<bool>(p => p.IsSelected, Properties.Resources.Common_IsSelected,
            new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
            new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, false, false));
        public bool IsSelected
        {
            get { return base.ReadProperty<bool>(IsSelectedProperty); }
            // SetProperty is the only write path on the object apart from the loading done in
            // Fetch.
            set { base.SetProperty(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Registered like the others, but the getter below never reads this info; its value is
        /// derived from WorkPlanDateTime on every access.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<DateTime> WorkPlanDateProperty = RegisterProperty<DateTime>(p => p.WorkPlanDate, Properties.Resources.VehicleWheelStore_WorkPlanDate);

        public DateTime WorkPlanDate
        {
            get
            {
                // DateTime.MinValue stands for no planned time; any other value drops its time of
                // day, so a time of 14:30 returns the same day at midnight.
                if (WorkPlanDateTime != DateTime.MinValue)
                    return WorkPlanDateTime.Date;
                // An unset WorkPlanDateTime comes back as MinValue, the same sentinel callers
                // compare against.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Shares the VehicleWheelStore_WorkPlanDate resource string with WorkPlanDate, so the
        /// date-only and full date-time views carry the same label.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<DateTime> WorkPlanDateTimeProperty = RegisterProperty<DateTime>(p => p.WorkPlanDateTime, Properties.Resources.VehicleWheelStore_WorkPlanDate);

        public DateTime WorkPlanDateTime
        {
            get { return base.ReadProperty<DateTime>(WorkPlanDateTimeProperty); }
        }

        /// <summary>
        /// Amount and AmountFree are decimals with labels from the FlowItem and ContactStoreType
        /// sets; nothing here relates one to the other.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> AmountProperty = RegisterProperty<decimal>(p => p.Amount, Properties.Resources.FlowItem_Amount);

        public decimal Amount
        {
            get { return base.ReadProperty<decimal>(AmountProperty); }
        }

        private static AvalancheX.Business.FieldManager.IPropertyInfo<decimal> AmountFreeProperty = RegisterProperty<decimal>(p => p.AmountFree, Properties.Resources.ContactStoreType_FreeAmount);

        public decimal AmountFree
        {
            get { return base.ReadProperty<decimal>(AmountFreeProperty); }
        }

        /// <summary>
        /// Registered without a resource string, like the other identifier fields.
        /// </summary>
        private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);

        public int IDCustomer
        {
            get { return base.ReadProperty<int>(IDCustomerProperty); }
        }

        #endregion

        /// <summary>
        /// Each call builds a fresh instance from the given map; nothing is cached, so two calls
        /// with the same map give two separate objects.
        /// </summary>
        internal static VehicleWheelStore Get(DataMap map)
        {
            return new VehicleWheelStore(map);
        }

        /// <summary>
        /// Construction and loading happen together, so an object made here is never seen before
        /// its values are in place.
        /// </summary>
        private VehicleWheelStore(DataMap map)
        {
            Fetch(map);
        }
        /// <summary>
        /// Leaves every registered property at its type default, such as 0, null or
        /// DateTime.MinValue, since Fetch is not called.
        /// </summary>
        private VehicleWheelStore() { }
        /// <summary>
        /// Deserialization entry point; the stored state is restored by the base constructor, and
        /// Fetch is not run again.
        /// </summary>
        private VehicleWheelStore(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }


        /// <summary>
        /// FetchValues reads the map first and MarkOld comes last, so the state MarkOld sets is not
        /// followed by any more loading.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }
    }
}
