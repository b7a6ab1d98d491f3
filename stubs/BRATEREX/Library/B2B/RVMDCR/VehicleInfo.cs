// Stand-in for the RVMDCR vehicle register client (outside server, not available here): a vehicle as the register
// gives it, written from src/'s callers (Contact/ContactVehicleRegister.cs, Contact/ContactVehicleRegisterData.cs).
using System;

namespace BRATEREX.Library.B2B.RVMDCR
{
    public class VehicleInfo
    {
        /// <summary>Matched by name (without diacritics) in the dial VehicleBrandDialX.</summary>
        public string Brand { get; set; }

        public string ModelSerieName { get; set; }

        public string ModelName { get; set; }

        public DateTime DateRegistration { get; set; }

        public string EngineType { get; set; }

        public int EngineMaxPower { get; set; }

        public int EngineStrokeVolume { get; set; }

        /// <summary>Matched by code in the dial VehicleFuelDialX.</summary>
        public string FuelType { get; set; }

        public DateTime STKDate { get; set; }

        /// <summary>Every field of the register's record.</summary>
        public VehicleInfoItem[] Items { get; set; } = Array.Empty<VehicleInfoItem>();
    }

    /// <summary>One field of the register's record (lower-case names, as the register's service spells them).</summary>
    public class VehicleInfoItem
    {
        public string name { get; set; }

        public string label { get; set; }

        public string value { get; set; }
    }
}
