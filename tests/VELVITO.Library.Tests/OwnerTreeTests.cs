/*
 * Checks the owner tree of Host.IDOwner, the hierarchy of the company with its branches and
 * groups: new nodes are added under a parent and saved with their contacts, and the placement
 * rules allow or refuse a node type under a given parent. The tests rely on nodes 102 to 105 being
 * present under the owner after Host.Start.
 */
using System;
using System.Linq;
using AvalancheX;
using VELVITO.Example;
using VELVITO.Library.Core;
using VELVITO.Library.Main;
using Xunit;

namespace VELVITO.Library.Tests
{
    public class OwnerTreeTests
    {
        public OwnerTreeTests() => Host.Start();

        [Fact]
        public void NewGroupIsSavedUnderItsBranch()
        {
            OwnerTreeCollection tree = OwnerTreeCollection.Get(Host.IDOwner);
            // The owner comes first, followed by the nodes in the order listed.
            Assert.Equal(new[] { Host.IDOwner, 102, 103, 104, 105 }, tree.Select(n => n.ID));

            // AddNew creates the node together with a contact of the matching kind, which is named
            // here; Save returns a new collection, so the result is assigned back.
            OwnerTree group = tree.AddNew(102, (int)ObjectTypes.ContactGroup);
            group.Contact.Name = "Tyre hotel";
            tree = tree.Save();

            // group was taken before the save, so the test expects the node object held here to
            // receive its new contact ID.
            Assert.True(group.IDContact > 0);
            // A saved node's ID equals its contact's ID.
            Assert.Equal((group.IDContact, 102), (group.ID, group.IDParent));
            Assert.Equal("Tyre hotel", ContactGroup.Get(group.IDContact).Name);
            OwnerTree saved = OwnerTreeCollection.Get(Host.IDOwner).GetItem(group.ID);
            Assert.Equal((102, (int)ObjectTypes.ContactGroup, "Tyre hotel"), (saved.IDParent, saved.IDObjectType, saved.Name));
        }

        [Fact]
        public void NewBranchComesFromTheContactLoaderAndNeedsAName()
        {
            OwnerTreeCollection tree = OwnerTreeCollection.Get(Host.IDOwner);
            OwnerTree branch = tree.AddNew(Host.IDOwner, (int)ObjectTypes.ContactBranch);
            // For a branch type, the node's contact is a ContactBranch, which still has no name
            // here.
            Assert.IsType<ContactBranch>(branch.Contact);

            var error = Assert.Throws<AvalancheException>(() => tree.Save());
            Assert.Contains("Name", error.Message);
        }

        [Theory]
        [InlineData(0, 1001, true)]      // the company is the root
        [InlineData(0, 1002, false)]
        [InlineData(1, 1005, true)]      // a group right under the company
        [InlineData(103, 1004, true)]    // a group under a branch takes the branch's assets
        public void PlacementFollowsTheHierarchyRules(int idParent, int idObjectType, bool allowed)
        {
            OwnerTreeCollection tree = OwnerTreeCollection.Get(Host.IDOwner);
            Assert.Equal(allowed, OwnerTreeCollection.CheckHierarchyRules(tree.GetItem(idParent), idObjectType));
        }

        [Fact]
        public void GroupCannotCarryAnAssetUnderTheCompany()
        {
            OwnerTreeCollection tree = OwnerTreeCollection.Get(Host.IDOwner);
            // The default validator checks a parent node against a node to place: node 103 is
            // refused right under the company but accepted under node 102.
            Assert.False(OwnerTreeHierarchyValidator.Default.CheckHierarchyRules(tree.GetItem(Host.IDOwner), tree.GetItem(103)));
            Assert.True(OwnerTreeHierarchyValidator.Default.CheckHierarchyRules(tree.GetItem(102), tree.GetItem(103)));
        }

        [Fact]
        public void MisplacedNodesAreRefused()
        {
            OwnerTreeCollection tree = OwnerTreeCollection.Get(Host.IDOwner);
            // Assert.Throws matches the exact type, so each refusal must be a plain Exception, not
            // a subclass.
            Assert.Equal("New company cannot be created through OwnerTree.", Assert.Throws<Exception>(() => tree.AddNew(Host.IDOwner, 1001)).Message);
            Assert.Equal("Item cannot be added under specified parent.", Assert.Throws<Exception>(() => tree.AddNew(105, 1002)).Message);
            // Node 102 is expected to have children, so removing it is refused.
            Assert.Equal("OwnerTree cannot be removed if it has child items.", Assert.Throws<Exception>(() => tree.Remove(tree.GetItem(102))).Message);
        }
    }
}
