/*
 * Holds one background request and who sent it: the item's type and id, and the caller's optional
 * state and args. Every field is read-only and is set once by the constructor. A RequestEventArgs
 * carries a list of them to an action's handler.
 */
using System;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Background.Types
{
    /// <summary>
    /// Download is the only kind of request.
    /// </summary>
    public enum RequestType
    {
        Download
    }

    /// <summary>
    /// One background request for one item.
    /// </summary>
    public class RequestInfo
    {
        private readonly object sender;
        public object Sender
        {
            get
            {
                return sender;
            }
        }

        private readonly RequestType type;
        public RequestType Type
        {
            get
            {
                return type;
            }
        }

        private readonly ItemType itemType;
        public ItemType ItemType
        {
            get
            {
                return itemType;
            }
        }

        private readonly Guid itemId;
        public Guid ItemId
        {
            get
            {
                return itemId;
            }
        }

        /// <summary>
        /// An untyped object that a handler must cast to whatever the sender put in.
        /// </summary>
        private readonly object state;
        public object State
        {
            get
            {
                return state;
            }
        }

        /// <summary>
        /// The worker's args for the item, kept beside ItemId so a handler can reach them without a
        /// lookup.
        /// </summary>
        private readonly IBaseWorkerArgs args;
        public IBaseWorkerArgs Args
        {
            get
            {
                return args;
            }
        }

        public RequestInfo(object sender, RequestType type, ItemType itemType, Guid itemId, object state, IBaseWorkerArgs args)
        {
            this.sender = sender;
            this.type = type;
            this.itemType = itemType;
            this.itemId = itemId;
            this.state = state;
            this.args = args;
        }
    }
}
