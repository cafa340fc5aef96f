/*
 * Tests for QueryParam equality and for how the mail query, copy, download, load, remove and mark
 * workers behave on failure, cancel, long names and empty input. Each test builds mails and a
 * worker against the shared List from TestBase, drives it through Run or the worker's own Run, and
 * then checks the result tuple and the list or server state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.BaseWorker;
using PELDEBEX.ServerCluster.CustomException;
using PELDEBEX.ServerCluster.Object;
using Xunit;
using Global = PELDEBEX.Client.Global.Global;

namespace PELDEBEX.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : TestBase
    {
        /// <summary>
        /// Adds nothing to QueryParam; it exists so equality can be checked between two different
        /// types.
        /// </summary>
        private class DerivedQueryParam : QueryParam
        {
        }

        [Fact]
        public void QueryParamsAreEqualOnlyWithAllSevenFieldsAndTheSameType()
        {
            Entity entity = new Entity(), parent = new Entity();
            DateTime start = new DateTime(2026, 1, 1), end = start.AddDays(1);
            // Every call gives a fresh object with all seven fields set, so a change made to one
            // copy never reaches the next comparison.
            Func<QueryParam> make = () => new QueryParam(entity, parent, EntityLevel.None, ItemDirection.None, true, start, end);
            // Each delegate alters exactly one field. Swapping Start and End still alters both
            // fields, because start and end are a day apart.
            Action<QueryParam>[] changes =
            {
                p => p.Entity = new Entity(), p => p.ParentEntity = null, p => p.EntityLevel = (EntityLevel)1,
                p => p.ItemDirection = (ItemDirection)1, p => p.IsKnown = false, p => p.Start = end, p => p.End = start
            };

            // This expects the four-argument constructor to equal one built with EntityLevel.None,
            // ItemDirection.None and IsKnown true, and to give the same hash.
            Assert.Equal(make(), new QueryParam(entity, parent, start, end));
            Assert.Equal(make().GetHashCode(), new QueryParam(entity, parent, start, end).GetHashCode());
            foreach (Action<QueryParam> change in changes)
            {
                QueryParam changed = make();
                change(changed);
                Assert.NotEqual(make(), changed);
            }
            // Even two default instances must differ when one is the derived type.
            Assert.False(new QueryParam().Equals((object)new DerivedQueryParam()));
        }

        [Fact]
        public void QueryThatCannotAddItsRowsShowsTheErrorAndEndsLoading()
        {
            MailArgs mail = Mails(1)[0];
            // Returning the same mail twice gives rows that the list cannot add, which forces the
            // failure path.
            MailQueryWorker worker = new MailQueryWorker(List) { Rows = param => new[] { mail, mail } };
            string caption = LanguageService.GetString("$Prompt_FatalError");
            bool shown = false;
            // The error form opens while Run is still running. WinForms timer ticks run on that
            // form's message loop, so the handler can find it by its caption and close it.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == caption);
                    if (box != null)
                    {
                        shown = true;
                        box.Close();
                    }
                };
                timer.Start();
                // The worker still reports true in Item1 even though adding the rows failed.
                Assert.True(Run(worker, new QueryParam()).Item1);
            }

            Assert.True(shown);
            Assert.False(List.IfLoading);
        }

        [Fact]
        public void CopyTrimsALongNameToTheLimitAndRefusesOneWithNothingLeft()
        {
            MailArgs mail = Mails(1)[0];
            Cache(mail, "x");
            mail.BinaryFileFriendlyName = new string('n', 250);

            string copy = MailCopyWorker.Copy(mail);
            // A 250-character name is cut so the full path is 259 characters long, just under the
            // classic 260-character Windows limit.
            Assert.Equal(259, Path.GetFullPath(copy).Length);
            Assert.EndsWith("n.eml", copy);
            // The temp folder alone takes more than 300 characters, which leaves no room for any
            // name, so Copy must throw.
            Global.TempPath = Directory.CreateDirectory(Path.Combine(Root, new string('t', 200), new string('t', 100))).FullName;
            ApplicationException refused = Assert.Throws<ApplicationException>(() => MailCopyWorker.Copy(mail));
            Assert.Equal(LanguageService.GetString("$Prompt_AttachPathOverflow"), refused.Message);
        }

        [Fact]
        public void DownloadKeepsValidFilesAndEndsEmptyOnAMissingFileOrCancel()
        {
            List<MailArgs> mails = Mails(2);
            string path = Cache(mails[0], "kept");
            // Fetch throws on any call, so mails[0] can only come back through its cached file.
            MailDownloadWorker worker = new MailDownloadWorker(List) { Fetch = args => throw new InvalidOperationException() };

            Tuple<bool, IList<MailArgs>> kept = Run(worker, new[] { mails[0] });
            Assert.True(kept.Item1);
            Assert.Same(mails[0], Assert.Single(kept.Item2));
            Assert.Equal(path, mails[0].BinaryFilePath);
            // No message may be sent under that table entry when the file was kept.
            Assert.Empty(Sent<EventArgs>(ResourceStrings.StringTable.Get(26)));

            // One missing file empties the whole result, including mails[0], which has a cached
            // file.
            worker.Fetch = args => throw new FileTransferException(FileTransferException.ExceptionType.FileNotFoundExeption, "gone");
            Assert.Empty(Run(worker, mails).Item2);

            // mails[1] has no cache, so Fetch is reached and cancels the job from inside the
            // download.
            worker.Fetch = args =>
            {
                worker.Cancel();
                return null;
            };
            Assert.Empty(Run(worker, mails).Item2);
            Assert.True(worker.Cancelled);
        }

        [Fact]
        public void LoadReloadEmptiesTheListFirstAndAFailureGivesNull()
        {
            // The list starts with one row, so the names checked after loading show it was cleared
            // and not appended to.
            List.AddArgsRange(Mails(1), false);
            MailLoadWorker worker = new MailLoadWorker(new MailHost { TreeList = List }) { Items = from => Mails(2) };

            Assert.Equal(2, Run(worker, false).Item2.Count);
            Assert.Equal(new[] { "Mail 1", "Mail 2" }, Names(Rows));
            worker.Items = from => throw new InvalidOperationException();
            // A failed load returns null items while Item1 is still true.
            Tuple<bool, IList<MailArgs>> failed = Run(worker, true);
            Assert.True(failed.Item1);
            Assert.Null(failed.Item2);
        }

        [Fact]
        public void RemoveMarkReadAndMarkSpamDoNothingWithoutItems()
        {
            // Both a null list and an empty list must return an empty result.
            foreach (IList<MailArgs> none in new[] { null, new List<MailArgs>() })
            {
                Assert.Empty(new MailRemoveWorker(List).Run(none));
                Assert.Empty(new MailMarkReadWorker(List).Run(none));
                Assert.Empty(new MailMarkSpamWorker(List).Run(none));
            }
            Assert.Empty(Seen);
            // No mail was touched and the server stayed idle, so no request was made.
            Assert.True(Server.IfIdle);
        }
    }
}
