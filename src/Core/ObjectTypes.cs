namespace VELVITO.Library.Core
{
    /// <summary>
    /// Object types (IDObjectType, the codes of the dial "ObjectTypeX") that the code names. The
    /// other names of the same codes (ContactObjectTypesEnum, ObjectType.CompanyContact,
    /// ObjectTypeValue) point here.
    /// </summary>
    public enum ObjectTypes
    {
        /// <summary>Company (Core/ContactCompany.cs, DocContactRole: ID_OBJECTTYPE_CONTACTCOMPANY; root of the owner tree).</summary>
        ContactCompany = 1001,
        /// <summary>Branch (Core/ContactBranch.cs sets 1002).</summary>
        ContactBranch = 1002,
        /// <summary>Person (Core/ContactPerson.DataAccess.cs sets 1003; DocContactRole: ID_OBJECTTYPE_CONTACTPERSON).</summary>
        ContactPerson = 1003,
        /// <summary>Owner-tree node placed only under a branch or a group (Main/OwnerTreeHierarchyValidator.cs).</summary>
        ContactAsset = 1004,
        /// <summary>Group (Core/ContactGroup.cs sets 1005).</summary>
        ContactGroup = 1005,
        /// <summary>Company-like partner under the owner, holding branches (loaded as a company, Contact/PartnerInfo.cs).</summary>
        ContactReseller = 1006,
        /// <summary>User (a person; Sale/OrderOut.cs sets the seller user with 1007).</summary>
        ContactUser = 1007,
        /// <summary>Owner-tree node placed only directly under the owner (Main/OwnerTreeHierarchyValidator.cs).</summary>
        ContactFolder = 1050,
        /// <summary>Web-shop customer (Common/ContactCustomerInfo.cs sets 1101; its addresses are 1102 and 1103).</summary>
        ContactCustomer = 1101,
        /// <summary>Item set: one of the three item types a link of type 80 may point to (Item/ItemLink.cs).</summary>
        ItemSet = 2070,
        /// <summary>Bill of materials: one of the three item types a link of type 80 may point to (Item/ItemLink.cs).</summary>
        ItemBOM = 2080,
        /// <summary>Turnover item: one of the three item types a link of type 80 may point to (Item/ItemLink.cs).</summary>
        ItemTurnOver = 2100
    }
}
