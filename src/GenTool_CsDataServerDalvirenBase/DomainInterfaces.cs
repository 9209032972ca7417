/*
 * Declares the public contracts of a domain that loads, creates, saves and reloads files and
 * reports messages. IDomain hands out IFileReference objects from Load and New and lists them
 * through IFileReferenceList. Each reference points back to its domain and carries its path, its
 * read-only and watching flags and its DalvirenVersion. MessageEvent delivers IMessage values
 * typed by MessageType, and the Guid attributes fix the identities COM clients see.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Meta.Iface;

namespace GenTool_CsDataServerDalvirenBase {
  [Guid("d5d4ef37-b53b-324a-aa74-eb1d261dae0f")]
  public interface IMessage {
    string Component {
      get;
    }

    string Category {
      get;
    }

    MessageType Type {
      get;
    }

    string Id {
      get;
    }

    string Message {
      get;
    }
  }

  [Guid("61281971-0B20-4d4e-BE9C-261D9A0761AB")]
  public enum MessageType {
    tLog = 0,
    tInfo = 1,
    tWarn = 2,
    tError = 3,
  }

  [Guid("4E4081F6-2D69-48ce-88AA-5C94C660CD01")]
  public interface IDomain : IDisposable, INotifyPropertyChanged {
    event Events.MessageReceiver MessageEvent;

    bool TryToCancelCurrentOperation {
      get; set;
    }

    void Save();
    void Reload();

    IFileReferenceList Files {
      get;
    }

    bool ReadOnly {
      get; set;
    }

    string ResolvePath(string path);

    string BaseDir {
      get; set;
    }

    /// <summary>
    /// Returns an IDisposable, so a caller can bound the use of fileRef with a using block.
    /// </summary>
    IDisposable UseFileAsDefaultFile(IFileReference fileRef);

    IFileReference Load(string fileName, bool asReadOnly);
    IFileReference New(string fileName);

    void Load(string[] fileNames, bool asReadOnly);

    /// <summary>
    /// Marked obsolete with error set to true, so any call to it fails to compile, yet implementers
    /// must still declare it.
    /// </summary>
    [Obsolete("This method will be removed, because it cannot be implemented correctly.", true)]
    void Unload(IFileReference fileRef);

    /// <summary>
    /// Loading and saving support are reported separately through the out parameters, in addition
    /// to the returned bool.
    /// </summary>
    bool SupportedFiletype(string fileName, out bool loadingSupported, out bool savingSupported);
  }

  public interface IFileReference : IDirty, INotifyPropertyChanged {
    IDomain Domain {
      get;
    }

    string FilePath {
      get;
    }
    string ResolvedFilePath {
      get;
    }

    bool Modified {
      get;
    }
    bool ReadOnly {
      get; set;
    }

    bool WatchingEnabled {
      get; set;
    }

    DalvirenVersion DalvirenVersion {
      get; set;
    }

    bool ReadOnlyInFilesystem {
      get; set;
    }
  }

  [Guid("900A5490-CAE8-4e8f-A384-236026957682")]
  public interface IFileReferenceList : IEnumerable<IFileReference> {
    IFileReference this[int index] {
      get;
    }


    /// <summary>
    /// Hidden from COM, which cannot take the generic Predicate; COM clients reach items through
    /// the indexer or FindByFilePath.
    /// </summary>
    [ComVisible(false)]
    IFileReference Find(Predicate<IFileReference> del);
    IFileReference FindByFilePath(string filePath);
  }

  public interface IDirty {
    bool Dirty {
      get; set;
    }
  }

  public interface IDomainFactory {
    IDomain Create();
  }

  [Guid("40a81972-e7b7-4622-aed6-435be8857654")]
  public interface IDsCollection : IEnumerable {
    /// <summary>
    /// DispId -4 is the COM id for a new enumerator, which lets COM clients iterate with for each;
    /// new redeclares IEnumerable.GetEnumerator so the attribute can be attached.
    /// </summary>
    [DispId(-4)]
    new IEnumerator GetEnumerator();

    int Count {
      get;
    }

    [ComVisible(false)]
    bool IsSynchronized {
      get;
    }

    [ComVisible(false)]
    object SyncRoot {
      get;
    }

    [ComVisible(false)]
    void CopyTo(Array array, int index);
    object this[int index] {
      get;
    }
    int IndexOf(Object item);
  }
}
