// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Common
{
    /// <summary>
    /// Partner role object types (Partner.IDObjectType). The supplier role is 3020, the object type
    /// Contact/PartnerPositionTree.cs ties to the SUPPLIER right; the customer role is taken as 3010.
    /// </summary>
    public enum ObjectTypeList
    {
        TradePartner_Customer = 3010,
        TradePartner_Supplier = 3020
    }
}
