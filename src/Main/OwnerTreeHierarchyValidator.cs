using System.Linq;
using AvalancheX.Extensions;
using VELVITO.Library.Core;

namespace VELVITO.Library.Main
{
    /// <summary>
    /// Hierarchy for items in OwnerTree list. It defines what items could be added under which parent elements.
    /// </summary>
    public class OwnerTreeHierarchyValidator : IOwnerTreeHierarchyValidator
    {
        /// <summary>
        /// Gets or sets singleton instance for class which implements @@IOwnerTreeHierarchyValidator@@ interface.
        /// </summary>
        public static OwnerTreeHierarchyValidator Default { get; private set; } = new OwnerTreeHierarchyValidator();

        /// <summary>
        /// List of rules.
        /// Key is IDObjectType of the parent (int.MinValue means root item).
        /// Value is list of IDObjectTypes that could be added under this parent.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, int[]> childTypeRules;

        /// <summary>
        /// List of rules used for further checks.
        /// Key is IDObjectType of the parent (int.MinValue means root item).
        /// Value is list of IDObjectTypes that are logically allowed under this parent.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, int[]> logicalRules;

        /// <summary>
        /// Gets list of rules against which checks will be made.
        /// Created on first use by @@GetChildTypeRules@@.
        /// </summary>
        protected System.Collections.Generic.Dictionary<int, int[]> ChildTypeRules => childTypeRules ?? (childTypeRules = GetChildTypeRules());

        /// <summary>
        /// Gets list of rules against which checks will be made.
        /// Created on first use by @@GetLogicalRules@@.
        /// </summary>
        protected System.Collections.Generic.Dictionary<int, int[]> LogicalRules => logicalRules ?? (logicalRules = GetLogicalRules());

        /// <summary>
        /// Gets list of ChildTypeRules rules.
        /// </summary>
        protected virtual System.Collections.Generic.Dictionary<int, int[]> GetChildTypeRules()
        {
            // Parent type mapped to the child types it may hold; int.MinValue is the root.
            // Example: 1005 may be placed under 1001, 1002, 1005 or 1006, and may nest inside
            // itself.
            System.Collections.Generic.Dictionary<int, int[]> rules = new System.Collections.Generic.Dictionary<int, int[]>(5);
            rules.Add(int.MinValue, new[] { (int)ObjectTypes.ContactCompany });
            rules.Add((int)ObjectTypes.ContactCompany, new[] { (int)ObjectTypes.ContactBranch, (int)ObjectTypes.ContactGroup, (int)ObjectTypes.ContactReseller, (int)ObjectTypes.ContactFolder });
            rules.Add((int)ObjectTypes.ContactBranch, new[] { (int)ObjectTypes.ContactUser, (int)ObjectTypes.ContactAsset, (int)ObjectTypes.ContactGroup });
            rules.Add((int)ObjectTypes.ContactGroup, new[] { (int)ObjectTypes.ContactBranch, (int)ObjectTypes.ContactUser, (int)ObjectTypes.ContactAsset, (int)ObjectTypes.ContactGroup });
            rules.Add((int)ObjectTypes.ContactReseller, new[] { (int)ObjectTypes.ContactBranch, (int)ObjectTypes.ContactGroup });
            return rules;
        }

        /// <summary>
        /// Gets list of LogicalRules rules.
        /// </summary>
        protected virtual System.Collections.Generic.Dictionary<int, int[]> GetLogicalRules()
        {
            // These rules leave out 1005, so a 1005 node is skipped over when logical placement is
            // checked. Example: 1004 under a 1005 that sits in 1002 is judged against 1002's list
            // {1007, 1004}.
            System.Collections.Generic.Dictionary<int, int[]> rules = new System.Collections.Generic.Dictionary<int, int[]>(4);
            rules.Add(int.MinValue, new[] { (int)ObjectTypes.ContactCompany });
            rules.Add((int)ObjectTypes.ContactCompany, new[] { (int)ObjectTypes.ContactBranch, (int)ObjectTypes.ContactReseller, (int)ObjectTypes.ContactFolder });
            rules.Add((int)ObjectTypes.ContactBranch, new[] { (int)ObjectTypes.ContactUser, (int)ObjectTypes.ContactAsset });
            rules.Add((int)ObjectTypes.ContactReseller, new[] { (int)ObjectTypes.ContactBranch });
            return rules;
        }

        /// <summary>
        /// Checks if parent is allowed to have child item.
        /// Returns false if item could not be added.
        /// </summary>
        public bool CheckHierarchyRules(OwnerTree parent, OwnerTree child)
        {
            // Checks the child's own type first; the subtree check below runs only when that
            // passes.
            if (!CheckHierarchyRules(parent, child.IDObjectType)) return false;

            // For a child of type 1005 the nearest descendant of another type
            // must be logically allowed under the parent
            if (child.IDObjectType == (int)ObjectTypes.ContactGroup)
            {
                // Assumes the parent belongs to an OwnerTreeCollection; the cast throws otherwise.
                OwnerTreeCollection collection = (OwnerTreeCollection)parent.Collection;
                // Finds the shallowest descendant of the child that is not itself 1005, so moving
                // a chain of 1005 nodes cannot carry a disallowed team under a new parent.
                var firstNonGroupDescendant = collection.GetChildItems(child.ID).Traverse(i => collection.GetChildItems(i.ID)).
                    Where(i => i.IDObjectType != (int)ObjectTypes.ContactGroup).OrderBy(i => i.Level).FirstOrDefault();

                // When every descendant is 1005, or there are none, no further check applies.
                if (firstNonGroupDescendant != null && !CheckLogicalRules(parent, firstNonGroupDescendant.IDObjectType)) return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if parent is allowed to have child item.
        /// Returns false if item could not be added.
        /// </summary>
        public bool CheckHierarchyRules(OwnerTree parent, int idObjectType)
        {
            int parenttype = parent == null ? int.MinValue : parent.IDObjectType;
            bool isOk = ChildTypeRules.TryGetValue(parenttype, out var childrules) && childrules.Contains(idObjectType);

            // A 1005 child passes on ChildTypeRules alone, because the logical rules skip that
            // type.
            if (isOk && idObjectType != (int)ObjectTypes.ContactGroup)
                isOk = CheckLogicalRules(parent, idObjectType);
            return isOk;
        }

        /// <summary>
        /// Checks if parent is allowed to have child item. Drills up if necessary.
        /// </summary>
        private bool CheckLogicalRules(OwnerTree parent, int idObjectType)
        {
            int parentType = parent == null ? int.MinValue : parent.IDObjectType;
            int[] types = new int[0];
            // Walks up past parents whose type has no logical rule (such as 1005) until one does.
            // The root key int.MinValue is always present, so the walk ends at the root at the
            // latest.
            while (!LogicalRules.TryGetValue(parentType, out types))
            {
                // When the loop starts with a null parent, parentType is int.MinValue, which has a
                // rule, so this dereference is never reached for null.
                parent = parent.Collection.GetItem(parent.IDParent) as OwnerTree;
                parentType = parent?.IDObjectType ?? int.MinValue;
            }

            return types.Contains(idObjectType);
        }
    }
}
