using System.Net.Sockets;

namespace PrilaBex
{
    public class PMIClientArg
    {
        volatile bool _connected;
        TcpListener _listener;
        PMI _pmi;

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
    }
}
