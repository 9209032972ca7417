/*
 * Holds the mapping list TreeMapper stores per tree item. The multiple node copies the list it is
 * given into its own List, so later edits reach neither the source nor other nodes. The single
 * node wraps zero or one mapping in a ReadOnlyCollection, so Add or Remove through Mappings throws
 * NotSupportedException.
 */
using System.Collections.Generic;
using System.Linq;

namespace GenTool_CsDataServerDalvirenBase.Impl {
  internal interface IMapperTreeNode<MappedClass> {
    IList<MappedClass> Mappings {
      get;
    }
  }

  internal class MapperTreeNodeMultiple<MappedClass> : IMapperTreeNode<MappedClass> {
    public MapperTreeNodeMultiple(IList<MappedClass> mappings) {
      mMappings = new List<MappedClass>(mappings);
    }

    public IList<MappedClass> Mappings {
      get {
        return mMappings;
      }
    }

    private IList<MappedClass> mMappings;
  }

  internal class MapperTreeNodeSingle<MappedClass> : IMapperTreeNode<MappedClass> {
    public MapperTreeNodeSingle() {
      mMappings = new List<MappedClass>(0).AsReadOnly();
    }

    public MapperTreeNodeSingle(MappedClass mapping) {
      mMappings = new[] { mapping }.ToList().AsReadOnly();
    }

    public IList<MappedClass> Mappings {
      get {
        return mMappings;
      }
    }

    private System.Collections.ObjectModel.ReadOnlyCollection<MappedClass> mMappings;
  }
}
