using System.Net.Sockets;

namespace PrilaBex
{
    public class PMIClientArg
    {
        volatile bool _connected;
        TcpListener _listener;
        PMI _pmi;
        string _host;

        public bool connected
        {
            get { return _connected; }
            set { _connected = value; }
        }

        public TcpListener listener
        {
            get { return _listener; }
            set { _listener = value; }
        }

        public PMI pmi
        {
            get { return _pmi; }
            set { _pmi = value; }
        }

        /// <summary>
        /// The host the process is launched on: only it may connect to the listener.
        /// </summary>
        public string host
        {
            get { return _host; }
            set { _host = value; }
        }
    }
}
