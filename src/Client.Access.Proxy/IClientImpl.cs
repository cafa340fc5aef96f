namespace PELDEBEX.Client.Access.Proxy
{
    /// <summary>
    /// The client's connection to the server.
    /// </summary>
    public interface IClientImpl
    {
        /// <summary>
        /// False while requests are waiting to be sent.
        /// </summary>
        bool IfIdle { get; set; }
    }

    public static class ServerProvider
    {
        private static IClientImpl server;
        /// <summary>
        /// Set by the program at start-up, before it makes a worker.
        /// </summary>
        public static IClientImpl Server
        {
            get
            {
                return server;
            }
            set
            {
                server = value;
            }
        }
    }
}
