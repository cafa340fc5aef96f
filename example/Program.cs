// The library's example: the part of a mail module and of its host program. It writes a small mail
// store, subclasses each worker for mails, and runs each job once, printing what it sees.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MimeKit;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Background.EventArgs;
using PELDEBEX.Client.Framework.BaseTreeList;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Framework.BaseWorker.EventArgs;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.Stubs;
using Global = PELDEBEX.Client.Global.Global;

namespace PELDEBEX.Example
{
    /// <summary>
    /// The module's args type. It implements both interfaces, so one instance can go to the workers
    /// and to the tree list. CtrlBaseTreeList makes one DataTable column per public property here,
    /// with enum values stored as strings. ItemId keys the list's rows and nodes and also names the
    /// mail's .eml file in the store and temp folders.
    /// </summary>
    public class Mail : IBaseWorkerArgs, IBaseTreeListArgs
    {
        public Guid ItemId { get; set; }
        public ItemType ItemType { get; set; }
        public ItemDirection ItemDirection { get; set; }
        public bool IsRead { get; set; }
        public bool IsKnown { get; set; }
        public string BinaryFilePath { get; set; }
        public string BinaryFileFriendlyName { get; set; }
        /// <summary>
        /// WriteStore sets this to now minus i days for mail i, so the three mails are about 0, 1
        /// and 2 days old. The load and query filters compare against it.
        /// </summary>
        public DateTime Received { get; set; }
    }

    /// <summary>
    /// Hosts one tree list that fills the form. It is passed to the load worker as its
    /// ITreeListHost and to the other workers through TreeList.
    /// </summary>
    public class MainForm : Form, ITreeListHost<Mail>
    {
        public CtrlBaseTreeList<Mail> TreeList { get; } = new CtrlBaseTreeList<Mail> { Dock = DockStyle.Fill };
        public MainForm() { Controls.Add(TreeList); }
    }

    // The mail module's workers.
    public class MailLoadWorker : LoadWorker<Mail>
    {
        public MailLoadWorker(ITreeListHost<Mail> host) { m_itemType = ItemType.Mail; Host = host; }
        /// <summary>
        /// The bound is inclusive: a mail received exactly at fromTimestamp is loaded.
        /// </summary>
        protected override IList<Mail> LoadDB(DateTime fromTimestamp) => Program.Database.Where(m => m.Received >= fromTimestamp).ToList();
    }

    public class MailQueryWorker : QueryWorker<Mail>
    {
        public MailQueryWorker(CtrlBaseTreeList<Mail> list) { m_itemType = ItemType.Mail; m_treeList = list; }
        /// <summary>
        /// Both ends are inclusive. With RunJobs' range of now minus 1.5 days to now, Lunch (0 days
        /// old) and Report (1 day old) match, and Prize (2 days old) does not.
        /// </summary>
        protected override IList<Mail> QueryDB(QueryParam param) => Program.Database.Where(m => m.Received >= param.Start && m.Received <= param.End).ToList();
    }

    public class MailDownloadWorker : DownloadWorker<Mail>
    {
        public MailDownloadWorker(CtrlBaseTreeList<Mail> list) { m_itemType = ItemType.Mail; m_treeList = list; }
        protected override string Download(Mail args, bool ifRaiseProgress) => Program.Fetch(args);
        /// <summary>
        /// There is nothing to cancel here, because Fetch is one synchronous file copy.
        /// </summary>
        protected override void CancelDownload() { }
    }

    public class MailCopyWorker : CopyWorker<Mail>
    {
        public MailCopyWorker(CtrlBaseTreeList<Mail> list) { m_itemType = ItemType.Mail; m_treeList = list; }
        protected override DataObject GetDragObj(IList<Mail> args) => new DataObject();
        protected override string Download(Mail args, bool ifRaiseProgress) => Program.Fetch(args);
        protected override void CancelDownload() { }
    }

    public class MailTTSWorker : TTSWorker<Mail>
    {
        public MailTTSWorker(CtrlBaseTreeList<Mail> list) { m_itemType = ItemType.Mail; m_treeList = list; }
        protected override string Download(Mail args, bool ifRaiseProgress) => Program.Fetch(args);
        protected override void CancelDownload() { }
    }

    public class MailRemoveWorker : RemoveWorker<Mail>
    {
        public MailRemoveWorker(CtrlBaseTreeList<Mail> list) { m_itemType = ItemType.Mail; m_treeList = list; }
    }

    public class MailMarkReadWorker : MarkReadWorker<Mail>
    {
        public MailMarkReadWorker(CtrlBaseTreeList<Mail> list) { m_itemType = ItemType.Mail; m_treeList = list; }
    }

    public class MailMarkSpamWorker : MarkSpamWorker<Mail>
    {
        public MailMarkSpamWorker(CtrlBaseTreeList<Mail> list) { m_itemType = ItemType.Mail; m_treeList = list; }
    }

    public static class Program
    {
        /// <summary>
        /// Every worker's query reads the mails from this list. They are kept in the order
        /// WriteStore added them: 0 Lunch, 1 Report, 2 Prize. RunJobs picks mails by those
        /// positions.
        /// </summary>
        public static readonly List<Mail> Database = new List<Mail>();
        /// <summary>
        /// The folder of .eml files, one per mail, named by ItemId. Main sets it before WriteStore
        /// and before any worker calls Fetch.
        /// </summary>
        private static string s_store;

        /// <summary>
        /// The server's part of a download: a copy of the item's .eml, named by the item id.
        /// </summary>
        public static string Fetch(Mail mail)
        {
            string path = Path.Combine(Global.TempPath, mail.ItemId + ".eml");
            // The last argument true allows overwriting, so fetching the same mail twice replaces
            // the earlier temp copy instead of throwing. File.Copy throws if the store file does
            // not exist.
            File.Copy(Path.Combine(s_store, mail.ItemId + ".eml"), path, true);
            return path;
        }

        [STAThread]
        public static void Main()
        {
            // A fresh folder for each run, so runs never share files. Temp, data and store all sit
            // under it, so the one recursive Delete at the end removes everything.
            string root = Path.Combine(Path.GetTempPath(), "baseworker-example-" + Guid.NewGuid().ToString("N"));
            // Created now because Fetch copies into it and Show lists it with Directory.GetFiles,
            // which throws on a missing folder. DataPath is not created, and Show checks that it
            // exists before listing it.
            Global.TempPath = Directory.CreateDirectory(Path.Combine(root, "temp")).FullName;
            Global.DataPath = Path.Combine(root, "data");
            Global.LoginUserId = Guid.NewGuid();
            // This must be set before the first worker is made.
            ServerProvider.Server = new ClientImpl();
            s_store = Directory.CreateDirectory(Path.Combine(root, "store")).FullName;
            // This must come after s_store is set, because WriteStore writes into it.
            WriteStore();

            // Registers a console handler under each of two action names. The handler casts e to
            // BaseWorkerRequestEventArgs, so an action raised under these names with any other
            // args throws. Each iteration captures its own name, so each handler prints its own
            // name.
            foreach (string name in new[] { ResourceStrings.StringTable.Get(26), "ItemRemoved" })
            {
                Actions.Register(name, (sender, e) => ((BaseWorkerRequestEventArgs)e).Requests.ForEach(r => Console.WriteLine(
                    "  action {0}: {1} {2} read={3} known={4} removed={5}", name, r.Type, r.Item.ItemId, r.Item.IsRead, r.Item.IsKnown, r.Item.IsRemoved)));
            }
            // This handler expects RequestEventArgs, the background requests, and prints each
            // one's Type and ItemId.
            Actions.Register(ResourceStrings.StringTable.Get(918), (sender, e) => ((RequestEventArgs)e).Requests.ForEach(r => Console.WriteLine(
                "  action {0}: {1} {2}", ResourceStrings.StringTable.Get(918), r.Type, r.ItemId)));
            foreach (string name in new[] { ResourceStrings.StringTable.Get(444), "ItemUpdated" })
            {
                // This handler casts e to ItemUpdatedEventArgs<Mail>, so these events must be
                // raised with mail args.
                ModuleInfoCollection.DefaultModule.Register(name, (sender, e) => Console.WriteLine("  event {0}: {1} {2}", name,
                    ((ItemUpdatedEventArgs<Mail>)e).Type, string.Join(", ", ((ItemUpdatedEventArgs<Mail>)e).Args.Select(m => m.ItemId))));
            }

            MainForm form = new MainForm();
            Global.FrmMain = form;
            // The jobs start on Shown, which runs on the UI thread inside Application.Run. By then
            // the tree list has a handle, and SynchronizationContext.Current is the form's
            // context. RunAsync captures that context, so each completion, Show and the Clipboard
            // call run back on the UI thread.
            form.Shown += delegate { RunJobs(form); };
            // This blocks until the form closes, which the last job does. Only then is the run
            // folder deleted.
            Application.Run(form);
            Directory.Delete(root, true);
        }

        private static void WriteStore()
        {
            // The img refers to cid:map, and ContentId is set to "map" below, so the reference
            // points to the linked resource.
            BodyBuilder html = new BodyBuilder { HtmlBody = "<p>Lunch is at noon.</p><img src=\"cid:map\">" };
            html.LinkedResources.Add("map.png", new byte[] { 137, 80, 78, 71 }).ContentId = "map";
            // Matched by index with subjects: bodies[i] becomes the message whose subject is
            // subjects[i].
            MimeEntity[] bodies = { html.ToMessageBody(), new TextPart("plain") { Text = "The report is attached.\nRegards" }, new TextPart("plain") { Text = "Win a prize!" } };
            string[] subjects = { "Lunch", "Report", "Prize" };
            for (int i = 0; i < bodies.Length; i++)
            {
                Mail mail = new Mail { ItemId = Guid.NewGuid(), BinaryFileFriendlyName = subjects[i], IsKnown = true, Received = DateTime.UtcNow.AddDays(-i) };
                // The message has one sender and no recipients. It is written to the store under
                // the mail's ItemId, which is the name Fetch later reads.
                new MimeMessage(new[] { new MailboxAddress("Ann", "ann@example.org") }, new MailboxAddress[0], subjects[i], bodies[i]).WriteTo(Path.Combine(s_store, mail.ItemId + ".eml"));
                Database.Add(mail);
            }
        }

        /// <summary>
        /// Runs one worker and chains the next step. The handler is attached before RunAsync, so it
        /// is in place before the pool thread can finish. next is called even on failure, when
        /// result is default(TOut) and Names prints "null".
        /// </summary>
        private static void Then<TIn, TOut>(AsyncWorker<TIn, TOut> worker, TIn param, string job, Action<TOut> next)
        {
            Console.WriteLine(job + ":");
            worker.WorkerCompleted += (sender, ifSucceed, result) =>
            {
                // A result that is not a sequence of mails also prints as "null".
                Console.WriteLine("  {0} gives back: {1}", job, Names(result as IEnumerable<Mail>));
                next(result);
            };
            worker.RunAsync(param);
        }

        private static string Names(IEnumerable<Mail> mails) => mails == null ? "null" : string.Join(", ", mails.Select(m => m.BinaryFileFriendlyName));

        private static void Show(MainForm form)
        {
            // Lists the rows newest first and marks each one still unread.
            Console.WriteLine("  rows: {0}", string.Join(", ", form.TreeList.FindArgs("", "Received DESC").Select(m => m.BinaryFileFriendlyName + (m.IsRead ? "" : " (unread)"))));
            // DataPath may not exist yet, so an empty list is printed in that case.
            Console.WriteLine("  cache: {0}", string.Join(", ", Directory.Exists(Global.DataPath) ? Directory.GetFiles(Global.DataPath, "*", SearchOption.AllDirectories).Select(Path.GetFileName) : new string[0]));
            Console.WriteLine("  temp: {0}", string.Join(", ", Directory.GetFiles(Global.TempPath, "*", SearchOption.AllDirectories).Select(Path.GetFileName)));
        }

        private static void RunJobs(MainForm form)
        {
            CtrlBaseTreeList<Mail> list = form.TreeList;
            Then(new MailLoadWorker(form), true, "load", loaded =>
            {
                Show(form);
                // Clears all rows, nodes and the row index, so the query's results are shown
                // alone.
                list.ResetAll();
                // This range matches Lunch and Report (see QueryDB). The found mails become the
                // download's input.
                Then(new MailQueryWorker(list), new QueryParam(null, null, DateTime.UtcNow.AddDays(-1.5), DateTime.UtcNow), "query", found =>
                {
                    Show(form);
                    Then(new MailDownloadWorker(list), found, "download", downloaded =>
                    {
                        Show(form);
                        Then(new MailCopyWorker(list), downloaded, "copy", copied =>
                        {
                            Show(form);
                            // Reads back the file drop list that the copy job left on the
                            // clipboard. This needs the STA UI thread, which the completion runs
                            // on.
                            Console.WriteLine("  clipboard: {0}", string.Join(", ", Clipboard.GetFileDropList().Cast<string>().Select(Path.GetFileName)));
                            // Reads aloud every mail in the store, not just the ones found
                            // earlier.
                            Then(new MailTTSWorker(list), Database, "read aloud", read =>
                            {
                                // ToList takes a copy first, because closing a window changes
                                // Application.OpenForms during the loop.
                                foreach (FrmTextToSpeech window in Application.OpenForms.OfType<FrmTextToSpeech>().ToList())
                                {
                                    // Prints the first line of the window's first control's text.
                                    Console.WriteLine("  reading window: {0}", window.Controls[0].Text.Split('\n')[0].Trim());
                                    window.Close();
                                }
                                Console.WriteLine("mark read:");
                                // Lunch is flagged read on the object before it goes to the
                                // mark-read worker.
                                Database[0].IsRead = true;
                                // Run returns its result directly, unlike RunAsync, so no Then
                                // chain is needed here.
                                Console.WriteLine("  mark read gives back: {0}", Names(new MailMarkReadWorker(list).Run(new[] { Database[0] })));
                                Console.WriteLine("mark spam:");
                                // Database[2] is Prize.
                                Console.WriteLine("  mark spam gives back: {0}", Names(new MailMarkSpamWorker(list).Run(new[] { Database[2] })));
                                Show(form);
                                Console.WriteLine("remove:");
                                // Hands every mail to the remove worker.
                                Console.WriteLine("  remove gives back: {0}", Names(new MailRemoveWorker(list).Run(Database)));
                                Show(form);
                                // Closing the form ends Application.Run, and Main then deletes the
                                // run folder.
                                form.Close();
                            });
                        });
                    });
                });
            });
        }
    }
}
