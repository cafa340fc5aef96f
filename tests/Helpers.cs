/*
 * Gives every test a mail item class, worker subclasses whose data steps call delegates that a
 * test supplies, and a base class holding the shared state. TestBase's static constructor points
 * ServerProvider at one ClientImpl and registers handlers that record every action and event into
 * Seen. Each test instance then gets its own temp and data folders under Root. Run installs a
 * PumpContext and drains it on the test's thread until the worker completes. The assembly
 * attribute keeps tests from running at once, since Seen and Server are static.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.BaseTreeList;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELDEBEX.Tests
{
    public class MailArgs : IBaseWorkerArgs, IBaseTreeListArgs
    {
        /// <summary>
        /// A new id per instance, so each item from Mails, and each cached file name, differs.
        /// </summary>
        public Guid ItemId { get; set; } = Guid.NewGuid();
        public ItemType ItemType { get; set; }
        public ItemDirection ItemDirection { get; set; }
        public bool IsRead { get; set; }
        /// <summary>
        /// Items start known, so a filter of "IsKnown = true" shows them until a test clears the
        /// flag.
        /// </summary>
        public bool IsKnown { get; set; } = true;
        public string BinaryFilePath { get; set; }
        public string BinaryFileFriendlyName { get; set; }
    }

    // The workers as a mail module writes them.
    public class MailQueryWorker : QueryWorker<MailArgs>
    {
        public Func<QueryParam, IList<MailArgs>> Rows;
        /// <summary>
        /// Sets the inherited fields as a mail module does; the other workers below follow the same
        /// pattern.
        /// </summary>
        public MailQueryWorker(CtrlBaseTreeList<MailArgs> list) { m_itemType = ItemType.Mail; m_treeList = list; }
        protected override IList<MailArgs> QueryDB(QueryParam param) => Rows(param);
    }

    public class MailHost : ITreeListHost<MailArgs>
    {
        public CtrlBaseTreeList<MailArgs> TreeList { get; set; }
    }

    public class MailLoadWorker : LoadWorker<MailArgs>
    {
        public Func<DateTime, IList<MailArgs>> Items;
        public MailLoadWorker(ITreeListHost<MailArgs> host) { m_itemType = ItemType.Mail; Host = host; }
        /// <summary>
        /// The test's Items delegate sees the timestamp the worker computes, so a test can check
        /// it.
        /// </summary>
        protected override IList<MailArgs> LoadDB(DateTime fromTimestamp) => Items(fromTimestamp);
    }

    public class MailDownloadWorker : DownloadWorker<MailArgs>
    {
        public Func<MailArgs, string> Fetch;
        public bool Cancelled;
        public MailDownloadWorker(CtrlBaseTreeList<MailArgs> list) { m_itemType = ItemType.Mail; m_treeList = list; }
        /// <summary>
        /// ifRaiseProgress is ignored; a null from Fetch is an item the server gives no file for.
        /// </summary>
        protected override string Download(MailArgs args, bool ifRaiseProgress) => Fetch(args);
        protected override void CancelDownload() { Cancelled = true; }
    }

    public class MailCopyWorker : CopyWorker<MailArgs>
    {
        public MailCopyWorker(CtrlBaseTreeList<MailArgs> list) { m_itemType = ItemType.Mail; m_treeList = list; }
        public static string Copy(MailArgs args) => CopyFile(args);
        protected override DataObject GetDragObj(IList<MailArgs> args) => new DataObject();
        protected override string Download(MailArgs args, bool ifRaiseProgress) => null;
        protected override void CancelDownload() { }
    }

    public class MailTTSWorker : TTSWorker<MailArgs>
    {
        public MailTTSWorker(CtrlBaseTreeList<MailArgs> list) { m_itemType = ItemType.Mail; m_treeList = list; }
        protected override string Download(MailArgs args, bool ifRaiseProgress) => null;
        protected override void CancelDownload() { }
    }

    public class MailRemoveWorker : RemoveWorker<MailArgs>
    {
        public MailRemoveWorker(CtrlBaseTreeList<MailArgs> list) { m_itemType = ItemType.Mail; m_treeList = list; }
    }

    public class MailMarkReadWorker : MarkReadWorker<MailArgs>
    {
        public MailMarkReadWorker(CtrlBaseTreeList<MailArgs> list) { m_itemType = ItemType.Mail; m_treeList = list; }
    }

    public class MailMarkSpamWorker : MarkSpamWorker<MailArgs>
    {
        public MailMarkSpamWorker(CtrlBaseTreeList<MailArgs> list) { m_itemType = ItemType.Mail; m_treeList = list; }
    }

    /// <summary>
    /// The caller's context: what a worker sends to it runs on the test's thread while Run waits.
    /// </summary>
    public class PumpContext : SynchronizationContext
    {
        public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        /// <summary>
        /// Post only queues the callback and returns; nothing runs until Run takes it.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));
        /// <summary>
        /// Send blocks its caller until the thread draining Queue has run the callback, so it must
        /// not be called from that thread.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Queue.Add(() => { d(state); done.Set(); });
                done.Wait();
            }
        }
    }

    public abstract class TestBase : IDisposable
    {
        protected static readonly ClientImpl Server = new ClientImpl();
        // What the workers performed and raised: the action or event name and its args.
        protected static readonly List<Tuple<string, EventArgs>> Seen = new List<Tuple<string, EventArgs>>();
        /// <summary>
        /// Unique per test instance through the Guid, so tests do not share folders; Dispose
        /// deletes it with all its content.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "bw-" + Guid.NewGuid().ToString("N"));
        protected readonly CtrlBaseTreeList<MailArgs> List = new CtrlBaseTreeList<MailArgs>();

        static TestBase()
        {
            ServerProvider.Server = Server;
            // Handlers are registered once per process; Seen is cleared per test instead of
            // registering them again.
            foreach (string name in new[] { ResourceStrings.StringTable.Get(26), ResourceStrings.StringTable.Get(918), "ItemRemoved" })
            {
                // Writes take the same lock as Sent's reads.
                Actions.Register(name, (sender, e) => { lock (Seen) Seen.Add(Tuple.Create(name, e)); });
            }
            foreach (string name in new[] { ResourceStrings.StringTable.Get(444), "ItemUpdated" })
            {
                ModuleInfoCollection.DefaultModule.Register(name, (sender, e) => { lock (Seen) Seen.Add(Tuple.Create(name, e)); });
            }
        }

        protected TestBase()
        {
            // Only the temp folder is created here; the data folder is left for Cache or
            // Disk.MovePath to create.
            Client.Global.Global.TempPath = Directory.CreateDirectory(Path.Combine(Root, "temp")).FullName;
            Client.Global.Global.DataPath = Path.Combine(Root, "data");
            Seen.Clear();
            // Reset because the remove test expects a worker to set it to false.
            Server.IfIdle = true;
        }

        public void Dispose()
        {
            List.Dispose();
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Names run from "Mail 1" to "Mail &lt;count&gt;", the order the tests expect in the tree;
        /// a count of 0 gives an empty list.
        /// </summary>
        protected static List<MailArgs> Mails(int count) =>
            Enumerable.Range(1, count).Select(i => new MailArgs { BinaryFileFriendlyName = "Mail " + i }).ToList();

        /// <summary>
        /// Writes the item's file into the mail cache folder and ties it to the item.
        /// </summary>
        protected string Cache(MailArgs args, string content)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Client.Global.Global.DataPath, "Mail")).FullName;
            // The assignment inside the call ties the path to the item before the file is written;
            // the name is the item id plus .eml.
            File.WriteAllText(args.BinaryFilePath = Path.Combine(folder, args.ItemId + ".eml"), content);
            return args.BinaryFilePath;
        }

        protected static List<T> Sent<T>(string name) where T : EventArgs
        {
            // Casts each recorded args to T, so asking for the wrong type throws
            // InvalidCastException.
            lock (Seen) return Seen.Where(s => s.Item1 == name).Select(s => (T)s.Item2).ToList();
        }

        /// <summary>
        /// Single throws unless the list holds exactly one TreeView.
        /// </summary>
        protected TreeNodeCollection Rows => List.Controls.OfType<TreeView>().Single().Nodes;

        protected static string[] Names(TreeNodeCollection rows) => rows.Cast<TreeNode>().Select(n => n.Text).ToArray();

        /// <summary>
        /// Runs the worker from this thread as a program's window does and waits for WorkerCompleted.
        /// </summary>
        protected static Tuple<bool, TOut> Run<TIn, TOut>(AsyncWorker<TIn, TOut> worker, TIn param)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            PumpContext context = new PumpContext();
            Tuple<bool, TOut> outcome = null;
            Thread completedOn = null;
            // Subscribed before RunAsync so a completion cannot be missed; it records the thread
            // it ran on.
            worker.WorkerCompleted += (sender, ifSucceed, result) =>
            {
                completedOn = Thread.CurrentThread;
                outcome = Tuple.Create(ifSucceed, result);
            };
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                worker.RunAsync(param);
                // Gives the worker 30 seconds; if it never completes, outcome stays null and
                // Assert.NotNull fails.
                DateTime end = DateTime.Now.AddSeconds(30);
                while (outcome == null && DateTime.Now < end)
                {
                    Action action;
                    // Waits up to 10 ms for a posted callback, then DoEvents pumps window messages
                    // so that forms a worker opens can be created and shown.
                    if (context.Queue.TryTake(out action, 10))
                    {
                        action();
                    }
                    Application.DoEvents();
                }
            }
            finally
            {
                // The earlier context is restored even when the loop throws.
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            Assert.NotNull(outcome);
            // Completion has to arrive through the PumpContext on the test's thread, not on a
            // worker thread.
            Assert.Same(Thread.CurrentThread, completedOn);
            return outcome;
        }
    }
}
