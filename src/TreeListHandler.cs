/*
 * A thin wrapper that forwards item add, update, remove and lookup calls to one CtrlBaseTreeList,
 * which is fixed at construction.
 */
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Client.Framework.BaseWorker;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.BaseTreeList;

namespace PELDEBEX.Library.BaseWorker
{
    public class TreeListHandler<T> where T : IBaseWorkerArgs
    {
        private readonly CtrlBaseTreeList<T> m_treeList;

        public TreeListHandler(CtrlBaseTreeList<T> treeList)
        {
            m_treeList = treeList;
        }

        public void Add(IList<T> args)
        {
            // Always passes false as the second AddArgsRange argument, whereas QueryWorker passes
            // true.
            m_treeList.AddArgsRange(args, false);
        }

        public void Update(IList<T> args, bool ifRefreshFilter, bool ifRefreshNode)
        {
            m_treeList.UpdateArgsRange(args, ifRefreshFilter, ifRefreshNode);
        }

        public void Update(T args, bool ifRefreshFilter, bool ifRefreshNode)
        {
            // Wraps the single item in a one-element list and uses the list overload.
            Update(new List<T> { args }, ifRefreshFilter, ifRefreshNode);
        }

        public void Remove(IList<T> args)
        {
            m_treeList.RemoveArgsRange(args);
        }

        public IList<T> Select(string filter, string sort)
        {
            return m_treeList.FindArgs(filter, sort);
        }

        public IBaseTreeListArgs ToTreeListArgs(T args)
        {
            // A plain cast: it throws InvalidCastException if the runtime type of args does not
            // implement IBaseTreeListArgs.
            return (IBaseTreeListArgs)args;
        }
    }
}
