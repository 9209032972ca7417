/*
 * Checks the meta library's generic access on the example model. It covers reading and writing
 * values by role name, making children by role name, walking the containment tree by depth, and
 * the owner, root and disposal bookkeeping when children are attached, detached or deleted. The
 * constructor builds the same six-object tree under a new project for each test. Two small folder
 * subclasses each add one extra role, a reference and a mandatory containment, to show how the
 * walk and detaching treat those role kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Example;
using Meta.Helper;
using Meta.Iface;
using Meta.Impl;
using Xunit;

namespace Tests
{
    // Jobs 3 to 6: roles by name, new children by role name, the containment tree walk and
    // ownership, on the example's model.
    public class ModelTests
    {
        // project -> docs (folder) -> notes, sub (folder) -> deep
        //            docs.Readme = readme
        //         -> logo
        private Project mProject = new Project { Name = "project" };
        private IFolder mDocs;
        private IFolder mSub;
        private IItem mNotes, mDeep, mReadme, mLogo;

        public ModelTests()
        {
            mDocs = Named(mProject.AddNewItemsAsFolder(), "docs");
            mNotes = Named(mDocs.AddNewItems(), "notes");
            mSub = Named(mDocs.AddNewItemsAsFolder(), "sub");
            mDeep = Named(mSub.AddNewItems(), "deep");
            mReadme = Named(mDocs.NewReadme(), "readme");
            mLogo = Named(mProject.AddNewItems(), "logo");
        }

        /// <summary>
        /// Sets the name and returns the same object with its own type, so each field can be
        /// assigned in one line.
        /// </summary>
        private static T Named<T>(T item, string name) where T : IItem
        {
            item.Name = name;
            return item;
        }

        /// <summary>
        /// Collects the objects below start, down to the given number of levels, in visiting order;
        /// start itself is not included.
        /// </summary>
        private List<IMetaObjectInstance> Walk(IMetaObjectInstance start, uint levels)
        {
            var seen = new List<IMetaObjectInstance>();
            start.ForEachChild(seen.Add, levels);
            return seen;
        }

        [Fact]
        public void ValuesAreReadAndWrittenByRoleName()
        {
            // Goes through the role's setter, so it changes the property itself.
            mLogo.SetValue("Name", "icon");
            Assert.Equal("icon", mLogo.Name);
            Assert.Equal("icon", mLogo.GetValue<string>("Name"));
            Assert.Same(mReadme, mDocs.GetValue("Readme"));

            Assert.True(mDocs.IsSpecified("Readme"));
            // Setting the role unspecified detaches the readme through ReadmeSpecified.
            mDocs.SetSpecified("Readme", false);
            Assert.False(mDocs.IsSpecified("Readme"));

            Assert.Equal(new IItem[] { mNotes, mSub }, mDocs.GetCollectionValue<IItem>("Items"));
            Assert.Equal(new IMetaObjectInstance[] { mDocs, mLogo }, mProject.GetCollectionValue("Items"));
            Assert.Equal(new object[] { mDocs, mLogo }, mProject.GetCollectionValueRaw("Items").Cast<object>());
            // The role types are the interfaces registered with WithNewAsForType, in registration
            // order.
            Assert.Equal(new[] { typeof(IItem), typeof(IFolder) }, mProject.RoleTypesFor("Items"));

            // Find returns the first match, or null if none.
            Assert.Same(mSub, mDocs.Items.Find(i => i.Name == "sub"));
            Assert.Null(mDocs.Items.Find(i => i.Name == "none"));
        }

        [Fact]
        public void UnknownOrUnfittingRoleNamesThrow()
        {
            // Role names are matched case-sensitively: both an unknown name and "name" in lower
            // case throw.
            Assert.Throws<InvalidOperationException>(() => mLogo.GetValue("Title"));
            Assert.Throws<InvalidOperationException>(() => mLogo.SetValue("name", "x"));
            // The tests expect setting the Readme role by name to fail with a wrapped cast error.
            var e = Assert.Throws<TargetInvocationException>(() => mDocs.SetValue("Readme", mLogo));
            Assert.IsType<InvalidCastException>(e.InnerException);
            // A simple role such as Name has no role types to list.
            Assert.Throws<InvalidCastException>(() => mProject.RoleTypesFor("Name"));
        }

        [Fact]
        public void NewChildrenAreMadeByRoleName()
        {
            IMetaObjectInstance project = mProject;
            var folder = project.AddNew("Items", typeof(IFolder));
            Assert.IsType<Folder>(folder);
            var item = project.AddNew("Items", typeof(IItem));
            Assert.IsType<Item>(item);
            // New children are appended after the existing ones.
            Assert.Equal(new IItem[] { mDocs, mLogo, (IItem)folder, (IItem)item }, mProject.Items);
            Assert.Equal("Items", item.OwnerRole);

            // New on the single Readme role attaches the readme, which takes over the project as
            // its root.
            var readme = folder.New("Readme", typeof(IItem));
            Assert.Same(readme, ((IFolder)folder).Readme);
            Assert.Same(mProject, readme.Root);
        }

        [Fact]
        public void NewChildWithoutMethodThrows()
        {
            IMetaObjectInstance project = mProject;
            // New on a collection role looks for a NewItems method on the interface, and IProject
            // has none.
            var e = Assert.Throws<TargetInvocationException>(() => project.New("Items", typeof(IItem)));
            Assert.Equal("method 'NewItems' not found at interface 'IProject'.", e.InnerException.Message);
            // IProject and string are not registered for Items, so AddNew refuses them.
            e = Assert.Throws<TargetInvocationException>(() => project.AddNew("Items", typeof(IProject)));
            Assert.IsType<MetaClassException>(e.InnerException);
            e = Assert.Throws<TargetInvocationException>(() => project.AddNew("Items", typeof(string)));
            Assert.IsType<MetaClassException>(e.InnerException);
        }

        [Fact]
        public void WalkVisitsContainedChildrenByLevel()
        {
            Assert.Equal(new IMetaObjectInstance[] { mDocs, mLogo }, Walk(mProject, 1));
            // The walk goes level by level. Level 2 adds the docs children, with its items before
            // the readme, and deep comes only at level 3.
            Assert.Equal(new IMetaObjectInstance[] { mDocs, mLogo, mNotes, mSub, mReadme }, Walk(mProject, 2));
            Assert.Equal(new IMetaObjectInstance[] { mDocs, mLogo, mNotes, mSub, mReadme, mDeep }, Walk(mProject, uint.MaxValue));
            // Zero levels visits nothing.
            Assert.Empty(Walk(mProject, 0));
            Assert.Equal(6, mProject.AllObjects.Count());
        }

        private class LinkedFolder : Folder
        {
            /// <summary>
            /// A reference role whose raw getter points at the folder's first item.
            /// </summary>
            public static readonly IMetaRI LinkRole = RoleInfoBuilder.newRoleBuilder<IFolder, Folder, IItem>()
                .WithName("Link").WithType(RoleTypeEnum.Reference).WithMultiplicity(1, 1).WithGetValueRaw(f => f.Items[0]).Build();

            public override ICollection<IMetaRI> MetaAllRoles { get { return Folder.ClassInfo.MetaAllRoles.Concat(new[] { LinkRole }).ToList(); } }
        }

        [Fact]
        public void WalkSkipsUnspecifiedAndReferencedChildren()
        {
            mDocs.ReadmeSpecified = false;
            // An unspecified readme is not visited.
            Assert.Equal(new IMetaObjectInstance[] { mNotes, mSub }, Walk(mDocs, 1));

            var linked = new LinkedFolder();
            var child = linked.AddNewItems();
            // The child is reached once through Items, not again through the reference role.
            Assert.Equal(new IMetaObjectInstance[] { child }, Walk(linked, 1));
        }

        [Fact]
        public void OwnershipIsSetAndASecondOwnerRefused()
        {
            Assert.Same(mSub, mDeep.Owner);
            Assert.Same(mProject, mDeep.Root);
            Assert.Same(Folder.ReadmeRole, mReadme.OwnerRoleInfo);
            Assert.Equal("Readme", mReadme.OwnerRole);

            ((Folder)mDocs).setChildOwnerInfo(mNotes, Folder.ItemsRole);
            Assert.Throws<MetaClassException>(() => ((Folder)mSub).setChildOwnerInfo(mNotes, Folder.ItemsRole));
            Assert.Throws<MetaClassException>(() => ((Folder)mSub).removeChildOwnerInfo(mNotes));
        }

        private class LabelledFolder : Folder
        {
            public static readonly IMetaRI LabelRole = RoleInfoBuilder.newRoleBuilder<IFolder, LabelledFolder, IItem>()
                .WithName("Label").WithType(RoleTypeEnum.Containment).WithMultiplicity(1, 1).WithGetValueRaw(f => f.Label).Build();

            public readonly IItem Label = new Item();

            public LabelledFolder()
            {
                setChildOwnerInfo(Label, LabelRole);
            }

            public override ICollection<IMetaRI> MetaAllRoles { get { return Folder.ClassInfo.MetaAllRoles.Concat(new[] { LabelRole }).ToList(); } }
        }

        [Fact]
        public void DetachingClearsTheWholeSubtreeOnce()
        {
            // Removing docs disposes its whole subtree and clears owner, root and role on each
            // object.
            mProject.RemoveItems(mDocs);

            foreach (var item in new[] { mDocs, mNotes, mSub, mDeep, mReadme })
            {
                Assert.True(((MetaObjectInstance)item).Disposed);
                Assert.Null(item.Owner);
                Assert.Null(item.Root);
                Assert.Null(item.OwnerRole);
            }
            // The detached folder's own items and readme are emptied too.
            Assert.Empty(mDocs.Items);
            Assert.False(mDocs.ReadmeSpecified);
            Assert.Equal(new IItem[] { mLogo }, mProject.Items);

            // A disposed object can be attached again, but removing it again is expected to throw.
            mProject.setChildOwnerInfo(mNotes, Folder.ItemsRole);
            Assert.Throws<MetaClassException>(() => mProject.removeChildOwnerInfo(mNotes));

            // A mandatory child stays in its detached parent, detached itself.
            var labelled = new LabelledFolder();
            var inLabelled = labelled.AddNewItems();
            mProject.setChildOwnerInfo(labelled, Folder.ItemsRole);
            mProject.removeChildOwnerInfo(labelled);
            Assert.True(labelled.Disposed && ((MetaObjectInstance)labelled.Label).Disposed && ((MetaObjectInstance)inLabelled).Disposed);
            Assert.Null(labelled.Label.Owner);
        }

        [Fact]
        public void DeleteRemovesFromCollectionOrOptionalRole()
        {
            mNotes.DeleteAndRemoveFromOwner();
            Assert.Equal(new IItem[] { mSub }, mDocs.Items);
            Assert.True(((MetaObjectInstance)mNotes).Disposed);

            mReadme.DeleteAndRemoveFromOwner();
            Assert.False(mDocs.ReadmeSpecified);
            Assert.Null(mReadme.Owner);
        }

        [Fact]
        public void DeleteFromMandatoryRoleOrWithoutOwnerIsRefused()
        {
            // A mandatory containment role built only for this test.
            var mandatory = RoleInfoBuilder.newRoleBuilder<IFolder, Folder, IItem>().WithName("Main")
                .WithType(RoleTypeEnum.Containment).WithMultiplicity(1, 1).Build();
            var main = new Item();
            mProject.setChildOwnerInfo(main, mandatory);
            // Deleting from a mandatory role is refused, and the owner is kept.
            Assert.Throws<MetaClassException>(() => main.DeleteAndRemoveFromOwner());
            Assert.Same(mProject, main.Owner);

            // An object without an owner has no role to be removed from, so deleting it is
            // refused.
            Assert.Throws<MetaClassException>(() => new Item().DeleteAndRemoveFromOwner());
        }
    }
}
