using System;
using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>
        /// The owner's company structure as pContactOwnerTree_S returns it for the owner (IDContact 1): the company, its
        /// branch with a group and a lift in it, and a folder. A node's ID is its contact; IDParent points at its parent node.
        /// The rows carry no IDContact column (only this one owner has a tree here): the stand-in database reads every
        /// Contact... row with an IDContact and a Name as that contact, and would take these nodes for the owner's contact 1.
        /// </summary>
        static partial void FillOwners(MemoryDatabase db)
        {
            foreach (var (id, idParent, idObjectType, name) in new[]
            {
                (IDOwner, int.MinValue, 1001, "VELVITO s.r.o."),
                (102, IDOwner, 1002, "Praha"),
                (103, 102, 1005, "Tyre service"),
                (104, 103, 1004, "Lift 1"),
                (105, IDOwner, 1050, "Archive"),
            })
            {
                Row(db, "ContactOwnerTree", ("ID", id), ("IDParent", idParent), ("IDObjectType", idObjectType), ("Code", "N" + id), ("Name", name));
            }
        }
    }
}
