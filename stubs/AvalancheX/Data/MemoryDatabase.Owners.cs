// Stand-in for the project's stored procedures of the owner's company structure tree (not available): part of the
// in-memory database (MemoryDatabase.cs, answered as the computed procedures of MemoryDatabase.Computed.cs are), written
// from their callers in src/Main (OwnerTreeCollection, OwnerTree) and src/Core (ContactGroup).
using System;
using System.Collections.Generic;
using System.Linq;

namespace AvalancheX.Data
{
    public sealed partial class MemoryDatabase
    {
        /// <summary>
        /// The structure tree is the table ContactStructTree (IDContact, IDContactParent) that pContactStructTree_I writes;
        /// its nodes are contacts (rows of the Contact... tables with an IDContact, a Name and an IDObjectType).
        /// </summary>
        private static readonly Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>> OwnerProcedures =
            new Dictionary<string, Func<MemoryDatabase, DataMap, List<Dictionary<string, object>>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "pContactOwnerTree_S", (db, map) => db.OwnerTree(map) },
                { "pContactGroup_I", (db, map) => db.NewGroup(map) },
            };

        /// <summary>The group's contact type (ObjectTypes.ContactGroup), which pContactGroup_I stores with the group.</summary>
        private const int GroupObjectType = 1005;

        /// <summary>
        /// pContactOwnerTree_S: the node IDContact and the nodes below it, each parent before its children, joined with
        /// their contacts (ID = IDContact, IDParent = IDContactParent); nodes of a type in IDContactTypeExclude are left out.
        /// </summary>
        private List<Dictionary<string, object>> OwnerTree(DataMap map)
        {
            var excluded = Value(map, "IDContactTypeExclude") as IEnumerable<int> ?? Enumerable.Empty<int>();
            var result = new List<Dictionary<string, object>>();
            var nodes = new Stack<Dictionary<string, object>>(RowsOf("ContactStructTree").Where(n => Same(Cell(n, "IDContact"), Value(map, "IDContact"))));
            while (nodes.Count > 0)
            {
                Dictionary<string, object> node = nodes.Pop();
                Dictionary<string, object> contact = Contacts().FirstOrDefault(c => Same(Cell(c, "IDContact"), Cell(node, "IDContact")));
                if (contact != null && !excluded.Any(t => Same(Cell(contact, "IDObjectType"), t)))
                {
                    result.Add(new Dictionary<string, object>(contact, Names) { ["ID"] = Cell(node, "IDContact"), ["IDParent"] = Cell(node, "IDContactParent") ?? int.MinValue });
                }
                foreach (Dictionary<string, object> child in RowsOf("ContactStructTree").Where(n => Same(Cell(n, "IDContactParent"), Cell(node, "IDContact"))).Reverse()) nodes.Push(child);
            }
            return result;
        }

        /// <summary>pContactGroup_I: writes the group's row as an insert does and gives it the group's contact type.</summary>
        private List<Dictionary<string, object>> NewGroup(DataMap map)
        {
            Write("ContactGroup", "I", map);
            Dictionary<string, object> row = RowsOf("ContactGroup").Last(r => Same(Cell(r, "IDContact"), Value(map, "IDContact")));
            row["IDObjectType"] = GroupObjectType;
            return new List<Dictionary<string, object>> { row };
        }
    }
}
