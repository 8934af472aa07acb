using System.Collections;

namespace PrilaBex
{
	/// <summary>
    /// Summary description for Options class.
    /// 
    /// This class holds options specified at the command line that
    /// need to be synchronized throughout the mpiexec process
	/// </summary>
	public class Options
	{
        private string _exe;
        /// <summary>
        /// Default executable
        /// </summary>
        public string exe
        {
            get { return _exe; }
            set { _exe = value; }
        }

        private string _dir;
        /// <summary>
        /// Default working directory
        /// </summary>
        public string dir
        {
            get { return _dir; }
            set { _dir = value; }
        }

        private string _path;
        /// <summary>
        /// Default path for the node to find the executable in
        /// </summary>
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }

        private ArrayList _args;
        /// <summary>
        /// Default arguments for the executable
        /// </summary>
        public ArrayList args
        {
            get{ return _args; }
            set { _args = value; }
        }

        private Hashtable _map;
        /// <summary>
        /// Default mapping for private ports
        /// </summary>
        public Hashtable map
        {
            get { return _map; }
            set { _map = value; }
        }

        private Hashtable _env;
        /// <summary>
        /// Default environment variables to set on the node
        /// </summary>
        public Hashtable env
        {
            get { return _env; }
            set { _env = value; }
        }

        private string _hostname;
        /// <summary>
        /// Default executable host
        /// </summary>
        public string hostname
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        private int _nproc;
        /// <summary>
        /// Default number of processes to launch
        /// </summary>
        public int nproc
        {
            get { return _nproc; }
            set { _nproc = value; }
        }

        private int _appnum;
        /// <summary>
        /// Default application number
        /// </summary>
        public int appnum
        {
            get { return _appnum; }
            set { _appnum = value; }
        }

        private int _priority_class;
        /// <summary>
        /// Default scheduler priority class
        /// </summary>
        public int priority_class
        {
            get { return _priority_class; }
            set { _priority_class = value; }
        }

        private int _priority_thread;
        /// <summary>
        /// Default scheduler priority thread
        /// </summary>
        public int priority_thread
        {
            get { return _priority_thread; }
            set { _priority_thread = value; }
        }

        private bool _localonly;
        /// <summary>
        /// Default flag to launch only locally
        /// </summary>
        public bool localonly
        {
            get { return _localonly; }
            set { _localonly = value; }
        }

        private ArrayList _hosts;
        /// <summary>
        /// Default hosts to launch on
        /// </summary>
        public ArrayList hosts
        {
            get { return _hosts; }
            set { _hosts = value; }
        }

        private int _cur_host;
        public int cur_host
        {
            get { return _cur_host; }
            set { _cur_host = value; }
        }
        private int _cur_processor;
        public int cur_processor
        {
            get { return _cur_processor; }
            set { _cur_processor = value; }
        }
        private int _cur_rank;
        public int cur_rank
        {
            get { return _cur_rank; }
            set { _cur_rank = value; }
        }

        private bool _logon;
        /// <summary>
        /// Default flag for whether or not to use the LOGON secure mechanism
        /// </summary>
        public bool logon
        {
            get { return _logon; }
            set { _logon = value; }
        }
        private bool _impersonation;
        /// <summary>
        /// Default flag for whether or not to use the SSPI Impersonation secure mechanism
        /// </summary>
        public bool impersonation
        {
            get { return _impersonation; }
            set { _impersonation = value; }
        }

        private bool _delegation;
        /// <summary>
        /// Default flag for whether or not to use the SSPI Delegation secure mechanism
        /// </summary>
        public bool delegation
        {
            get { return _delegation; }
            set { _delegation = value; }
        }

        private string _username;
        /// <summary>
        /// Default username
        /// </summary>
        public string username
        {
            get { return _username; }
            set { _username = value; }
        }

        private string _password;
        /// <summary>
        /// Default password
        /// </summary>
        public string password
        {
            get { return _password; }
            set { _password = value; }
        }

        private bool _nompi;
        /// <summary>
        /// Default flag to launch a non-MPI application
        /// </summary>
        public bool nompi
        {
            get { return _nompi; }
            set { _nompi = value; }
        }

        private bool _exitcodes;
        /// <summary>
        /// Default flag to wait on processes and return their exitcodes
        /// </summary>
        public bool exitcodes
        {
            get { return _exitcodes; }
            set { _exitcodes = value; }
        }

        private bool _localroot;
        /// <summary>
        /// Default flag to run a local root process
        /// </summary>
        public bool localroot
        {
            get { return _localroot; }
            set { _localroot = value; }
        }

        private bool _noprompt;
        /// <summary>
        /// Default flag to not prompt for credentials
        /// </summary>
        public bool noprompt
        {
            get { return _noprompt; }
            set { _noprompt = value; }
        }

        /// <summary>
        /// -1 matches the LaunchNode default port.
        /// </summary>
        private int _port;
        public int port
        {
            get { return _port; }
            set { _port = value; }
        }

        private string _phrase;
        public string phrase
        {
            get { return _phrase; }
            set { _phrase = value; }
        }

        private int _timeout;
        /// <summary>
        /// Specifies a timeout for mpiexec
        /// </summary>
        public int timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        private string _channel;
        /// <summary>
        /// Specifies the communication channel
        /// </summary>
        public string channel
        {
            get { return _channel; }
            set { _channel = value; }
        }

        /// <summary>
        /// Null by default here and in LaunchNode. Clear sets it back to null.
        /// </summary>
        private string _secure_user = null;
        /// <summary>
        /// Specifies a default secure user
        /// </summary>
        public string secure_user
        {
            get { return _secure_user; }
            set { _secure_user = value; }
        }


        #region [Output Queue]
        private bool _use_output_queue;
        /// <summary>
        /// Specifies if mpiexec should use an output queue when launching
        /// processes.
        /// </summary>
        public bool use_output_queue
        {
            get { return _use_output_queue; }
            set { _use_output_queue = value; }
        }

        private Queue _output_queue;
        public Queue output_queue { get { return _output_queue; } }
        #endregion


        //validate environment only
        private bool _validate;
        public bool validate
        {
            get { return _validate; }
            set { _validate = value; }
        }

        #region [staging]
        private string _stage_src;
        public string stage_src
        {
            get { return _stage_src; }
            set { _stage_src = value; }
        }

        private string _stage_dest;
        public string stage_dest
        {
            get { return _stage_dest; }
            set { _stage_dest = value; }
        }

        private string _stage_wildcards;
        public string stage_wildcards
        {
            get { return _stage_wildcards; }
            set { _stage_wildcards = value; }
        }

        private bool _stage_nopull;
        public bool stage_nopull
        {
            get { return _stage_nopull; }
            set { _stage_nopull = value; }
        }

        private bool _stage_recursive;
        public bool stage_recursive
        {
            get { return _stage_recursive; }
            set { _stage_recursive = value; }
        }
        #endregion

        #region [Constructors]
        /// <summary>
        /// Constructor
        /// </summary>
        public Options()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Here -1 is the starting value for nproc and appnum, while a LaunchNode starts at 1
            // and 0. priority_class 2 and priority_thread 3 are the same defaults LaunchNode uses.
            nproc = -1;
            appnum = -1;
            priority_class = 2;
            priority_thread = 3;
            localonly = false;
            // After construction or Clear these collections are empty, never null. The setters
            // still accept null.
            args = new ArrayList();
            hosts = new ArrayList();
            // cur_host and cur_processor start at -1, one below the first ArrayList index, while
            // cur_rank starts at 0.
            cur_host = -1;
            cur_processor = -1;
            cur_rank = 0;
            map = new Hashtable();
            env = new Hashtable();
            logon = false;
            impersonation = false;
            delegation = false;
            nompi = false;
            exitcodes = false;
            localroot = false;
            noprompt = false;
            port = -1;
            secure_user = null;
            // Writing the backing fields directly has the same effect as the properties, whose
            // setters only store the value.
            _use_output_queue = false;
            // Queue.Synchronized makes single calls such as Enqueue and Dequeue thread-safe, but
            // enumerating the queue is not. The queue is created even when use_output_queue is
            // false, so output_queue is never null. It has no setter and only Initialize replaces
            // it. Clear therefore gives this object a new queue, while holders of the old
            // reference keep the old one with whatever it still contains.
            _output_queue = Queue.Synchronized(new Queue());
            _timeout = 0;
            _validate = false;
            _stage_src = null;
            _stage_nopull = false;
            _stage_recursive = false;
        }

        /// <summary>
        /// Clear all of the options
        /// </summary>
        public void Clear()
        {
            // Runs Initialize again. Fields that Initialize does not assign keep their current
            // values: exe, dir, path, hostname, username, password, phrase, channel, stage_dest
            // and stage_wildcards.
            this.Initialize();
        }
        #endregion
    }
}
