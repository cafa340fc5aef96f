using System;

namespace PELDEBEX.ServerCluster.Object
{
    /// <summary>
    /// The args of one item that every worker takes; each module implements it for its items.
    /// </summary>
    public interface IBaseWorkerArgs
    {
        Guid ItemId { get; }
        ItemType ItemType { get; }
        ItemDirection ItemDirection { get; }
        bool IsRead { get; }
        bool IsKnown { get; set; }
        string BinaryFilePath { get; set; }
        string BinaryFileFriendlyName { get; }
    }
}
