using System;
using AvalancheX.Data;

namespace VELVITO.Example
{
    public static partial class Host
    {
        /// <summary>
        /// The owner's company structure: the tree ContactStructTree (IDContact, IDContactParent) that pContactStructTree_I
        /// writes, over the owner's company (IDContact 1, Contacts.cs), its branch with a group and a lift in it, and a
        /// folder; pContactOwnerTree_S joins it with these contacts.
        /// </summary>
        static partial void FillOwners(MemoryDatabase db)
        {
            Row(db, "ContactBranch", ("IDContact", 102), ("IDContactBranch", 102), ("Name", "Praha"), ("IDObjectType", 1002));
            Row(db, "ContactGroup", ("IDContact", 103), ("Name", "Tyre service"), ("IDObjectType", 1005));
            Row(db, "ContactAsset", ("IDContact", 104), ("Name", "Lift 1"), ("IDObjectType", 1004));
            Row(db, "ContactFolder", ("IDContact", 105), ("Name", "Archive"), ("IDObjectType", 1050));
            foreach (var (id, idParent) in new[] { (IDOwner, int.MinValue), (102, IDOwner), (103, 102), (104, 103), (105, IDOwner) })
            {
                Row(db, "ContactStructTree", ("IDContact", id), ("IDContactParent", idParent));
            }
        }
    }
}
