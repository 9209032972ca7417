/*
 * Checks change notification on the example project. Handlers are registered through registrators
 * at different levels, and the tests check the order they run in, what happens when one throws,
 * and the static helpers that call a handler directly. Each test gets a new project, and handler
 * calls are recorded in order in one list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Example;
using GenTool_CsDataServerDalvirenBase.Events;
using Xunit;

namespace Tests
{
    // Job 9: change notifications through the registrators of the example's root.
    public class EventTests
    {
        private Project mProject = new Project();
        private List<string> mCalls = new List<string>();

        [Fact]
        public void HandlersAreCalledHighestLevelFirst()
        {
            var item = mProject.AddNewItems();
            // Low gets level 0 and high gets level 1, so high's handlers run first.
            var low = mProject.NewEventRegistrator();
            var high = mProject.NewEventRegistrator();
            low.For(item).Do(n => n.PropertyChanged += (s, e) => mCalls.Add("low " + e.PropertyName));
            high.For(item).Do(n => n.PropertyChanged += (s, e) => mCalls.Add("high " + e.PropertyName));
            // A second registration on the same registrator runs after the first.
            low.For(item).Do(n => n.PropertyChanged += (s, e) => mCalls.Add("low again"));
            low.For(mProject.Items).Do(n => n.CollectionChanged += (s, e) => mCalls.Add(e.Action + " " + (e.NewItems[0] is Item)));

            item.Name = "a";
            // Only the collection handler fires here. The Name set on the new item has no handler,
            // because that item has none registered.
            mProject.AddNewItems().Name = "b";

            // The collection handler sees one Add whose new item is an Item.
            Assert.Equal(new[] { "high Name", "low Name", "low again", "Add True" }, mCalls);
        }

        [Fact]
        public void AThrowingHandlerIsTracedAndTheOthersRun()
        {
            var item = mProject.AddNewItems();
            // This registrator gets a lower level than high, so its "first" handler runs after all
            // of high's.
            mProject.NewEventRegistrator().For(item).Do(n => n.PropertyChanged += (s, e) => mCalls.Add("first"));
            var high = mProject.NewEventRegistrator();
            high.For(item).Do(n => n.PropertyChanged += (s, e) => { throw new InvalidOperationException("boom"); });
            high.For(item).Do(n => n.PropertyChanged += (s, e) => mCalls.Add("second"));
            high.For(mProject.Items).Do(n => n.CollectionChanged += (s, e) => { throw new InvalidOperationException("bang"); });
            high.For(mProject.Items).Do(n => n.CollectionChanged += (s, e) => mCalls.Add("added"));

            // The throwing handlers are traced and skipped, so the handler after each one still
            // runs.
            using (var trace = new TraceCapture())
            {
                item.Name = "a";
                mProject.AddNewItems();
                Assert.Contains("Error while calling a PropertyChangedEventHandler: System.InvalidOperationException: boom", trace.Text);
                Assert.Contains("Error while calling a NotifyCollectionChangedEventHandler: System.InvalidOperationException: bang", trace.Text);
            }
            Assert.Equal(new[] { "second", "first", "added" }, mCalls);
        }

        [Fact]
        public void ChangeHelpersPassAHandlersExceptionOn()
        {
            // A null handler is skipped without error.
            Events.OnPropertyChanged(null, this, null);
            Events.OnListPropertyChanged(null, this, null, ChangeType.added);
            // The handler gets the old value passed in.
            Events.OnPropertyChanged((s, old) => mCalls.Add("changed " + old), this, "x");
            Assert.Equal(new[] { "changed x" }, mCalls);

            // These helpers do not trace a handler's exception; they let it reach the caller.
            Assert.Throws<InvalidOperationException>(() => Events.OnPropertyChanged((s, old) => { throw new InvalidOperationException(); }, this, null));
            Assert.Throws<InvalidOperationException>(() => Events.OnListPropertyChanged((s, old, c) => { throw new InvalidOperationException(); }, this, null, ChangeType.removed));
        }
    }
}
