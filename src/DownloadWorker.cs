/*
 * Downloads the binary file for each item arg that lacks a valid local one, and reports which
 * items end up with a usable file. _Run walks the args in order and keeps items whose
 * BinaryFilePath already points at a valid file. For the others it calls DownloadAndStore, which
 * calls the subclass's Download and moves the result into the item-type folder. Newly stored
 * unread items get an UpdateIsRead request, then the tree list is updated for the downloaded items
 * and a FileDownloaded event is raised. Cancellation goes through _Cancel to the subclass's
 * CancelDownload, and _Run checks IfCancel after each item.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Framework.BaseWorker.EventArgs;
using PELDEBEX.Client.Framework.Background.EventArgs;
using PELDEBEX.Client.Framework.Background.Types;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.CustomException;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.Library.BaseWorker
{
    /// <summary>
    /// Nothing here assigns m_itemType or m_treeList, so a subclass must set both before _Run;
    /// input and output are lists of the same arg type.
    /// </summary>
    public abstract class DownloadWorker<T> : AsyncWorker<IList<T>, IList<T>> where T : IBaseWorkerArgs
    {
        /// <summary>
        /// Created on first access to TreeListHandler with whatever TreeList holds at that moment;
        /// assigning m_treeList later does not rebuild it.
        /// </summary>
        private TreeListHandler<T> m_treeListHandler;
        protected ItemType m_itemType;

        protected CtrlBaseTreeList<T> m_treeList;

        protected CtrlBaseTreeList<T> TreeList
        {
            get
            {
                return m_treeList;
            }
        }

        public TreeListHandler<T> TreeListHandler
        {
            get
            {
                if (m_treeListHandler == null)
                {
                    m_treeListHandler = new TreeListHandler<T>(TreeList);
                }
                return m_treeListHandler;
            }
        }

        protected override IList<T> _Run(IList<T> downloadArgs)
        {
            if (downloadArgs == null || downloadArgs.Count == 0)
            {
                return new List<T>();
            }
            List<T> usableArgs = new List<T>();
            List<T> downloadedArgs = new List<T>();
            List<RequestInfo> requestsToRemove = new List<RequestInfo>();
            // With 3 args, progress is reported as 1/3, 2/3, 3/3 and Download is called with
            // ifRaiseProgress false; a single arg reports no progress here and lets Download raise
            // its own.
            bool isBatch = downloadArgs.Count > 1;
            for (int i = 0; i < downloadArgs.Count; i++)
            {
                T arg = downloadArgs[i];
                if (isBatch)
                {
                    OnWorkerProgress(i + 1, downloadArgs.Count, LanguageService.GetString(ResourceStrings.StringTable.Get(320), new object[]
                    {
                        LanguageService.GetString(ResourceStrings.StringTable.Get(810) + arg.ItemType.ToString()).ToLower(),
                        i + 1,
                        downloadArgs.Count
                    }));
                }
                // An item whose file already exists is returned as usable, but it is not
                // downloaded, not marked read, and not part of the tree update or event.
                if (!string.IsNullOrEmpty(arg.BinaryFilePath) && PELDEBEX.Utils.Common.Disk.IsValidFile(arg.BinaryFilePath))
                {
                    usableArgs.Add(arg);
                }
                else
                {
                    bool ifStored;
                    try
                    {
                        ifStored = DownloadAndStore(arg, !isBatch);
                    }
                    catch (FileTransferException ex)
                    {
                        m_logger.LogError(ex, ResourceStrings.StringTable.Get(1450));
                        // A file-not-found transfer error ends the whole run with an empty list,
                        // so earlier items, even stored ones, are not returned and the update and
                        // event below are skipped; any other transfer error is logged and
                        // rethrown.
                        if (ex.Type == FileTransferException.ExceptionType.FileNotFoundExeption)
                        {
                            return new List<T>();
                        }
                        throw;
                    }
                    // Only a freshly stored item that was unread is marked read, through a
                    // one-request UpdateIsRead action carrying the login user; a failed store
                    // sends nothing.
                    if (ifStored && !arg.IsRead)
                    {
                        ItemNew itemNew = new ItemNew
                        {
                            ItemId = arg.ItemId,
                            ItemType = m_itemType,
                            Direction = arg.ItemDirection,
                            IsKnown = arg.IsKnown,
                            IsRead = true,
                            IsRemoved = false,
                            UserId = Global.LoginUserId
                        };
                        BaseWorkerRequestInfo requestInfo = new BaseWorkerRequestInfo(TreeList, BaseWorkerRequestType.UpdateIsRead, itemNew, arg);
                        List<BaseWorkerRequestInfo> requests = new List<BaseWorkerRequestInfo>
                        {
                            requestInfo
                        };
                        BaseWorkerRequestEventArgs e = new BaseWorkerRequestEventArgs(requests);
                        Actions.PerformAction(ResourceStrings.StringTable.Get(1276), ResourceStrings.StringTable.Get(26), TreeList, e);
                    }
                    // downloadedArgs holds only the items downloaded in this run, so only they are
                    // refreshed and announced below. An item that got no valid file is left out.
                    if (ifStored)
                    {
                        downloadedArgs.Add(arg);
                        usableArgs.Add(arg);
                    }
                }
                // Checked after each item, so cancellation takes effect between items and yields
                // an empty list, skipping the tree update and event even for items already stored.
                if (IfCancel)
                {
                    return new List<T>();
                }
            }
            // Runs even when downloadedArgs is empty, so the update, the event and the request action below
            // still fire.
            TreeListHandler.Update(downloadedArgs, ifRefreshFilter: false, ifRefreshNode: false);
            ItemUpdatedEventArgs<T> eventArgs = new ItemUpdatedEventArgs<T>(downloadedArgs, ItemUpdatedType.FileDownloaded);
            ModuleInfoCollection.DefaultModule.RaiseSupportedEvent(ResourceStrings.StringTable.Get(444), this, eventArgs);
            Actions.PerformAction(ResourceStrings.StringTable.Get(842), ResourceStrings.StringTable.Get(918), TreeList, new RequestEventArgs(requestsToRemove));
            // Holds pre-existing and newly stored items in input order; items whose download gave
            // no valid file are dropped.
            return usableArgs;
        }

        protected override void _Cancel()
        {
            CancelDownload();
        }

        private bool DownloadAndStore(T args, bool ifRaiseProgress)
        {
            string downloadedPath = Download(args, ifRaiseProgress);
            // When Download returns no valid file, BinaryFilePath is left unchanged and the item
            // is not counted as downloaded.
            if (PELDEBEX.Utils.Common.Disk.IsValidFile(downloadedPath))
            {
                // The downloaded file is moved into the folder for m_itemType, and the item keeps
                // the path MovePath returns rather than the one Download gave.
                args.BinaryFilePath = Disk.MovePath(m_itemType, downloadedPath);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the path of the fetched file; any path that Disk.IsValidFile rejects counts as
        /// no download.
        /// </summary>
        protected abstract string Download(T args, bool ifRaiseProgress);

        protected abstract void CancelDownload();
    }
}
