namespace VELVITO.Library.Doc
{
    /// <summary>
    /// Contact roles on a document (DocContactRole.IDDocContactRoleType, dial "DocContactRoleTypeX").
    /// </summary>
    public static class IDDocContactRoleType
    {
        /// <summary>Customer (Sale/OrderOut.cs: 3010 /*Customer*/).</summary>
        public const int Customer = 3010;
        /// <summary>Supplier (Sale/OrderOut.cs: 3020 /*Supplier*/).</summary>
        public const int Supplier = 3020;
        /// <summary>Mediator: the role that DocContactRole.MediatorNotEqualsSupplier compares with the supplier (3025).</summary>
        public const int Mediator = 3025;
    }
}
