/*
 * Copies each item's binary file into the client temp folder and puts the copies on the clipboard
 * as a file drop. _Run only delegates to the DownloadWorker base. _RunAfter then copies every item
 * through CopyFile and passes the resulting paths, in item order, to
 * WindowsAPI.Clipboard.SetFileDrop, together with the data object a subclass returns from
 * GetDragObj.
 */
using System;
using System.IO;
using PELDEBEX.ServerCluster.Object;
using System.Collections.Generic;
using PELDEBEX.Client.Global;
using System.Windows.Forms;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Utils.Common;
using PELDEBEX.Library.WindowsAPI;

namespace PELDEBEX.Library.BaseWorker
{
    public abstract class CopyWorker<T> : DownloadWorker<T> where T : IBaseWorkerArgs
    {
        protected abstract DataObject GetDragObj(IList<T> args);

        protected override IList<T> _Run(IList<T> openArgs)
        {
            return base._Run(openArgs);
        }

        protected override IList<T> _RunAfter(IList<T> param)
        {
            // Every item is copied even when GetDragObj returns null; only the clipboard step is
            // skipped then.
            DataObject dataObj = GetDragObj(param);
            string[] filePaths = new string[param.Count];
            for (int i = 0; i < filePaths.Length; i++)
            {
                filePaths[i] = CopyFile(param[i]);
            }
            if (dataObj != null)
            {
                WindowsAPI.Clipboard.SetFileDrop(dataObj, filePaths);
            }
            return param;
        }

        protected static string CopyFile(T args)
        {
            string destFileName = string.Format("{0}{1}{2}{3}", ClientLibrary.Disk.GetTempFolder(Global.TempPath), Path.DirectorySeparatorChar, Format.FormatFilename(args.BinaryFileFriendlyName), Path.GetExtension(args.BinaryFilePath));
            // Trims the file name so the full path is at most 259 characters. A 270-character path
            // gives overflow 11, so a 24-character name keeps its first 13 characters. If the name
            // has 11 characters or fewer, the localized prompt is thrown instead.
            int overflow = Path.GetFullPath(destFileName).Length - 259;
            if (overflow > 0)
            {
                string destFileNameWithoutExt = Path.GetFileNameWithoutExtension(destFileName);
                if (destFileNameWithoutExt.Length <= overflow)
                {
                    throw new System.ApplicationException(LanguageService.GetString("$Prompt_AttachPathOverflow"));
                }
                destFileNameWithoutExt = destFileNameWithoutExt.Substring(0, destFileNameWithoutExt.Length - overflow);
                destFileName = Path.Combine(Path.GetDirectoryName(destFileName), destFileNameWithoutExt + Path.GetExtension(destFileName));
            }
            // File.Copy without an overwrite flag throws IOException if the temp folder already
            // holds a file with this name.
            File.Copy(args.BinaryFilePath, destFileName);
            return destFileName;
        }
    }
}
