using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Library.BaseTreeList
{
    /// <summary>
    /// A module's view that holds the tree list a worker fills.
    /// </summary>
    public interface ITreeListHost<T> where T : IBaseWorkerArgs
    {
        CtrlBaseTreeList<T> TreeList { get; }
    }
}
