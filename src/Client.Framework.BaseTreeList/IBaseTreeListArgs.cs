namespace PELDEBEX.Client.Framework.BaseTreeList
{
    /// <summary>
    /// The args that a tree list shows; a module's args type implements it beside IBaseWorkerArgs.
    /// </summary>
    public interface IBaseTreeListArgs
    {
    }
}
