/*
 * Checks how role infos behave on the example model. Builders pick a concrete generic role-info
 * class from the multiplicity bounds, the role type and any registered NewAs types. Class infos
 * gather roles from their bases. Role infos made by reflection bind to interface properties by
 * name, and additional infos hang off a role info, built lazily or changed through modifiers.
 * Tests read static role infos such as Item.NameRole and Folder.ItemsRole and check type
 * definitions, equality, identity or exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Example;
using GenTool_CsDataServerDomDalviren4.Iface.Const;
using Meta.Iface;
using Meta.Impl;
using Xunit;

namespace Tests
{
    // Jobs 1, 2, 7 and 8: role infos from the builders, a class's roles, role infos by reflection
    // and additional infos.
    public class RoleInfoTests
    {
        /// <summary>
        /// A max of -1 stands for an unbounded upper bound here. So 1..1 yields the mandatory
        /// single kind, 0..1 the optional kind and 0..-1 the collection kind.
        /// </summary>
        [Theory]
        [InlineData(1, 1, typeof(RISimpleObject<,,>))]
        [InlineData(0, 1, typeof(RIOptionalSimpleObject<,,>))]
        [InlineData(0, -1, typeof(RISimpleCollection<,,>))]
        public void SimpleBuilderChoosesKindByMultiplicity(int min, int max, Type expected)
        {
            var roleInfo = RoleInfoBuilder.newSimpleRoleBuilder<IItem, Item, string>().WithName("S").WithMultiplicity(min, max).Build();
            // Comparing generic type definitions checks only the chosen kind, not the type
            // arguments.
            Assert.Equal(expected, roleInfo.GetType().GetGenericTypeDefinition());
            // Registering a remove-by-index callback turns a 0..2 simple role into the primitive
            // collection kind instead of the plain collection kind.
            Assert.Equal(typeof(RIPrimitiveCollection<,,>), RoleInfoBuilder.newSimpleRoleBuilder<IItem, Item, string>().WithName("P").WithMultiplicity(0, 2)
                .WithRemovePrimitiveByIndex((i, n) => { }).Build().GetType().GetGenericTypeDefinition());
        }

        /// <summary>
        /// Only a containment role with a registered NewAs type switches to the MultTypes kinds.
        /// The last case shows that a reference role with one stays on the single-type collection
        /// kind.
        /// </summary>
        [Theory]
        [InlineData(1, 1, RoleTypeEnum.Containment, false, typeof(RIMetaObjectSingleType<,,>))]
        [InlineData(0, 1, RoleTypeEnum.Containment, false, typeof(RIOptionalMetaObjectSingleType<,,>))]
        [InlineData(0, -1, RoleTypeEnum.Containment, false, typeof(RIMetaCollectionSingleType<,,>))]
        [InlineData(1, 1, RoleTypeEnum.Containment, true, typeof(RIMetaObjectMultTypes<,,>))]
        [InlineData(0, 1, RoleTypeEnum.Containment, true, typeof(RIOptionalMetaObjectMultTypes<,,>))]
        [InlineData(0, 5, RoleTypeEnum.Containment, true, typeof(RIMetaCollectionMultTypes<,,>))]
        [InlineData(0, -1, RoleTypeEnum.Reference, true, typeof(RIMetaCollectionSingleType<,,>))]
        public void RoleBuilderChoosesKindByMultiplicityAndTypes(int min, int max, RoleTypeEnum roleType, bool withTypes, Type expected)
        {
            var builder = RoleInfoBuilder.newRoleBuilder<IFolder, Folder, IItem>().WithName("R").WithType(roleType).WithMultiplicity(min, max).WithMultipleInterfaces();
            if (withTypes)
            {
                // Registering a creator for IFolder is what sets withTypes. Without it the
                // builder's multiple-interfaces flag alone does not select a MultTypes kind.
                builder.WithNewAsForType(typeof(IFolder), f => f.AddNewItemsAsFolder());
            }
            var roleInfo = builder.Build();
            Assert.Equal(expected, roleInfo.GetType().GetGenericTypeDefinition());
            Assert.Equal(min, roleInfo.MinOccurs);
            // MultipleInterfaceTypes is expected true only for the containment-with-types rows, so
            // for a reference role the registration is not reflected in the flag.
            Assert.Equal(withTypes && roleType == RoleTypeEnum.Containment, roleInfo.MultipleInterfaceTypes);
        }

        [Fact]
        public void MultTypesRoleCreatesRegisteredTypesOnly()
        {
            var folder = new Project();
            var roleTypes = (IMetaRIRoleTypes<IFolder, IItem>)Folder.ItemsRole;
            // The role's own element type comes first, followed by the types registered through
            // NewAs.
            Assert.Equal(new[] { typeof(IItem), typeof(IFolder) }, roleTypes.RoleTypes());

            // NewAs creates an instance of the concrete class for the requested interface and adds
            // it to the role, here as the first element of Items.
            var created = roleTypes.NewAs(folder, typeof(IFolder));
            Assert.IsType<Folder>(created);
            Assert.Same(created, folder.Items[0]);
            // Both IProject and an unrelated type are refused, since neither appears in
            // RoleTypes().
            Assert.Throws<MetaClassException>(() => roleTypes.NewAs(folder, typeof(IProject)));
            Assert.Throws<MetaClassException>(() => roleTypes.NewAs(folder, typeof(string)));
        }

        [Fact]
        public void BoundsOutOfRangeAreRefused()
        {
            var builder = RoleInfoBuilder.newSimpleRoleBuilder<IItem, Item, string>().WithName("S");
            // A negative minimum, a maximum of zero and a negative maximum other than -1 must each
            // make Build throw.
            Assert.Throws<MetaClassException>(() => builder.WithMultiplicity(-1, 1).Build());
            Assert.Throws<MetaClassException>(() => builder.WithMultiplicity(0, 0).Build());
            Assert.Throws<MetaClassException>(() => builder.WithMultiplicity(1, -2).Build());
        }

        [Fact]
        public void ClassRolesComeFromBasesFirstEachOnce()
        {
            // Roles inherited from Item come before Folder's own roles, in declaration order.
            Assert.Equal(new[] { Item.NameRole, Folder.ItemsRole, Folder.ReadmeRole }, Folder.ClassInfo.MetaAllRoles);
            // Passing the same base class info twice must not duplicate NameRole. The result then
            // equals Folder.ClassInfo's list.
            var twice = new MetaClassInfo<IFolder, Folder>(new[] { Item.ClassInfo, Item.ClassInfo });
            Assert.Equal(Folder.ClassInfo.MetaAllRoles, twice.MetaAllRoles);
            // MetaAllRoles is handed out read-only, so callers cannot change a class's role list.
            Assert.Throws<NotSupportedException>(() => twice.MetaAllRoles.Clear());
        }

        [Fact]
        public void RoleInfosAreEqualByTheirDescription()
        {
            // Builds a fresh simple role that differs from Item.NameRole only where name or upper
            // bound are changed.
            Func<string, int, IMetaRI> build = (name, max) =>
                RoleInfoBuilder.newSimpleRoleBuilder<IItem, Item, string>().WithName(name).WithMultiplicity(1, max).Build();
            Assert.Equal(build("Name", 1), Item.NameRole);
            // Equal role infos must also hash alike, or they would break as dictionary keys.
            Assert.Equal(build("Name", 1).GetHashCode(), Item.NameRole.GetHashCode());
            Assert.NotEqual(build("Other", 1), Item.NameRole);
            // Equality covers the multiplicity as well as the name: upper bound 2 against 1 makes
            // them unequal.
            Assert.NotEqual(build("Name", 2), Item.NameRole);
        }

        /// <summary>
        /// Records the generic arguments that Accept passes to Visit, so a test can tell which
        /// typed role info was dispatched.
        /// </summary>
        private class TypeVisitor : IMetaRIVisitor
        {
            public Type[] Seen;

            public void Visit<BaseType, T>(IMetaRI<BaseType, T> metaRoleInfo) where BaseType : IMetaObjectInstance
            {
                Seen = new[] { typeof(BaseType), typeof(T) };
            }
        }

        [Fact]
        public void AcceptPassesTheTypedRoleInfo()
        {
            var visitor = new TypeVisitor();
            Folder.ReadmeRole.Accept(visitor);
            Assert.Equal(new[] { typeof(IFolder), typeof(IItem) }, visitor.Seen);
        }

        /// <summary>
        /// The Create methods look up members of the interface named by the type argument, here
        /// against a Project instance.
        /// </summary>
        [Fact]
        public void ReflectedRoleInfosWorkThroughTheInterface()
        {
            var folder = new Project();
            RIHasSetValue<IItem, string>.Create("Name").SetValue(folder, "p");
            Assert.Equal("p", RIHasValue<IItem, string>.Create("Name").GetValue(folder));

            var items = RICollection<IFolder, IItem>.Create("Items");
            var item = items.AddNew(folder);
            Assert.Same(item, folder.Items[0]);
            items.Remove(folder, item);
            Assert.Equal(0, folder.Items.Count);

            var readme = RIOptionalObject<IFolder>.Create("Readme");
            // Setting the specified flag to true is expected to create the Readme object, which
            // the NotNull check confirms.
            readme.SetSpecified(folder, true);
            Assert.True(readme.IsSpecified(folder));
            Assert.NotNull(folder.Readme);
        }

        [Fact]
        public void ReflectedRoleInfoNamesAMissingMember()
        {
            var e = Assert.Throws<MetaClassException>(() => RIHasValue<IItem, string>.Create("Title"));
            // The message names the missing property and the interface it was sought on.
            Assert.Equal("property 'Title' not found at interface 'IItem'.", e.Message);
            e = Assert.Throws<MetaClassException>(() => RIOptionalObject<IItem>.Create("Readme"));
            // An optional object role also needs a companion '<name>Specified' member, and IItem
            // lacks one for Readme.
            Assert.Contains("'ReadmeSpecified'", e.Message);
            Assert.Throws<MetaClassException>(() => RIHasSetValue<IFolder, bool>.Create("Hidden"));
            // Items is typed for IItem elements, as the role types above show, so asking for
            // IFolder elements is refused.
            Assert.Throws<MetaClassException>(() => RICollection<IFolder, IFolder>.Create("Items"));
        }

        private class Marker
        {
            public int Value;
        }

        /// <summary>
        /// Per the modifier test below, a value of 0 (the first argument) removes the Marker, an
        /// equal value keeps the existing instance, and a different value builds a new one through
        /// the factory.
        /// </summary>
        private class MarkerModifier : RoleInfoModifierInternalBase<IFolder, IItem>
        {
            public MarkerModifier(IMetaRI roleInfo, int value)
                : base((IMetaRI<IFolder, IItem>)roleInfo)
            {
                // The constructor already applies the change. The test below relies on this by
                // creating modifiers without calling Apply.
                SetAdditionalInfo<Marker, int>(0, value, m => m.Value, () => new Marker { Value = value });
            }
        }

        [Fact]
        public void AdditionalInfoFactoryRunsOnce()
        {
            int runs = 0;
            var started = new ManualResetEventSlim();
            var roleInfo = RoleInfoBuilder.newRoleBuilder<IFolder, Folder, IItem>().WithName("R").WithMultiplicity(0, 1)
                .WithAdditionalInfo(() => { Interlocked.Increment(ref runs); started.Set(); Thread.Sleep(100); return new Marker { Value = 3 }; }).Build();
            // A second reader comes while the first one's factory still runs.
            var first = Task.Run(() => roleInfo.GetAdditionalInfo<Marker>());
            // Waiting until the factory has started makes sure the second read overlaps the first
            // read's 100 ms sleep.
            started.Wait();
            Assert.Same(roleInfo.GetAdditionalInfo<Marker>(), first.Result);
            Assert.Same(first.Result, roleInfo.GetAdditionalInfo<Marker>());
            // Although two reads overlap, the factory ran once and both callers got the same
            // Marker.
            Assert.Equal(1, runs);
            // Asking for a type that has no additional info gives the type's default, 0 for int.
            Assert.Equal(0, roleInfo.GetAdditionalInfo<int>());
        }

        [Fact]
        public void ModifierAddsReplacesAndRemovesAdditionalInfo()
        {
            var roleInfo = RoleInfoBuilder.newRoleBuilder<IFolder, Folder, IItem>().WithName("R").WithMultiplicity(0, 1).Build();
            Assert.Null(roleInfo.GetAdditionalInfo<Marker>());

            // Apply returns the role info it modified, so calls can be chained.
            Assert.Same(roleInfo, new MarkerModifier(roleInfo, 5).Apply());
            var added = roleInfo.GetAdditionalInfo<Marker>();
            Assert.Equal(5, added.Value);

            new MarkerModifier(roleInfo, 5);
            // Applying the same value again must leave the existing instance in place rather than
            // rebuild it.
            Assert.Same(added, roleInfo.GetAdditionalInfo<Marker>());

            new MarkerModifier(roleInfo, 7);
            Assert.Equal(7, roleInfo.GetAdditionalInfo<Marker>().Value);

            new MarkerModifier(roleInfo, 0);
            // A value of 0 removes the info, so the lookup returns null again.
            Assert.Null(roleInfo.GetAdditionalInfo<Marker>());
        }
    }
}
