// Stand-in for the RVMDCR vehicle register client (outside server, not available here): an in-memory register of
// vehicles by VIN, written from src/'s caller (Contact/ContactVehicleRegister.cs).
using System.Collections.Generic;

namespace BRATEREX.Library.B2B.RVMDCR
{
    /// <summary>Answers from the vehicles that the host or a test registered, by VIN.</summary>
    public class RVMDCRClient
    {
        static readonly Dictionary<string, VehicleInfo> _vehicles = new Dictionary<string, VehicleInfo>();

        /// <summary>Host/test side: puts a vehicle in under its VIN (a later one replaces it).</summary>
        public static void Register(string vin, VehicleInfo info)
        {
            lock (_vehicles)
            {
                _vehicles[vin] = info;
            }
        }

        /// <summary>
        /// The vehicle with the VIN <paramref name="vin"/>, or null when the register has none. The caller passes two
        /// more strings (empty); they do not change the answer here.
        /// </summary>
        public VehicleInfo GetVehicleInfo(string vin, string arg2, string arg3)
        {
            lock (_vehicles)
            {
                VehicleInfo info;
                return vin != null && _vehicles.TryGetValue(vin, out info) ? info : null;
            }
        }
    }
}
