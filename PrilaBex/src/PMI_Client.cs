/*
 * Connects one process to a process manager, or stands in for one when no manager is set. Init
 * reads the launch settings from environment variables. If PMI_WHOST is set, it opens a
 * ClientSession and registers with the manager; if not, it enters singleton mode, which is served
 * by a local PMI object. Every later call branches on that mode. In connected mode a call builds a
 * PMIMessage of type "client" with a command name and data entries, sends it, and blocks on the
 * next reply, throwing with the reply's message unless the reply's success entry is "true". Init
 * has to run first, because the session and the singleton objects are only created there.
 */
using System;

namespace PrilaBex
{
    public class PMI_Client
    {
        /// <summary>
        /// The integer fields from here to _value_length_max start at -1, and the string and array
        /// fields start at null, to mean the value is not known yet. Init fills some of them from
        /// the environment, and the property getters fill the rest on first read, then keep the
        /// cached value.
        /// </summary>
        private int _size;
        private int _rank;
        private int _universe_size;
        private int _appnum;
        private string _id;
        private string _domain_id;
        private int    _id_length_max;
        private int    _clique_size;
        private int [] _clique_ranks;
        private string _my_name;
        private int    _name_length_max;
        private int    _key_length_max;
        private int    _value_length_max;
        /// <summary>
        /// While true, a further Init call returns at once with the stored spawn flag instead of
        /// reading the environment or reconnecting.
        /// </summary>
        private bool   _initialized;
        /// <summary>
        /// True only when PMI_SPAWN holds a nonzero integer; Init returns this flag.
        /// </summary>
        private bool   _spawned;
        private Mpiexec _mpiexec;

        /// <summary>
        /// Session to the manager, assigned only in Init's connected branch. It stays null in
        /// singleton mode, so every connected-mode branch depends on Init having taken that path.
        /// </summary>
        private ClientSession client;
        /// <summary>
        /// Set by Init: true when PMI_WHOST is unset, false after a successful init exchange with
        /// the manager.
        /// </summary>
        private bool singleton;
        /// <summary>
        /// Local PMI object that answers naming, key-value, id and spawn calls when there is no
        /// manager connection; it is created only in singleton mode.
        /// </summary>
        private PMI   singleton_pmi;

        /// <summary>
        /// Only marks every value as unknown and creates the reporting Mpiexec; nothing is read or
        /// connected until Init.
        /// </summary>
        public PMI_Client()
        {
            _size		= -1;
            _rank		= -1;
            _universe_size	= -1;
            _appnum		= -1;
            _id		= null;
            _domain_id	= null;
            _id_length_max	= -1;
            _clique_size	= -1;
            _clique_ranks	= null;
            _my_name	= null;
            _name_length_max	= -1;
            _key_length_max	= -1;
            _value_length_max	= -1;
            _initialized	= false;
            _spawned	= false;
            // This Mpiexec is separate from singleton_pmi.mpiexec. Abort's report and the error
            // output use this one, while pmiFinalize waits on the singleton one when it exists.
            _mpiexec	= new Mpiexec();
        }

        /// <summary>
        /// Hands the message straight to the session with no singleton check, so it needs Init to
        /// have connected first.
        /// </summary>
        public void SendMessage(ActiveMessage message)
        {
            client.SendMessage(message);
        }

        ///<summary>
        /// This must be the first pmi command called that performs
        /// and actions such as issue a request to the manager to
        /// perform an action.
        ///</summary>
        public bool Init(ActivePMI_Client active)
        {
            // Returning early here keeps a second Init from sending a second "init" request over a
            // new session.
            if (_initialized)
                return _spawned;
            string str;

            // Convert.ToInt32 throws on text that is not a number, so a malformed PMI_SPAWN,
            // PMI_APPNUM, PMI_RANK, PMI_SIZE or PMI_WPORT makes Init throw before _initialized is
            // set.
            str = System.Environment.GetEnvironmentVariable("PMI_SPAWN");
            if (str != null)
                if (System.Convert.ToInt32(str) != 0)
                    _spawned = true;

            str = System.Environment.GetEnvironmentVariable("PMI_APPNUM");
            if (str != null)
            {
                _appnum = System.Convert.ToInt32(str);
                // A negative appnum is clamped, so PMI_APPNUM=-3 stores 0. An unset variable
                // leaves -1, and the appnum getter then asks for the value later.
                if (_appnum < 0) _appnum = 0;
            }

            // An unset PMI_KVS or PMI_DOMAIN leaves null, which the id and domain_id getters treat
            // as unknown.
            _id = System.Environment.GetEnvironmentVariable("PMI_KVS");
            _domain_id = System.Environment.GetEnvironmentVariable("PMI_DOMAIN");
            str = System.Environment.GetEnvironmentVariable("PMI_RANK");
            if (str != null)
                _rank = System.Convert.ToInt32(str);
            str = System.Environment.GetEnvironmentVariable("PMI_SIZE");
            if (str != null)
                _size = System.Convert.ToInt32(str);
            str = System.Environment.GetEnvironmentVariable("PMI_CLIQUE");
            if (str != null)
            {
                // The clique list is parsed by ProcessGroup.ParseCliqueInts, and its length also
                // sets the clique size, so clique_size and clique_ranks need no request
                // afterwards.
                _clique_ranks = ProcessGroup.ParseCliqueInts(str);
                _clique_size = _clique_ranks.Length;
            }

            string key, host;
            int port;
            key = System.Environment.GetEnvironmentVariable("PMI_KEY");
            // PMI_KEY defaults to "anyprocess"; the key only travels in the init request below.
            if (key == null) key = "anyprocess";
            host = System.Environment.GetEnvironmentVariable("PMI_WHOST");
            // The host decides the mode. A host with no PMI_WPORT makes Init throw rather than
            // fall back to singleton mode.
            if (host != null)
            {
                str = System.Environment.GetEnvironmentVariable("PMI_WPORT");
                if (str != null)
                {
                    port = System.Convert.ToInt32(str);
                    client = new ClientSession(host, port);

                    // Create a message to initialize the client connection
                    PMIMessage msg = new PMIMessage();
                    msg.pmi_type = "client";
                    msg.name = "init";
                    msg.data["key"] = key;
                    msg.data["active_host"] = active.host;
                    msg.data["active_port"] = active.port.ToString();

                    client.SendMessage(msg);
                    // The reply is cast to PMIMessage. If success is not "true", Init throws with
                    // the manager's message, and _initialized stays false, so Init can be called
                    // again.
                    msg = (PMIMessage)client.NextMessage();
                    if ((string)msg.data["success"] != "true")
                        throw new System.Exception((string)msg.data["message"]);
                    singleton = false;
                }
                else
                    throw new System.Exception("No PMI_WPORT environment variable found.");
            }
            else
            {
                // Singleton mode fixes rank 0 of size 1 and gives the local PMI its own Mpiexec
                // with nproc 1. The current directory is stored on this client's _mpiexec, not on
                // singleton_pmi.mpiexec.
                singleton = true;
                singleton_pmi = new PMI();
                singleton_pmi.mpiexec = new Mpiexec();
                _mpiexec.global_options.dir = System.Environment.CurrentDirectory;
                singleton_pmi.nproc = 1;
                _rank = 0;
                _size = 1;
            }
            // Set only after a mode is fully chosen, so an Init that throws leaves the client
            // uninitialized.
            _initialized = true;
            return _spawned;
        }

        public bool Initialized
        {
            get {return _initialized;}
            // Writing false lets the next Init run the whole setup again, including reading the
            // environment and opening a new session.
            set {_initialized = value;}
        }

        public void pmiFinalize()
        {
            // In singleton mode, finalize only blocks until the processes started through the
            // local Mpiexec have exited; no message is sent. The else branch runs only if
            // singleton is true while singleton_pmi is null.
            if (singleton)
            {
                if (singleton_pmi != null)
                    singleton_pmi.mpiexec.WaitForAllExit();
                else
                    _mpiexec.WaitForAllExit();
                return;
            }

            // Sends whatever the fields hold rather than calling the getters. That is the
            // environment values or values cached by earlier getter reads, otherwise a null id and
            // rank -1.
            PMIMessage msg = new PMIMessage();
            msg.pmi_type = "client";
            msg.name = "finalize";
            msg.data["id"] = _id;
            msg.data["rank"] = _rank.ToString();
            client.SendMessage(msg);
            // Finalize waits for the manager's reply, so it blocks until the manager answers.
            msg = (PMIMessage)client.NextMessage();
            if ((string)msg.data["success"] != "true")
                throw new System.Exception(string.Format("finalize pmi command failed: {0}",
                    (string)msg.data["message"] ));
        }

        public int size
        {
            get
            {
                // This is the lazy pattern shared by the getters below. A value of -1 means
                // unknown; singleton mode stores a fixed default, and connected mode sends one
                // named request and caches the parsed integer from the reply entry with the same
                // name.
                if (_size == -1)
                {
                    if (singleton)
					{
                        _size = 1;
					}
                    else
                    {
                        PMIMessage msg = new PMIMessage();
                        msg.pmi_type = "client";
                        msg.name = "size";

                        client.SendMessage(msg);
                        msg = (PMIMessage)client.NextMessage();
                        // A failed reply throws and leaves _size at -1, so the next read sends the
                        // request again.
                        if ((string)msg.data["success"] == "true")
                            _size = System.Convert.ToInt32((string)msg.data["size"]);
                        else
                            throw new System.Exception(string.Format("size pmi command failed: {0}",
                                (string)msg.data["message"]));
                    }
                }
                return _size;
            }
            set
            {
                // Writing -1 makes the next read query again; any other value is returned from
                // then on without a request.
                _size = value;
            }
        }

        public int rank
        {
            get
            {
                // Init normally sets the rank from PMI_RANK or to 0 in singleton mode. The "rank"
                // request is sent only when neither happened, or after the setter wrote -1.
                if (_rank == -1)
                {
                    if (singleton)
                    {
                        _rank = 0;
                    }
                    else
                    {
                        PMIMessage msg = new PMIMessage();
                        msg.pmi_type = "client";
                        msg.name = "rank";

                        client.SendMessage(msg);
                        msg = (PMIMessage)client.NextMessage();
                        if ((string)msg.data["success"] == "true")
                            _rank = System.Convert.ToInt32((string)msg.data["rank"]);
                        else
                            throw new System.Exception(string.Format("rank pmi command failed: {0}",
                                (string)msg.data["message"] ));
                    }
                }
                return _rank;
            }
            set
            {
                _rank = value;
            }
        }

        public int universe_size
        {
            get
            {
                if (_universe_size == -1)
                {
                    if (singleton)
                    {
                        // Singleton mode stores -1 again, so a singleton read returns -1 and takes
                        // this branch on every call without any request.
                        _universe_size = -1;
                    }
                    else
                    {
                        PMIMessage msg = new PMIMessage();
                        msg.pmi_type = "client";
                        // The command and the reply entry are both named "universe", not
                        // "universe_size".
                        msg.name = "universe";
                        client.SendMessage(msg);
                        msg = (PMIMessage)client.NextMessage();
                        if ((string)msg.data["success"] == "true")
                            _universe_size = System.Convert.ToInt32((string)msg.data["universe"]);
                        else
                            throw new System.Exception(string.Format("universe pmi command failed: {0}",
                                (string)msg.data["message"] ));
                    }
                }
                return _universe_size;
            }
            set
            {
                _universe_size = value;
            }
        }

        public int appnum
        {
            get
            {
                // Init clamps negative environment values to 0, so -1 here means PMI_APPNUM was
                // unset, or a setter or a manager reply supplied -1.
                if (_appnum == -1)
                {
                    if (singleton)
                    {
                        _appnum = 0;
                    }
                    else
                    {
                        PMIMessage msg = new PMIMessage();
                        msg.pmi_type = "client";
                        msg.name = "appnum";

                        client.SendMessage(msg);
                        msg = (PMIMessage)client.NextMessage();
                        if ((string)msg.data["success"] == "true")
                            _appnum = System.Convert.ToInt32((string)msg.data["appnum"]);
                        else
                            throw new System.Exception(string.Format("appnum pmi command failed: {0}",
                                (string)msg.data["message"] ));
                    }
                }
                return _appnum;
            }
            set
            {
                _appnum = value;
            }
        }

        public void Publish_name(string service_name, string port)
        {
            // Singleton mode records the name in the local PMI. Connected mode sends a "publish"
            // request pairing the service name with the port string.
            if (singleton)
                singleton_pmi.Publish_name(service_name, port);
            else
            {
                PMIMessage msg = new PMIMessage();
                msg.pmi_type = "client";
                msg.name = "publish";
                msg.data["name"] = service_name;
                msg.data["port"] = port;
                client.SendMessage(msg);
                msg = (PMIMessage)client.NextMessage();
                if ((string)msg.data["success"] != "true")
                {
                    // On failure the manager's message is first written through _mpiexec and then
                    // thrown, so it is reported even if the caller catches the exception.
                    _mpiexec.WriteLine("publish pmi command failed: {0}",
                        (string)msg.data["message"]);
                    throw new System.Exception(string.Format("publish pmi command failed: {0}",
                        (string)msg.data["message"] ));
                };
            }
        }

        public void Unpublish_name(string service_name)
        {
            // Singleton mode removes the name from the local PMI; connected mode sends an
            // "unpublish" request carrying only the service name.
            if (singleton)
                singleton_pmi.Unpublish_name(service_name);
            else
            {
                PMIMessage msg = new PMIMessage();
                msg.pmi_type = "client";
                msg.name = "unpublish";
                msg.data["name"] = service_name;
                client.SendMessage(msg);
                msg = (PMIMessage)client.NextMessage();
                if ((string)msg.data["success"] != "true")
                {
                    _mpiexec.WriteLine("unpublish pmi command failed: {0}",
                        (string)msg.data["message"]);
                    throw new System.Exception(string.Format("unpublish pmi command failed: {0}",
                        (string)msg.data["message"] ));
                };
            }
        }

        public string Lookup_name(string service_name)
        {
            // Singleton lookups return whatever the local PMI returns, with no exception raised
            // here.
            if (singleton)
                return singleton_pmi.Lookup_name(service_name);
            string port = null;

            PMIMessage msg = new PMIMessage();
            msg.pmi_type = "client";
            msg.name = "lookup";
            msg.data["name"] = service_name;
            client.SendMessage(msg);
            msg = (PMIMessage)client.NextMessage();
            // The port is read only from a successful reply, and a failure throws. In connected
            // mode, null is returned only if the reply's port entry is null.
            if ((string)msg.data["success"] == "true")
                port = (string)msg.data["port"];
            else
            {
                _mpiexec.WriteLine("lookup pmi command failed: {0}",
                    (string)msg.data["message"]);
                throw new System.Exception(string.Format("lookup pmi command failed: {0}",
                    (string)msg.data["message"] ));
            };
            return port;
        }

        public string id
        {
            get
            {
                // Init's PMI_KVS value takes precedence. Otherwise singleton mode copies the local
                // PMI's id, and connected mode sends an "id" request. my_name, Barrier and Abort
                // read their id through this getter.
                if (_id == null)
                {
                    if (singleton)
                        _id = singleton_pmi.id;
                    else
                    {
                        PMIMessage msg = new PMIMessage();
                        msg.pmi_type = "client";
                        msg.name = "id";

                        client.SendMessage(msg);
                        msg = (PMIMessage)client.NextMessage();
                        // A successful reply that carries a null id leaves _id null, so the next
                        // read sends the request again.
                        if ((string)msg.data["success"] == "true")
                            _id = (string)msg.data["id"];
                        else
                            throw new System.Exception(string.Format("id pmi command failed: {0}",
                                (string)msg.data["message"] ));
                    }
                }
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string domain_id
        {
            get
            {
                if (_domain_id == null)
                {
                    if (singleton)
                        _domain_id = singleton_pmi.domain;
                    else
                    {
                        PMIMessage msg = new PMIMessage();
                        msg.pmi_type = "client";
                        msg.name = "domain";

                        client.SendMessage(msg);
                        msg = (PMIMessage)client.NextMessage();
                        // The domain reply is read from the "id" entry, not from an entry named
                        // "domain".
                        if ((string)msg.data["success"] == "true")
                            _domain_id = (string)msg.data["id"];
                        else
                            throw new System.Exception(string.Format("domain pmi command failed: {0}",
                                (string)msg.data["message"] ));
                    }
                }
                return _domain_id;
            }
            set
            {
                _domain_id = value;
            }
        }

        public int id_length_max
        {
            get
            {
                if (_id_length_max == -1)
                {
                    // Singleton mode uses the PMI.ID_MAXLEN constant. name_length_max,
                    // key_length_max and value_length_max below follow the same pattern with their
                    // own constants and request names.
                    if (singleton)
                        _id_length_max = PMI.ID_MAXLEN;
                    else
                    {
                        PMIMessage msg = new PMIMessage();
                        msg.pmi_type = "client";
                        msg.name = "id_maxlen";

                        client.SendMessage(msg);
                        msg = (PMIMessage)client.NextMessage();
                        if ((string)msg.data["success"] == "true")
                            _id_length_max = System.Convert.ToInt32((string)msg.data["id_maxlen"]);
                        else
                            throw new System.Exception(string.Format("id_maxlen pmi command failed: {0}",
                                (string)msg.data["message"] ));
                    }
                }
                return _id_length_max;
            }
            set
            {
                _id_length_max = value;
            }
        }

        public void Barrier()
        {
            // A single process has no peers, so a singleton barrier returns at once.
            if (singleton)
                return;

            PMIMessage msg = new PMIMessage();
            msg.pmi_type = "client";
            msg.name = "barrier";
            // This goes through the id and rank getters, so a first barrier may send "id" and
            // "rank" requests before the barrier request. The call then blocks until the manager
            // replies.
            msg.data["id"] = this.id;
            msg.data["rank"] = this.rank.ToString();
            client.SendMessage(msg);
            msg = (PMIMessage)client.NextMessage();
            if ((string)msg.data["success"] != "true")
                throw new System.Exception(string.Format("barrier pmi command failed: {0}",
                    (string)msg.data["message"] ));
        }

        public int clique_size
        {
            get
            {
                if (_clique_size == -1)
                {
                    // Singleton mode counts only this process; connected mode asks with
                    // "clique_size", unless PMI_CLIQUE already set the size in Init.
                    if (singleton)
                        _clique_size = 1;
                    else
                    {
                        PMIMessage msg = new PMIMessage();
                        msg.pmi_type = "client";
                        msg.name = "clique_size";

                        client.SendMessage(msg);
                        msg = (PMIMessage)client.NextMessage();
                        if ((string)msg.data["success"] == "true")
                            _clique_size = System.Convert.ToInt32((string)msg.data["clique_size"]);
                        else
                            throw new System.Exception(string.Format("clique_size pmi command failed: {0}",
                                (string)msg.data["message"] ));
                    }
                }
                return _clique_size;
            }
            set
            {
                _clique_size = value;
            }
        }

        public int [] clique_ranks
        {
            get
            {
                if (_clique_ranks == null)
                {
                    // The singleton clique holds this process alone, as rank 0.
                    if (singleton)
                    {
                        _clique_ranks = new int [1];
                        _clique_ranks[0] = 0;
                    }
                    else
                    {
                        PMIMessage msg = new PMIMessage();
                        msg.pmi_type = "client";
                        msg.name = "clique";

                        client.SendMessage(msg);
                        msg = (PMIMessage)client.NextMessage();
                        if ((string)msg.data["success"] == "true")
                        {
                            // num_ranks is unboxed straight to int rather than parsed from a
                            // string, so the reply has to hold it as a boxed int or the cast
                            // throws. It also replaces the cached _clique_size.
                            _clique_size = (int)msg.data["num_ranks"];
                            _clique_ranks = new int[_clique_size];
                            for (int i = 0; i < _clique_size; i++)
                            {
                                // The ranks come from keys rank0, rank1, and so on. For example,
                                // num_ranks 3 reads rank0 to rank2, each parsed from a string.
                                _clique_ranks[i] = System.Convert.ToInt32((string)msg.data[string.Format("rank{0}", i)]);
                            }
                        }
                        else
                        {
                            throw new System.Exception(string.Format("clique pmi command failed: {0}",
                                (string)msg.data["message"] ));
                        }
                    }
                }
                return _clique_ranks;
            }
            set
            {
                _clique_ranks = value;
            }
        }

        public void Abort(int exit_code, string error_message)
        {
            if (singleton)
            {
                // Standalone abort kills and waits for every process group this process launched
                // (Spawn_multiple starts them on singleton_pmi.mpiexec) before writing the report.
                // It then exits the whole process with exit_code, so the return after it is never
                // reached. A group is removed from the list when it exits, so a copy is walked.
                foreach (ProcessGroup group in singleton_pmi.mpiexec.process_groups.ToArray())
                {
                    group.Kill();
                    group.WaitForGroupExit();
                }
                _mpiexec.WriteLine();
                _mpiexec.WriteLine("job aborted:");
                _mpiexec.WriteLine("process: node: exit code: error message:");
                // The report line goes to Console. For exit code 5 and the message "bad input" it
                // reads "0: localhost: 5: bad input", and the WriteLine that follows ends the
                // line.
                System.Console.Write("0: localhost: {0}", exit_code);
                if (error_message != null)
                    System.Console.Write(": {0}", error_message);
                _mpiexec.WriteLine();
                System.Environment.Exit(exit_code);
                return;
            }

            // Connected mode sends the id, the rank, the exit code under the key "exit code", and
            // the message, using an empty string when the message is null. It returns once the
            // manager accepts; unlike the singleton branch, it does not end the process itself.
            PMIMessage msg = new PMIMessage();
            msg.pmi_type = "client";
            msg.name = "abort";
            msg.data["id"] = id;
            msg.data["rank"] = rank.ToString();
            msg.data["exit code"] = exit_code.ToString();
            msg.data["message"] = (error_message != null) ? error_message : "";

            client.SendMessage(msg);
            msg = (PMIMessage)client.NextMessage();
            // A refused abort throws, leaving the process running.
            if ((string)msg.data["success"] == "true")
                return;
            throw new System.Exception(string.Format("abort pmi command failed: {0}",
                (string)msg.data["message"] ));
        }

        public string my_name
        {
            get
            {
                // Defaults to the id, so the first read may send an "id" request; a value written
                // through the setter is kept instead.
                if (_my_name == null)
                    _my_name = this.id;
                return _my_name;
            }
            set
            {
                _my_name = value;
            }
        }

        public int name_length_max
        {
            get
            {
                if (_name_length_max == -1)
                {
                    // Singleton mode takes PMI.NAME_MAXLEN, and connected mode reads the
                    // "name_maxlen" entry, parsed from a string.
                    if (singleton)
                        _name_length_max = PMI.NAME_MAXLEN;
                    else
                    {
                        PMIMessage msg = new PMIMessage();
                        msg.pmi_type = "client";
                        msg.name = "name_maxlen";

                        client.SendMessage(msg);
                        msg = (PMIMessage)client.NextMessage();
                        if ((string)msg.data["success"] == "true")
                            _name_length_max = System.Convert.ToInt32((string)msg.data["name_maxlen"]);
                        else
                            throw new System.Exception(string.Format("name_maxlen pmi command failed: {0}",
                                (string)msg.data["message"] ));
                    }
                }
                return _name_length_max;
            }
            set
            {
                _name_length_max = value;
            }
        }

        public int key_length_max
        {
            get
            {
                if (_key_length_max == -1)
                {
                    // Singleton mode takes PMI.KEY_MAXLEN, and connected mode reads the
                    // "key_maxlen" entry.
                    if (singleton)
                        _key_length_max = PMI.KEY_MAXLEN;
                    else
                    {
                        PMIMessage msg = new PMIMessage();
                        msg.pmi_type = "client";
                        msg.name = "key_maxlen";

                        client.SendMessage(msg);
                        msg = (PMIMessage)client.NextMessage();
                        if ((string)msg.data["success"] == "true")
                            _key_length_max = System.Convert.ToInt32((string)msg.data["key_maxlen"]);
                        else
                            throw new System.Exception(string.Format("key_maxlen pmi command failed: {0}",
                                (string)msg.data["message"] ));
                    }
                }
                return _key_length_max;
            }
            set
            {
                _key_length_max = value;
            }
        }

        public int value_length_max
        {
            get
            {
                if (_value_length_max == -1)
                {
                    // Singleton mode takes PMI.VALUE_MAXLEN, and connected mode reads the
                    // "value_maxlen" entry.
                    if (singleton)
                        _value_length_max = PMI.VALUE_MAXLEN;
                    else
                    {
                        PMIMessage msg = new PMIMessage();
                        msg.pmi_type = "client";
                        msg.name = "value_maxlen";

                        client.SendMessage(msg);
                        msg = (PMIMessage)client.NextMessage();
                        if ((string)msg.data["success"] == "true")
                            _value_length_max = System.Convert.ToInt32((string)msg.data["value_maxlen"]);
                        else
                            throw new System.Exception(string.Format("value_maxlen pmi command failed: {0}",
                                (string)msg.data["message"] ));
                    }
                }
                return _value_length_max;
            }
            set
            {
                _value_length_max = value;
            }
        }

        public string KVS_Create()
        {
            string kvs_name = null;
            // Singleton mode returns the local PMI's new space name. Connected mode sends "create"
            // with no data and returns the reply's name entry.
            if (singleton)
            {
                return singleton_pmi.KVS_Create();
            }
            PMIMessage msg = new PMIMessage();
            msg.pmi_type = "client";
            msg.name = "create";
            client.SendMessage(msg);
            msg = (PMIMessage)client.NextMessage();
            if ((string)msg.data["success"] == "true")
                kvs_name = (string)msg.data["name"];
            else
                throw new System.Exception(string.Format("create pmi command failed: {0}",
                    (string)msg.data["message"] ));
            return kvs_name;
        }


        public void KVS_Destroy(string kvsname)
        {
            // Destroying in singleton mode goes to the local PMI; connected mode sends a "destroy"
            // request with the space name.
            if (singleton)
                singleton_pmi.KVS_Destroy(kvsname);
            else
            {
                PMIMessage msg = new PMIMessage();
                msg.pmi_type = "client";
                msg.name = "destroy";
                msg.data["name"] = kvsname;
                client.SendMessage(msg);
                msg = (PMIMessage)client.NextMessage();
                if ((string)msg.data["success"] == "true")
                    return;
                throw new System.Exception(string.Format("destroy pmi command failed: {0}",
                    (string)msg.data["message"] ));
            }
        }

        public void KVS_Put(string kvsname, string key, string val)
        {
            // Each put is its own round trip in connected mode, sending the space, key and value
            // and waiting for the reply before returning.
            if (singleton)
                singleton_pmi.KVS_Put(kvsname, key, val);
            else
            {
                PMIMessage msg = new PMIMessage();
                msg.pmi_type = "client";
                msg.name = "put";
                msg.data["kvs"] = kvsname;
                msg.data["key"] = key;
                msg.data["value"] = val;
                client.SendMessage(msg);
                msg = (PMIMessage)client.NextMessage();
                if ((string)msg.data["success"] == "true")
                    return;
                throw new System.Exception(string.Format("put pmi command failed: {0}",
                    (string)msg.data["message"] ));
            }
        }

        public void KVS_Commit(string kvsname)
        {
            if (singleton)
                // don't do anything, we share attributes locally
                return;
            // The commit request names only the space; the pairs were already sent one at a time
            // by KVS_Put.
            PMIMessage msg = new PMIMessage();
            msg.pmi_type = "client";
            msg.name = "commit";
            msg.data["kvs"] = kvsname;
            client.SendMessage(msg);
            msg = (PMIMessage)client.NextMessage();
            if ((string)msg.data["success"] == "true")
                return;
            throw new System.Exception(string.Format("commit pmi command failed: {0}",
                (string)msg.data["message"] ));
        }

        public string KVS_Get(string kvsname, string key)
        {
            // Singleton reads come from the local PMI. A failed connected-mode get throws rather
            // than returning null.
            if (singleton)
                return singleton_pmi.KVS_Get(kvsname, key);
            PMIMessage msg = new PMIMessage();
            msg.pmi_type = "client";
            msg.name = "get";
            msg.data["kvs"] = kvsname;
            msg.data["key"] = key;
            client.SendMessage(msg);
            msg = (PMIMessage)client.NextMessage();
            if ((string)msg.data["success"] == "true")
                return (string)msg.data["value"];
            throw new System.Exception(string.Format("get pmi command failed: {0}",
                (string)msg.data["message"] ));
        }

        public void KVS_Iter_first(string kvsname, ref string key, ref string val)
        {
            if (singleton)
            {
                // Singleton mode ignores kvsname and starts iteration on the local PMI. A null
                // result sets both key and val to null so the caller can detect the end.
                PMI_Keyval keyval = singleton_pmi.Iter_first();
                if (keyval == null)
                {
                    key = null;
                    val = null;
                }
                else
                {
                    key = keyval.key;
                    val = keyval.val;
                }
                return;
            }
            // Connected mode sends "iter_first" for the named space and copies the key and value
            // entries from the reply into the ref arguments.
            PMIMessage msg = new PMIMessage();
            msg.pmi_type = "client";
            msg.name = "iter_first";
            msg.data["kvs"] = kvsname;
            client.SendMessage(msg);
            msg = (PMIMessage)client.NextMessage();
            if ((string)msg.data["success"] == "true")
            {
                key = (string)msg.data["key"];
                val = (string)msg.data["value"];
                return;
            }
            throw new System.Exception(string.Format("iter_first pmi command failed: {0}",
                (string)msg.data["message"] ));
        }

        public void KVS_Iter_next(string kvsname, ref string key, ref string val)
        {
            if (singleton)
            {
                // Singleton mode advances the local PMI's iteration, again ignoring kvsname, and
                // reports the end as a null key and val.
                PMI_Keyval keyval = singleton_pmi.Iter_next();
                if (keyval == null)
                {
                    key = null;
                    val = null;
                }
                else
                {
                    key = keyval.key;
                    val = keyval.val;
                }
                return;
            }

            PMIMessage msg = new PMIMessage();
            msg.pmi_type = "client";
            // The request that continues an iteration is named "iter", not "iter_next".
            msg.name = "iter";
            msg.data["kvs"] = kvsname;
            client.SendMessage(msg);
            msg = (PMIMessage)client.NextMessage();
            if ((string)msg.data["success"] == "true")
            {
                key = (string)msg.data["key"];
                val = (string)msg.data["value"];
                return;
            }
            throw new System.Exception(string.Format("iter pmi command failed: {0}",
                (string)msg.data["message"] ));
        }

        public void Spawn_multiple(string [] commands,
            string [][] argvs,
            int [] maxprocs,
            PMI_Keyval [][] keyvals,
            PMI_Keyval [] preput,
            string [] errors,
            bool quiet)
        {
            if (singleton)
            {
                // Singleton mode passes every argument, including errors and quiet, to the local
                // PMI unchanged.
                singleton_pmi.Spawn_multiple(commands, argvs, maxprocs, keyvals, preput, errors, quiet);
                return;
            }
            int i;
            // The request is flattened into numbered keys. Each command i gets exe{i}, maxproc{i},
            // args{i}_count with args{i}_arg{j}, and keyvals{i}_count with keyvals{i}_key{j} and
            // keyvals{i}_value{j}. The counts and maxprocs are stored as ints and quiet as a bool,
            // not as strings.
            PMIMessage msg = new PMIMessage();
            msg.pmi_type = "client";
            msg.name = "spawn";
            if (commands != null)
            {
                msg.data["commands_count"] = commands.Length;
                for (i=0; i<commands.Length; i++)
                {
                    string path = commands[i];
                    // A command that starts with "./" is rewritten to start with ".\", so
                    // "./app.exe" becomes ".\app.exe"; other paths are sent as given.
                    if ((commands[i].Length > 1) &&
                        (commands[i][0] == '.') &&
                        (commands[i][1] == '/'))
                    {
                        path = ".\\" + commands[i].Substring(2);
                    }
                    msg.data[string.Format("exe{0}", i)] = path;
                    // A missing or shorter maxprocs array gives that command one process. For
                    // example, maxprocs {4} with two commands sends maxproc0=4 and maxproc1=1.
                    if ((maxprocs != null) && (maxprocs.Length > i))
                        msg.data[string.Format("maxproc{0}", i)] = maxprocs[i];
                    else
                        msg.data[string.Format("maxproc{0}", i)] = 1;
                    // Each command gets an args count key, written as 0 when its argument list is
                    // missing or null, so no index is skipped.
                    if ((argvs != null) && (argvs.Length > i) && (argvs[i] != null))
                    {
                        msg.data[string.Format("args{0}_count", i)] = argvs[i].Length;
                        for (int j=0; j<argvs[i].Length; j++)
                        {
                            msg.data[string.Format("args{0}_arg{1}", i, j)] = argvs[i][j];
                        }
                    }
                    else
                        msg.data[string.Format("args{0}_count", i)] = 0;

                    // Per-command keyvals follow the same rule. An entry of keyvals[i] that is
                    // itself null would throw when its key is read.
                    if ((keyvals != null) && (keyvals.Length > i) && (keyvals[i] != null))
                    {
                        msg.data[string.Format("keyvals{0}_count", i)] = keyvals[i].Length;
                        for (int j=0; j<keyvals[i].Length; j++)
                        {
                            msg.data[string.Format("keyvals{0}_key{1}", i, j)] = keyvals[i][j].key;
                            msg.data[string.Format("keyvals{0}_value{1}", i, j)] = keyvals[i][j].val;
                        }
                    }
                    else
                        msg.data[string.Format("keyvals{0}_count", i)] = 0;
                }
            }
            else
            {
                // A null commands array still sends the request, with a count of 0.
                msg.data["commands_count"] = 0;
            }

            // The preput pairs are not indexed by command; they are sent once for the whole
            // request.
            if ((preput != null) && (preput.Length > 0))
            {
                msg.data["preput_count"] = preput.Length;
                for (i=0; i<preput.Length; i++)
                {
                    msg.data[string.Format("preput_key{0}", i)] = preput[i].key;
                    msg.data[string.Format("preput_value{0}", i)] = preput[i].val;
                }
            }
            else
            {
                msg.data["preput_count"] = 0;
            }

            msg.data["quiet"] = quiet;
            // A send or receive failure is rethrown with context added, keeping only the inner
            // exception's message text.
            try
            {
                client.SendMessage(msg);
                msg = (PMIMessage)client.NextMessage();
            }
            catch (System.Exception e)
            {
                throw new System.Exception(string.Format("Exception caught trying to send the spawn command and receive the result: {0}",
                    e.Message));
            }
            if ((string)msg.data["success"] == "true")
            {
                // On success, the reply's message string and the caller's errors array are passed
                // to ProcessGroup.SpawnMessageStringToErrorStrings. On failure, the message itself
                // is thrown as the exception text.
                ProcessGroup.SpawnMessageStringToErrorStrings((string)msg.data["message"], errors);
            }
            else
                throw new System.Exception((string)msg.data["message"]);
        }
    }
}
