/*
 * Gives an editable document a delivery address role and a delivery address contact that can be
 * both read and replaced.
 */
using AvalancheX.Business;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
using VELVITO.Library.Main;

namespace VELVITO.Library.Doc
{
    public interface IDocDeliveryAddressSelector : IDocEdit
    {
      DocContactRole DocContactRoleDeliveryAddress { get; }
      ContactInfo DeliveryAddress { get; set; }
    }
}
