/*
 * Holds the settings for launching one process rank: the target host and port, credentials, the
 * executable with its arguments, path, working directory, environment and port map, plus rank,
 * group size, application number and scheduler priority. Both constructors run Initialize first,
 * so every node starts with the same defaults. Clone copies a node so that its list and tables can
 * be changed without touching the source. ToString and Print show the same fields in the same
 * order; Print sends them through the attached mpiexec when one is set and otherwise writes
 * ToString to the console.
 */
using System;
using System.Diagnostics;
using System.Collections;

namespace PrilaBex
{
    /// <summary>
    /// Summary description for LaunchNode.
    /// 
    /// This class represents a remote launch node (rank) within a process group.
    /// 
    /// </summary>
	public class LaunchNode
	{
        // Constructor
		public LaunchNode()
		{
            // Initialize leaves mpiexec null, so a node built this way prints to the console until
            // an mpiexec is assigned.
            Initialize();
		}

        public LaunchNode(Mpiexec mpiexec)
        {
            // Initialize must run before the assignment below, because it resets mpiexec to null
            // and would wipe the value passed in.
            Initialize();
            this.mpiexec = mpiexec;
        }

        private Mpiexec _mpiexec;
        public Mpiexec mpiexec
        {
            get { return _mpiexec; }
            set { _mpiexec = value; }
        }

        // A reference to the local PMI being launched
        private PMI _pmi = null;
        public PMI pmi
        {
            get { return _pmi; }
            set { _pmi = value; }
        }

        // If this launch node was launched as a dynamic process.
        private bool _spawned = false;
        public bool spawned
        {
            get { return _spawned; }
            set { _spawned = value; }
        }

        // If this launch node should be launched locally
        private bool _launch_local;
        public bool launch_local
        {
            get { return _launch_local; }
            set { _launch_local = value; }
        }

        // Name of node to launch
        private string _hostname;
        public string hostname
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        /// <summary>
        /// Initialize also sets -1, so a node keeps port -1 until a caller assigns one.
        /// </summary>
        private int _port = -1;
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

        private SecurityKeys _private_key;
        public SecurityKeys private_key
        {
            get { return _private_key; }
            set { _private_key = value; }
        }
        
        /// <summary>
        /// ToString and Print show only the credential's Account; phrase and private_key are never
        /// printed by either.
        /// </summary>
        private SecureCredential _credential = null;
        public SecureCredential credential
        {
            get { return _credential; }
            set { _credential = value; }
        }
        
        private string _secure_user = null;
        public string secure_user
        {
            get { return _secure_user; }
            set { _secure_user = value; }
        }

        private string _path;
        public string path
        {
            get { return _path; }
            set { _path = value; }
        }

        // Full path of executable to launch
        private string _exe;
        public string exe
        {
            get { return _exe; }
            set { _exe = value; }
        }

        /// <summary>
        /// ToString and Print enumerate this list as String, so a non-string element makes their
        /// foreach throw InvalidCastException.
        /// </summary>
        private ArrayList _args;
        public ArrayList args
        {
            get { return _args; }
            set { _args = value; }
        }

        private string _dir;
        public string dir
        {
            get { return _dir; }
            set { _dir = value; }
        }

        /// <summary>
        /// Keys are enumerated as String by ToString and Print, so every key must be a string;
        /// values may be any object and are formatted with their ToString.
        /// </summary>
        private Hashtable _env;
        public Hashtable env
        {
            get { return _env; }
            set { _env = value; }
        }

        // Port Mapping List
        private Hashtable _map;
        /// <summary>
        /// Same rule as env: keys must be strings for printing to work, and each entry prints as
        /// "key:value".
        /// </summary>
        public Hashtable map
        {
            get { return _map; }
            set { _map = value; }
        }

        /// <summary>
        /// Process clique number launched with
        /// </summary>
        private String _clique;
        public String clique
        {
            get { return _clique; }
            set { _clique = value; }
        }

        /// <summary>
        /// Process rank, iproc, number. For clarification, while nproc
        /// is the total number of processes in the process group, iproc
        /// is rank of this process.
        /// </summary>
        private int _iproc;
        public int iproc
        {
            get { return _iproc; }
            set { _iproc = value; }
        }

        /// <summary>
        /// number of processes configured for the process group (size)
        /// </summary>
        private int _nproc;
        public int nproc
        {
            get { return _nproc; }
            set { _nproc = value; }
        }

        /// <summary>
        /// Application number configured for this process
        /// </summary>
        private int _appnum;
        public int appnum
        {
            get { return _appnum; }
            set { _appnum = value; }
        }

        /// <summary>
        /// Scheduler priority class for this node
        /// </summary>
        private int _priority_class;
        public int priority_class
        {
            get { return _priority_class; }
            set { _priority_class = value; }
        }

        /// <summary>
        /// Scheduler priority level for this node
        /// </summary>
        private int _priority_thread;
        public int priority_thread
        {
            get { return _priority_thread; }
            set { _priority_thread = value; }
        }

        /// <summary>
        /// Initialize internal variables
        /// </summary>
		private void Initialize()
		{
            // Only the numeric, collection, flag and mpiexec fields are set here; hostname, exe,
            // path, dir, phrase, clique, pmi, credential and private_key keep their default null.
            // The method runs only from the constructors, so it does not clear those on an
            // existing node.
            iproc = 0;
            nproc = 1;
            appnum = 0;
            // The priority defaults 2 and 3 are the same values that Options.Initialize uses.
            priority_class = 2;
            priority_thread = 3;
            // Non-null empty collections mean ToString and Print always emit an " args:" line on a
            // fresh node, while empty env and map emit nothing.
            args = new ArrayList();
            env = new Hashtable();
            map = new Hashtable();
            port = -1;
            secure_user = null;
            spawned = false;
            launch_local = false;
            mpiexec = null;
        }

        /// <summary>
        /// Creates a new instance that is a copy of this instance
        /// </summary>
        /// <returns>A copy of this instance</returns>
        public LaunchNode Clone()
        {
            // The default constructor runs Initialize, whose new args, env and map are then
            // replaced by the copies made below.
            LaunchNode node = new LaunchNode();

            // mpiexec, pmi, private_key and credential are reference copies, so the clone and this
            // node share those objects.
            node.mpiexec = this.mpiexec;
            node.pmi = this.pmi;

            node.spawned = this.spawned;
            node.launch_local = this.launch_local;
            node.hostname = this.hostname;
            node.port = this.port;
            node.phrase = this.phrase;
            node.private_key = this.private_key;
            node.credential = this.credential;
            node.secure_user = this.secure_user;
            node.path = this.path;
            node.exe = this.exe;
            if (this.args != null)
            {
                // ArrayList.Clone is shallow: the clone gets its own list, so adding or removing
                // arguments on one node does not affect the other, but the elements themselves are
                // shared.
                node.args = (ArrayList)this.args.Clone();
            }
            else
            {
                // A null list on the source stays null on the clone instead of being replaced by
                // an empty one.
                node.args = null;
            }
            node.dir = this.dir;
            if (this.env != null)
            {
                // Hashtable.Clone is shallow too, so each node can add or remove variables on its
                // own while sharing the key and value objects.
                node.env = (Hashtable)this.env.Clone();
            }
            else
            {
                node.env = null;
            }
            // The port map is copied the same way, and null is likewise kept as null.
            if (this.map != null)
            {
                node.map = (Hashtable)this.map.Clone();
            }
            else
            {
                node.map = null;
            }
            node.clique = this.clique;
            node.iproc = this.iproc;
            node.nproc = this.nproc;
            node.appnum = this.appnum;
            node.priority_class = this.priority_class;
            node.priority_thread = this.priority_thread;
            return node;
        }

        /// <summary>
        /// Provide a format for printing this launch node
        /// </summary>
        /// <returns>A string representation of this LaunchNode</returns>
        public override string ToString()
        {
            // Each field goes on its own line ending in "\r\n", and null strings and a false
            // launch_local are skipped. For example, a fresh node with only hostname "a" set
            // yields "Node:", " hostname: a", " args: ", " rank: 0", " size: 1", " appnum: 0", "
            // priority: 2:3".
            System.Text.StringBuilder sb = new System.Text.StringBuilder("Node:\r\n");
            if (this.hostname != null)
            {
                sb.AppendFormat(" hostname: {0}\r\n", this.hostname);
            }

            if (this.launch_local)
            {
                sb.AppendFormat(" launch local: true\r\n");
            }

            if (this.credential != null)
            {
                sb.AppendFormat(" credential: {0}\r\n",
                    this.credential.Account);
            }

            if (this.secure_user != null)
            {
                sb.AppendFormat(" secure user: {0}\r\n",
                    this.secure_user);
            }

            if (this.exe != null)
            {
                sb.AppendFormat(" exe: {0}\r\n", this.exe);
            }

            if (this.args != null)
            {
                sb.Append(" args: ");
                // Every argument, the last one included, is followed by ", ", so args "x" and "y"
                // produce " args: x, y, ".
                foreach (String s in this.args)
                {
                    sb.AppendFormat("{0}, ", s);
                }
                sb.Append("\r\n");
            }

            if (this.path != null)
            {
                sb.AppendFormat(" path: {0}\r\n", this.path);
            }

            if (this.dir != null)
            {
                sb.AppendFormat(" dir: {0}\r\n", this.dir);
            }

            if (this.env != null)
            {
                // Entries come out in the Hashtable's own enumeration order, which need not match
                // the order they were added in.
                foreach (String s in this.env.Keys)
                {
                    sb.AppendFormat(" env: {0} = {1}\r\n", s, this.env[s]);
                }
            }

            if (this.map != null)
            {
                foreach (String s in this.map.Keys)
                {
                    sb.AppendFormat(" map: {0}:{1}\r\n", s, this.map[s]);
                }
            }

            // Rank, size, appnum and priority are printed even when they still hold their
            // defaults.
            sb.AppendFormat(" rank: {0}\r\n", this.iproc);

            if (this.clique != null)
            {
                sb.AppendFormat(" clique: {0}\r\n", this.clique);
            }

            sb.AppendFormat(" size: {0}\r\n", this.nproc);
            sb.AppendFormat(" appnum: {0}\r\n", this.appnum);
            sb.AppendFormat(" priority: {0}:{1}\r\n", 
                this.priority_class, this.priority_thread);

            // The pmi section adds three indented lines, read from its domain, id and nproc.
            if (this.pmi != null)
            {
                sb.AppendFormat(" PMI:\r\n");
                sb.AppendFormat("  domain: {0}\r\n", this.pmi.domain);
                sb.AppendFormat("  id: {0}\r\n", this.pmi.id);
                sb.AppendFormat("  nproc: {0}\r\n", this.pmi.nproc);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Prints a representation of this launch node
        /// </summary>
        public void Print()
        {
            // Locking on the type object serialises Print across all LaunchNode instances, so the
            // lines of two concurrent Print calls do not interleave with each other.
            lock (typeof(LaunchNode))
            {
                // This branch writes line by line through mpiexec with the same fields, order and
                // skip rules as ToString, so a change to one needs the same change in the other.
                if (this.mpiexec != null)
                {
                    this.mpiexec.WriteLine("Node:");
                    if (this.hostname != null)
                    {
                        this.mpiexec.WriteLine(
                            " hostname: {0}", this.hostname);
                    }

                    if (this.launch_local)
                    {
                        this.mpiexec.WriteLine(
                            " launch local: true");
                    }

                    if (this.credential != null)
                    {
                        this.mpiexec.WriteLine(" credential: {0}",
                            this.credential.Account);
                    }

                    if (this.secure_user != null)
                    {
                        this.mpiexec.WriteLine(" secure user: {0}",
                            this.secure_user);
                    }

                    if (this.exe != null)
                    {
                        this.mpiexec.WriteLine(" exe: {0}", this.exe);
                    }

                    if (this.args != null)
                    {
                        // Write is used so that all the arguments stay on one line, and the
                        // WriteLine after the loop ends it.
                        this.mpiexec.Write(" args: ");
                        foreach (String s in this.args)
                        {
                            this.mpiexec.Write("{0}, ", s);
                        }
                        this.mpiexec.WriteLine();
                    }

                    if (this.path != null)
                    {
                        this.mpiexec.WriteLine(" path: {0}", this.path);
                    }

                    if (this.dir != null)
                    {
                        this.mpiexec.WriteLine(" dir: {0}", this.dir);
                    }

                    if (this.env != null)
                    {
                        foreach (String s in this.env.Keys)
                        {
                            this.mpiexec.WriteLine(" env: {0} = {1}",
                                s, this.env[s]);
                        }
                    }

                    if (this.map != null)
                    {
                        foreach (String s in this.map.Keys)
                        {
                            this.mpiexec.WriteLine(" map: {0}:{1}",
                                s, this.map[s]);
                        }
                    }

                    this.mpiexec.WriteLine(" rank: {0}", this.iproc);

                    if (this.clique != null)
                    {
                        this.mpiexec.WriteLine(" clique: {0}",
                            this.clique);
                    }

                    this.mpiexec.WriteLine(" size: {0}", this.nproc);
                    this.mpiexec.WriteLine(" appnum: {0}", this.appnum);
                    this.mpiexec.WriteLine(" priority: {0}:{1}",
                        this.priority_class, this.priority_thread);
                    if (this.pmi != null)
                    {
                        this.mpiexec.WriteLine(" PMI:");
                        this.mpiexec.WriteLine("  domain: {0}", this.pmi.domain);
                        this.mpiexec.WriteLine("  id: {0}", this.pmi.id);
                        this.mpiexec.WriteLine("  nproc: {0}", this.pmi.nproc);
                    }
                }
                else
                {
                    // With no mpiexec attached, the whole text from ToString goes to the console
                    // in one call, still inside the lock.
                    Console.WriteLine(ToString());
                }
            }
        }
	}
}
