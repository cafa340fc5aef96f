/*
 * Downloads mail items and opens a text-to-speech window for each one. _Run first calls the
 * DownloadWorker base and turns every downloaded message file into an HTML body. It then shows one
 * FrmTextToSpeech form per body through the worker's Invoke, using the configured play and stop
 * keys and the default editor font.
 */
using System.Windows.Forms;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Global;
using PELDEBEX.ClientLibrary.Log;
using PELDEBEX.Utils.Common;
using PELDEBEX.Library.FormLibrary;
using System.Collections.Generic;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Utils.Mail;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Library.BaseWorker
{
    public abstract class TTSWorker<T> : DownloadWorker<T> where T : IBaseWorkerArgs
    {
        private delegate void ReadTextDelegate(string htmlBody);
        protected override IList<T> _Run(IList<T> ttsArgs)
        {
            //下载附件。 执行下载动作
            IList<T> downloaded = base._Run(ttsArgs);

            // All bodies are built before any form opens, so if reading any message throws, no
            // window is shown.
            List<string> htmlBodies = new List<string>();
            foreach (T arg in downloaded)
            {
                MailMessage message = new MailMessage(arg.BinaryFilePath);
                string destFolder = Disk.GetTempFolder(Global.TempPath);
                // Related files are saved to destFolder only to build the body. The folder is
                // deleted right after, even when that throws, so only the HTML string is kept.
                try
                {
                    string htmlBody = message.GetHtmlAndSaveRelatedFilesForLocal(destFolder);
                    htmlBodies.Add(htmlBody);
                }
                finally
                {
                    //阅读完该邮件之后，移除相关联的临时文件
                    Disk.SafeDeleteDirectory(destFolder);
                }
            }

            ReadTextDelegate d = delegate(string htmlBody)
            {
                FrmTextToSpeech f = new FrmTextToSpeech();
                f.ReadingText = htmlBody;
                f.PlayKeyCodes = TTS.InstanceOf().PlayKeyCodes;
                f.StopKeyCodes = TTS.InstanceOf().StopKeyCodes;
                f.Owner = Global.FrmMain;
                f.EditorFont = EditorConfig.DefaultFont;
                f.EditorFontSize = EditorConfig.DefaultFontSize;
                f.Show();
            };

            foreach (string htmlBody in htmlBodies)
            {
                // Forms are opened with Show, not ShowDialog, so one window per message stays open
                // at the same time. They open in download order, and each is owned by
                // Global.FrmMain.
                this.Invoke(d, new object[] { htmlBody });
            }

            // Returns the list produced by the base download, not the list passed in.
            return downloaded;
        }
    }
}
