/*
 * Builds a small containment tree of items, folders and a project root on top of the meta library.
 * Each class publishes static role descriptions so that generic code can reach its values by role
 * name. Each change first sets or clears the child's owner info with the role it sits in, then
 * stores the value, then raises a property or collection change. Changes are only announced once
 * an instance has a root, so objects outside a tree raise nothing. The project is the root of its
 * own tree, holds the tree's event manager and hands out event registrators at rising levels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Meta.Helper;
using Meta.Iface;
using Meta.Impl;

namespace Example
{
    // The model of the example. It stands for the code that the code generator writes for a meta
    // model: a project is a folder that is the root of the tree, and a folder holds items and
    // folders and may have a readme.

    public interface IItem : IMetaObjectInstance
    {
        string Name { get; set; }
    }

    /// <summary>
    /// A folder has two containment roles: the Items collection and the optional single Readme.
    /// </summary>
    public interface IFolder : IItem
    {
        IMetaCollectionInstance<IItem> Items { get; }
        /// <summary>
        /// The implementation makes a plain item, attaches it as the last entry of Items and
        /// returns it; AddNewItemsAsFolder does the same with a new folder.
        /// </summary>
        IItem AddNewItems();
        IFolder AddNewItemsAsFolder();
        void RemoveItems(IItem item);

        IItem Readme { get; }
        bool ReadmeSpecified { get; set; }
        /// <summary>
        /// Replaces any existing readme with a fresh item and returns the new one.
        /// </summary>
        IItem NewReadme();
    }

    public interface IProject : IFolder, IMetaObjectRoot
    {
    }

    /// <summary>
    /// The collection that holds the values of a collection role.
    /// </summary>
    public class MetaList<T> : IMetaCollectionInstance<T>
    {
        /// <summary>
        /// Outside code only reads this list through the interface. Changes go through the internal
        /// Add and Remove, which the owning folder pairs with owner bookkeeping and notification.
        /// </summary>
        private List<T> mItems = new List<T>();

        public int Count { get { return mItems.Count; } }

        public T this[int index] { get { return mItems[index]; } }

        /// <summary>
        /// Accepts any argument type, so callers need not cast. A value that is not a T gives -1
        /// instead of a cast error: IndexOf(5) on a MetaList&lt;IItem&gt; is -1. Null fails the
        /// `is` test, so null also gives -1.
        /// </summary>
        public int IndexOf<U>(U item)
        {
            // The cast goes through object because C# allows no direct conversion between two
            // unrelated type parameters.
            return (item is T) ? mItems.IndexOf((T)(object)item) : -1;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator is needed for callers that only know IEnumerable.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        internal void Add(T item)
        {
            mItems.Add(item);
        }

        /// <summary>
        /// List.Remove drops only the first equal entry and does nothing if the item is absent.
        /// </summary>
        internal void Remove(T item)
        {
            mItems.Remove(item);
        }
    }

    public class Item : MetaObjectInstance, IItem
    {
        /// <summary>
        /// The checked accessors go through the Name property and so raise a change. The raw
        /// accessors read and write mName directly and raise nothing.
        /// </summary>
        public static readonly IMetaRI NameRole = RoleInfoBuilder.newSimpleRoleBuilder<IItem, Item, string>()
            .WithName("Name").WithType(RoleTypeEnum.Containment).WithMultiplicity(1, 1)
            .WithGetValue(i => i.Name).WithSetValue((i, v) => i.Name = v)
            .WithGetValueRaw(i => i.mName).WithSetValueRaw((i, v) => i.mName = v)
            .Build();

        /// <summary>
        /// Item has no base class info, so its role set is only what this class info collects.
        /// </summary>
        public static readonly IMetaClassInfo ClassInfo = new MetaClassInfo<IItem, Item>(new IMetaClassInfo[0]);

        private string mName;

        /// <summary>
        /// Each class in the chain overrides this with its own ClassInfo, so a generic client sees
        /// the roles of the most derived class.
        /// </summary>
        public override ICollection<IMetaRI> MetaAllRoles { get { return ClassInfo.MetaAllRoles; } }

        public override Type InterfaceType { get { return typeof(IItem); } }

        public string Name
        {
            get { return mName; }
            // The value is stored and announced without comparing it to the old one.
            set
            {
                mName = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Tells the handlers registered for this instance, highest level first.
        /// </summary>
        protected void RaisePropertyChanged(string roleName)
        {
            // A detached object has no root and so no tree whose handlers could be told; its
            // changes are dropped.
            if (Root != null)
            {
                EventManager.mInstancePropertyChanged.ForEachLevelNotify(this, (level, notify) => notify.Raise(this, roleName));
            }
        }

        /// <summary>
        /// Handlers are looked up by the collection, not by its owner, so only handlers registered
        /// for that collection instance are told.
        /// </summary>
        protected void RaiseCollectionChanged(IMetaCollectionInstance collection, NotifyCollectionChangedAction action, object item)
        {
            if (Root != null)
            {
                EventManager.mCollectionInstanceChanged.ForEachLevelNotify(collection, (level, notify) => notify.Raise(collection, action, item));
            }
        }
    }

    public class Folder : Item, IFolder
    {
        /// <summary>
        /// Removal goes through RemoveItems. WithNewAsForType maps each requested interface to the
        /// method that makes it, so AddNew("Items", typeof(IFolder)) reaches AddNewItemsAsFolder.
        /// The tests expect other types, such as IProject or string, to be refused.
        /// </summary>
        public static readonly IMetaRI ItemsRole = RoleInfoBuilder.newRoleBuilder<IFolder, Folder, IItem>()
            .WithName("Items").WithType(RoleTypeEnum.Containment).WithMultiplicity(0, -1)
            .WithGetValueCollection(f => f.Items).WithRemove((f, i) => f.RemoveItems(i))
            .WithMultipleInterfaces()
            .WithNewAsForType(typeof(IItem), f => f.AddNewItems())
            .WithNewAsForType(typeof(IFolder), f => f.AddNewItemsAsFolder())
            .Build();

        /// <summary>
        /// Readme is optional, and its optional state is read and set through ReadmeSpecified. The
        /// raw optional getter checks the field directly, but the raw setter still goes through
        /// ReadmeSpecified and raises changes.
        /// </summary>
        public static readonly IMetaRI ReadmeRole = RoleInfoBuilder.newRoleBuilder<IFolder, Folder, IItem>()
            .WithName("Readme").WithType(RoleTypeEnum.Containment).WithMultiplicity(0, 1)
            .WithGetValue(f => f.Readme).WithGetValueRaw(f => f.mReadme)
            .WithGetOptional(f => f.ReadmeSpecified).WithSetOptional((f, v) => f.ReadmeSpecified = v)
            .WithGetOptionalRaw(f => f.mReadme != null).WithSetOptionalRaw((f, v) => f.ReadmeSpecified = v)
            .Build();

        /// <summary>
        /// Listing Item.ClassInfo as base makes the folder's roles include Name. The `new` keyword
        /// hides Item's field of the same name.
        /// </summary>
        public static readonly new IMetaClassInfo ClassInfo = new MetaClassInfo<IFolder, Folder>(new IMetaClassInfo[] { Item.ClassInfo });

        private MetaList<IItem> mItems = new MetaList<IItem>();
        private IItem mReadme;

        public override ICollection<IMetaRI> MetaAllRoles { get { return ClassInfo.MetaAllRoles; } }

        public override Type InterfaceType { get { return typeof(IFolder); } }

        public IMetaCollectionInstance<IItem> Items { get { return mItems; } }

        public IItem AddNewItems()
        {
            return AddItem(new Item());
        }

        public IFolder AddNewItemsAsFolder()
        {
            return AddItem(new Folder());
        }

        /// <summary>
        /// Owner info is set before the item enters the list. If the child already has another
        /// owner, setChildOwnerInfo throws (the tests expect a MetaClassException) and the list
        /// stays unchanged. The type parameter lets each caller return the interface type it made.
        /// </summary>
        private T AddItem<T>(T item) where T : IItem
        {
            setChildOwnerInfo(item, ItemsRole);
            mItems.Add(item);
            RaiseCollectionChanged(mItems, NotifyCollectionChangedAction.Add, item);
            return item;
        }

        /// <summary>
        /// Owner info is cleared first; the tests expect this to throw for an item owned elsewhere,
        /// which leaves the list as it was. The model tests expect detaching a folder this way to
        /// dispose and detach its whole subtree.
        /// </summary>
        public void RemoveItems(IItem item)
        {
            removeChildOwnerInfo(item);
            mItems.Remove(item);
            RaiseCollectionChanged(mItems, NotifyCollectionChangedAction.Remove, item);
        }

        public IItem Readme { get { return mReadme; } }

        /// <summary>
        /// Setting it detaches the readme (false) or makes one if there is none (true).
        /// </summary>
        public bool ReadmeSpecified
        {
            // The flag is not stored; it is derived from whether a readme is present.
            get { return mReadme != null; }
            set
            {
                // Setting true while a readme exists, or false while none exists, changes nothing
                // and raises nothing.
                if (value && (mReadme == null))
                {
                    NewReadme();
                }
                else if (!value && (mReadme != null))
                {
                    // The owner info is cleared while the field still holds the item, then the
                    // field is emptied.
                    removeChildOwnerInfo(mReadme);
                    mReadme = null;
                    RaisePropertyChanged("Readme");
                }
            }
        }

        /// <summary>
        /// An existing readme is first detached through ReadmeSpecified = false, which raises one
        /// Readme change, and attaching the new item raises a second. Without a previous readme
        /// only one change is raised.
        /// </summary>
        public IItem NewReadme()
        {
            ReadmeSpecified = false;
            mReadme = new Item();
            setChildOwnerInfo(mReadme, ReadmeRole);
            RaisePropertyChanged("Readme");
            return mReadme;
        }
    }

    /// <summary>
    /// The root of a tree: it owns the event manager of the tree.
    /// </summary>
    public class Project : Folder, IProject
    {
        /// <summary>
        /// One manager per tree; objects below reach it through their root.
        /// </summary>
        private EventManager mEventManager = new EventManager();
        /// <summary>
        /// The next registrator gets this level. It starts at 0 and only rises.
        /// </summary>
        private int mNextLevel = 0;

        public Project()
        {
            // A project is its own root, so its own changes are announced too. The tests expect
            // children to reach the same root through their owner info.
            Root = this;
        }

        internal override EventManager EventManager { get { return mEventManager; } }

        public override Type InterfaceType { get { return typeof(IProject); } }

        /// <summary>
        /// A new list is built on each read. The project itself is not in it; the six-object tree
        /// of the model tests gives a count of 6.
        /// </summary>
        public IMetaEnumerable<IMetaObjectInstance> AllObjects
        {
            get
            {
                var all = new MetaList<IMetaObjectInstance>();
                // uint.MaxValue levels makes the walk reach every depth of the tree.
                this.ForEachChild(all.Add, uint.MaxValue);
                return all;
            }
        }

        /// <summary>
        /// Each registrator registers at a level above the ones handed out before.
        /// </summary>
        public IEventRegistrator NewEventRegistrator()
        {
            // Post-increment hands out 0, then 1, and so on. Handlers are told highest level
            // first, so a later registrator's handlers run before an earlier one's.
            return new EventRegistrator(mEventManager, mNextLevel++);
        }
    }
}
