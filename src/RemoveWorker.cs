/*
 * Removes a batch of items. For each item it deletes the local binary file and builds a removal
 * record. It then takes all the items out of the tree list and hands one Delete request per item
 * to the server through Actions.PerformAction. Unlike the mark workers, it raises no ItemUpdated
 * event. A subclass sets m_treeList and m_itemType before calling Run.
 */
using PELDEBEX.ServerCluster.Object;
using System.Collections.Generic;
using PELDEBEX.Utils.Common;
using PELDEBEX.Client.Framework;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Global;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Framework.BaseWorker.EventArgs;
using PELDEBEX.Client.Access.Proxy;

namespace PELDEBEX.Library.BaseWorker
{
    public abstract class RemoveWorker<T> where T : IBaseWorkerArgs
    {
        protected readonly IClientImpl m_server;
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
                // Created from TreeList on first access and then cached, so later changes to
                // m_treeList are not picked up.
                return treeListHandler ?? (treeListHandler = new TreeListHandler<T>(TreeList));
            }
        }

        public IList<T> Run(IList<T> removeArgs)
        {
            // Null or empty input returns a new empty list and deletes nothing.
            if (removeArgs == null || removeArgs.Count == 0)
                return new List<T>();

            #region data
            List<T> result = new List<T>();
            List<T> removedArgs = new List<T>();
            List<BaseWorkerRequestInfo> bwrInfoList = new List<BaseWorkerRequestInfo>();
            for (int i = 0; i < removeArgs.Count; i++)
            {
                T arg = removeArgs[i];

                ItemNew itemNew = new ItemNew();
                itemNew.ItemId = arg.ItemId;
                itemNew.ItemType = m_itemType;
                itemNew.Direction = arg.ItemDirection;
                itemNew.IsKnown = arg.IsKnown;
                itemNew.IsRead = arg.IsRead;
                itemNew.IsRemoved = true;
                itemNew.UserId = Global.LoginUserId;
                // The file is deleted inside the loop, before the tree and server steps, so it is
                // already gone if a later step throws.
                Disk.SafeDelete(arg.BinaryFilePath);
                removedArgs.Add(arg);
                result.Add(arg);
                bwrInfoList.Add(new BaseWorkerRequestInfo(TreeList, BaseWorkerRequestType.Delete, itemNew, arg));
            }
            #endregion

            #region tree task
            TreeListHandler.Remove(removedArgs);
            #endregion

            #region server task
            // IfIdle is cleared before the requests are handed to PerformAction.
            m_server.IfIdle = false;
            Actions.PerformAction(LanguageService.GetString("$TempAction_Server_ItemRemoving"),
                "ItemRemoved", TreeList, new BaseWorkerRequestEventArgs(bwrInfoList));
            #endregion

            return result;
        }

        protected RemoveWorker()
        {
            m_server = ServerProvider.Server;
        }
    }
}
