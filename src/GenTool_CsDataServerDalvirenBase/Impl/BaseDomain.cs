using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Diagnostics;

using System.ComponentModel;
using System.Runtime.InteropServices;

using GenTool_CsDataServerDalvirenBase.Events;

namespace GenTool_CsDataServerDalvirenBase.Impl
{
  /// <summary>
  /// This abstract class is the base class of all the projects
  /// It contains the functionality to implement a base class for projects
  /// </summary>
  [Serializable]
  [ComVisible( false )]
  internal abstract class BaseDomain : IDomain
  {
    private object mLock = new Object();
    #region constructor destructor

    /** current working directory */
    private static string sBaseDir = Directory.GetCurrentDirectory();
    /// <summary>
    /// sBaseDir is captured once, when the type initializes. Later changes to the process working
    /// directory do not reach new instances.
    /// </summary>
    private string mBaseDir = sBaseDir;

    #region public methods

    /// <summary>
    /// mocks the default constructor
    /// </summary>
    protected BaseDomain()
    {
      mReadOnly = false;
    }

    public virtual void Dispose()
    {
      // Only file references that implement IDisposable are disposed. Files is supplied by the
      // subtype.
      DisposeFileReferences(this);
    }

    //has to be here, because the references are defined in the subtype
    private void DisposeFileReferences(IDomain domain)
    {
      foreach (IFileReference fileRef in domain.Files)
      {
        IDisposable disp = fileRef as IDisposable;
        if (disp != null)
          disp.Dispose();
      }
    }
    #endregion
    #endregion

    #region attributes
    private bool mReadOnly;

    #region public methods


    #region abstract methods

    public abstract IFileReferenceList Files { get; }
    public abstract IFileReference Load(String fileName, bool asReadOnly);
    public abstract IFileReference New(String fileName);
    public abstract void Load(String[] fileNames, bool asReadOnly);
    public abstract void Unload(IFileReference fileRef);
    public abstract bool SupportedFiletype(String fileName, out bool loadingSupported, out bool savingSupported);
    public abstract void Save();
    public abstract void Reload();

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(String roleName)
    {
      Events.Events.RaisePropertyChanged(PropertyChanged, this, new PropertyChangedEventArgs(roleName));
    }
    #endregion
    #endregion

    public bool ReadOnly
    {
      get { return mReadOnly; }
      set
      {
        // The notification is raised only on an actual change.
        if (mReadOnly != value)
        {
          mReadOnly = value;
          RaisePropertyChanged("ReadOnly");
        }
      }
    }

    #region private methods

    public bool TryToCancelCurrentOperation
    {
      get 
      {
        lock(mLock)
        {
          return mTryToCancelCurrentOperation;
        }
      }
      set
      {
        // PropertyChanged is raised while mLock is held.
        lock(mLock)
        {
          if (mTryToCancelCurrentOperation != value)
          {
            mTryToCancelCurrentOperation = value;
            RaisePropertyChanged("TryToCancelCurrentOperation");
          }
        }
      }
    }

    public string BaseDir
    {
      get
      {
        lock(mLock)
        {
          return mBaseDir;
        }
      }
      set
      {
        lock(mLock)
        {
          if (mBaseDir != value)
          {
            mBaseDir = value;
            RaisePropertyChanged("BaseDir");
          }
        }
      }
    }

    private bool mTryToCancelCurrentOperation;

    /// <summary>
    /// If the fileRefs Document is not loaded, it gets load.
    /// The Document is now treated as the default File.
    /// If this method is called nested multiple times with different files the first method with its
    /// file serves as the default. If the Document could not be loaded at the first call the
    /// default marker isn't changed.
    ///
    /// The file gets unloadad after all write or new, requests are finished,for the marked as default
    /// </summary>
    /// <param name="fileRef">The file to be treated as default file</param>
    /// <returns> a closable instance to mark end of default region </returns>
    public IDisposable UseFileAsDefaultFile(IFileReference fileRef)
    {
      return VFileManagerBase.ExecuteWithDefaultFile(fileRef);
    }

    /// <summary>
    /// Makes a path that is relative to the project directory resolved into an absolute
    /// Path.
    ///
    /// If path is absolut the path will not be changed.
    /// If path is relative it will be appended to the base project path.
    /// @throws PathTooLongException
    /// </summary>
    public String ResolvePath(String path)
    {
      return MakeAbsolutePath(path);
    }

    /// <summary>
    /// Makes an absolute path out of a path relative to the current working path
    /// </summary>
    private String MakeAbsolutePath(String relPath)
    {
      String absolutePath = relPath;
      if (!Path.IsPathRooted(absolutePath))
      {
        absolutePath = Path.Combine(BaseDir, absolutePath);
      }

      // Each "\..\" removes the segment before it. For example, "C:\a\b\..\c" has i=6 and j=4,
      // giving "C:\a\c".
      int i = absolutePath.IndexOf("\\..\\");

      // A "\..\" at index 0, or one with no backslash before it, ends the loop. GetFullPath then
      // normalizes whatever remains.
      while (i > 0)
      {
        int j = absolutePath.LastIndexOf('\\', i - 1, i);
        if (j < 0)
          break;
        absolutePath = absolutePath.Substring(0, j) + absolutePath.Substring(i + 3);
        i = absolutePath.IndexOf("\\..\\");
      }

      return Path.GetFullPath(absolutePath);
    }

    /// <summary>
    /// While delaying, the message is queued with its sender. Delivery happens outside the lock.
    /// </summary>
    internal void FireMessageEvent(IMessage msg, Object obj)
    {
      bool notify = true;
      lock(mLock)
      {
        if (DelayMessageEvent)
        {
          mDelayMessageEventList.Add(new KeyValuePair</* msg */ IMessage, /* sender */ Object>(msg, obj));
          notify = false;
        }
      }
      if (notify)
      {
        Events.Events.FireMessageEvent(mMessageEvent, obj, msg);
      }
    }

    /// <summary>
    /// Add and remove retry until no other thread changed the delegate between the read and the
    /// swap.
    /// </summary>
    public event MessageReceiver MessageEvent
    {
      add
      {
        MessageReceiver old = mMessageEvent;
        MessageReceiver assumed;
        do
        {
          assumed = old;
          MessageReceiver next = (MessageReceiver)Delegate.Combine(assumed, value);
          old = System.Threading.Interlocked.CompareExchange(ref mMessageEvent, next, assumed);
        }
        while (old != assumed);
      }
      remove
      {
        MessageReceiver old = mMessageEvent;
        MessageReceiver assumed;
        do
        {
          assumed = old;
          MessageReceiver next = (MessageReceiver)Delegate.Remove(assumed, value);
          old = System.Threading.Interlocked.CompareExchange(ref mMessageEvent, next, assumed);
        }
        while (old != assumed);
      }
    }

    private MessageReceiver mMessageEvent;

    private List<KeyValuePair<IMessage, Object>> mDelayMessageEventList;

    /// <summary>
    /// domain property to strall event firing to that moment
    /// when fireEvents is called
    /// </summary>
    public bool DelayMessageEvent
    {
      get
      {
        lock(mLock)
        {
          // A non-null queue is itself the delay flag.
          return mDelayMessageEventList != null;
        }
      }
      // Switching from true to false detaches the queue and replays it outside the lock, in
      // arrival order. Setting true while already true keeps the queue. A replayed message is
      // queued again if delaying was switched back on during replay.
      set
      {
        List<KeyValuePair<IMessage, Object>> eventList = null;
        lock(mLock)
        {
          if (DelayMessageEvent && value == false)
          {
            eventList = mDelayMessageEventList;
            mDelayMessageEventList = null;
            RaisePropertyChanged("DelayMessageEvent");
          }
          else if (DelayMessageEvent == false)
          {
            if (value == true)
            {
              mDelayMessageEventList = new List<KeyValuePair<IMessage, Object>>();
              RaisePropertyChanged("DelayMessageEvent");
            }
          }
        }

        if (eventList != null)
        {
          foreach (var pair in eventList)
          {
            FireMessageEvent(pair.Key, pair.Value);
          }
        }
      }
    }


    /// <summary>
    /// This counts the set bits of the process affinity mask, capped at 64. For example, mask
    /// 0b1011 gives 3.
    /// </summary>
    public static uint GetMaxThreads()
    {
      uint max = 0U;
      IntPtr currentAffinity = Process.GetCurrentProcess().ProcessorAffinity;
      ulong cur = (ulong)currentAffinity.ToInt64();
      while (cur > 0 && max < 64)
      {
        if ((cur & 1UL) != 0)
          max++;
        cur >>= 1;
      }

      return max;
    }

    #endregion
    #endregion
  }
}
