// Shared by the stand-ins: listens on 127.0.0.1 and serves each connection on a thread of its own.
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    public abstract class LoopbackServer
    {
        private readonly TcpListener _listener;

        protected LoopbackServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint) _listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) {IsBackground = true}.Start();
                }
            }) {IsBackground = true}.Start();
        }

        protected abstract void Serve(TcpClient client);
    }
}
