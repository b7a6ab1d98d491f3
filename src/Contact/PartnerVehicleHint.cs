/*
 * Holds one read-only row of partner and vehicle hint data: partner, owner and contact ids, SPZ,
 * brand, owner name and driver name. Instances are made only through the internal Get(DataMap),
 * which loads every registered field from the map with FetchValues and then calls MarkOld. No
 * property has a setter, so values change only by loading a map. Four string properties (SPZ,
 * BrandName, OwnerName and DriverName) register a Resources entry as a second argument.
 * PartnerVehicleHintCollection uses Get as the factory for each row it fetches.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using System;
using VECTON.Library.Properties;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// Brief partner information.
    /// </summary>
    /// <inheritdoc cref="BusinessBase{T}" />
    /// <summary>
    /// Initializes a new <see cref="T:VELVITO.Library.Contact.PartnerVehicleHint" /> instance.
    /// </summary>
    [Serializable]
    public sealed partial class PartnerVehicleHint : BusinessBase<PartnerVehicleHint>
    {
        /// <summary>
        /// VW_PARTNERVEHICLEHINT
        /// </summary>
        private static readonly IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner);

        /// <summary>
        /// Getter only; the value is set when FetchValues copies the map in Fetch.
        /// </summary>
        public int IDPartner => ReadProperty(IDPartnerProperty);

        /// <summary>
        /// VW_PARTNERVEHICLEHINT
        /// </summary>
        private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);

        public int IDOwner => ReadProperty(IDOwnerProperty);

        /// <summary>
        /// VW_PARTNERVEHICLEHINT
        /// </summary>
        private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

        public int IDContact => ReadProperty(IDContactProperty);

        /// <summary>
        /// VW_PARTNERVEHICLEHINT
        /// </summary>
        private static readonly IPropertyInfo<string> SPZProperty = RegisterProperty<string>(p => p.SPZ, Resources.ContactVehicle_SPZ);

        /// <summary>
        /// Registered with Resources.ContactVehicle_SPZ as its second argument, unlike the integer
        /// properties.
        /// </summary>
        public string SPZ => ReadProperty(SPZProperty);

        /// <summary>
        /// VW_PARTNERVEHICLEHINT
        /// </summary>
        private static readonly IPropertyInfo<int> IDVehicleBrandProperty = RegisterProperty<int>(p => p.IDVehicleBrand);

        public int IDVehicleBrand => ReadProperty(IDVehicleBrandProperty);

        /// <summary>
        /// VW_PARTNERVEHICLEHINT
        /// </summary>
        private static readonly IPropertyInfo<string> BrandNameProperty = RegisterProperty<string>(p => p.BrandName, Resources.ContactVehicle_IDVehicleBrand);

        /// <summary>
        /// BrandName registers Resources.ContactVehicle_IDVehicleBrand, the same entry name as the
        /// brand id, while IDVehicleBrand registers no resource.
        /// </summary>
        public string BrandName => ReadProperty(BrandNameProperty);

        /// <summary>
        /// VW_PARTNERVEHICLEHINT
        /// </summary>
        private static readonly IPropertyInfo<int> IDContactOwnerProperty = RegisterProperty<int>(p => p.IDContactOwner);

        /// <summary>
        /// IDContactOwner and IDContactTypeOwner are two separate integer fields, each read from
        /// its own map key.
        /// </summary>
        public int IDContactOwner => ReadProperty(IDContactOwnerProperty);

        /// <summary>
        /// VW_PARTNERVEHICLEHINT
        /// </summary>
        private static readonly IPropertyInfo<int> IDContactTypeOwnerProperty = RegisterProperty<int>(p => p.IDContactTypeOwner);

        public int IDContactTypeOwner => ReadProperty(IDContactTypeOwnerProperty);

        /// <summary>
        /// VW_PARTNERVEHICLEHINT
        /// </summary>
        private static readonly IPropertyInfo<string> OwnerNameProperty = RegisterProperty<string>(p => p.OwnerName, Resources.ContactVehicle_IDContactOwner);

        /// <summary>
        /// OwnerName registers Resources.ContactVehicle_IDContactOwner.
        /// </summary>
        public string OwnerName => ReadProperty(OwnerNameProperty);

        /// <summary>
        /// VW_PARTNERVEHICLEHINT
        /// </summary>
        private static readonly IPropertyInfo<int> IDContactDriverProperty = RegisterProperty<int>(p => p.IDContactDriver);

        public int IDContactDriver => ReadProperty(IDContactDriverProperty);

        /// <summary>
        /// VW_PARTNERVEHICLEHINT
        /// </summary>
        private static readonly IPropertyInfo<string> DriverNameProperty = RegisterProperty<string>(p => p.DriverName, Resources.ContactVehicle_IDContactDriver);

        /// <summary>
        /// DriverName registers Resources.ContactVehicle_IDContactDriver.
        /// </summary>
        public string DriverName => ReadProperty(DriverNameProperty);

        /// <summary>
        /// Gets VECTON_PartnerVehicleHint details from DataMap object.
        /// </summary>
        /// <param name="map">Data map object containing field values.</param>
        internal static PartnerVehicleHint Get(DataMap map)
        {
            // Each call builds a new instance from one DataMap.
            return new PartnerVehicleHint(map);
        }

        private PartnerVehicleHint(DataMap map)
        {
            Fetch(map);
        }

        /// <summary>
        /// Leaves every property unloaded; only serialization uses this constructor.
        /// </summary>
        private PartnerVehicleHint()
        {
            /* Require the use of MobileFormatter */
        }

        private PartnerVehicleHint(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        private void Fetch(DataMap map)
        {
            FetchValues(map);
            // MarkOld runs after the values are loaded and flags the instance as loaded from
            // storage.
            MarkOld();
        }
    }
}
