using VELVITO.Library.Core;

namespace VELVITO.Library.Main
{
    /// <summary>
    /// Object types of the owner-tree nodes (OwnerTree.IDObjectType); the codes are those of
    /// <see cref="ObjectTypes"/>.
    /// </summary>
    public enum ContactObjectTypesEnum
    {
        CONTACT_HEADQUATER = (int)ObjectTypes.ContactBranch,
        CONTACT_PERSON = (int)ObjectTypes.ContactPerson,
        CONTACT_ASSET = (int)ObjectTypes.ContactAsset,
        CONTACT_GROUP = (int)ObjectTypes.ContactGroup,
        CONTACT_RESELLER = (int)ObjectTypes.ContactReseller,
        CONTACT_USER = (int)ObjectTypes.ContactUser,
        CONTACT_FOLDER = (int)ObjectTypes.ContactFolder
    }
}
