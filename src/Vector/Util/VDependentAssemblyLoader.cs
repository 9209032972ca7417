/*
 * Each call registers one AssemblyResolve handler so the runtime can find a named assembly outside
 * its normal probing. On a failed load, the handler first reuses an already loaded assembly with
 * the same simple name and an equal version, or a newer one when allowed. Only when the request
 * names this loader's assembly does it load that file from the search directory, caching it, and
 * apply the same version rule. The loader instance is not kept anywhere else, so its handler stays
 * attached for the life of the app domain.
 */
using System;
using System.IO;
using System.Reflection;

namespace Vector.Util
{
  class VDependentAssemblyLoader
  {
    internal static void AddDependentAssembly(string assemblyName)
    {
      AddDependentAssembly(assemblyName, false, null, null);
    }

    internal static void AddDependentAssembly(string assemblyName, bool allowNewer)
    {
      AddDependentAssembly(assemblyName, allowNewer, null, null);
    }

    internal static void AddDependentAssembly(string assemblyName, bool allowNewer, string searchDirectory)
    {
      AddDependentAssembly(assemblyName, allowNewer, searchDirectory, null);
    }

    internal static void AddDependentAssembly(string assemblyName, bool allowNewer, string searchDirectory, string fileNameExtension)
    {
      VDependentAssemblyLoader vdal = new VDependentAssemblyLoader(assemblyName, allowNewer, searchDirectory, fileNameExtension);
      AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(vdal.Resolve);
    }

    private VDependentAssemblyLoader(string assemblyName, bool allowNewer, string searchDirectory, string fileNameExtension)
    {
      // A null directory becomes ".", which is then resolved against the executing assembly's
      // folder.
      if (searchDirectory == null)
      {
        searchDirectory = ".";
      }

      // Relative directories use the folder of the assembly containing this code, not the current
      // working directory; "plugins" becomes that folder plus "plugins".
      if (!Path.IsPathRooted(searchDirectory))
      {
        searchDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), searchDirectory);
      }

      mAllowNewer = allowNewer;
      mAssemblyName = assemblyName;
      mSearchDirectory = searchDirectory;
      // The file name is the assembly name plus the extension, so "Foo" with the default becomes
      // "Foo.dll".
      mFileNameExtension = fileNameExtension != null ? fileNameExtension : ".dll";
    }

    private Assembly Resolve(object sender, ResolveEventArgs args)
    {
      // args.Name is a full display name, and AssemblyName parses the simple name and version out
      // of it.
      AssemblyName assemblyName = new AssemblyName(args.Name);

      Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
      foreach (Assembly assembly in assemblies)
      {
        if (assemblyName.Name.Equals(assembly.GetName().Name, StringComparison.InvariantCultureIgnoreCase))
        {
          // A positive result means the loaded version is newer. A request with no version has a
          // null Version, and any Version compares greater than null, so it matches only when
          // allowNewer is set.
          int compareResult = assembly.GetName().Version.CompareTo(assemblyName.Version);
          if (compareResult == 0 || compareResult > 0 && mAllowNewer)
          {
            return assembly;
          }
        }
      }

      // Only a request for this loader's own assembly name leads to loading from disk.
      if (assemblyName.Name.Equals(mAssemblyName, StringComparison.InvariantCultureIgnoreCase))
      {
        // Reading Assembly loads the file on first use; if the file is missing, LoadFrom throws
        // inside the resolve handler.
        int compareResult = this.Assembly.GetName().Version.CompareTo(assemblyName.Version);
        if (compareResult == 0 || compareResult > 0 && mAllowNewer)
        {
          return this.Assembly;
        }
      }
      // Null tells the runtime that this handler did not resolve the name.
      return null;
    }

    private Assembly Assembly
    {
      get
      {
        // The assembly is loaded once per loader and then reused for later requests.
        if (mAssembly == null)
        {
          string fullFilename = Path.Combine(mSearchDirectory, mAssemblyName + mFileNameExtension);
          mAssembly = Assembly.LoadFrom(fullFilename);
        }
        return mAssembly;
      }
    }

    private string mAssemblyName;
    private string mSearchDirectory;
    private string mFileNameExtension;
    private bool mAllowNewer;
    private Assembly mAssembly;
  }
}
