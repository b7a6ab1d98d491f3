using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>
        /// Partners and vehicles: vehicle brands, model series and fuels, the anonymous partner, partner link types, roles,
        /// text types and positions, currencies of bank accounts, and the work sources and types of work planning.
        /// </summary>
        static partial void FillPartners(MemoryDatabase db)
        {
            Row(db, "VehicleBrandDialX", ("ID", 10), ("Code", "SKODA"), ("Name", "Skoda"));
            Row(db, "VehicleBrandDialX", ("ID", 11), ("Code", "VW"), ("Name", "Volkswagen"));
            Row(db, "Dial", ("Code", "VehicleModelSerieDialX"), ("BOType", "VELVITO.Library.Contact.VehicleModelSerieDial"));
            Row(db, "VehicleModelSerieDialX", ("ID", 101), ("Code", "OCTAVIA"), ("Name", "Skoda - Octavia"), ("IDVehicleBrand", 10));
            Row(db, "VehicleModelSerieDialX", ("ID", 102), ("Code", "FABIA"), ("Name", "Skoda - Fabia"), ("IDVehicleBrand", 10));
            Row(db, "VehicleModelSerieDialX", ("ID", 111), ("Code", "GOLF"), ("Name", "Volkswagen - Golf"), ("IDVehicleBrand", 11));
            Row(db, "VehicleFuelDialX", ("ID", 1), ("Code", "BA"), ("Name", "Petrol"));
            Row(db, "VehicleFuelDialX", ("ID", 2), ("Code", "NM"), ("Name", "Diesel"));

            // The anonymous partner (contact 4, partner 40) of the signed-in owner.
            Row(db, "Dial", ("Code", "PartnerAnonymousX"), ("BOType", "VELVITO.Library.Contact.PartnerAnonymous"));
            Row(db, "PartnerAnonymousX", ("ID", 4), ("Code", "ANONYMOUS"), ("Name", "Anonymous customer"), ("ContactTypeCode", "PERSON"), ("IDPartner", 40),
                ("IDCountry", 53), ("IDCurrency", 1), ("IDPaymentType", 1), ("IDPayType", 1), ("OneTimeDelivery", true), ("IDCountryOwner", 53));

            Row(db, "PartnerLinkTypeX", ("ID", 1), ("Code", "CONTACTPERSON"), ("Name", "Contact person"));
            Row(db, "PartnerLinkTypeX", ("ID", 2), ("Code", "VEHICLE"), ("Name", "Vehicle"));

            // The roles a contact may take as a partner (customer, supplier), the types of partner texts and the positions a
            // partner's person may hold: one group of the customer role whose positions exclude each other.
            Row(db, "PartnerRole", ("IDPartnerRole", 3010), ("Code", "CUSTOMER"), ("Name", "Customer"), ("Icon", "customer"));
            Row(db, "PartnerRole", ("IDPartnerRole", 3020), ("Code", "SUPPLIER"), ("Name", "Supplier"), ("Icon", "supplier"));
            Row(db, "PartnerTextTypeX", ("ID", 3101), ("Code", "NOTE"), ("Name", "Note"), ("Icon", "note"));
            Row(db, "PartnerTextTypeX", ("ID", 3102), ("Code", "WARNING"), ("Name", "Warning"), ("Icon", "warning"));
            Row(db, "PositionX", ("ID", 100), ("IDParent", int.MinValue), ("Code", "MANAGEMENT"), ("Name", "Management"), ("Icon", "group"),
                ("IDObjectType", "<IDList><ID>3010</ID></IDList>"), ("IsUnique", true), ("PositionSort", 1));
            Row(db, "PositionX", ("ID", 101), ("IDParent", 100), ("Code", "DIRECTOR"), ("Name", "Director"), ("Icon", "director"), ("PositionSort", 1));
            Row(db, "PositionX", ("ID", 102), ("IDParent", 100), ("Code", "DEPUTY"), ("Name", "Deputy director"), ("Icon", "deputy"), ("PositionSort", 2));
            Row(db, "Currency", ("ID", 1), ("Code", "CZK"), ("Name", "Czech koruna"));
            Row(db, "Currency", ("ID", 2), ("Code", "EUR"), ("Name", "Euro"));

            // Work planning: source types (a tree), sources with their work types (one of another branch), work types.
            Row(db, "WorkSourceTypeX", ("ID", 2000), ("IDParent", int.MinValue), ("Code", "WORKSHOP"), ("Name", "Workshop"));
            Row(db, "WorkSourceTypeX", ("ID", 2001), ("IDParent", 2000), ("Code", "LIFT"), ("Name", "Lift"));
            Row(db, "WorkSourceX", ("ID", 1), ("Code", "LIFT1"), ("Name", "Lift 1"), ("IDWorkSourceType", 2001), ("IDState", 1), ("IDBranch", IDBranch), ("IDWorkTypeList", "1,2"));
            Row(db, "WorkSourceX", ("ID", 2), ("Code", "LIFT2"), ("Name", "Lift 2"), ("IDWorkSourceType", 2001), ("IDState", 1), ("IDBranch", IDBranch), ("IDWorkTypeList", "1"));
            Row(db, "WorkSourceX", ("ID", 3), ("Code", "LIFT3"), ("Name", "Lift 3"), ("IDWorkSourceType", 2001), ("IDState", 1), ("IDBranch", 19), ("IDWorkTypeList", "1"));
            Row(db, "WorkTypeX", ("ID", 1), ("Code", "TYRECHANGE"), ("Name", "Tyre change"), ("IDWorkSourceTypeList", "2001"));
            Row(db, "WorkTypeX", ("ID", 2), ("Code", "GEOMETRY"), ("Name", "Wheel alignment"), ("IDWorkSourceTypeList", "2001"));
        }
    }
}
