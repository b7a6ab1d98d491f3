// Stand-in for the project's stored procedure that reads an object's attribute tree (not available): part of the
// in-memory database (MemoryDatabase.cs, answered as the computed procedures of MemoryDatabase.Computed.cs are), written
// from its callers in src/Common (ObjectAttributeTreeCollection, ObjectAttributeTree).
using System;
using System.Collections.Generic;
using System.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        /// <summary>
        /// The attribute definitions are the table Attribute (IDAttribute, IDParent, IDObjectType, IDAttributeType, Code,
        /// Name, IDIcon); an object's ticks the table ObjectAttributeTree (IDObject, IDAttribute, Selected) that
        /// pObjectAttributeTree_IUD writes.
        /// </summary>
        private static readonly Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>> AttributeProcedures =
            new Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "pObjectAttributeTree_S", (db, map) => db.AttributeTree(map) },
            };

        /// <summary>
        /// pObjectAttributeTree_S: the attributes of the object type (and of the attribute type, when given), each with
        /// ID = IDAttribute, the object asked for and its tick (Selected false when the object has none).
        /// </summary>
        private List<Dictionary<string, object>> AttributeTree(DataMap map)
        {
            object idObject = Value(map, "IDObject"), idAttributeType = Value(map, "IDAttributeType");
            return RowsOf("Attribute").Where(a => Same(Cell(a, "IDObjectType"), Value(map, "IDObjectType")) && (IsEmpty(idAttributeType) || Same(Cell(a, "IDAttributeType"), idAttributeType)))
                .Select(a => new Dictionary<string, object>(a, Names)
                {
                    ["ID"] = Cell(a, "IDAttribute"), ["IDObject"] = idObject,
                    ["Selected"] = RowsOf("ObjectAttributeTree").Where(t => Same(Cell(t, "IDObject"), idObject) && Same(Cell(t, "IDAttribute"), Cell(a, "IDAttribute")))
                        .Select(t => Cell(t, "Selected")).FirstOrDefault() ?? false,
                }).ToList();
        }
    }
}
