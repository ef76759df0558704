/*
 * Exercises the ObjectModel base classes with a small Child data model and a Parent view model
 * that uses several of their attribute-driven features: DependsOn notifications, a wildcard on a
 * child's properties, a reexported child, validation through a Count_Validate method and its
 * ValidationDependsOn, and commands whose CanExecute tracks a property. It also checks suspended
 * notifications, and a BackgroundOperation that delivers its progress and completion through the
 * captured SynchronizationContext.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Xunit;

namespace Renrimex.RAMDisk.Tests
{
    public class ObjectModelTests
    {
        public class Child : DataModelBase<Child>
        {
            private int _size;

            public int Size
            {
                get { return _size; }
                set { _size = value; OnPropertyChanged(() => Size); }
            }
        }

        /// <summary>
        /// Parent holds the Child through a private reexported property and listens to it; the
        /// tests read all its notifications through Record.
        /// </summary>
        public class Parent : ViewModelBase<Parent>, IDataErrorInfo
        {
            private int _count;
            private int _limit = 10;
            private Child _child;

            public int Count
            {
                get { return _count; }
                set { _count = value; OnPropertyChanged(() => Count); }
            }

            public int Limit
            {
                get { return _limit; }
                set { _limit = value; OnPropertyChanged(() => Limit); }
            }

            /// <summary>
            /// DependsOn makes a Count change raise Double as well.
            /// </summary>
            [DependsOn("Count")]
            public int Double => Count * 2;

            /// <summary>
            /// The Child.* wildcard raises Summary when any property of the child changes.
            /// </summary>
            [DependsOn("Child.*")]
            public string Summary => "size " + Child?.Size;

            /// <summary>
            /// Size has no attribute; its notification comes through the reexported Child, as the
            /// first test checks.
            /// </summary>
            public int Size => Child.Size;

            [Reexported]
            private Child Child
            {
                get { return _child; }
                // The old child's listener is removed before the field changes and the new one is
                // added after, so the parent stops hearing from a replaced child.
                set { RemoveListener(_child, () => Child); _child = value; AddListener(_child, () => Child); OnPropertyChanged(() => Child); }
            }

            public Parent(Child child)
            {
                Child = child;
            }

            /// <summary>
            /// Count_Validate supplies the error for Count, and the attribute re-runs it when Limit
            /// changes.
            /// </summary>
            [ValidationDependsOn("Limit")]
            private string Count_Validate() => Count > Limit ? "Count is over the limit" : null;

            /// <summary>
            /// CanReset depends on Count, so each Count change raises CanExecuteChanged on both
            /// commands that use it.
            /// </summary>
            [DependsOn("Count")]
            private bool CanReset => Count > 0;

            /// <summary>
            /// Reset and Clear share the same action and condition, so the test can tell their
            /// CanExecuteChanged events apart only by their handlers.
            /// </summary>
            public ICommand Reset => CommandFor(p => p.Reset, c => c.WithAction(() => Count = 0).CanExecute(() => CanReset));

            public ICommand Clear => CommandFor(p => p.Clear, c => c.WithAction(() => Count = 0).CanExecute(() => CanReset));

            public IDisposable Suspend() => SuspendPropertyNotifications();

            /// <summary>
            /// The indexer passes IDataErrorInfo lookups to ColumnError, which reports
            /// Count_Validate's message for Count.
            /// </summary>
            public string this[string columnName] => ColumnError(columnName);

            public string Error => null;
        }

        /// <summary>
        /// Collects every property name the model raises, in order, from the time of the call.
        /// </summary>
        private static List<string> Record(INotifyPropertyChanged model)
        {
            var names = new List<string>();
            model.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            return names;
        }

        [Fact]
        public void ChangesReachDependentsWildcardsReexportsAndCommands()
        {
            var child = new Child();
            var parent = new Parent(child);
            var names = Record(parent);
            var canExecuteChanged = 0;
            parent.Reset.CanExecuteChanged += (s, e) => canExecuteChanged++;
            parent.Clear.CanExecuteChanged += (s, e) => canExecuteChanged += 10;

            parent.Count = 3;
            Assert.Contains("Count", names);
            Assert.Contains("Double", names);
            // Reset adds 1 and Clear adds 10, so 11 means each raised CanExecuteChanged exactly
            // once for the one Count change.
            Assert.Equal(11, canExecuteChanged);
            Assert.True(parent.Reset.CanExecute(null));
            parent.Reset.Execute(null);
            Assert.Equal(0, parent.Count);

            names.Clear();
            // A child change reaches Summary through the wildcard and Size through the reexport,
            // but leaves Double, which depends only on Count.
            child.Size = 5;
            Assert.Contains("Summary", names);
            Assert.Contains("Size", names);
            Assert.DoesNotContain("Double", names);
        }

        [Fact]
        public void ValidationErrorsFollowTheirDependencies()
        {
            var parent = new Parent(new Child());
            var names = Record(parent);

            // 20 is over the default limit of 10.
            parent.Count = 20;
            Assert.True(parent.HasErrors);
            Assert.Equal("Count is over the limit", parent["Count"]);
            Assert.Equal(new[] { "Count is over the limit" }, parent.Errors.Select(e => e.Message));

            names.Clear();
            // Raising the limit to 30 clears the error, and the change re-raises Count and
            // HasErrors.
            parent.Limit = 30;
            Assert.Contains("Count", names);
            Assert.Contains("HasErrors", names);
            Assert.False(parent.HasErrors);
            Assert.Null(parent["Count"]);
        }

        [Fact]
        public void SuspendedNotificationsArriveOnceAfterTheBlock()
        {
            var parent = new Parent(new Child());
            var names = Record(parent);

            // Inside the block nothing is raised; on disposal each changed property and its
            // dependent are raised once, though Count was set twice.
            using (parent.Suspend())
            {
                parent.Count = 1;
                parent.Count = 2;
                Assert.Empty(names);
            }

            Assert.Equal(1, names.Count(n => n == "Count"));
            Assert.Equal(1, names.Count(n => n == "Double"));
        }

        private sealed class PumpContext : SynchronizationContext
        {
            /// <summary>
            /// Post queues callbacks instead of running them, so they run only on the test thread
            /// inside PumpUntil.
            /// </summary>
            private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

            public void PumpUntil(Func<bool> done)
            {
                Action action;
                // Stops when done is true, or when no callback arrives within 5,000 ms, so a
                // stalled operation cannot hang the test.
                while (!done() && _queue.TryTake(out action, 5000))
                {
                    action();
                }
            }
        }

        [Fact]
        public void BackgroundOperationReportsProgressAndCompletesOnTheCapturedContext()
        {
            var previous = SynchronizationContext.Current;
            var context = new PumpContext();
            // Installing the context before Start lets the operation capture it; the previous
            // context is put back in finally.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                var mainThread = Thread.CurrentThread;
                Thread completionThread = null;
                var progressValues = new List<double>();
                var operation = BackgroundOperation.Start<int>(
                    (progress, logger) =>
                    {
                        // The work reports progress once and returns 42, which the completion
                        // callback checks through task.Result.
                        progress.ReportProgress(0.5, "Half way");
                        return 42;
                    },
                    (progress, task) => { completionThread = Thread.CurrentThread; Assert.Equal(42, task.Result); },
                    null);
                // The handler is attached after Start but before pumping, and still sees the 0.5
                // report because that report waits in the queue.
                operation.PropertyChanged += (s, e) => { if (e.PropertyName == "Progress") progressValues.Add(operation.Progress); };

                // Pumping on the test thread runs the posted progress and completion callbacks
                // there, which is why completionThread is the main thread.
                context.PumpUntil(() => operation.Complete);

                Assert.True(operation.Complete);
                Assert.Same(mainThread, completionThread);
                Assert.Equal(new[] { 0.5 }, progressValues);
                Assert.Equal("Half way", operation.StatusText);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}
