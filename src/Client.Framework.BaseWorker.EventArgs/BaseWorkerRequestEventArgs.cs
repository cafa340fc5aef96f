using System.Collections.Generic;

namespace PELDEBEX.Client.Framework.BaseWorker.EventArgs
{
    /// <summary>
    /// The requests that a worker action hands to the server module.
    /// </summary>
    public class BaseWorkerRequestEventArgs : System.EventArgs
    {
        private readonly List<BaseWorkerRequestInfo> requests;
        public List<BaseWorkerRequestInfo> Requests
        {
            get
            {
                return requests;
            }
        }

        public BaseWorkerRequestEventArgs(List<BaseWorkerRequestInfo> requests)
        {
            this.requests = requests;
        }
    }
}
