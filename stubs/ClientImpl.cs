// Stand-in for the client's server connection, which this library does not hold: it only keeps
// IfIdle. The example and the tests set ServerProvider.Server to it.
using PELDEBEX.Client.Access.Proxy;

namespace PELDEBEX.Stubs
{
    public class ClientImpl : IClientImpl
    {
        private bool ifIdle = true;
        public bool IfIdle
        {
            get
            {
                return ifIdle;
            }
            set
            {
                ifIdle = value;
            }
        }
    }
}
