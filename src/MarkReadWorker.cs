/*
 * Applies a read-state change to a batch of items. It updates the items in the tree list, raises
 * the ItemUpdated event with ItemUpdatedType.Read, then hands one Read request per item to
 * Actions.PerformAction for the server. A subclass sets m_treeList and m_itemType, and the tree
 * list handler is created from TreeList on first use and then cached.
 */
using PELDEBEX.ClientLibrary.Log;
using PELDEBEX.ServerCluster.Object;
using System.Collections.Generic;
using PELDEBEX.Client.Framework;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Global;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Framework.BaseWorker.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Access.Proxy;

namespace PELDEBEX.Library.BaseWorker
{
    public abstract class MarkReadWorker<T> where T : IBaseWorkerArgs
    {
        private readonly IClientImpl m_server;
        /// <summary>
        /// Cached on first access, so m_treeList must be set before the first Run; replacing
        /// m_treeList afterwards does not reach this handler.
        /// </summary>
        private TreeListHandler<T> treeListHandler;
        protected ItemType m_itemType;

        protected CtrlBaseTreeList<T> m_treeList;
        protected CtrlBaseTreeList<T> TreeList
        {
            get
            {
                return m_treeList;
            }
        }

        private TreeListHandler<T> TreeListHandler
        {
            get
            {
                if (treeListHandler == null)
                    treeListHandler = new TreeListHandler<T>(TreeList);
                return treeListHandler;
            }
        }

        public IList<T> Run(IList<T> updateArgs)
        {
            // Null or empty input returns a new empty list, with no tree update, event or server
            // action.
            if (updateArgs == null || updateArgs.Count == 0)
                return new List<T>();

            #region data
            List<T> result = new List<T>();
            List<T> updatedArgs = new List<T>();
            List<BaseWorkerRequestInfo> bwrInfoList = new List<BaseWorkerRequestInfo>();
            for (int i = 0; i < updateArgs.Count; i++)
            {
                T arg = updateArgs[i];

                ItemNew itemNew = new ItemNew();
                itemNew.ItemId = arg.ItemId;
                itemNew.ItemType = m_itemType;
                itemNew.Direction = arg.ItemDirection;
                // IsKnown and IsRead are copied from the item as they stand, and Run never changes
                // them. The state sent is whatever the item carries when Run is called.
                itemNew.IsKnown = arg.IsKnown;
                itemNew.IsRead = arg.IsRead;
                itemNew.UserId = Global.LoginUserId;
                updatedArgs.Add(arg);
                result.Add(arg);
                bwrInfoList.Add(new BaseWorkerRequestInfo(TreeList, BaseWorkerRequestType.Read, itemNew, arg));
            }
            #endregion

            #region tree task
            // Passes false for both ifRefreshFilter and ifRefreshNode; the event is raised only
            // after this update.
            TreeListHandler.Update(updatedArgs, false, false);
            ItemUpdatedEventArgs<T> e = new ItemUpdatedEventArgs<T>(updatedArgs, ItemUpdatedType.Read);
            ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("ItemUpdated", TreeList, e);
            #endregion
            #region server task
            // The server's IfIdle is cleared before the batch of requests is handed to
            // PerformAction.
            m_server.IfIdle = false;
            Actions.PerformAction(LanguageService.GetString("$TempAction_Server_ItemRemoving"),
                "ItemRemoved", TreeList, new BaseWorkerRequestEventArgs(bwrInfoList));
            #endregion

            return result;
        }

        protected MarkReadWorker()
        {
            m_server = ServerProvider.Server;
        }
    }
}
