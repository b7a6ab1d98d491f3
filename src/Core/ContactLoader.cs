namespace VELVITO.Library.Core
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Makes and loads the contacts of the owner tree by their object type. Companies and the
    /// company-like resellers load as <see cref="ContactCompany"/>, persons and users as
    /// <see cref="ContactPerson"/> (as Contact/PartnerInfo.cs does), branches as
    /// <see cref="ContactBranch"/> and groups as <see cref="ContactGroup"/>. An object type without
    /// a contact class gives null, which the owner tree reports as not implemented. The host
    /// registers it as the IContactLoader service.
    /// </summary>
    public class ContactLoader : IContactLoader
    {
        public Func<int, Task<Contact>> GetGetAsyncFactory(int idObjectType)
        {
            switch ((ObjectTypes)idObjectType)
            {
                case ObjectTypes.ContactCompany:
                case ObjectTypes.ContactReseller:
                    return async idContact => await ContactCompany.GetAsync(idContact);
                case ObjectTypes.ContactBranch:
                    return async idContact => await ContactBranch.GetAsync(idContact);
                case ObjectTypes.ContactPerson:
                case ObjectTypes.ContactUser:
                    return async idContact => await ContactPerson.GetAsync(idContact);
                case ObjectTypes.ContactGroup:
                    return async idContact => await ContactGroup.GetAsync(idContact);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A new contact of a type whose class sets that very object type on creation; any other
        /// type gives null.
        /// </summary>
        public Contact New(int idObjectType)
        {
            switch ((ObjectTypes)idObjectType)
            {
                case ObjectTypes.ContactCompany:
                    return ContactCompany.New();
                case ObjectTypes.ContactBranch:
                    return ContactBranch.New();
                case ObjectTypes.ContactPerson:
                    return ContactPerson.New();
                case ObjectTypes.ContactGroup:
                    return ContactGroup.New();
                default:
                    return null;
            }
        }
    }
}
