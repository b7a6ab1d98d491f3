// Stand-in for the bodies of the project's stored procedures that take an XML list or a code in place of an ID (not
// available): part of the in-memory database (MemoryDatabase.cs), written from their callers in src/B2B.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        /// <summary>
        /// Partner IDs of objects: table ObjectB2BPartnerID (IDObject, IDB2BPartnerIDType, Value), one row per object and
        /// type; a type is named by its Code in the code list B2BPartnerIDTypeX.
        /// </summary>
        private const string PartnerIDTable = "ObjectB2BPartnerID", PartnerIDTypeTable = "B2BPartnerIDTypeX";

        /// <summary>
        /// pObjectB2BPartnerIDXml_IU (ObjectB2BPartnerIDList/ObjectB2BPartnerID[IDObject, Code, Value]) and
        /// pObjectB2BPartnerID_IUD given a type's code (B2BPartnerIDTypeCode): each item is written as
        /// pObjectB2BPartnerID_IUD with the type's ID (an empty value deletes); an unknown code writes nothing.
        /// </summary>
        private bool TryExecuteBody(string procedure, DataMap map)
        {
            if (TryCustomerBody(procedure, map)) return true;
            if (Names.Equals(procedure, "pObjectB2BPartnerIDXml_IU"))
            {
                foreach (XElement item in XElement.Parse((string)Value(map, "ObjectB2BPartnerIDsXml")).Elements())
                {
                    WritePartnerID((int)item.Element("IDObject"), (string)item.Element("Code"), (string)item.Element("Value"));
                }
                return true;
            }
            if (Names.Equals(procedure, "pObjectB2BPartnerID_IUD") && map.ContainsKey("B2BPartnerIDTypeCode"))
            {
                WritePartnerID(Convert.ToInt32(Value(map, "IDObject"), CultureInfo.InvariantCulture), (string)Value(map, "B2BPartnerIDTypeCode"), (string)Value(map, "Value"));
                return true;
            }
            return false;
        }

        private void WritePartnerID(int idObject, string typeCode, string value)
        {
            Dictionary<string, object> type = PartnerIDType(typeCode);
            if (type == null) return;
            Write(PartnerIDTable, "IUD", new DataMap { { "IDObject", idObject }, { "IDB2BPartnerIDType", type["ID"] }, { "Value", value } });
        }

        /// <summary>
        /// pObjectB2BPartnerID_S: the partner IDs of the listed pairs (B2BPartnerIDList/B2BPartnerID or ObjectID[Code,
        /// Value]), the value being the partner's ID (SelectMode PARTNERID) or the object's ID (OBJECTID); each row also
        /// names its type's code (B2BPartnerTypeCode). Rows are never marked deleted here, so IncludeDeleted changes nothing.
        /// </summary>
        private bool TrySelectBody(string procedure, DataMap map, out List<Dictionary<string, object>> rows)
        {
            if (TryCustomerRows(procedure, map, out rows)) return true;
            if (!Names.Equals(procedure, "pObjectB2BPartnerID_S") || !(Value(map, "B2BPartnerIDsXml") is string xml)) return false;
            bool byObject = Names.Equals(Value(map, "SelectMode") as string, "OBJECTID");
            rows = new List<Dictionary<string, object>>();
            if (!_tables.TryGetValue(PartnerIDTable, out List<Dictionary<string, object>> stored)) return true;
            foreach (XElement item in XElement.Parse(xml).Elements())
            {
                Dictionary<string, object> type = PartnerIDType((string)item.Element("Code"));
                string value = (string)item.Element("Value");
                if (type == null) continue;
                foreach (Dictionary<string, object> row in stored)
                {
                    row.TryGetValue("IDB2BPartnerIDType", out object idType);
                    row.TryGetValue(byObject ? "IDObject" : "Value", out object match);
                    if (!Same(idType, type["ID"]) || !string.Equals(Convert.ToString(match, CultureInfo.InvariantCulture), value, StringComparison.OrdinalIgnoreCase)) continue;
                    rows.Add(new Dictionary<string, object>(row, Names) { ["B2BPartnerTypeCode"] = type["Code"] });
                }
            }
            return true;
        }

        /// <summary>The row (ID, Code) of the partner ID type with that code, else null.</summary>
        private Dictionary<string, object> PartnerIDType(string code)
        {
            if (!_tables.TryGetValue(PartnerIDTypeTable, out List<Dictionary<string, object>> types)) return null;
            return types.FirstOrDefault(t => t.TryGetValue("Code", out object c) && Same(c, code) && t.ContainsKey("ID"));
        }
    }
}
