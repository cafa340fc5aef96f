/*
 * Runs a database query and loads the resulting rows into a tree list. _Run logs before and after
 * the abstract QueryDB that a subclass supplies. When the worker completes, the handler registered
 * in the constructor adds the rows to TreeList and then moves focus to the top.
 */
using PELDEBEX.ClientLibrary.Log;
using PELDEBEX.Client.Language;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Library.BaseTreeList;
using System.Collections.Generic;
using PELDEBEX.Client.Framework.BaseWorker;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;

namespace PELDEBEX.Library.BaseWorker
{
    public abstract class QueryWorker<T> : AsyncWorker<QueryParam, IList<T>>
        where T : IBaseWorkerArgs
    {
        protected ItemType m_itemType;
        protected CtrlBaseTreeList<T> m_treeList;

        protected QueryWorker()
        {
            base.WorkerCompleted += new WorkerCompletedDelegate(OnWorkerCompleted);
        }

        private void OnWorkerCompleted(object sender, bool ifSucceed, IList<T> result)
        {
            // A failed run leaves the tree list untouched.
            if (!ifSucceed) return;
            // IfLoading is true only while rows are being added; the finally block clears it on
            // both the success path and the error path.
            TreeList.IfLoading = true;
            try
            {
                TreeList.AddArgsRange(result, true);
            }
            catch (System.Exception ex)
            {
                m_logger.LogError(ex, "AddArgsRange失败");
                PELDEBEXMessageBox.Show(LanguageService.GetString("$Prompt_QueryError"), LanguageService.GetString("$Prompt_FatalError"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // After an error the finally block still runs, but focus is not moved.
                return;
            }
            finally
            {
                TreeList.IfLoading = false;
            }
            TreeList.MoveFocusToTop();
        }

        protected CtrlBaseTreeList<T> TreeList
        {
            get
            {
                return m_treeList;
            }
        }

        protected override IList<T> _Run(QueryParam param)
        {
            m_logger.LogDebug("客户端开始查询数据库....", m_itemType);
            IList<T> rows = QueryDB(param);
            m_logger.LogDebug("客户端-查询数据库完成....", m_itemType);
            return rows;
        }

        protected abstract IList<T> QueryDB(QueryParam param);
    }
}
