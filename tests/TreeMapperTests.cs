/*
 * Tests TreeMapper on a small tree built from the example model's folders and items. A mapping
 * added to a node is expected to show at the node and at all its ancestors, and nodes created
 * later under a mapped node take on its mappings. Unique mappings, removals and single-mapping
 * branches are checked by comparing the mappings of all six nodes in one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using GenTool_CsDataServerDalvirenBase.Impl;
using Meta.Iface;
using Meta.Impl;
using Xunit;

namespace Tests
{
    // Job 10: tree mapping on the example's model.
    public class TreeMapperTests
    {
        // root -> a (folder) -> b, c (folder) -> d
        //      -> e
        private Project mRoot = new Project();
        /// <summary>
        /// Each test class instance gets a fresh tree and mapper, so tests do not share mappings.
        /// </summary>
        private IFolder mA, mC;
        private IItem mB, mD, mE;
        private TreeMapper<IMetaObjectInstance, string> mMapper = new TreeMapper<IMetaObjectInstance, string>();

        public TreeMapperTests()
        {
            mA = mRoot.AddNewItemsAsFolder();
            mB = mA.AddNewItems();
            mC = mA.AddNewItemsAsFolder();
            mD = mC.AddNewItems();
            mE = mRoot.AddNewItems();
        }

        /// <summary>
        /// Joins one node's mappings with commas. A node without mappings gives an empty string.
        /// </summary>
        private string Of(IMetaObjectInstance item)
        {
            return string.Join(",", mMapper.GetMappings(item));
        }

        private string All()
        {
            // The order is root, a, b, c, d, e, joined by single spaces. So "m m m   " means root,
            // a and b hold m while c, d and e hold nothing.
            return string.Join(" ", new IMetaObjectInstance[] { mRoot, mA, mB, mC, mD, mE }.Select(Of));
        }

        [Fact]
        public void MappingsAreListedUpAndInheritedDown()
        {
            mMapper.AddMapping(mB, "m");
            Assert.Equal("m m m   ", All());
            mMapper.AddMapping(mD, "o");
            // The mapping o on d appears at c, a and root but not at b. That shows mappings travel
            // up to ancestors, not across to siblings.
            Assert.Equal("m,o m,o m o o ", All());
            // A new child of c takes on c's mapping o at creation.
            Assert.Equal("o", Of(mC.AddNewItems()));

            mMapper.RemoveMapping(mA, "m");
            // Removing m at a clears it from a and b, while the root still lists m.
            Assert.Equal("m,o o  o o ", All());
            Assert.Throws<NotSupportedException>(() => mMapper.GetMappings(mC).Add("x"));
        }

        [Fact]
        public void UniqueMappingReplacesTheSubtreeAndRemoveEverythingClearsBelow()
        {
            mMapper.AddMapping(mB, "m");
            mMapper.AddMapping(mE, "n");
            mMapper.AddMapping(mD, "o");
            mMapper.SetUniqueMapping(mA, "u");
            // The unique mapping u replaces every mapping in a's subtree. The root keeps listing
            // the old m and o and adds u, and e keeps n.
            Assert.Equal("m,n,o,u u u u u n", All());

            mMapper.AddMapping(mD, "w");
            Assert.Equal("m,n,o,u,w u,w u u,w u,w n", All());
            mMapper.RemoveEverything(mA, false);
            // Clearing below a gives every node under a the same mappings as a, here u,w.
            Assert.Equal("m,n,o,u,w u,w u,w u,w u,w n", All());
            mMapper.RemoveEverything(mRoot, true);
            // With true, the root's whole set m,n,o,u,w reaches every node in the tree.
            Assert.Equal(string.Join(" ", Enumerable.Repeat("m,n,o,u,w", 6)), All());
        }

        [Fact]
        public void SingleMappingBranchesHoldOneMapping()
        {
            mMapper.SetMultipleMappingsAllowed(mA, false);
            // The single-mapping setting is inherited downward (d under a), while ancestors (root)
            // keep their own setting.
            Assert.False(mMapper.GetMultipleMappingsAllowed(mD));
            Assert.True(mMapper.GetMultipleMappingsAllowed(mRoot));

            mMapper.AddMapping(mD, "x");
            // Inside a single-mapping branch, one mapping fills the whole branch, so x spreads
            // from d to a, b and c.
            Assert.Equal("x x x x x ", All());
            mMapper.AddMapping(mB, "y");
            // A second mapping in the branch replaces the first there, while the root keeps
            // listing x.
            Assert.Equal("x,y y y y y ", All());
            // A node under a single-mapping ancestor cannot be switched back to multiple mappings
            // on its own.
            Assert.Throws<MetaClassException>(() => mMapper.SetMultipleMappingsAllowed(mC, true));

            mMapper.SetMultipleMappingsAllowed(mA, true);
            Assert.True(mMapper.GetMultipleMappingsAllowed(mA));
            // Re-enabling multiple mappings on a does not re-enable them on c, which keeps its own
            // single setting.
            Assert.False(mMapper.GetMultipleMappingsAllowed(mC));
            mMapper.AddMapping(mA, "k");
            Assert.Equal("x,y,k y,k y y y ", All());
            mMapper.RemoveMapping(mRoot, "y");
            Assert.Equal("x,k k    ", All());

            mMapper.SetUniqueMapping(mB, "u");
            Assert.Equal("x,k,u k,u u   ", All());
        }

        [Fact]
        public void ASingleMappingItemRefusesAnInheritedSecondMapping()
        {
            mMapper.AddMapping(mB, "m");
            mMapper.AddMapping(mB, "n");
            mMapper.SetMultipleMappingsAllowed(mRoot.AddNewItems(), false);
            // The root already lists m and n when a new single-mapping child is created under it,
            // and adding q to e is then expected to be refused.
            Assert.Throws<MetaClassException>(() => mMapper.AddMapping(mE, "q"));
        }
    }
}
