/*
 * Declares internal contracts: a message callback delegate, a transaction that runs functions on a
 * thread and registers commit actions, a manager exposing the current transaction, and
 * ITreeMapper, which TreeMapper implements.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Meta.Iface;

namespace GenTool_CsDataServerDalvirenBase {
  [ComVisible(false)]
  internal delegate void FireMessageEventDelegate(IMessage msg, object obj);

  internal interface ITransaction {
    Thread TransactionThread {
      get;
    }

    T Execute<T>(Func<T> f);

    /// <summary>
    /// The constraint ties each commit action type to ITransactionCommitAction, so whatever the
    /// provider returns can be committed through Commit.
    /// </summary>
    void ExecuteOnCommit<CommitAction>(Func<CommitAction> commitActionProvider, Action<CommitAction> action) where CommitAction : ITransactionCommitAction;
  }

  internal interface ITransactionCommitAction {
    void Commit();
  }

  internal interface ITransactionManager {
    ITransaction CurrentTransaction {
      get;
    }

    T ExecuteInNewOrCurrentTransaction<T>(Func<T> f);
  }

  internal interface ITransactional {
    ITransactionManager TransactionManager {
      get;
    }
  }

  /// <summary>
  /// MappedClass must be a reference type; TreeItemClass must be an IMetaObjectInstance, whose
  /// Owner links TreeMapper walks.
  /// </summary>
  internal interface ITreeMapper<TreeItemClass, MappedClass> where TreeItemClass : IMetaObjectInstance where MappedClass : class {
    ICollection<MappedClass> GetMappings(TreeItemClass treeItem);
    void AddMapping(TreeItemClass treeItem, MappedClass mapping);
    void RemoveMapping(TreeItemClass treeItem, MappedClass mapping);
    void RemoveEverything(TreeItemClass treeItem, bool includeChildren);
    void SetUniqueMapping(TreeItemClass treeItem, MappedClass mapping);
    /// <summary>
    /// TreeMapper throws MetaClassException when enabling this on an item whose owner does not
    /// allow multiple mappings.
    /// </summary>
    void SetMultipleMappingsAllowed(TreeItemClass treeItem, bool multipleMappingsAllowed);
    bool GetMultipleMappingsAllowed(TreeItemClass treeItem);
  }
}
