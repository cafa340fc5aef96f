/*
 * Describes one change that a worker hands to the server module: the sender, the kind of change,
 * the item as an ItemNew, and the worker's args. All fields are read-only and set once by the
 * constructor. BaseWorkerRequestEventArgs carries a list of them, and the example's action
 * handlers print each one's Type and item state.
 */
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;

namespace PELDEBEX.Client.Framework.BaseWorker
{
    public enum BaseWorkerRequestType
    {
        UpdateIsRead,
        Delete,
        Read,
        UnknownToKnown
    }

    /// <summary>
    /// One request that a worker hands to the server module: what to do with which item.
    /// </summary>
    public class BaseWorkerRequestInfo
    {
        private readonly object sender;
        public object Sender
        {
            get
            {
                return sender;
            }
        }

        private readonly BaseWorkerRequestType type;
        public BaseWorkerRequestType Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// The item's own flags, such as IsRead, IsKnown and IsRemoved, are what the example's
        /// handlers print.
        /// </summary>
        private readonly ItemNew item;
        public ItemNew Item
        {
            get
            {
                return item;
            }
        }

        private readonly IBaseWorkerArgs args;
        public IBaseWorkerArgs Args
        {
            get
            {
                return args;
            }
        }

        public BaseWorkerRequestInfo(object sender, BaseWorkerRequestType type, ItemNew item, IBaseWorkerArgs args)
        {
            this.sender = sender;
            this.type = type;
            this.item = item;
            this.args = args;
        }
    }
}
