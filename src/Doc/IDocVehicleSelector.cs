/*
 * Adds a vehicle contact role and read-only vehicle info to the partner selector contract.
 */
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
using VELVITO.Library.Main;

namespace VELVITO.Library.Doc
{
    public interface IDocVehicleSelector : IDDocPartnerSelector
    {
      DocContactRole DocContactRoleVehicle { get; }
      ContactVehicleInfo Vehicle { get; }
    }
}
