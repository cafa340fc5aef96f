/*
 * Each test builds a few mail items and runs one worker subclass from Helpers. The asynchronous
 * workers go through Run; Remove, MarkRead and MarkSpam are called through their own Run. Each
 * test then checks the rows of the tree list, the files under the data and temp folders, and the
 * requests and item events that Seen recorded. The last test drives TreeListHandler directly,
 * without a worker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MimeKit;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework.Background.EventArgs;
using PELDEBEX.Client.Framework.Background.Types;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Framework.BaseWorker.EventArgs;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Object;
using Xunit;
using Global = PELDEBEX.Client.Global.Global;

namespace PELDEBEX.Tests
{
    /// <summary>
    /// One test a job of shared/JOBS.md, through the workers as a mail module subclasses them.
    /// </summary>
    public class JobTests : TestBase
    {
        [Fact]
        public void QueryAddsTheRowsThatMatchTheFilterAndFocusesTheTop()
        {
            List<MailArgs> mails = Mails(3);
            // The filter set next keeps this one out, so only the first and third rows appear.
            mails[1].IsKnown = false;
            List.Filter = "IsKnown = true";
            QueryParam asked = null;
            MailQueryWorker worker = new MailQueryWorker(List) { Rows = param => { asked = param; return mails; } };
            QueryParam query = new QueryParam(new Entity(), null, DateTime.Today, DateTime.Now);

            Assert.True(Run(worker, query).Item1);
            // The worker passes the query object to QueryDB unchanged.
            Assert.Same(query, asked);
            Assert.Equal(new[] { "Mail 1", "Mail 3" }, Names(Rows));
            // Besides adding rows, the worker is expected to select the top one and leave the list
            // not loading.
            Assert.Same(Rows[0], Rows[0].TreeView.SelectedNode);
            Assert.False(List.IfLoading);
        }

        [Fact]
        public void LoadTiesCachedFilesDeletesTheRestAndAsksForTheMissing()
        {
            List<MailArgs> mails = Mails(2);
            // The cached file exists but its path is cleared, so the worker has to find it by the
            // item's id.
            string kept = Cache(mails[0], "one");
            mails[0].BinaryFilePath = null;
            // This is a file of an item that is not in the load, and the next one is a file whose
            // name is no id; both are expected to be deleted.
            string orphan = Cache(new MailArgs(), "no item");
            string stray = Path.Combine(Path.GetDirectoryName(kept), "notes.txt");
            File.WriteAllText(stray, "not an id");
            DateTime from = DateTime.MinValue;
            MailLoadWorker worker = new MailLoadWorker(new MailHost { TreeList = List }) { Items = fromTimestamp => { from = fromTimestamp; return mails; } };

            Assert.Same(mails, Run(worker, true).Item2);
            // The load starts at local midnight, as many days back as ActivityLog keeps for mail,
            // converted to UTC. With 30 days, that is midnight 30 days ago, shifted by the time
            // zone offset.
            Assert.Equal(DateTime.Now.Date.AddDays(-ActivityLog.GetDaysToKeep(ItemType.Mail)).ToUniversalTime(), from);
            Assert.Equal(new[] { "Mail 1", "Mail 2" }, Names(Rows));
            Assert.Equal(kept, mails[0].BinaryFilePath);
            Assert.Equal(new[] { kept }, Directory.GetFiles(Path.GetDirectoryName(kept)));
            // Only the second mail has no cached file, so it is the single download request.
            RequestInfo request = Assert.Single(Assert.Single(Sent<RequestEventArgs>(ResourceStrings.StringTable.Get(918))).Requests);
            Assert.Equal(RequestType.Download, request.Type);
            Assert.Same(mails[1], request.Args);
        }

        [Fact]
        public void DownloadStoresTheFilesMarksThemReadAndAnnouncesThem()
        {
            List<MailArgs> mails = Mails(3);
            List.AddArgsRange(mails, false);
            // The server gives no file for the last one: it is left out, unread.
            List<MailArgs> stored = mails.Take(2).ToList();
            string store = Directory.CreateDirectory(Path.Combine(Root, "store")).FullName;
            MailDownloadWorker worker = new MailDownloadWorker(List);
            worker.Fetch = args =>
            {
                if (args == mails[2])
                {
                    return null;
                }
                string path = Path.Combine(store, args.ItemId + ".eml");
                File.WriteAllText(path, "mail");
                return path;
            };
            List<int> progress = new List<int>();
            worker.WorkerProgress += (sender, current, total, message) => progress.Add(current);

            Assert.Equal(stored, Run(worker, mails).Item2);
            // Progress counts every item, including the one without a file.
            Assert.Equal(new[] { 1, 2, 3 }, progress);
            // The downloaded files are moved from the store into the data folder's Mail folder
            // under their own names.
            Assert.Equal(stored.Select(a => Path.Combine(Global.DataPath, "Mail", a.ItemId + ".eml")), stored.Select(a => a.BinaryFilePath));
            Assert.All(stored, a => Assert.True(File.Exists(a.BinaryFilePath)));
            // Sorted by friendly name, the rows with a file are the two stored mails.
            Assert.Equal(stored, List.FindArgs("BinaryFilePath IS NOT NULL", "BinaryFileFriendlyName"));
            // One read request event per stored mail, each with a single request.
            List<BaseWorkerRequestInfo> reads = Sent<BaseWorkerRequestEventArgs>(ResourceStrings.StringTable.Get(26)).Select(e => Assert.Single(e.Requests)).ToList();
            Assert.Equal(stored.Select(a => a.ItemId), reads.Select(r => r.Item.ItemId));
            Assert.All(reads, r => Assert.True(r.Type == BaseWorkerRequestType.UpdateIsRead && r.Item.IsRead));
            // A single FileDownloaded event carries all stored items.
            ItemUpdatedEventArgs<MailArgs> downloaded = Assert.Single(Sent<ItemUpdatedEventArgs<MailArgs>>(ResourceStrings.StringTable.Get(444)));
            Assert.Equal(ItemUpdatedType.FileDownloaded, downloaded.Type);
            Assert.Equal(stored, downloaded.Args);
        }

        [Fact]
        public void CopyPutsFileSafeCopiesOnTheClipboard()
        {
            List<MailArgs> mails = Mails(2);
            // '/' cannot be in a file name, so the copy is expected as "Re: a_b.eml"; the expected
            // name keeps ':', so it holds only where ':' is a valid file name character.
            mails[0].BinaryFileFriendlyName = "Re: a/b";
            mails.ForEach(a => Cache(a, a.BinaryFileFriendlyName));

            Assert.True(Run(new MailCopyWorker(List), mails).Item1);
            string[] dropped = Clipboard.GetFileDropList().Cast<string>().ToArray();
            Assert.Equal(new[] { "Re: a_b.eml", "Mail 2.eml" }, dropped.Select(Path.GetFileName));
            // Copies go under the temp folder, not the cache, and keep the cached content.
            Assert.All(dropped, path => Assert.StartsWith(Global.TempPath, path));
            Assert.Equal(mails.Select(a => a.BinaryFileFriendlyName), dropped.Select(File.ReadAllText));
        }

        [Fact]
        public void ReadAloudOpensAWindowPerMailThatSpeaksItsText()
        {
            List<MailArgs> mails = Mails(2);
            // The HTML names its image by cid, so the part must be saved and the reference pointed
            // at a local file, as the regex below checks.
            BodyBuilder body = new BodyBuilder { HtmlBody = "<p>Hello <img src=\"cid:dot\"></p>" };
            body.LinkedResources.Add("dot.png", new byte[] { 1, 2, 3 }).ContentId = "dot";
            new MimeMessage { Body = body.ToMessageBody() }.WriteTo(Cache(mails[0], ""));
            // A text-only mail, which reaches its window as HTML made from its text.
            new MimeMessage { Body = new TextPart("plain") { Text = "Plain words" } }.WriteTo(Cache(mails[1], ""));
            StringWriter spoken = new StringWriter();
            TextWriter console = Console.Out;
            using (Form main = new Form())
            {
                // Set so the windows get main as their owner; it is cleared right after the run.
                Global.FrmMain = main;
                Run(new MailTTSWorker(List), mails);
                Global.FrmMain = null;
                FrmTextToSpeech[] windows = Application.OpenForms.OfType<FrmTextToSpeech>().ToArray();
                Form[] owners = windows.Select(w => w.Owner).ToArray();
                // The synthesizer writes what it says to standard output, so capturing that output
                // shows the spoken text.
                Console.SetOut(spoken);
                try
                {
                    // Only the first window is pressed; its text is "Hello", because the image
                    // gives no text and the line break after the paragraph is trimmed.
                    Press(windows[0], TTS.InstanceOf().PlayKeyCodes);
                    Press(windows[0], TTS.InstanceOf().StopKeyCodes);
                }
                finally
                {
                    Console.SetOut(console);
                }
                // Closed before the asserts, so a failing assert leaves no window open.
                Array.ForEach(windows, w => w.Close());

                Assert.Equal(2, windows.Length);
                Assert.All(owners, owner => Assert.Same(main, owner));
                Assert.All(windows, w => Assert.Equal(EditorConfig.DefaultFont, w.EditorFont));
                Assert.Matches("<img src=\"file:///[^\"]*dot.png\">", windows[0].ReadingText);
                Assert.Contains("Plain words", windows[1].ReadingText);
                // The worker's temp folders are gone once the windows are up.
                Assert.Empty(Directory.GetDirectories(Global.TempPath));
                Assert.Equal("Speaking: Hello" + Environment.NewLine + "Speaking stopped" + Environment.NewLine, spoken.ToString());
            }
        }

        private static void Press(Form window, Keys keys)
        {
            // Invoking Form's OnKeyDown by reflection still runs FrmTextToSpeech's override, since
            // the call is virtual; KeyData equals the keys passed.
            typeof(Form).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(window, new object[] { new KeyEventArgs(keys) });
        }

        [Fact]
        public void RemoveDeletesFilesAndRowsAndSendsDeleteRequests()
        {
            List<MailArgs> mails = Mails(3);
            List.AddArgsRange(mails, false);
            List<MailArgs> removed = mails.Take(2).ToList();
            // Only the two removed mails get cached files; the third has no path.
            removed.ForEach(a => Cache(a, "x"));

            // This worker's Run returns the handled items directly, without PumpContext.
            Assert.Equal(removed, new MailRemoveWorker(List).Run(removed));
            Assert.All(removed, a => Assert.False(File.Exists(a.BinaryFilePath)));
            Assert.Equal(new[] { "Mail 3" }, Names(Rows));
            // Removing is expected to leave Server.IfIdle false.
            Assert.False(Server.IfIdle);
            List<BaseWorkerRequestInfo> requests = Assert.Single(Sent<BaseWorkerRequestEventArgs>("ItemRemoved")).Requests;
            Assert.Equal(removed.Select(a => a.ItemId), requests.Select(r => r.Item.ItemId));
            // Each delete request's item has IsRemoved set.
            Assert.All(requests, r => Assert.True(r.Type == BaseWorkerRequestType.Delete && r.Item.IsRemoved));
        }

        [Fact]
        public void MarkReadRedrawsTheRowsAndSendsReadRequests()
        {
            List<MailArgs> mails = Mails(2);
            List.AddArgsRange(mails, false);
            // Unread rows start bold. The flags are set on the items before the worker runs, and
            // the worker is expected to redraw the rows with a null font.
            Assert.All(Rows.Cast<TreeNode>(), row => Assert.True(row.NodeFont.Bold));
            mails.ForEach(a => a.IsRead = true);

            Assert.Equal(mails, new MailMarkReadWorker(List).Run(mails));
            Assert.All(Rows.Cast<TreeNode>(), row => Assert.Null(row.NodeFont));
            ItemUpdatedEventArgs<MailArgs> updated = Assert.Single(Sent<ItemUpdatedEventArgs<MailArgs>>("ItemUpdated"));
            Assert.Equal(ItemUpdatedType.Read, updated.Type);
            Assert.Equal(mails, updated.Args);
            // The read requests are recorded under the same action name as the remove test's.
            List<BaseWorkerRequestInfo> requests = Assert.Single(Sent<BaseWorkerRequestEventArgs>("ItemRemoved")).Requests;
            Assert.Equal(mails.Select(a => a.ItemId), requests.Select(r => r.Item.ItemId));
            Assert.All(requests, r => Assert.True(r.Type == BaseWorkerRequestType.Read && r.Item.IsRead));
        }

        [Fact]
        public void MarkSpamTurnsKnownItemsUnknownAndRefiltersTheirRows()
        {
            List<MailArgs> mails = Mails(3);
            // Already unknown, so neither the event nor the requests include it.
            mails[2].IsKnown = false;
            List.AddArgsRange(mails, false);
            List.Filter = "IsKnown = true";

            Assert.Equal(mails, new MailMarkSpamWorker(List).Run(mails));
            Assert.All(mails, a => Assert.False(a.IsKnown));
            // The two changed rows fail the filter and go; Mail 3 was not changed and stays,
            // although it is unknown too.
            Assert.Equal(new[] { "Mail 3" }, Names(Rows));
            ItemUpdatedEventArgs<MailArgs> updated = Assert.Single(Sent<ItemUpdatedEventArgs<MailArgs>>("ItemUpdated"));
            Assert.Equal(ItemUpdatedType.Known, updated.Type);
            Assert.Equal(mails.Take(2), updated.Args);
            List<BaseWorkerRequestInfo> requests = Assert.Single(Sent<BaseWorkerRequestEventArgs>("ItemRemoved")).Requests;
            Assert.Equal(mails.Take(2).Select(a => a.ItemId), requests.Select(r => r.Item.ItemId));
            Assert.All(requests, r => Assert.True(r.Type == BaseWorkerRequestType.UnknownToKnown && !r.Item.IsKnown));
        }

        [Fact]
        public void TreeListHandlerAddsUpdatesRemovesAndSelects()
        {
            TreeListHandler<MailArgs> handler = new TreeListHandler<MailArgs>(List);
            List<MailArgs> mails = Mails(3);
            handler.Add(mails);
            mails[0].IsRead = true;
            // Update takes a single item or a list; both are expected to redraw the changed rows.
            handler.Update(mails[0], false, false);
            mails[1].BinaryFileFriendlyName = "Renamed";
            mails[2].IsRead = true;
            handler.Update(mails.Skip(1).ToList(), false, false);

            Assert.Equal(new[] { "Mail 1", "Renamed", "Mail 3" }, Names(Rows));
            // A null NodeFont marks a read row, and a bold font an unread one.
            Assert.Equal(new[] { true, false, true }, Rows.Cast<TreeNode>().Select(row => row.NodeFont == null));
            handler.Remove(new[] { mails[1] });
            Assert.Equal(new[] { "Mail 1", "Mail 3" }, Names(Rows));
            // Sorted by name in descending order, "Mail 3" comes before "Mail 1".
            Assert.Equal(new[] { mails[2], mails[0] }, handler.Select("IsRead = true", "BinaryFileFriendlyName DESC"));
            // MailArgs is its own tree list args, so the same object comes back.
            Assert.Same(mails[0], handler.ToTreeListArgs(mails[0]));
        }
    }
}
