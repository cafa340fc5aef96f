/*
 * Marks a batch of items as unknown. Each item that is still known is switched to unknown on the
 * item itself and updated in the tree list. The change is reported through the ItemUpdated event
 * with ItemUpdatedType.Known and sent to the server as an UnknownToKnown request through
 * Actions.PerformAction. Items already unknown are only passed through to the result. The server
 * client sits in a static field that the static constructor fills once.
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
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Default.Types;
using PELDEBEX.Client.Access.Proxy;

namespace PELDEBEX.Library.BaseWorker
{
    public abstract class MarkSpamWorker<T> where T : IBaseWorkerArgs
    {
        /// <summary>
        /// Static, so each closed type such as MarkSpamWorker&lt;X&gt; reads ServerProvider.Server
        /// once, in its static constructor, and all of its instances share that value.
        /// </summary>
        private static readonly IClientImpl m_server;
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
                // Created from the current TreeList on first access, so m_treeList must be set
                // before the first Run.
                if (treeListHandler == null)
                    treeListHandler = new TreeListHandler<T>(TreeList);
                return treeListHandler;
            }
        }

        public IList<T> Run(IList<T> markArgs)
        {
            if (markArgs == null || markArgs.Count == 0)
                return new List<T>();

            #region data
            List<T> result = new List<T>();
            List<T> updatedArgs = new List<T>();
            List<BaseWorkerRequestInfo> bwrInfoList = new List<BaseWorkerRequestInfo>();
            for (int i = 0; i < markArgs.Count; i++)
            {
                T arg = markArgs[i];

                if (!arg.IsKnown) //already marked as unknown, don't do anything
                {
                    // An unknown item is still returned, which keeps result in the same order and
                    // count as markArgs, but no request is built for it.
                    result.Add(arg);
                    continue;
                }

                ItemNew itemNew = Update2Unknown(arg);
                updatedArgs.Add(arg);
                result.Add(arg);
                bwrInfoList.Add(new BaseWorkerRequestInfo(TreeList, BaseWorkerRequestType.UnknownToKnown, itemNew, arg));
            }
            #endregion

            #region tree task
            // This is the only worker in this code that passes true for ifRefreshFilter;
            // ifRefreshNode stays false.
            TreeListHandler.Update(updatedArgs, true, false);
            // If every item was already unknown, updatedArgs is empty but the update, the event and the
            // server action still run.
            ItemUpdatedEventArgs<T> e = new ItemUpdatedEventArgs<T>(updatedArgs, ItemUpdatedType.Known);
            ModuleInfoCollection.DefaultModule.RaiseSupportedEvent("ItemUpdated", TreeList, e);
            #endregion
            #region server task
            m_server.IfIdle = false;
            Actions.PerformAction(LanguageService.GetString("$TempAction_Server_ItemRemoving"),
                "ItemRemoved", TreeList, new BaseWorkerRequestEventArgs(bwrInfoList));
            #endregion

            return result;
        }

        private ItemNew Update2Unknown(T arg)
        {
            ItemNew itemNew = new ItemNew();
            itemNew.ItemId = arg.ItemId;
            itemNew.ItemType = m_itemType;
            itemNew.Direction = arg.ItemDirection;
            itemNew.IsKnown = false;
            itemNew.IsRead = arg.IsRead;
            itemNew.UserId = Global.LoginUserId;

            // The item passed in is changed as well, before the tree update and the server action
            // run, so callers holding it see IsKnown false afterwards.
            arg.IsKnown = false;

            return itemNew;
        }

        protected MarkSpamWorker()
        {
        }

        static MarkSpamWorker()
        {
            m_server = ServerProvider.Server;
        }
    }
}
