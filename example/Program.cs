/*
 * Drives the example model only through generic role-by-name calls. It builds a folder with an
 * item and a readme, plus one item at the top, and prints the tree. It reads values and role
 * types, maps two leaves in a tree mapper, and registers a change handler before renaming an item.
 * Finally it deletes one item and prints the tree again. Role names must match the model's role
 * descriptions exactly; the tests show that an unknown or wrongly cased name throws.
 */
using System;
using System.Linq;
using GenTool_CsDataServerDalvirenBase.Impl;
using Meta.Helper;
using Meta.Iface;

namespace Example
{
    /// <summary>
    /// Builds a small project through the library, by role name as a generic client would, and
    /// prints what the library sees at each step.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            IProject project = new Project { Name = "demo" };
            // The requested interface picks the maker method, here AddNewItemsAsFolder through the
            // Items role.
            var docs = project.AddNew("Items", typeof(IFolder));
            docs.SetValue("Name", "docs");
            var notes = docs.AddNew("Items", typeof(IItem));
            notes.SetValue("Name", "notes.txt");
            // New on the single Readme role makes and attaches the readme in one call.
            docs.New("Readme", typeof(IItem)).SetValue("Name", "README");
            var logo = project.AddNew("Items", typeof(IItem));
            logo.SetValue("Name", "logo.png");

            // The project itself is not counted. Docs, notes, the readme and logo give 4.
            Console.WriteLine("Tree of {0} objects:", project.AllObjects.Count());
            PrintTree(project, 0);

            Console.WriteLine("Values:");
            Console.WriteLine("  docs has a readme: {0}, items: {1}", docs.IsSpecified("Readme"), docs.GetCollectionValue("Items").Count());
            Console.WriteLine("  item types of the project: {0}", string.Join(", ", project.RoleTypesFor("Items").Select(t => t.Name)));

            var mapper = new TreeMapper<IMetaObjectInstance, string>();
            mapper.AddMapping(notes, "editor");
            mapper.AddMapping(logo, "viewer");
            Console.WriteLine("Mappings:");
            foreach (var item in new IMetaObjectInstance[] { project, docs, notes, logo })
            {
                Console.WriteLine("  {0}: {1}", item.GetValue("Name"), string.Join(", ", mapper.GetMappings(item)));
            }

            Console.WriteLine("Change:");
            // The handler fires because notes is in a tree with a root; a detached object's
            // changes would not reach it.
            project.NewEventRegistrator().For(notes).Do(n => n.PropertyChanged += (sender, e) =>
                Console.WriteLine("  {0} changed to '{1}'", e.PropertyName, ((IMetaObjectInstance)sender).GetValue(e.PropertyName)));
            notes.SetValue("Name", "todo.txt");

            Console.WriteLine("Delete of {0}:", logo.GetValue("Name"));
            // The second printed tree no longer shows logo.
            logo.DeleteAndRemoveFromOwner();
            PrintTree(project, 0);
        }

        private static void PrintTree(IMetaObjectInstance item, int depth)
        {
            // The indent is two spaces plus two per level, so depth 1 gives four. An object
            // without an owner role is shown as root.
            Console.WriteLine("{0}{1} ({2})", new string(' ', 2 + 2 * depth), item.GetValue("Name"), item.OwnerRole ?? "root");
            item.ForEachChild(child => PrintTree(child, depth + 1));
        }
    }
}
