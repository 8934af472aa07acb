/*
 * Groups what an input-reading thread uses: the client session, the TextReader to read from, the
 * I/O type tag, and a stop flag.
 */
using System.IO;

namespace PrilaBex
{
    public class input_thread_arg
    {
        private ClientSession _client;
        private TextReader _stream;
        private InputOutputMessage.IO_Type _io_type;
        /// <summary>
        /// Volatile so that a write to stop from one thread is seen by another thread reading it.
        /// </summary>
        private volatile bool _stop;

        public ClientSession client
        {
            get { return _client; }
            set { _client = value; }
        }

        public TextReader stream
        {
            get { return _stream; }
            set { _stream = value; }
        }

        public InputOutputMessage.IO_Type io_type
        {
            get { return _io_type; }
            set { _io_type = value; }
        }

        public bool stop
        {
            get { return _stop; }
            set { _stop = value; }
        }
    }
}
