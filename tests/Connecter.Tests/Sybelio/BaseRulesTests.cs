using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.Specialized;
using System.Linq;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Linq;
using Xunit;

namespace Connecter.Tests.Sybelio
{
    /// <summary>
    /// Rules of the sybelio base library that the rest of the program builds on.
    /// </summary>
    public class BaseRulesTests
    {
        private class Row
        {
            public long ID { get; set; }
        }

        [Fact]
        public void WhereIn_keeps_the_rows_whose_value_is_listed_and_none_for_an_empty_list()
        {
            var rows = new[] { new Row { ID = 1 }, new Row { ID = 2 }, new Row { ID = 3 } }.AsQueryable();

            Assert.Equal(new long[] { 1, 3 }, rows.WhereIn(r => r.ID, 3L, 1L).Select(r => r.ID));
            Assert.Empty(rows.WhereIn(r => r.ID, Enumerable.Empty<long>()));
        }

        [Fact]
        public void A_folder_is_below_another_only_on_whole_names()
        {
            var data = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "Data"));

            Assert.True(new DirectoryInfo(Path.Combine(data.FullName, "sub")).IsSubdirectoryOf(data));
            Assert.True(new DirectoryInfo(Path.Combine(data.FullName, "sub")).IsDirectSubdirectoryOf(data));
            Assert.False(new DirectoryInfo(Path.Combine(data.FullName, "sub", "deeper")).IsDirectSubdirectoryOf(data));
            Assert.False(new DirectoryInfo(data.FullName + "X").IsSubdirectoryOf(data));
        }

        [Fact]
        public void Ranges_change_the_collection_with_one_notification_each()
        {
            var collection = new ObservableCollectionEx<string>(new[] { "a" });
            var events = new List<NotifyCollectionChangedEventArgs>();
            collection.CollectionChanged += (s, e) => events.Add(e);

            collection.AddRange(new[] { "b", "c" });
            // Only what was there is reported removed; nothing to do raises nothing.
            collection.RemoveRange(new[] { "a", "x" });
            collection.RemoveRange(new[] { "x" });
            collection.AddRemoveRange(new[] { "d" }, collection.ToArray());

            Assert.Equal(new[] { "d" }, collection);
            Assert.Equal(3, events.Count);
            Assert.Equal(NotifyCollectionChangedAction.Add, events[0].Action);
            Assert.Equal(new[] { "b", "c" }, events[0].NewItems.Cast<string>());
            Assert.Equal(1, events[0].NewStartingIndex);
            Assert.Equal(NotifyCollectionChangedAction.Remove, events[1].Action);
            Assert.Equal(new[] { "a" }, events[1].OldItems.Cast<string>());
            Assert.Equal(NotifyCollectionChangedAction.Reset, events[2].Action);
        }

        [Fact]
        public void Log_writes_through_the_registered_factory_formatting_only_when_given_arguments()
        {
            var factory = new RecordingLogFactory();
            var previous = Log.LoggerFactory;
            Log.SetLoggerFactory(factory);
            try
            {
                var error = new InvalidOperationException("boom");
                Log.Error(error, "Error while copying {0}", "a.txt");
                Log.Warn("{not a format}");

                Assert.Equal(new[] { "Error while copying a.txt", "{not a format}" }, factory.Messages);
                Assert.Same(error, factory.Exceptions[0]);
                // The factory is asked for the caller's logger, which it names itself.
                Assert.All(factory.RequestedNames, Assert.Null);
            }
            finally
            {
                Log.SetLoggerFactory(previous);
            }
        }

        /// <summary>
        /// Records only what the test's own thread logs, as other tests may log meanwhile.
        /// </summary>
        private class RecordingLogFactory : Slf.ILoggerFactory, Slf.ILogger
        {
            private readonly int mThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            public List<string> RequestedNames = new List<string>();
            public List<string> Messages = new List<string>();
            public List<Exception> Exceptions = new List<Exception>();

            public string Name { get { return "recording"; } }

            private bool IsTestThread { get { return System.Threading.Thread.CurrentThread.ManagedThreadId == mThreadId; } }

            public Slf.ILogger GetLogger(string name)
            {
                if (IsTestThread)
                    RequestedNames.Add(name);
                return this;
            }

            public void Log(Slf.LogItem item)
            {
                if (!IsTestThread)
                    return;
                Messages.Add(item.Message);
                Exceptions.Add(item.Exception);
            }
        }
    }
}
