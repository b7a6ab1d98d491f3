// Stand-in for the project's stored procedures of trade partners that join a code list with a contact's stored rows or
// search contacts by text (not available): part of the in-memory database (MemoryDatabase.cs, answered as the computed
// procedures of MemoryDatabase.Computed.cs are), written from their callers in src/Contact (PartnerCollection, Partner,
// PartnerLinkCollection, PartnerTextCollection, PartnerPositionTreeCollection, PartnerInfoCollection, PartnerHintCollection,
// PartnerQuickSearch, PartnerVehicleHintCollection, PartnerVehicleQuickSearch, PartnerSelectorCompanyCollection,
// PartnerSelectorPersonCollection, PartnerExists) and src/Core (ContactTypeCommand).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        /// <summary>
        /// A partner is a row of Partner (IDPartner, IDOwner, IDContact, IDObjectType = its role, Selected); the roles are the
        /// rows of PartnerRole (IDPartnerRole, Code, Name, Icon), partner texts have the types of PartnerTextTypeX, positions
        /// the tree of PositionX.
        /// </summary>
        private static readonly Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>> PartnerProcedures =
            new Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "pPartner_S", (db, map) => db.PartnerRoles(map) },
                { "pPartner_Exists", (db, map) => db.PartnerExists(map) },
                { "pPartnerLink_S", (db, map) => db.PartnerLinks(map) },
                { "pPartnerText_S", (db, map) => db.OwnRows(map, "PartnerTextTypeX", "PartnerText", "IDTextType", "Text", null, ("TextTypeName", "Name"), ("TextTypeIcon", "Icon")) },
                { "pPartnerPositionTree_S", (db, map) => db.OwnRows(map, "PositionX", "PartnerPositionTree", "IDPosition", "Selected", false) },
                { "pPartnerInfo_S", (db, map) => db.PartnerInfos(map) },
                { "pContactType_S", (db, map) => db.ContactTypes(map) },
                { "pPartnerHelper_S", (db, map) => db.PartnerHints(map) },
                { "pPartner_QuickSearch_S", (db, map) => Found("Partners", db.PartnerHints(map), "IDPartner", "IDContact", "Name") },
                { "pPartnerVehicleHelper_S", (db, map) => db.VehicleHints(map) },
                { "pPartnerVehicle_QuickSearch_S", (db, map) => Found("Vehicles", db.VehicleHints(map), "IDPartner", "IDContact", "SPZ") },
                { "pPartnerSelectorCompany_S", (db, map) => db.SelectorRows(map) },
                { "pPartnerSelectorPerson_S", (db, map) => db.SelectorRows(map) },
            };

        /// <summary>The contacts: rows of the Contact... tables with a name and an object type, one per IDContact.</summary>
        private IEnumerable<Dictionary<string, object>> Contacts()
        {
            return NamedRows("Contact").Where(r => Cell(r, "IDObjectType") != null).GroupBy(r => Convert.ToString(Cell(r, "IDContact"), CultureInfo.InvariantCulture)).Select(g => g.First());
        }

        /// <summary>The selected partner rows of the owner (if given) for the contact, of one of the roles (if given).</summary>
        private IEnumerable<Dictionary<string, object>> PartnersOf(object idContact, object idOwner, IEnumerable<int> roles = null)
        {
            return RowsOf("Partner").Where(p => Same(Cell(p, "IDContact"), idContact) && (IsEmpty(idOwner) || Same(Cell(p, "IDOwner"), idOwner))
                && !Equals(Cell(p, "Selected"), false) && (roles == null || !roles.Any() || roles.Any(r => Same(Cell(p, "IDObjectType"), r))));
        }

        private static bool Like(object text, object pattern)
        {
            if (IsEmpty(pattern)) return true;
            string regex = "^" + Regex.Escape((string)pattern).Replace("%", ".*").Replace("_", ".") + "$";
            return text is string t && Regex.IsMatch(t, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>
        /// pPartner_S: with IDPartner that partner's row; else one row per role for the contact (the IDObjectType sent is the
        /// contact's type, every role of PartnerRole is offered to it), with the owner's stored partner of that role (IDPartner,
        /// Selected) when there is one. Each row names its role (ObjectTypeCode, ObjectTypeName, ObjectTypeIcon).
        /// </summary>
        private List<Dictionary<string, object>> PartnerRoles(DataMap map)
        {
            object idPartner = Value(map, "IDPartner"), idContact = Value(map, "IDContact"), idOwner = Value(map, "IDOwner");
            if (!IsEmpty(idPartner))
            {
                return RowsOf("Partner").Where(p => Same(Cell(p, "IDPartner"), idPartner))
                    .Select(p => WithRole(new Dictionary<string, object>(p, Names), RowsOf("PartnerRole").FirstOrDefault(r => Same(Cell(r, "IDPartnerRole"), Cell(p, "IDObjectType"))))).ToList();
            }
            var result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> role in RowsOf("PartnerRole"))
            {
                // A role unselected and selected again has two rows: the selected one counts.
                Dictionary<string, object> stored = RowsOf("Partner").Where(p => Same(Cell(p, "IDObjectType"), Cell(role, "IDPartnerRole"))
                    && Same(Cell(p, "IDContact"), idContact) && Same(Cell(p, "IDOwner"), idOwner)).OrderBy(p => !Equals(Cell(p, "Selected"), false)).LastOrDefault();
                var row = new Dictionary<string, object>(stored ?? new Dictionary<string, object>(), Names) { ["IDContact"] = idContact, ["IDOwner"] = idOwner };
                if (stored == null) row["Selected"] = false;
                result.Add(WithRole(row, role));
            }
            return result;
        }

        /// <summary>
        /// pPartner_Exists: the owner's partner of the contact in one of the roles of IDPartnerRoleTable (none given: any role),
        /// IDPartner int.MinValue for none; an identity (Identity) names no column of Partner and finds none.
        /// </summary>
        private List<Dictionary<string, object>> PartnerExists(DataMap map)
        {
            Dictionary<string, object> partner = IsEmpty(Value(map, "Identity"))
                ? PartnersOf(Value(map, "IDContact"), Value(map, "IDOwner"), Value(map, "IDPartnerRoleTable") as IEnumerable<int>).FirstOrDefault() : null;
            return new List<Dictionary<string, object>> { new Dictionary<string, object>(Names)
            {
                ["IDPartner"] = partner == null ? int.MinValue : Cell(partner, "IDPartner"), ["IDContact"] = partner == null ? int.MinValue : Cell(partner, "IDContact"),
            } };
        }

        private static Dictionary<string, object> WithRole(Dictionary<string, object> row, Dictionary<string, object> role)
        {
            if (role == null) return row;
            row["IDObjectType"] = Cell(role, "IDPartnerRole");
            row["ObjectTypeCode"] = Cell(role, "Code");
            row["ObjectTypeName"] = Cell(role, "Name");
            row["ObjectTypeIcon"] = Cell(role, "Icon");
            return row;
        }

        /// <summary>
        /// pPartnerLink_S: the links of PartnerLink starting at the partner (Direction From2To = 0) or ending at it (To2From = -1),
        /// of the direction asked (null: both), each with its type's name and the other end's role, contact, type and name.
        /// </summary>
        private List<Dictionary<string, object>> PartnerLinks(DataMap map)
        {
            object idPartner = Value(map, "IDPartner"), direction = Value(map, "Direction");
            var result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> link in RowsOf("PartnerLink"))
            {
                int way = Same(Cell(link, "IDPartnerFrom"), idPartner) ? 0 : Same(Cell(link, "IDPartnerTo"), idPartner) ? -1 : 1;
                if (way == 1 || (direction != null && !Same(direction, way))) continue;
                Dictionary<string, object> other = RowsOf("Partner").FirstOrDefault(p => Same(Cell(p, "IDPartner"), Cell(link, way == 0 ? "IDPartnerTo" : "IDPartnerFrom")));
                Dictionary<string, object> contact = other == null ? null : Contacts().FirstOrDefault(c => Same(Cell(c, "IDContact"), Cell(other, "IDContact")));
                result.Add(new Dictionary<string, object>(link, Names)
                {
                    ["Direction"] = way,
                    ["PartnerLinkTypeName"] = RowsOf("PartnerLinkTypeX").Where(t => Same(Cell(t, "ID"), Cell(link, "IDPartnerLinkType"))).Select(t => Cell(t, "Name")).FirstOrDefault(),
                    ["IDPartnerType"] = other == null ? null : Cell(other, "IDObjectType"),
                    ["IDContact"] = other == null ? null : Cell(other, "IDContact"),
                    ["IDContactType"] = contact == null ? null : Cell(contact, "IDObjectType"),
                    ["ContactName"] = contact == null ? null : Cell(contact, "Name"),
                });
            }
            return result;
        }

        /// <summary>
        /// One row per entry of a code list (ID as <paramref name="key"/>, the list's columns under the names given too), with
        /// the contact's stored row of the owner for that entry (pPartnerText_S: its Text; pPartnerPositionTree_S: Selected).
        /// </summary>
        private List<Dictionary<string, object>> OwnRows(DataMap map, string list, string table, string key, string own, object none, params (string Column, string From)[] names)
        {
            object idContact = Value(map, "IDContact"), idOwner = Value(map, "IDOwner");
            var result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> entry in RowsOf(list))
            {
                Dictionary<string, object> stored = RowsOf(table).FirstOrDefault(r => Same(Cell(r, "IDContact"), idContact) && Same(Cell(r, "IDOwner"), idOwner) && Same(Cell(r, key), Cell(entry, "ID")));
                var row = new Dictionary<string, object>(entry, Names) { [key] = Cell(entry, "ID"), ["IDContact"] = idContact, ["IDOwner"] = idOwner, [own] = stored == null ? none : Cell(stored, own) };
                foreach (var (column, from) in names) row[column] = Cell(entry, from);
                result.Add(row);
            }
            return result;
        }

        /// <summary>pPartnerInfo_S: the contacts of the comma-separated ContactIDs, each with the owner's partner of it.</summary>
        private List<Dictionary<string, object>> PartnerInfos(DataMap map)
        {
            var ids = ((string)Value(map, "ContactIDs") ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            return Contacts().Where(c => ids.Contains(Convert.ToString(Cell(c, "IDContact"), CultureInfo.InvariantCulture)))
                .Select(c => new Dictionary<string, object>(c, Names) { ["IDPartner"] = PartnersOf(Cell(c, "IDContact"), Value(map, "IDOwner")).Select(p => Cell(p, "IDPartner")).FirstOrDefault() })
                .ToList();
        }

        /// <summary>pContactType_S: the Code of the contact's object type in the list of contact object types (ObjectContactTypeX).</summary>
        private List<Dictionary<string, object>> ContactTypes(DataMap map)
        {
            return Contacts().Where(c => Same(Cell(c, "IDContact"), Value(map, "IDContact")))
                .SelectMany(c => RowsOf("ObjectContactTypeX").Where(t => Same(Cell(t, "ID"), Cell(c, "IDObjectType"))))
                .Select(t => new Dictionary<string, object>(Names) { ["Code"] = Cell(t, "Code") }).ToList();
        }

        /// <summary>
        /// pPartnerHelper_S: the owner's partners whose contact's name or NumID is LIKE SearchedText, of the allowed roles and
        /// contact types (none given: all) and whose NumID is not in NumIDExcludedList; IDRoleList names their roles.
        /// </summary>
        private List<Dictionary<string, object>> PartnerHints(DataMap map)
        {
            object text = Value(map, "SearchedText");
            var roles = Value(map, "AllowedRolesTable") as IEnumerable<int>;
            var types = Value(map, "AllowedObjectTypesTable") as IEnumerable<int> ?? Enumerable.Empty<int>();
            var excluded = (Value(map, "NumIDExcludedList") as XDocument)?.Root.Elements("NumID").Select(e => e.Value).ToList() ?? new List<string>();
            var result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> contact in Contacts().Where(c => (Like(Cell(c, "Name"), text) || Like(Cell(c, "NumID"), text))
                && (!types.Any() || types.Any(t => Same(Cell(c, "IDObjectType"), t))) && !excluded.Contains(Cell(c, "NumID") as string)))
            {
                List<Dictionary<string, object>> partners = PartnersOf(Cell(contact, "IDContact"), Value(map, "IDOwner"), roles).ToList();
                if (partners.Count == 0) continue;
                result.Add(new Dictionary<string, object>(contact, Names)
                {
                    ["IDPartner"] = Cell(partners[0], "IDPartner"), ["IDOwner"] = Value(map, "IDOwner"), ["ContactName"] = Cell(contact, "Name"),
                    ["IDRoleList"] = "[" + string.Join(",", partners.Select(p => Cell(p, "IDObjectType"))) + "]",
                });
            }
            return result;
        }

        /// <summary>pPartnerVehicleHelper_S: the owner's partner vehicles whose SPZ or VIN is LIKE SearchedText, with the brand's name.</summary>
        private List<Dictionary<string, object>> VehicleHints(DataMap map)
        {
            object text = Value(map, "SearchedText");
            return Contacts().Where(c => Cell(c, "SPZ") != null && (Like(Cell(c, "SPZ"), text) || Like(Cell(c, "VIN"), text)))
                .Select(c => (Vehicle: c, Partner: PartnersOf(Cell(c, "IDContact"), Value(map, "IDOwner")).FirstOrDefault()))
                .Where(v => v.Partner != null)
                .Select(v => new Dictionary<string, object>(v.Vehicle, Names)
                {
                    ["IDPartner"] = Cell(v.Partner, "IDPartner"), ["IDOwner"] = Value(map, "IDOwner"),
                    ["BrandName"] = RowsOf("VehicleBrandDialX").Where(b => Same(Cell(b, "ID"), Cell(v.Vehicle, "IDVehicleBrand"))).Select(b => Cell(b, "Name")).FirstOrDefault(),
                }).ToList();
        }

        /// <summary>One row, FoundResults: &lt;{root}&gt; with one element per row carrying the named columns as attributes.</summary>
        private static List<Dictionary<string, object>> Found(string root, List<Dictionary<string, object>> rows, params string[] columns)
        {
            var xml = new XElement(root, rows.Select(r => new XElement(root.TrimEnd('s'),
                columns.Where(c => Cell(r, c) != null).Select(c => new XAttribute(c, Convert.ToString(Cell(r, c), CultureInfo.InvariantCulture))))));
            return new List<Dictionary<string, object>> { new Dictionary<string, object>(Names) { ["FoundResults"] = xml.ToString() } };
        }

        /// <summary>
        /// pPartnerSelectorCompany_S / pPartnerSelectorPerson_S: the contacts whose columns named by the parameters (NumID,
        /// IDCountry; FirstName, LastName, BornDate or BornDay and BornMonth) match them (texts LIKE), with their postal address
        /// and the owner's partner of the role IDObjectType (none: IDPartner null).
        /// </summary>
        private List<Dictionary<string, object>> SelectorRows(DataMap map)
        {
            List<KeyValuePair<DataMapping, object>> asked = map.Where(e => !e.Key.IsOutput && !IsEmpty(e.Value)
                && !new[] { "IDOwner", "IDObjectType", "IDUser" }.Contains(Column(e.Key.Name), Names)).ToList();
            var result = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> contact in Contacts().Where(c => asked.All(e => c.ContainsKey(Column(e.Key.Name))
                && (e.Value is string ? Like(Cell(c, Column(e.Key.Name)), e.Value) : Same(Cell(c, Column(e.Key.Name)), e.Value)))))
            {
                var row = new Dictionary<string, object>(Names);
                foreach (KeyValuePair<string, object> pair in RowsOf("ContactAddressPost").FirstOrDefault(a => Same(Cell(a, "IDContact"), Cell(contact, "IDContact"))) ?? new Dictionary<string, object>()) row[pair.Key] = pair.Value;
                foreach (KeyValuePair<string, object> pair in contact.Where(p => p.Value != null)) row[pair.Key] = pair.Value;
                row["IDPartner"] = PartnersOf(Cell(contact, "IDContact"), Value(map, "IDOwner"), new[] { Convert.ToInt32(Value(map, "IDObjectType"), CultureInfo.InvariantCulture) })
                    .Select(p => Cell(p, "IDPartner")).FirstOrDefault();
                result.Add(row);
            }
            return result;
        }
    }
}
