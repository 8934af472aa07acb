/*
 * Carries a watcher's state: a ClientSession (null when built with the parameterless constructor),
 * its own ManualResetEvent, and a rank that starts at -1 until set.
 */
using System.Net.Sockets;

namespace PrilaBex
{
    public class AbortWatcherArg
    {
        ClientSession _client;
        System.Threading.ManualResetEvent  _stop_event;
        int _rank;

        public AbortWatcherArg()
        {
            _client = null;
            // The event starts unsignaled in both constructors, so anything waiting on it blocks
            // until Set is called.
            _stop_event = new System.Threading.ManualResetEvent(false);
            _rank = -1;
        }

        public AbortWatcherArg(ClientSession client)
        {
            _client = client;
            _stop_event = new System.Threading.ManualResetEvent(false);
            _rank = -1;
        }

        public ClientSession client
        {
            get { return _client; }
            set { _client = value; }
        }


        public System.Threading.ManualResetEvent stop_event
        {
            get { return _stop_event; }
            set { _stop_event = value; }
        }

        public int Rank
        {
            get { return _rank; }
            set { _rank = value; }
        }
    }
}
