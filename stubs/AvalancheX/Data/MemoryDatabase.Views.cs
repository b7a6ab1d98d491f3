// Stand-in for the project's stored procedures that read contacts, web customers and vehicles joined with their
// addresses, phones, registrations and code-list entries, read a project's logins by name, reset an object's flag and
// update an object (not available): part of the in-memory database (MemoryDatabase.cs, answered as the computed
// procedures of MemoryDatabase.Computed.cs are), written from their callers in src/Core (ContactPhoneCollection,
// ContactPhone, ContactInfo, ContactInfoCollection, ObjectFlagUpdate, ObjectStateUpdate), src/Common
// (ProjectCustomerInfo, ContactCustomerInfo, ProjectCustomerAuthenticationCollection) and src/Contact
// (ContactVehicleInfo, ContactVehicleInfoCollection).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        private static readonly Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>> ViewProcedures =
            new Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "pContactPhone_S", (db, map) => db.Phones(map) },
                { "pContactInfo_S", (db, map) => db.ContactInfos(map) },
                { "pContactCustomerInfo_S", (db, map) => db.CustomerInfos(map) },
                { "pProjectCustomerInfo_S", (db, map) => db.ProjectCustomerInfos(map) },
                { "pProjectCustomerAuthentication_S", (db, map) => db.Logins(map) },
                { "pContactVehicleInfo_S", (db, map) => db.VehicleInfos(map) },
                { "pObjectFlag_Reset", (db, map) => db.ResetFlag(map) },
                { "pObject_U", (db, map) => db.ObjectUpdate(map) },
            };

        /// <summary>pContactPhone_S: the contact's phones, each with its phone type's Code (ContactPhoneTypeX), in the order of the types.</summary>
        private List<Dictionary<string, object>> Phones(DataMap map)
        {
            return Select("ContactPhone", map, null).OrderBy(p => Convert.ToInt32(Cell(p, "IDContactPhoneType"), CultureInfo.InvariantCulture))
                .Select(p => new Dictionary<string, object>(p, Names) { ["Code"] = Entry("ContactPhoneTypeX", Cell(p, "IDContactPhoneType"), "Code") }).ToList();
        }

        /// <summary>pContactInfo_S: the contacts of IDContactTable, each with its addresses and phone (<see cref="WithAddresses"/>).</summary>
        private List<Dictionary<string, object>> ContactInfos(DataMap map)
        {
            var ids = Value(map, "IDContactTable") as IEnumerable<int> ?? Enumerable.Empty<int>();
            return Contacts().Where(c => ids.Any(id => Same(Cell(c, "IDContact"), id))).Select(WithAddresses).ToList();
        }

        /// <summary>pContactCustomerInfo_S: the customer contact with its addresses and phone; its e-mail is that of its
        /// registration in the project IDProject, when it has one.</summary>
        private List<Dictionary<string, object>> CustomerInfos(DataMap map)
        {
            return Select("ContactCustomer", map, null).Select(c => WithRegistration(WithAddresses(c), Value(map, "IDProject"))).ToList();
        }

        /// <summary>pProjectCustomerInfo_S: the customer's registration in the project (none: no row) with its contact's names,
        /// numbers, postal address (its country's Code as CountryCode), phone and the registration's e-mail.</summary>
        private List<Dictionary<string, object>> ProjectCustomerInfos(DataMap map)
        {
            object idCustomer = Value(map, "IDCustomer"), idProject = Value(map, "IDProject");
            if (!RowsOf("ProjectCustomer").Any(r => Same(Cell(r, "IDProject"), idProject) && Same(Cell(r, "IDCustomer"), idCustomer))) return new List<Dictionary<string, object>>();
            return Contacts().Where(c => Same(Cell(c, "IDContact"), idCustomer)).Select(c =>
            {
                Dictionary<string, object> row = WithRegistration(WithAddresses(c), idProject);
                row["IDCustomer"] = idCustomer;
                row["CountryCode"] = Entry("CountryX", Cell(row, "IDCountry"), "Code");
                return row;
            }).ToList();
        }

        /// <summary>
        /// A contact's row with what the views join to it: the columns of its postal address (ContactAddressPost) that the
        /// row lacks, its net addresses under their type's Code (Email, Url...; several of a type joined by ";", as
        /// ContactInfo.EmailFirst reads them) and as Phone the first of its phones in the order of the phone types.
        /// </summary>
        private Dictionary<string, object> WithAddresses(Dictionary<string, object> contact)
        {
            object id = Cell(contact, "IDContact");
            var row = new Dictionary<string, object>(contact, Names);
            foreach (KeyValuePair<string, object> pair in RowsOf("ContactAddressPost").FirstOrDefault(a => Same(Cell(a, "IDContact"), id)) ?? new Dictionary<string, object>())
            {
                if (Cell(row, pair.Key) == null) row[pair.Key] = pair.Value;
            }
            foreach (Dictionary<string, object> type in RowsOf("ContactAddressNetTypeX"))
            {
                List<object> values = RowsOf("ContactAddressNet").Where(n => Same(Cell(n, "IDContact"), id) && Same(Cell(n, "IDContactAddressNetType"), Cell(type, "ID")))
                    .Select(n => Cell(n, "Value")).Where(v => !IsEmpty(v)).ToList();
                if (values.Count > 0) row[(string)Cell(type, "Code")] = string.Join(";", values);
            }
            row["Phone"] = Phones(new DataMap { { "IDContact", id } }).Select(p => Cell(p, "Value")).FirstOrDefault();
            return row;
        }

        /// <summary>The row with the e-mail (Email) of the customer's registration in the project, when it has one.</summary>
        private Dictionary<string, object> WithRegistration(Dictionary<string, object> row, object idProject)
        {
            object email = RowsOf("ProjectCustomer").Where(r => Same(Cell(r, "IDProject"), idProject) && Same(Cell(r, "IDCustomer"), Cell(row, "IDContact")))
                .Select(r => Cell(r, "Email")).FirstOrDefault();
            if (!IsEmpty(email)) row["Email"] = email;
            return row;
        }

        /// <summary>pProjectCustomerAuthentication_S: the project's logins (of the customer, when given), only those named in
        /// Logins when it is given.</summary>
        private List<Dictionary<string, object>> Logins(DataMap map)
        {
            var logins = Value(map, "Logins") as IEnumerable<string>;
            return Select("ProjectCustomerAuthentication", map, null).Where(r => logins == null || logins.Any(l => Same(Cell(r, "Login"), l))).ToList();
        }

        /// <summary>
        /// pContactVehicleInfo_S: the vehicles of IDContactTable, each with the names of its brand (VehicleBrandDialX) and
        /// model series (VehicleModelSerieDialX) and as its owner the contact whose partner of the owner IDOwner links to the
        /// vehicle's partner (IDContactOwner, IDContactTypeOwner, OwnerName).
        /// </summary>
        private List<Dictionary<string, object>> VehicleInfos(DataMap map)
        {
            return Select("ContactVehicle", map, null).Select(v =>
            {
                Dictionary<string, object> owner = VehicleOwner(Cell(v, "IDContact"), Value(map, "IDOwner"));
                return new Dictionary<string, object>(v, Names)
                {
                    ["BrandName"] = Entry("VehicleBrandDialX", Cell(v, "IDVehicleBrand"), "Name") ?? Cell(v, "BrandName"),
                    ["ModelSerie"] = Entry("VehicleModelSerieDialX", Cell(v, "IDVehicleModelSerie"), "Name") ?? Cell(v, "ModelSerieName"),
                    ["IDContactOwner"] = owner == null ? null : Cell(owner, "IDContact"),
                    ["IDContactTypeOwner"] = owner == null ? null : Cell(owner, "IDContactType"),
                    ["OwnerName"] = owner == null ? null : Cell(owner, "ContactName"),
                };
            }).ToList();
        }

        /// <summary>The owner of the vehicle for the owner company: the link (IDContact, ContactName...) to the vehicle's partner from
        /// its owner's partner; null for none.</summary>
        private Dictionary<string, object> VehicleOwner(object idVehicle, object idOwner)
        {
            return PartnersOf(idVehicle, idOwner).SelectMany(p => PartnerLinks(new DataMap { { "IDPartner", Cell(p, "IDPartner") }, { "Direction", -1 } })).FirstOrDefault();
        }

        /// <summary>pObjectFlag_Reset: clears the bits of Flag from the flags of the object IDObject: its Object row's and, for a
        /// document, its Doc row's Flag (which Doc.Flag saves).</summary>
        private List<Dictionary<string, object>> ResetFlag(DataMap map)
        {
            object idObject = Value(map, "IDObject");
            int flag = Convert.ToInt32(Value(map, "Flag"), CultureInfo.InvariantCulture);
            foreach (Dictionary<string, object> row in RowsOf("Object").Where(r => Same(Cell(r, "IDObject"), idObject)).Concat(RowsOf("Doc").Where(r => Same(Cell(r, "IDDoc"), idObject))))
            {
                if (IsNumber(Cell(row, "Flag")) && !IsEmpty(Cell(row, "Flag"))) row["Flag"] = Convert.ToInt32(Cell(row, "Flag"), CultureInfo.InvariantCulture) & ~flag;
            }
            return new List<Dictionary<string, object>>();
        }

        /// <summary>pObject_U: writes the object IDObject (its state when given) with the next version, given back in Version:
        /// its Object row or, for a document without one, its Doc row (as pObjectFlag_Reset finds it).</summary>
        private List<Dictionary<string, object>> ObjectUpdate(DataMap map)
        {
            object idObject = Value(map, "IDObject");
            Dictionary<string, object> doc = RowsOf("Object").Any(r => Same(Cell(r, "IDObject"), idObject)) ? null : RowsOf("Doc").FirstOrDefault(r => Same(Cell(r, "IDDoc"), idObject));
            if (doc == null)
            {
                Write("Object", "U", map);
                return RowsOf("Object").Where(r => Same(Cell(r, "IDObject"), idObject)).ToList();
            }
            if (!IsEmpty(Value(map, "IDState"))) doc["IDState"] = Stored(Value(map, "IDState"));
            StepVersion(doc);
            return new List<Dictionary<string, object>> { doc };
        }

        /// <summary>The column of the code list's entry with that ID; null for none.</summary>
        private object Entry(string list, object id, string column)
        {
            return RowsOf(list).Where(e => Same(Cell(e, "ID"), id)).Select(e => Cell(e, column)).FirstOrDefault();
        }
    }
}
