/*
 * Loads one item type's records inside the retention window from the database into the tree list
 * and reconciles them with the cached files on disk. _Run clears the tree unless this is the
 * initial load, computes the cutoff date, calls the subclass's LoadDB and adds the results
 * unfiltered. It then matches cached files to items by their Guid file names, deleting unmatched
 * and unparseable files. Items still lacking a file get download requests in one batch action.
 * Each phase is timed with one stopwatch and logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Framework.Background.EventArgs;
using PELDEBEX.Client.Framework.Background.Types;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Library.BaseWorker
{
    /// <summary>
    /// Input says whether this is the first load; output is the loaded items, or null when any step
    /// throws.
    /// </summary>
    public abstract class LoadWorker<T> : AsyncWorker<bool, IList<T>> where T : class, IBaseWorkerArgs
    {
        protected ItemType m_itemType;

        private bool m_keepAllRecord;

        /// <summary>
        /// TreeList reads through Host, so Host must be assigned before _Run reaches the tree list.
        /// </summary>
        private ITreeListHost<T> m_host;

        protected bool KeepAllRecord
        {
            get
            {
                return m_keepAllRecord;
            }
            set
            {
                m_keepAllRecord = value;
            }
        }

        protected ITreeListHost<T> Host
        {
            get
            {
                return m_host;
            }
            set
            {
                m_host = value;
            }
        }

        protected CtrlBaseTreeList<T> TreeList
        {
            get
            {
                return Host.TreeList;
            }
        }

        /// <summary>
        /// Receives the cutoff in UTC; a null result throws at the Count check, and _Run then
        /// returns null.
        /// </summary>
        protected abstract IList<T> LoadDB(DateTime fromTimestamp);

        protected override IList<T> _Run(bool isInitial)
        {
            m_logger.LogDebug(ResourceStrings.StringTable.Get(1490), m_itemType);
            try
            {
                if (!isInitial)
                {
                    // A reload empties the tree first so the freshly loaded items are not added on
                    // top of the old ones.
                    TreeList.ResetAll();
                }
                // Cutoff is today's local midnight minus the retention days, converted to UTC;
                // with 7 days kept, local midnight seven days ago becomes the matching UTC
                // instant.
                DateTime universalTime = DateTime.Now.Date.AddDays(-ActivityLog.GetDaysToKeep(m_itemType)).ToUniversalTime();
                m_logger.LogDebug(ResourceStrings.StringTable.Get(1522), m_itemType, universalTime.ToLongDateString(), universalTime.ToLongTimeString());
                var stopwatch = System.Diagnostics.Stopwatch.StartNew();
                IList<T> items = LoadDB(universalTime);
                var elapsed = stopwatch.Elapsed;
                // Reset stops and zeroes the stopwatch, so each later Start times only the next
                // phase.
                stopwatch.Reset();
                m_logger.LogDebug(ResourceStrings.StringTable.Get(1584), m_itemType, items.Count, elapsed.TotalSeconds);
                if (items.Count == 0)
                {
                    // With nothing loaded, the cache folder is left untouched and no download
                    // requests are sent.
                    return items;
                }
                m_logger.LogDebug(ResourceStrings.StringTable.Get(1668), m_itemType);
                stopwatch.Start();
                TreeList.AddArgsRange(items, ifFilter: false);
                elapsed = stopwatch.Elapsed;
                stopwatch.Reset();
                m_logger.LogDebug(ResourceStrings.StringTable.Get(1736), m_itemType, elapsed.TotalSeconds);
                m_logger.LogDebug(ResourceStrings.StringTable.Get(1826), m_itemType);
                stopwatch.Start();
                if (Disk.GetFolderPath(m_itemType) != null)
                {
                    string[] files = Directory.GetFiles(Disk.GetFolderPath(m_itemType));
                    Dictionary<Guid, string> filesById = new Dictionary<Guid, string>();
                    List<string> filesToDelete = new List<string>();
                    foreach (string file in files)
                    {
                        Guid itemId;
                        // Cached files are named by item id; any file whose name is not a Guid, or
                        // whose Guid an earlier file already holds, is deleted.
                        if (Guid.TryParse(Path.GetFileNameWithoutExtension(file), out itemId) && !filesById.ContainsKey(itemId))
                        {
                            filesById.Add(itemId, file);
                        }
                        else
                        {
                            filesToDelete.Add(file);
                        }
                    }
                    // Matched entries are removed, so afterwards filesById holds only files that
                    // belong to no loaded item, and those are deleted below.
                    foreach (T item in items)
                    {
                        if (filesById.ContainsKey(item.ItemId))
                        {
                            // Overwrites any path LoadDB already set on the item with the cached
                            // file found on disk.
                            item.BinaryFilePath = filesById[item.ItemId];
                            filesById.Remove(item.ItemId);
                        }
                    }
                    foreach (string file in filesToDelete)
                    {
                        m_logger.LogDebug(ResourceStrings.StringTable.Get(1890), file);
                        PELDEBEX.Utils.Common.Disk.SafeDelete(file);
                    }
                    foreach (string file in filesById.Values)
                    {
                        m_logger.LogDebug(ResourceStrings.StringTable.Get(1890), file);
                        PELDEBEX.Utils.Common.Disk.SafeDelete(file);
                    }
                    elapsed = stopwatch.Elapsed;
                    stopwatch.Reset();
                    m_logger.LogDebug(ResourceStrings.StringTable.Get(1938), m_itemType, elapsed.TotalSeconds);
                }
                m_logger.LogDebug(ResourceStrings.StringTable.Get(2024), m_itemType);
                stopwatch.Start();
                List<RequestInfo> downloadRequests = new List<RequestInfo>();
                foreach (T item in items)
                {
                    // Items that keep a path from LoadDB are skipped; when the folder path is
                    // null, no item is matched to a cached file above.
                    if (string.IsNullOrEmpty(item.BinaryFilePath))
                    {
                        RequestInfo request = new RequestInfo(TreeList, RequestType.Download, m_itemType, item.ItemId, null, item);
                        downloadRequests.Add(request);
                    }
                }
                // All requests go out in one action, which is performed even when the list is
                // empty.
                Actions.PerformAction(ResourceStrings.StringTable.Get(842), ResourceStrings.StringTable.Get(918), TreeList, new RequestEventArgs(downloadRequests));
                elapsed = stopwatch.Elapsed;
                stopwatch.Reset();
                m_logger.LogDebug(ResourceStrings.StringTable.Get(2112), m_itemType, elapsed.TotalSeconds);
                return items;
            }
            catch (Exception ex)
            {
                m_logger.LogError(ex, string.Format(ResourceStrings.StringTable.Get(2222), m_itemType));
                // Any failure, whether in LoadDB, the tree update or file deletion, is logged and
                // returned as null, unlike the empty list returned when LoadDB finds nothing.
                return null;
            }
            finally
            {
                m_logger.LogDebug(ResourceStrings.StringTable.Get(2278), m_itemType);
            }
        }
    }
}
