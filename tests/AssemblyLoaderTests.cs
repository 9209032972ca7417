/*
 * Checks that the dependent assembly loader supplies registered assemblies from a directory. Each
 * test writes tiny assemblies into a fresh temporary directory, registers their names with the
 * loader and then asks the runtime to load them by name and version. The tests cover a custom file
 * extension, names that differ only in case, whether a newer file may serve an older request, and
 * preferring an assembly already in memory. Each test uses assembly names of its own. xUnit
 * disposes the class instance after each test, which deletes the directory.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Vector.Util;
using Xunit;

namespace Tests
{
    // Job 17: dependent assembly loading, with assemblies written at test time.
    public class AssemblyLoaderTests : IDisposable
    {
        private string mDir = Directory.CreateTempSubdirectory("loader").FullName;

        public void Dispose()
        {
            Directory.Delete(mDir, true);
        }

        /// <summary>
        /// Writes an assembly with the given name and version, holding one public type named name
        /// plus ".Marker", as a file named name plus the extension in the test directory.
        /// </summary>
        private void Emit(string name, string version, string extension)
        {
            var builder = new PersistedAssemblyBuilder(new AssemblyName(name) { Version = new Version(version) }, typeof(object).Assembly);
            builder.DefineDynamicModule(name).DefineType(name + ".Marker", TypeAttributes.Public).CreateType();
            builder.Save(Path.Combine(mDir, name + extension));
        }

        /// <summary>
        /// Only name and version are given, so the file is not in any place the runtime looks by
        /// itself and the loader has to supply it.
        /// </summary>
        private static Assembly Load(string name, string version)
        {
            return Assembly.Load(new AssemblyName(name) { Version = new Version(version) });
        }

        [Fact]
        public void TheNamedAssemblyIsLoadedFromTheSearchDirectory()
        {
            Emit("LoaderFileDep", "1.2.0.0", ".plugin");
            VDependentAssemblyLoader.AddDependentAssembly("LoaderFileDep", false, mDir, ".plugin");

            var loaded = Load("LoaderFileDep", "1.2.0.0");
            Assert.Equal(Path.Combine(mDir, "LoaderFileDep.plugin"), loaded.Location);
            Assert.NotNull(loaded.GetType("LoaderFileDep.Marker"));
            // A lower-case name resolves to the very same loaded assembly.
            Assert.Same(loaded, Load("loaderfiledep", "1.2.0.0"));
        }

        [Fact]
        public void ANewerVersionServesOnlyWhenAllowed()
        {
            Emit("LoaderNewerDep", "2.0.0.0", ".dll");
            Emit("LoaderStrictDep", "2.0.0.0", ".dll");
            VDependentAssemblyLoader.AddDependentAssembly("LoaderNewerDep", true, mDir);
            VDependentAssemblyLoader.AddDependentAssembly("LoaderStrictDep", false, mDir);

            // Newer versions are allowed here, so a request for 1.0 is served by the 2.0 file.
            Assert.Equal(new Version(2, 0, 0, 0), Load("LoaderNewerDep", "1.0.0.0").GetName().Version);
            // The strict registration refuses both an older request (1.0 against a 2.0 file) and a
            // newer one (3.0).
            Assert.Throws<FileNotFoundException>(() => Load("LoaderStrictDep", "1.0.0.0"));
            Assert.Throws<FileNotFoundException>(() => Load("LoaderStrictDep", "3.0.0.0"));
        }

        [Fact]
        public void AnAlreadyLoadedAssemblyIsPreferred()
        {
            // There is no file to load: the answer can only be the assembly in memory.
            AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("LoaderLoadedDep") { Version = new Version(2, 0, 0, 0) }, AssemblyBuilderAccess.Run);
            VDependentAssemblyLoader.AddDependentAssembly("LoaderLoadedDep", true, mDir);

            // The 2.0 assembly in memory serves a request for 1.5; IsDynamic shows it did not come
            // from a file.
            Assert.True(Load("LoaderLoadedDep", "1.5.0.0").IsDynamic);
        }
    }
}
