/*
 * Exercises BaseDomain through a minimal subclass whose file operations are not supported. The
 * tests cover property notifications, path resolution, disposal of files, the thread count,
 * delayed and failing message delivery, the per-thread default file and the cancellation check.
 * The constructor subscribes to PropertyChanged and MessageEvent and writes both into one list, so
 * a test can assert the exact order in which changes and messages arrive. A message is recorded as
 * its sender, a colon and its id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Numerics;
using GenTool_CsDataServerDalvirenBase;
using GenTool_CsDataServerDalvirenBase.Events;
using GenTool_CsDataServerDalvirenBase.Impl;
using Xunit;

namespace Tests
{
    // Jobs 11 to 14: the state, messages, default file and cancelling of a domain.
    public class DomainTests
    {
        /// <summary>
        /// A bare file reference whose properties only store values and whose PropertyChanged
        /// ignores handlers.
        /// </summary>
        private class FileRef : IFileReference
        {
            public IDomain Domain { get; set; }
            public string FilePath { get; set; }
            public string ResolvedFilePath { get; set; }
            public bool Modified { get; set; }
            public bool ReadOnly { get; set; }
            public bool WatchingEnabled { get; set; }
            public DalvirenVersion DalvirenVersion { get; set; }
            public bool ReadOnlyInFilesystem { get; set; }
            public bool Dirty { get; set; }
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        }

        /// <summary>
        /// Counts its disposals so the test can check that the domain disposes it exactly once.
        /// </summary>
        private class DisposableFileRef : FileRef, IDisposable
        {
            public int Disposals;

            public void Dispose() { Disposals++; }
        }

        private class FileList : List<IFileReference>, IFileReferenceList
        {
            /// <summary>
            /// Returns the first file whose path is exactly equal, or null.
            /// </summary>
            public IFileReference FindByFilePath(string filePath) { return Find(f => f.FilePath == filePath); }
        }

        /// <summary>
        /// Stands for the caller's concrete domain.
        /// </summary>
        private class TestDomain : BaseDomain
        {
            /// <summary>
            /// Exposed as the concrete list so tests can add files directly.
            /// </summary>
            public FileList FileList = new FileList();
            public override IFileReferenceList Files { get { return FileList; } }
            public override IFileReference Load(string fileName, bool asReadOnly) { throw new NotSupportedException(); }
            public override IFileReference New(string fileName) { throw new NotSupportedException(); }
            public override void Load(string[] fileNames, bool asReadOnly) { throw new NotSupportedException(); }
            public override void Unload(IFileReference fileRef) { throw new NotSupportedException(); }
            public override bool SupportedFiletype(string fileName, out bool loadingSupported, out bool savingSupported) { throw new NotSupportedException(); }
            /// <summary>
            /// Save and Reload do nothing, so code that calls them does not fail.
            /// </summary>
            public override void Save() { }
            public override void Reload() { }
        }

        private class TestMessage : IMessage
        {
            public string Component { get { return "test"; } }
            public string Category { get { return "test"; } }
            public MessageType Type { get { return MessageType.tInfo; } }
            public string Id { get; set; }
            /// <summary>
            /// The message text is the id.
            /// </summary>
            public string Message { get { return Id; } }
        }

        private TestDomain mDomain = new TestDomain();
        private List<string> mSeen = new List<string>();

        public DomainTests()
        {
            mDomain.PropertyChanged += (s, e) => mSeen.Add(e.PropertyName);
            mDomain.MessageEvent += (s, m) => mSeen.Add(s + ":" + m.Id);
        }

        [Fact]
        public void PropertiesNotifyOnlyOnAChange()
        {
            mDomain.ReadOnly = true;
            mDomain.ReadOnly = true;
            mDomain.BaseDir = "/tmp";
            mDomain.BaseDir = "/tmp";
            mDomain.TryToCancelCurrentOperation = true;
            mDomain.TryToCancelCurrentOperation = true;
            mDomain.ReadOnly = false;
            // Repeating a value raises nothing: seven assignments give four notifications, the
            // last one for ReadOnly going back to false.
            Assert.Equal(new[] { "ReadOnly", "BaseDir", "TryToCancelCurrentOperation", "ReadOnly" }, mSeen);
            Assert.True(mDomain.ReadOnly == false && mDomain.BaseDir == "/tmp" && mDomain.TryToCancelCurrentOperation);
        }

        [Fact]
        public void PathsAreResolvedAgainstTheBaseDir()
        {
            // Before it is set, BaseDir is the current directory.
            Assert.Equal(Directory.GetCurrentDirectory(), mDomain.BaseDir);
            mDomain.BaseDir = "/data/project";
            Assert.Equal("/data/project/src/a.txt", mDomain.ResolvePath("src/a.txt"));
            // A ".." segment is collapsed after joining.
            Assert.Equal("/data/project/a.txt", mDomain.ResolvePath("src/../a.txt"));
            // An absolute path ignores BaseDir.
            Assert.Equal("/other/b.txt", mDomain.ResolvePath("/other/x/../b.txt"));
        }

        [Fact]
        public void DisposeDisposesDisposableFiles()
        {
            var disposable = new DisposableFileRef();
            mDomain.FileList.Add(new FileRef());
            mDomain.FileList.Add(disposable);
            mDomain.Dispose();
            Assert.Equal(1, disposable.Disposals);
        }

        [Fact]
        public void MaxThreadsCountsTheAffinityBits()
        {
            ulong affinity = (ulong)Process.GetCurrentProcess().ProcessorAffinity.ToInt64();
            // The thread count is the number of bits set in the affinity mask; a mask of 0b1011
            // gives 3.
            Assert.Equal((uint)BitOperations.PopCount(affinity), BaseDomain.GetMaxThreads());
        }

        [Fact]
        public void MessagesReachReceiversOrWaitWhileDelayed()
        {
            IDomain domain = mDomain;
            domain.FireMessageEvent(new TestMessage { Id = "1" }, "s");
            mDomain.DelayMessageEvent = true;
            domain.FireMessageEvent(new TestMessage { Id = "2" }, "t");
            domain.FireMessageEvent(new TestMessage { Id = "3" }, "u");
            // Turning delay on raises its own property change, while messages 2 and 3 are held
            // back.
            Assert.Equal(new[] { "s:1", "DelayMessageEvent" }, mSeen);

            mDomain.DelayMessageEvent = false;
            // Turning delay off raises its change first, then delivers the held messages in the
            // order they were fired.
            Assert.Equal(new[] { "s:1", "DelayMessageEvent", "DelayMessageEvent", "t:2", "u:3" }, mSeen);
        }

        [Fact]
        public void AThrowingReceiverIsTracedAndTheOthersReceive()
        {
            // The failing receiver sits between the constructor's receiver and the last one.
            MessageReceiver failing = (s, m) => { throw new InvalidOperationException("refused " + m.Id); };
            mDomain.MessageEvent += failing;
            mDomain.MessageEvent += (s, m) => mSeen.Add("last:" + m.Id);
            using (var trace = new TraceCapture())
            {
                ((IDomain)mDomain).FireMessageEvent(new TestMessage { Id = "1" }, "s");
                // The exception is written to the trace, and the receiver after the failing one
                // still gets message 1.
                Assert.Contains("Error while calling a MessageReceiver: System.InvalidOperationException: refused 1", trace.Text);
            }
            // Once the failing receiver is removed, message 2 reaches only the other two.
            mDomain.MessageEvent -= failing;
            ((IDomain)mDomain).FireMessageEvent(new TestMessage { Id = "2" }, "s");
            Assert.Equal(new[] { "s:1", "last:1", "s:2", "last:2" }, mSeen);
        }

        [Fact]
        public void TheOuterFileStaysDefaultUntilItsRegionEnds()
        {
            var outer = new FileRef();
            using (mDomain.UseFileAsDefaultFile(outer))
            {
                Assert.Same(outer, VFileManagerBase.DefaultFile);
                // An inner region with another file keeps the outer file as the default.
                using (mDomain.UseFileAsDefaultFile(new FileRef()))
                {
                    Assert.Same(outer, VFileManagerBase.DefaultFile);
                }
                Assert.Same(outer, VFileManagerBase.DefaultFile);
            }
            // Ending the outer region clears the marker.
            Assert.Null(VFileManagerBase.DefaultFile);
        }

        [Fact]
        public void CancellingThrowsOnlyWhileRequested()
        {
            // Without a cancel request neither overload throws.
            CurrentOperationAbortedException.CheckStateAndThrowException(mDomain, true);
            CurrentOperationAbortedException.CheckStateAndThrowException(mDomain, true, "stopped");

            mDomain.TryToCancelCurrentOperation = true;
            // With a request pending the check throws. The bool argument becomes InconsistentState
            // and the optional text becomes the message.
            var e = Assert.Throws<CurrentOperationAbortedException>(() => CurrentOperationAbortedException.CheckStateAndThrowException(mDomain, true, "stopped"));
            Assert.True(e.InconsistentState);
            Assert.Equal("stopped", e.Message);
            e = Assert.Throws<CurrentOperationAbortedException>(() => CurrentOperationAbortedException.CheckStateAndThrowException(mDomain, false));
            Assert.False(e.InconsistentState);
        }
    }
}
