using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>
        /// Contacts: phone, net-address, identifier and text types, legal forms, the region tree, the signed-in owner's
        /// company, users by role and print templates.
        /// </summary>
        static partial void FillContacts(MemoryDatabase db)
        {
            foreach (var (id, code) in new[] { (1, "LINE"), (2, "MOBIL"), (3, "FAX"), (4, "ALT"), (5, "HOME") })
                Row(db, "ContactPhoneTypeX", ("ID", id), ("Code", code), ("Name", code));
            foreach (var (id, code) in new[] { (1, "EMAIL"), (2, "URL"), (3, "FACEBOOK"), (4, "ICQ"), (5, "SKYPE") })
                Row(db, "ContactAddressNetTypeX", ("ID", id), ("Code", code), ("Name", code));
            Row(db, "IdentTypeX", ("ID", 1), ("Code", "EAN"), ("Name", "EAN code"));
            Row(db, "IdentTypeX", ("ID", 2), ("Code", "GLN"), ("Name", "Global location number"));
            Row(db, "ContactTextTypeX", ("ID", 1200), ("Code", "NOTE"), ("Name", "Note"), ("Icon", "note"));
            Row(db, "ContactTextTypeX", ("ID", 1210), ("Code", "REGISTERDATA"), ("Name", "Vehicle register data"), ("Icon", "register"));
            // The contact object types (ContactTypeCommand answers the code of a contact's type; Documents.cs adds branch and user).
            foreach (var (id, code) in new[] { (1001, "COMPANY"), (1003, "PERSON") })
                Row(db, "ObjectContactTypeX", ("ID", id), ("Code", code), ("Name", code));
            Row(db, "LegalFormX", ("ID", 112), ("Code", "112"), ("Name", "Společnost s ručením omezeným"));
            Row(db, "LegalFormX", ("ID", 121), ("Code", "121"), ("Name", "Akciová společnost"));

            // The region tree as pRegionTree_S gives it: the path of a postcode, each node with the postcode asked for
            // and the region (leaf) it leads to.
            Row(db, "RegionTree", ("ID", 6400), ("IDParent", int.MinValue), ("Name", "Jihomoravský kraj"), ("IDCountry", 53), ("ZIPCode", "60200"), ("IDRegion", 6402));
            Row(db, "RegionTree", ("ID", 6402), ("IDParent", 6400), ("Name", "Brno"), ("IDCountry", 53), ("ZIPCode", "60200"), ("IDRegion", 6402));

            // The signed-in owner's own company (ContactVehicle.Create takes the registration country from it).
            Row(db, "ContactCompany", ("IDContact", IDOwner), ("IDContactCompany", IDOwner), ("Name", "VELVITO s.r.o."), ("IDObjectType", 1001),
                ("IDState", 1), ("IDCountry", 53), ("NumID", "00000001"), ("City", "Praha"), ("Version", 1));

            // Users by contact role (pContactUserList_S).
            Row(db, "ContactUserList", ("ID", 901), ("Code", "NOVAK"), ("Name", "Jan Novák"), ("ContactRoleCode", "SALES"));
            Row(db, "ContactUserList", ("ID", 902), ("Code", "DVORAK"), ("Name", "Petr Dvořák"), ("ContactRoleCode", "SALES"));
            Row(db, "ContactUserList", ("ID", 903), ("Code", "SVOBODA"), ("Name", "Eva Svobodová"), ("ContactRoleCode", "SERVICE"));

            // Print templates by object type; owner 1 prefers the delivery note.
            Row(db, "ObjectTypePrintX", ("ID", 1), ("Code", "INVOICE"), ("Name", "Invoice"), ("IDObjectType", 2010), ("IsDefault", true));
            Row(db, "ObjectTypePrintX", ("ID", 2), ("Code", "DELIVERY"), ("Name", "Delivery note"), ("IDObjectType", 2010), ("IsDefault", false),
                ("OwnerData", "<Owners><R IDOwner=\"1\" IsDefault=\"true\" PrinterTypeCode=\"LASER\" CopyCount=\"2\" /></Owners>"));
        }
    }
}
