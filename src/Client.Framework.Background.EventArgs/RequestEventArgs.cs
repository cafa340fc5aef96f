using System.Collections.Generic;
using PELDEBEX.Client.Framework.Background.Types;

namespace PELDEBEX.Client.Framework.Background.EventArgs
{
    /// <summary>
    /// The background requests, such as downloads, that an action hands on.
    /// </summary>
    public class RequestEventArgs : System.EventArgs
    {
        private readonly List<RequestInfo> requests;
        public List<RequestInfo> Requests
        {
            get
            {
                return requests;
            }
        }

        public RequestEventArgs(List<RequestInfo> requests)
        {
            this.requests = requests;
        }
    }
}
