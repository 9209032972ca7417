using System;

namespace GenTool_CsDataServerDalvirenBase.Impl
{
  /// <summary>
  /// Keeps the file that is treated as the default file. The marker is kept per thread, because
  /// nested default regions follow the call stack of one thread.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible( false )]
  internal static class VFileManagerBase
  {
    [ThreadStatic]
    private static IFileReference sDefaultFile;

    /// <summary>
    /// The default file of the current thread, or null outside every default region.
    /// </summary>
    internal static IFileReference DefaultFile
    {
      get { return sDefaultFile; }
    }

    /// <summary>
    /// Marks fileRef as the default file until the returned object is disposed. Inside a region
    /// that already has a default file the marker is left as it is, and disposing the inner
    /// region does not clear it.
    /// </summary>
    internal static IDisposable ExecuteWithDefaultFile( IFileReference fileRef )
    {
      bool setsMarker = (sDefaultFile == null);
      if (setsMarker)
      {
        sDefaultFile = fileRef;
      }
      return new DefaultFileRegion( setsMarker );
    }

    private sealed class DefaultFileRegion : IDisposable
    {
      private bool mClearsMarker;

      public DefaultFileRegion( bool clearsMarker )
      {
        mClearsMarker = clearsMarker;
      }

      public void Dispose()
      {
        if (mClearsMarker)
        {
          mClearsMarker = false;
          sDefaultFile = null;
        }
      }
    }
  }
}
