/*
 * Maps items of an Owner-linked tree to sets of values, storing explicit entries only where an
 * item's set differs from what it inherits. Lookups climb Owner links to the nearest explicit
 * entry. Edits give the items on the affected path explicit entries, pin untouched children to
 * their old sets through PropagateToChildren, and then drop child entries equal to their owner's
 * through CompactChild and CompactChildren. Items marked in mSingleMappings restrict themselves
 * and their subtree to one mapping, stored on the top item of that region. A mapping set there is
 * also added to the nearest ancestor that allows several.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Meta.Iface;
using Meta.Impl;
using Meta.Helper;

namespace GenTool_CsDataServerDalvirenBase.Impl {
  internal class TreeMapper<TreeItemClass, MappedClass> : ITreeMapper<TreeItemClass, MappedClass>
    where TreeItemClass : IMetaObjectInstance where MappedClass : class {
    /// <summary>
    /// The public members only forward to the internal ones; all of those except
    /// SetUniqueMappingInternal take IMetaObjectInstance, so they can walk Owner links that are not
    /// typed as TreeItemClass.
    /// </summary>
    public ICollection<MappedClass> GetMappings(TreeItemClass treeItem) {
      return GetMappingsInternal(treeItem);
    }

    public void AddMapping(TreeItemClass treeItem, MappedClass mapping) {
      AddMappingInternal(treeItem, mapping);
    }

    public void RemoveMapping(TreeItemClass treeItem, MappedClass mapping) {
      RemoveMappingInternal(treeItem, mapping);
    }

    public void RemoveEverything(TreeItemClass treeItem, bool includeChildren) {
      RemoveEverythingInternal(treeItem, includeChildren);
    }

    public void SetUniqueMapping(TreeItemClass treeItem, MappedClass mapping) {
      SetUniqueMappingInternal(treeItem, mapping);
    }

    public void SetMultipleMappingsAllowed(TreeItemClass treeItem, bool multipleMappingsAllowed) {
      SetMultipleMappingsAllowedInternal(treeItem, multipleMappingsAllowed);
    }

    public bool GetMultipleMappingsAllowed(TreeItemClass treeItem) {
      return GetMultipleMappingsAllowedInternal(treeItem);
    }

    /// <summary>
    /// Climbs from treeItem to the first item with an explicit entry, so an item without one
    /// inherits its nearest ancestor's set. It returns a read-only view of that node's list, or the
    /// shared empty list when no ancestor has an entry. Example: with an entry only on root R
    /// holding [m], grandchild B yields [m].
    /// </summary>
    internal IList<MappedClass> GetMappingsInternal(IMetaObjectInstance treeItem) {
      IMapperTreeNode<MappedClass> mapping = null;
      for(IMetaObjectInstance visitedItem = treeItem;(mapping == null) && (visitedItem != null);visitedItem = visitedItem.Owner) {
        mMappings.TryGetValue(visitedItem, out mapping);
      }

      if(mapping != null) {
        return new ReadOnlyCollection<MappedClass>(mapping.Mappings);
      }

      return sEmptyMappings;
    }

    internal void AddMappingInternal(IMetaObjectInstance treeItem, MappedClass mapping) {
      if(GetMultipleMappingsAllowedInternal(treeItem)) {
        // The chain comes back root first; each item gets an explicit entry seeded with its
        // inherited set before the mapping is added to it.
        List<IMetaObjectInstance> parents = GetNotMappedContainmentChain(treeItem, mapping);
        foreach(IMetaObjectInstance parent in parents) {
          IMapperTreeNode<MappedClass> mapperNode;
          if(!mMappings.TryGetValue(parent, out mapperNode)) {
            mapperNode = new MapperTreeNodeMultiple<MappedClass>(GetMappingsInternal(parent));
            mMappings.Add(parent, mapperNode);
          }

          IList<MappedClass> mappings = mapperNode.Mappings;
          // Must run before the Add: multiple child nodes copy the list, so siblings off the chain
          // keep the set without the new mapping.
          PropagateToChildren(parent);

          mappings.Add(mapping);
        }

        // Compaction waits until the whole chain is updated, because CompactChild compares with
        // the owner's effective set, which changes while the loop goes down the chain.
        foreach(IMetaObjectInstance parent in parents) {
          CompactChild(parent);
        }
      } else {
        // Climbs to the top of the single-mapping region; owner ends as the nearest ancestor that
        // allows multiple mappings, or null.
        IMetaObjectInstance visitedItem = treeItem;
        IMetaObjectInstance owner = visitedItem.Owner;
        while((owner != null) && !GetMultipleMappingsAllowedInternal(owner)) {
          visitedItem = owner;
          owner = visitedItem.Owner;
        }

        // The region's one mapping is replaced, not appended, so the region holds at most one; the
        // nearest multiple-allowed ancestor also receives it through the recursive call.
        mMappings[visitedItem] = new MapperTreeNodeSingle<MappedClass>(mapping);
        if(owner != null) {
          AddMappingInternal(owner, mapping);
        }

        CompactChild(visitedItem);
      }
    }

    /// <summary>
    /// Removes the mapping from treeItem and, level by level, from descendants that still carry it;
    /// ancestors that allow multiple mappings are not changed.
    /// </summary>
    internal void RemoveMappingInternal(IMetaObjectInstance treeItem, MappedClass mapping) {
      IList<IMetaObjectInstance> parentsWithSameMapping = new List<IMetaObjectInstance>();

      IList<IMetaObjectInstance> parents = new List<IMetaObjectInstance> { treeItem };
      while(parents.Count > 0) {
        List<IMetaObjectInstance> nextParents = new List<IMetaObjectInstance>();
        foreach(IMetaObjectInstance parent in parents) {
          if(GetMultipleMappingsAllowedInternal(parent)) {
            IMapperTreeNode<MappedClass> mapperNode;
            if(!mMappings.TryGetValue(parent, out mapperNode)) {
              // An inherited set is first copied into an explicit entry, so removing the mapping
              // here does not alter the ancestor it came from.
              mapperNode = new MapperTreeNodeMultiple<MappedClass>(GetMappingsInternal(parent));                  
              mMappings.Add(parent,mapperNode);
            }

            IList<MappedClass> mappings = mapperNode.Mappings;

            if(mappings.Contains(mapping)) {
              parentsWithSameMapping.Add(parent);
              // Children are pinned to the set still holding the mapping and then visited on the
              // next level. PropagateToChildren returns every direct child, and a child whose own
              // entry lacks the mapping stops the spread there.
              nextParents.AddRange(PropagateToChildren(parent));

              mappings.Remove(mapping);
            }
          } else {
            IMetaObjectInstance visitedItem = parent;
            IMetaObjectInstance owner = visitedItem.Owner;
            while((owner != null) && !GetMultipleMappingsAllowedInternal(owner)) {
              visitedItem = owner;
              owner = visitedItem.Owner;
            }

            // For a single-mapping item, the entry at the top of its region becomes an empty
            // single node when its effective mapping is the one being removed.
            if(GetMappingsInternal(visitedItem).Contains(mapping)) {
              mMappings[visitedItem] = new MapperTreeNodeSingle<MappedClass>();
            }
          }
        }

        parents = nextParents;
      }

      // Direct children left with the same set as their owner lose their entries, because
      // inheritance gives them the same result.
      foreach(IMetaObjectInstance parent in parentsWithSameMapping) {
        CompactChildren(parent);
      }
    }

    /// <summary>
    /// Drops entries and single-mapping marks of the items ForEachChild visits under treeItem, one
    /// level deep or, with includeChildren, UInt32.MaxValue deep.
    /// </summary>
    internal void RemoveEverythingInternal(IMetaObjectInstance treeItem, bool includeChildren) {
      treeItem.ForEachChild(v => {
        mMappings.Remove(v);
        mSingleMappings.Remove(v);
      }, includeChildren ? UInt32.MaxValue : 1);
    }

    /// <summary>
    /// Clears treeItem's entry and every descendant entry so the subtree inherits the one mapping
    /// set here. AddMappingInternal also adds the mapping to the ancestors; single-mapping marks
    /// are kept.
    /// </summary>
    internal void SetUniqueMappingInternal(TreeItemClass treeItem, MappedClass mapping) {
      mMappings.Remove(treeItem);
      treeItem.ForEachChild(v => {
        mMappings.Remove(v);
      }, UInt32.MaxValue);

      if(GetMultipleMappingsAllowedInternal(treeItem)) {
        IMapperTreeNode<MappedClass> mapperNode = new MapperTreeNodeMultiple<MappedClass>(new List<MappedClass>(1));
        mMappings.Add(treeItem,mapperNode);
        mapperNode.Mappings.Add(mapping);

        IMetaObjectInstance owner = treeItem.Owner;
        if(owner != null) {
          AddMappingInternal(owner, mapping);
          CompactChild(treeItem);
        }
      } else {
        IMetaObjectInstance visitedItem = treeItem;
        IMetaObjectInstance owner = visitedItem.Owner;
        while((owner != null) && !GetMultipleMappingsAllowedInternal(owner)) {
          visitedItem = owner;
          owner = visitedItem.Owner;
        }

        mMappings[visitedItem] = new MapperTreeNodeSingle<MappedClass>(mapping);
        if(owner != null) {
          AddMappingInternal(owner, mapping);
          CompactChild(treeItem);
        }
      }
    }

    internal void SetMultipleMappingsAllowedInternal(IMetaObjectInstance treeItem, bool multipleMappingsAllowed) {
      if(multipleMappingsAllowed) {
        // A null owner counts as allowing, because GetMultipleMappingsAllowedInternal returns true
        // when its loop never runs, so a root can always be enabled.
        if(!GetMultipleMappingsAllowedInternal(treeItem.Owner)) {
          throw new MetaClassException("Cannot set multipleMappingsAllowed, if parent doesn't allow it.");
        }

        if(!GetMultipleMappingsAllowedInternal(treeItem)) {
          // Reaching here means treeItem itself is marked, since its owner passed the check above.
          // Its direct children are marked so that lifting the item's mark keeps the restriction
          // on the subtree below it.
          treeItem.ForEachChild(v => {
            if(!mSingleMappings.Contains(v)) {
              mSingleMappings.Add(v);
            }
          }, 1);

          // The item's own entry becomes editable, as the multiple-mapping branch edits it in place.
          IMapperTreeNode<MappedClass> mapperNode;
          if(mMappings.TryGetValue(treeItem, out mapperNode)) {
            mMappings[treeItem] = new MapperTreeNodeMultiple<MappedClass>(mapperNode.Mappings);
          }
        }

        mSingleMappings.Remove(treeItem);
      } else {
        // Marks only items not already restricted, so an item under a marked ancestor gets no
        // extra mark.
        if(GetMultipleMappingsAllowedInternal(treeItem)) {
          mSingleMappings.Add(treeItem);
        }
      }
    }

    /// <summary>
    /// True only if neither treeItem nor any ancestor is in mSingleMappings, so one mark covers a
    /// whole subtree; null yields true.
    /// </summary>
    internal bool GetMultipleMappingsAllowedInternal(IMetaObjectInstance treeItem) {
      bool result = true;
      for(IMetaObjectInstance visitedItem = treeItem;result && (visitedItem != null);visitedItem = visitedItem.Owner) {
        result = !mSingleMappings.Contains(visitedItem);
      }

      return result;
    }

    /// <summary>
    /// Example: for B under A under root R, the result is [R, A, B].
    /// </summary>
    internal static List<IMetaObjectInstance> GetContainmentChain(IMetaObjectInstance item) {
      List<IMetaObjectInstance> containmentChain = new List<IMetaObjectInstance>();
      for(;item != null;item = item.Owner) {
        containmentChain.Add(item);
      }

      containmentChain.Reverse();
      return containmentChain;
    }

    /// <summary>
    /// Collects items upward until it meets an entry that already holds mapping, and drops the
    /// items gathered since the last entry lacking it, because they inherit it already. Example:
    /// with R &gt; B &gt; C &gt; D, B holding m and C an entry without m, a call on D keeps D and
    /// C, B stops the walk, and the result is [C, D]. If B had no entry, the result would be [R, B,
    /// C, D].
    /// </summary>
    internal List<IMetaObjectInstance> GetNotMappedContainmentChain(IMetaObjectInstance item, MappedClass mapping) {
      List<IMetaObjectInstance> containmentChain = new List<IMetaObjectInstance>();
      List<IMetaObjectInstance> chain = new List<IMetaObjectInstance>();

      bool parentHasMapping = false;
      for(;(item != null) && !parentHasMapping;item = item.Owner) {
        chain.Add(item);
        IMapperTreeNode<MappedClass> mapperNode;
        if(mMappings.TryGetValue(item, out mapperNode)) {
          IList<MappedClass> mappings = mapperNode.Mappings;

          if(!mappings.Contains(mapping)) {
            containmentChain.AddRange(chain);
            chain = new List<IMetaObjectInstance>();
          } else {
            parentHasMapping = true;
          }
        }
      }

      if(!parentHasMapping) {
        containmentChain.AddRange(chain);
      }

      containmentChain.Reverse();
      return containmentChain;
    }

    /// <summary>
    /// Gives each direct child without an entry one holding item's explicit set, read straight from
    /// mMappings, so callers create item's entry first. A single-mapping child takes zero or one
    /// mapping and throws on more. Returns all direct children, including those that already had
    /// entries.
    /// </summary>
    private ICollection<IMetaObjectInstance> PropagateToChildren(IMetaObjectInstance item) {
      ICollection<IMetaObjectInstance> ret = new List<IMetaObjectInstance>();

      IList<MappedClass> mappings = new List<MappedClass>();
      IMapperTreeNode<MappedClass> mapperNode;
      if(mMappings.TryGetValue(item, out mapperNode)) {
        mappings = mapperNode.Mappings;
      }

      item.ForEachChild(v => {
        ret.Add(v);
        if(!mMappings.ContainsKey(v)) {
          if(GetMultipleMappingsAllowedInternal(v)) {
            MapperTreeNodeMultiple<MappedClass> multipleNode = new MapperTreeNodeMultiple<MappedClass>(mappings);
            mMappings.Add(v,multipleNode);
          } else {
            if(mappings.Count == 0) {
              mMappings.Add(v,new MapperTreeNodeSingle<MappedClass>());
            } else if(mappings.Count == 1) {
              mMappings.Add(v,new MapperTreeNodeSingle<MappedClass>(mappings.First()));
            } else {
              throw new MetaClassException("Multiple mappings for single mapping object detected.");
            }
          }
        }
      }, 1);

      return ret;
    }

    /// <summary>
    /// Compares with item's effective set, inherited or explicit, and removes direct-child entries
    /// equal to it as sets.
    /// </summary>
    private void CompactChildren(IMetaObjectInstance item) {
      IList<MappedClass> mappings = GetMappingsInternal(item);

      item.ForEachChild(v => {
        IMapperTreeNode<MappedClass> mapperChild;
        if(mMappings.TryGetValue(v, out mapperChild) && CollectionEquals(mappings, mapperChild.Mappings)) {
          mMappings.Remove(v);
        }
      }, 1);
    }

    /// <summary>
    /// Removes child's entry when it equals its owner's effective set; a root has no owner and
    /// keeps its entry.
    /// </summary>
    private void CompactChild(IMetaObjectInstance child) {
      IMetaObjectInstance owner = child.Owner;
      if(owner != null) {
        IList<MappedClass> ownerMappings = GetMappingsInternal(owner);

        IMapperTreeNode<MappedClass> mapperChild;
        if(mMappings.TryGetValue(child, out mapperChild) && CollectionEquals(ownerMappings, mapperChild.Mappings)) {
          mMappings.Remove(child);
        }
      }
    }

    /// <summary>
    /// Order-insensitive comparison. Example: [a, b] against [b, a] gives true; a duplicate in
    /// list1 fails its second Remove, so [a, a] against [a] gives false, while [a] against [a, a]
    /// gives true because the set holds a single a.
    /// </summary>
    private static bool CollectionEquals(IList<MappedClass> list1, IList<MappedClass> list2) {
      HashSet<MappedClass> secondListHashSet = new HashSet<MappedClass>(list2);

      foreach(MappedClass item in list1) {
        if(!secondListHashSet.Remove(item)) {
          return false;
        }
      }

      return secondListHashSet.Count == 0;
    }

    /// <summary>
    /// Items marked as allowing at most one mapping; a mark applies to the item's whole subtree.
    /// </summary>
    internal HashSet<IMetaObjectInstance> mSingleMappings = new HashSet<IMetaObjectInstance>();
    /// <summary>
    /// Explicit per-item entries; items absent here inherit the nearest ancestor's entry.
    /// </summary>
    internal Dictionary<IMetaObjectInstance,IMapperTreeNode<MappedClass>> mMappings = new Dictionary<IMetaObjectInstance,IMapperTreeNode<MappedClass>>(1);

    /// <summary>
    /// Read-only, so it is shared by every lookup that finds no entry.
    /// </summary>
    private static IList<MappedClass> sEmptyMappings = new List<MappedClass>(0).AsReadOnly();
  }
}
