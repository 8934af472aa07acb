/*
 * Launches one group of ranks, with one worker thread per launch node, and supervises them until
 * they exit. StartGroup queues each node and starts a deinopm_thread_fn thread. That thread
 * connects a ClientSession, waits at a barrier for its siblings, sends the launch request, then
 * relays output, exit reports and PMI requests for its rank. PMI requests may instead come over a
 * per-rank TCP listener served by pmi_thread_fn. All threads share the per-rank exit_info table
 * and the job_aborted fields; setting abort_job_event makes each rank's abort watcher send an
 * abort message to its process. Callers run StartGroup, then WaitForGroupExit, which joins the
 * workers and prints any abort report.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Threading;
using System.Text;
using System.Security.Cryptography;
using System.Net.Sockets;

namespace PrilaBex
{
	/// <summary>
	/// One instance holds one group of ranks. The constructor taking an Mpiexec registers the
	/// instance in mpiexec.process_groups, and the worker threads it starts all share its fields.
	/// </summary>
	public class ProcessGroup
	{
        private Mpiexec mpiexec;

        /// <summary>
        /// Per-rank record written by the worker and PMI threads and read by StartGroup,
        /// WaitForGroupExit and the print methods. Until an exit is reported, exit_code stays -1.
        /// </summary>
        private class ExitInfo
        {
            public int rank;
            public string host;
            public int exit_code;
            public string message;
            /// <summary>
            /// Set when this rank's PMI init or finalize request is handled on either PMI path. The
            /// exit handling compares the two flags to decide whether the job must abort.
            /// </summary>
            public bool pmi_init_called;
            public bool pmi_finalize_called;
            public bool exited;
            /// <summary>
            /// A worker sets this to -1 when connecting, launching or the worker thread itself
            /// failed. PrintStartErrors and GetStartErrors report only ranks whose value is
            /// nonzero.
            /// </summary>
            public int error;
            /// <summary>
            /// Set once the launch outcome is known, success or failure, so StartGroup can wait on
            /// every rank. Being manual-reset, it stays signaled for any later waiter.
            /// </summary>
            public ManualResetEvent running_or_error_event;

            /// <summary>
            /// Gives each record its own unsignaled event; both constructors call this before
            /// filling in any fields.
            /// </summary>
            void Initialize()
            {
                rank = -1;
                host = null;
                exit_code = -1;
                message = null;
                pmi_init_called = false;
                pmi_finalize_called = false;
                exited = false;
                error = 0;
                running_or_error_event = new ManualResetEvent(false);
            }
            public ExitInfo()
            {
                Initialize();
            }
            public ExitInfo(int rank, string host, int exit_code, string message)
            {
                Initialize();
                this.rank = rank;
                this.host = host;
                this.exit_code = exit_code;
                this.message = message;
            }
        }

        /// <summary>
        /// Result of WaitForGroupExit. It is 0 unless a rank exits nonzero, in which case it holds
        /// the latest such code. It is replaced by job_aborted_exit_code when the job aborted.
        /// </summary>
        public int exit_code;
        ArrayList threads;
        /// <summary>
        /// Hands one LaunchNode to each worker thread. StartGroup enqueues every node before
        /// starting any thread, so each Dequeue finds an entry, though which thread takes which
        /// node is not fixed.
        /// </summary>
        public Queue thread_param_queue;
        /// <summary>
        /// Carries one AbortWatcherArg per launched rank. Each arg is enqueued just before its
        /// watcher starts, so the queue is never empty when a watcher dequeues.
        /// </summary>
        Queue abort_thread_param_queue;
        /// <summary>
        /// Carries one PMIClientArg per rank to pmi_thread_fn. Each arg is enqueued before its
        /// thread is started.
        /// </summary>
        Queue pmi_queue;
        byte[] input_buffer;
        public Thread input_thread;
        public PMI pmi;
        public int num_connecting;
        /// <summary>
        /// StartGroup sets this to the node count. Each worker decrements it under the type lock,
        /// and the worker that brings it below 1 releases connected_event.
        /// </summary>
        public bool connection_failed;
        /// <summary>
        /// Once set it is never cleared here; every watcher and the exit handling read it to know
        /// that an abort decision has already been made.
        /// </summary>
        public bool job_aborted;
        bool job_abort_printed;
        /// <summary>
        /// These three describe the abort that WaitForGroupExit reports; the exit code becomes the
        /// group's result.
        /// </summary>
        public int job_aborted_exit_code;
        public string job_aborted_message;
        public int job_aborted_rank;
        /// <summary>
        /// Barrier event: workers block on it until every sibling has tried to connect.
        /// </summary>
        ManualResetEvent connected_event;
        /// <summary>
        /// Signaled when the job aborts and never reset here. It wakes every abort watcher and the
        /// queue watcher.
        /// </summary>
        public ManualResetEvent abort_job_event;
        /// <summary>
        /// Indexed by rank and sized to the group's nproc in StartGroup; it stays null until then.
        /// </summary>
        ExitInfo[] exit_info;
        /// <summary>
        /// Set elsewhere to request a queue and history dump. print_queues_watcher_fn resets it
        /// after each request.
        /// </summary>
        public ManualResetEvent print_queues_event;
        public ManualResetEvent print_queues_exit_event;
        /// <summary>
        /// Holds one session per worker. print_queues_watcher_fn sends requests through it.
        /// </summary>
        public ArrayList client_list;
        /// <summary>
        /// Timeout in seconds; 0 means StartGroup starts no timeout thread.
        /// </summary>
        public int timeout;
        Thread timeout_thread;
        string job_timedout_message;
        /// <summary>
        /// Countdown and per-rank store for collating the "queues" replies; history uses its own
        /// pair below.
        /// </summary>
        int num_queue_messages_outstanding;
        Hashtable queue_messages;
        int num_history_messages_outstanding;
        Hashtable history_messages;
        /// <summary>
        /// Lets WaitForGroupExit's first caller finish before any other caller reads the result.
        /// </summary>
        Mutex wait_for_exit_mutex;
        bool already_waited;

        /// <summary>
        /// Puts every field in its starting state. Both constructors call this first, so the
        /// Mpiexec constructor only has to override timeout and mpiexec.
        /// </summary>
        void Initialize()
        {
            // The queues are wrapped as synchronized because enqueuing and dequeuing happen on
            // different threads at the same time.
            thread_param_queue = Queue.Synchronized(new Queue());
            abort_thread_param_queue = Queue.Synchronized(new Queue());
            pmi_queue = Queue.Synchronized(new Queue());
            input_buffer = new byte[4096];
            input_thread = null;
            pmi = new PMI();
            connection_failed = false;
            job_aborted = false;
            job_abort_printed = false;
            job_aborted_exit_code = -1;
            job_aborted_message = null;
            job_aborted_rank = -1;
            connected_event = new ManualResetEvent(false);
            abort_job_event = new ManualResetEvent(false);
            exit_info = null;
            print_queues_event = new ManualResetEvent(false);
            print_queues_exit_event = new ManualResetEvent(false);
            client_list = new ArrayList();
            timeout = 0;
            timeout_thread = null;
            job_timedout_message = null;
            num_queue_messages_outstanding = 0;
            queue_messages = new Hashtable();
            num_history_messages_outstanding = 0;
            history_messages = new Hashtable();
            mpiexec = null;
            wait_for_exit_mutex = new Mutex();
            already_waited = false;
        }

        public ProcessGroup()
		{
            Initialize();
        }

        /// <summary>
        /// Takes the timeout from the global options when present, links the PMI object to mpiexec,
        /// and adds this group to mpiexec's list of groups.
        /// </summary>
        public ProcessGroup(Mpiexec mpiexec)
        {
            Initialize();
            if (mpiexec != null && mpiexec.global_options != null)
                timeout = mpiexec.global_options.timeout;

            this.mpiexec = mpiexec;
            pmi.mpiexec = mpiexec;
            if (mpiexec != null)
                mpiexec.process_groups.Add(this);
        }

        /// <summary>
        /// Setting this to true before WaitForGroupExit suppresses the job-aborted report, because
        /// that method treats the flag as "already printed".
        /// </summary>
        public bool QuietAbort
        {
            get { return job_abort_printed; }
            set { job_abort_printed = value; }
        }

        /// <summary>
        /// Counts ranks by expanding the clique in full; for example, "0,2..4" expands to 0 2 3 4
        /// and gives 4.
        /// </summary>
        int CountClique(string clique)
        {
            string[] list = ParseClique(clique);
            return (list.Length);
        }

        /// <summary>
        /// Expands a clique string into rank strings. A run of digits is a single rank, and ','
        /// separates ranks. '..' or '-' followed by digits extends from the last single rank up to
        /// that number. '(' is skipped, and ')' is skipped and also forgets the last rank. For
        /// "0,2..5" the output is 0 2 3 4 5: the 2 is appended on its own, so the range adds only 3
        /// to 5.
        /// </summary>
        public static string[] ParseClique(string clique)
        {
            int start;
            // Holds the last single rank seen, so that a range starts one past it. The value -1
            // makes a range with no preceding rank start at 0: "..3" yields 0 1 2 3.
            int number = -1;
            int i;
            int end;
            StringBuilder list = new StringBuilder();

            start = 0;
            while (start < clique.Length)
            {
                if (clique[start] == '(')
                {
                    start++;
                    if (start == clique.Length) break;
                }
                // Drops a first '.', so that "..", reaches the range branch below as a single '.'.
                if (clique[start] == '.')
                {
                    start++;
                    if (start == clique.Length) break;
                }
                if (clique[start] == '.' || clique[start] == '-')
                {
                    start++;
                    if (start == clique.Length) break;
                    end = start;
                    // Scans digits, stopping at the end of the string rather than indexing past
                    // it.
                    while (Char.IsNumber(clique[end]))
                    {
                        end++;
                        if (end == clique.Length) break;
                    }
                    // If no digits follow the separator, the substring is empty and
                    // Convert.ToInt32 throws a FormatException to the caller.
                    int last = Convert.ToInt32(clique.Substring(start, end - start));
                    start = end;
                    for (i = number + 1; i <= last; i++)
                    {
                        list.AppendFormat("{0} ", i);
                    }
                    // Reset so that a later range does not continue from this range's start.
                    number = -1;
                }
                else if (clique[start] == ',')
                {
                    start++;
                    if (start == clique.Length) break;
                    end = start;
                    while (Char.IsNumber(clique[end]))
                    {
                        end++;
                        if (end == clique.Length) break;
                    }
                    // After ',', the digits form a single rank that a following range will extend
                    // from.
                    number = Convert.ToInt32(clique.Substring(start, end - start));
                    list.AppendFormat("{0} ", number);
                    start = end;
                }
                else if (Char.IsNumber(clique[start]))
                {
                    end = start;
                    while (Char.IsNumber(clique[end]))
                    {
                        end++;
                        if (end == clique.Length) break;
                    }
                    number = Convert.ToInt32(clique.Substring(start, end - start));
                    list.AppendFormat("{0} ", number);
                    start = end;
                }
                else if (clique[start] == ')')
                {
                    // ')' closes a group, so a range right after it counts from 0 again.
                    start++;
                    number = -1;
                }
            }

            string s = list.ToString();
            // TrimEnd(null) strips the trailing space every entry was written with, so Split does
            // not produce an empty last element.
            s = s.TrimEnd(null);
            return (s.Split(' '));
        }

        /// <summary>
        /// Uses the same grammar as ParseClique but trims the input first and returns integers. It
        /// also forgets the last rank at '(', so a range just inside parentheses starts from 0
        /// unless a rank precedes it there.
        /// </summary>
        public static int[] ParseCliqueInts(string clique)
        {
            clique = clique.Trim();
            int start;
            int number = -1;
            int i;
            int end;
            ArrayList list = new ArrayList();

            start = 0;
            while (start < clique.Length)
            {
                if (clique[start] == '(')
                {
                    start++;
                    number = -1;
                    if (start == clique.Length) break;
                }
                if (clique[start] == '.')
                {
                    start++;
                    if (start == clique.Length) break;
                }
                if (clique[start] == '.' || clique[start] == '-')
                {
                    start++;
                    if (start == clique.Length) break;
                    end = start;
                    while (Char.IsNumber(clique[end]))
                    {
                        end++;
                        if (end == clique.Length) break;
                    }
                    int last = Convert.ToInt32(clique.Substring(start, end - start));
                    start = end;
                    for (i = number + 1; i <= last; i++)
                        list.Add(i);
                    number = -1;
                }
                else if (clique[start] == ',')
                {
                    start++;
                    if (start == clique.Length) break;
                    end = start;
                    while (Char.IsNumber(clique[end]))
                    {
                        end++;
                        if (end == clique.Length) break;
                    }
                    number = Convert.ToInt32(clique.Substring(start, end - start));
                    list.Add(number);
                    start = end;
                }
                else if (Char.IsNumber(clique[start]))
                {
                    end = start;
                    while (Char.IsNumber(clique[end]))
                    {
                        end++;
                        if (end == clique.Length) break;
                    }
                    number = Convert.ToInt32(clique.Substring(start, end - start));
                    list.Add(number);
                    start = end;
                }
                else if (clique[start] == ')')
                {
                    start++;
                    number = -1;
                }
            }
            // ToArray with typeof(Int32) builds an Int32 array, which can then be cast to int[].
            return (int[])list.ToArray(typeof(System.Int32));
        }

        /// <summary>
        /// Started only by rank 0's worker. Each time print_queues_event is set, it asks every
        /// session in client_list for its queue and history dumps. The replies arrive as "active"
        /// messages in each rank's worker loop, which collates and prints them. The loop ends when
        /// the job aborts or print_queues_exit_event is set.
        /// </summary>
        void print_queues_watcher_fn()
        {
			try    
            {
                WaitHandle[] wait_events;
                int event_index;
                ActiveMessage active_message;
                
                wait_events = new WaitHandle[3];
                wait_events[0] = print_queues_event;
                wait_events[1] = abort_job_event;
                wait_events[2] = print_queues_exit_event;
                
                while (true)
                {
                    event_index = WaitHandle.WaitAny(wait_events);
                    // WaitAny returns the lowest signaled index, so 0 means a print request, while
                    // abort (1) or exit (2) ends the loop. job_aborted is checked as well because
                    // a print request and an abort can be signaled together, which also yields 0.
                    if (event_index > 0 || job_aborted) break;
                    
                    // The event is manual-reset and would fire again at once, so it is reset
                    // before sending; a request that arrives during the sends then triggers a new
                    // round.
                    print_queues_event.Reset();
                    if (client_list != null)
                    {
                        foreach(ClientSession client in client_list)
                        {
                            // A failing session is skipped so the remaining clients still receive
                            // both requests.
                            try
                            {
                                active_message = new ActiveMessage();
                                active_message.active_type = "client";
                                active_message.name = "queues";
                                client.SendMessage(active_message);
                                active_message = new ActiveMessage();
                                active_message.active_type = "client";
                                active_message.name = "history";
                                client.SendMessage(active_message);
                            }
                            catch {}
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Exceptions raised after the job has aborted are not reported.
                if (!job_aborted)
                {
                    mpiexec.WriteLine("Exception caught in print_queues_watcher_fn: {0}", ex.Message);
                    mpiexec.WriteLine("Stack trace: {0}", ex.StackTrace);
                }
            }
        }

		/// <summary>
		/// One watcher runs per launched rank. It blocks until either the rank's stop_event (set
		/// when its worker finishes) or abort_job_event fires. If the job has aborted by then, it
		/// sends an AbortProcessMessage with job_aborted_exit_code over its session.
		/// </summary>
		void abort_job_watcher_fn()
		{
			try
			{
				AbortWatcherArg args;
				WaitHandle[] waitevents;
                int waitret;

                // With several ranks, a watcher may dequeue another rank's argument, but each
                // argument is taken exactly once, so every session still gets one watcher.
                args = (AbortWatcherArg)abort_thread_param_queue.Dequeue();
				waitevents = new WaitHandle[2];
				waitevents[0] = args.stop_event;
				waitevents[1] = abort_job_event;
				waitret = WaitHandle.WaitAny(waitevents);
				// The flag is tested instead of waitret, so a job that aborted just as the stop
				// event fired still sends the abort.
				if (job_aborted)
				{
					AbortProcessMessage abort_message = new AbortProcessMessage();
					abort_message.exit_code = job_aborted_exit_code;
					args.client.SendMessage(abort_message);
				}
			}
			catch(Exception ex)
			{
				if (!job_aborted)
				{
					mpiexec.WriteLine("Exception caught in abort_job_watcher_fn: {0}", ex.Message);
					mpiexec.WriteLine("Stack trace: {0}", ex.StackTrace);
				}
			}
        }

        /// <summary>
        /// Accepts the first connection that comes from host, the host the process was launched
        /// on, or from this machine's loopback; a connection from anywhere else is closed.
        /// </summary>
        internal static TcpClient AcceptFrom(TcpListener listener, string host)
        {
            // Addresses are resolved once, before accepting. A connection from any other address
            // is closed and the wait continues. Stopping the listener makes AcceptTcpClient throw,
            // which ends the loop.
            System.Net.IPAddress[] addresses = System.Net.Dns.GetHostAddresses(host);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                System.Net.IPAddress peer = ((System.Net.IPEndPoint)client.Client.RemoteEndPoint).Address;
                if (System.Net.IPAddress.IsLoopback(peer) || Array.IndexOf(addresses, peer) >= 0)
                    return client;
                client.Close();
            }
        }

        /// <summary>
        /// Serves the smpd-style PMI protocol for one rank over the listener whose port the process
        /// received in PMI_PORT. It accepts a single connection, then reads commands with
        /// SmpdPmi.NextMessage until the connection ends or "done" arrives. Each command is applied
        /// to the shared PMI object and answered with a result addressed by smpd_id. The worker
        /// stops this thread, by stopping the listener and aborting the thread, when the process
        /// uses session PMI messages instead or when the launch fails.
        /// </summary>
        void pmi_thread_fn()
        {
            TcpClient client = null;
            try
            {
                TcpListener listener;
                SmpdPmi smpd_pmi;
                string name;
                string key;
                string _value;
                string smpd_id;
                PMIClientArg arg;
                PMI pmi;
                // Holds the rank from the init command, kept for finalize; it stays -1 until init
                // arrives.
                int my_rank = -1;

                smpd_pmi = new SmpdPmi(mpiexec);

                arg = (PMIClientArg)pmi_queue.Dequeue();
                pmi = arg.pmi;
                listener = arg.listener;

                try
                {
                    // AcceptFrom throws once the worker stops the listener, which ends this thread
                    // without output.
                    client = AcceptFrom(listener, arg.host);
                }
                catch
                {
                    return;
                }
                client.NoDelay = true;
                // The worker reads arg.connected to decide whether it must stop the listener to
                // unblock this thread.
                arg.connected = true;
                // Only one connection per rank is served, so the listener stops accepting here.
                listener.Stop();
                while (smpd_pmi.NextMessage(client))
                {
                    name = (string)smpd_pmi.data["name"];
                    key = (string)smpd_pmi.data["key"];
                    _value = (string)smpd_pmi.data["value"];

                    // Builds the reply header: dest, ctx_id and cmd_tag copy the request's src,
                    // ctx_key and tag, so the process can match the reply to its request.
                    smpd_id = string.Format("src=0 dest={0} ctx_id={1} tag=0 cmd_tag={2} ", smpd_pmi.data["src"], smpd_pmi.data["ctx_key"], smpd_pmi.data["tag"]);

                    switch((string)smpd_pmi.data["cmd"])
                    {
                        case "dbnext":
                            break;
                        case "dbfirst":
                            break;
                        case "init":
                            // For init, key carries the rank and value carries the group size
                            // passed to Init.
                            my_rank = Convert.ToInt32(key);
                            if (exit_info != null && my_rank < exit_info.Length)
                            {
                                exit_info[my_rank].pmi_init_called = true;

                                // If any rank has already exited without calling init, the job
                                // aborts. This rank's record gets the explanation, and the exited
                                // rank keeps any message it already had.
                                for (int i = 0; i < pmi.nproc; i++)
                                {
                                    if (exit_info[i].exited && !exit_info[i].pmi_init_called)
                                    {
                                        job_aborted_exit_code = -1;
                                        exit_info[my_rank].message = job_aborted_message = string.Format("Aborted because process {0} exited without calling PMI_Init()", i);
                                        if (exit_info[i].message == null)
                                            exit_info[i].message = "Process exited without calling PMI_Init";
                                        job_aborted_rank = my_rank;
                                        job_aborted = true;
                                        abort_job_event.Set();
                                        // Leaves only the scan; Init still runs and a success
                                        // result is still sent.
                                        break;
                                    }
                                }
                            }
                            pmi.Init(name, my_rank, Convert.ToInt32(_value));
                            smpd_pmi.SendResultMessage(client, smpd_id, true);
                            break;
                        case "finalize":
                            if (exit_info != null && my_rank < exit_info.Length)
                                exit_info[my_rank].pmi_finalize_called = true;
                            pmi.Finalize(name, Convert.ToInt32(key));
                            smpd_pmi.SendResultMessage(client, smpd_id, true);
                            break;
                        // No reply is sent. Setting abort_job_event makes each launched rank's
                        // watcher send its process an abort message.
                        case "abort_job":
                            job_aborted = true;
                            job_aborted_exit_code = Convert.ToInt32(smpd_pmi.data["exit_code"]);
                            job_aborted_message = (string)smpd_pmi.data["error"];
                            job_aborted_rank = Convert.ToInt32(smpd_pmi.data["rank"]);
                            // The rank comes from the request, so it is range-checked before
                            // exit_info is indexed.
                            if (exit_info != null && job_aborted_rank < exit_info.Length)
                            {
                                exit_info[job_aborted_rank].exit_code = job_aborted_exit_code;
                                exit_info[job_aborted_rank].message = job_aborted_message;
                            }
                            abort_job_event.Set();
                            break;
                        case "barrier":
                            pmi.KVS_Barrier(name, Convert.ToInt32(_value));
                            smpd_pmi.SendDBResultMessage(client, smpd_id, true);
                            break;
                        case "dbcreate":
                            name = pmi.KVS_Create();
                            smpd_pmi.SendDBResultMessage(client, smpd_id, true, name, null, null);
                            break;
                        case "dbdestroy":
                            pmi.KVS_Destroy(name);
                            smpd_pmi.SendDBResultMessage(client, smpd_id, true);
                            break;
                        case "dbput":
                            pmi.KVS_Put(name, key, _value);
                            smpd_pmi.SendDBResultMessage(client, smpd_id, true);
                            break;
                        case "dbget":
                            _value = pmi.KVS_Get(name, key);
                            smpd_pmi.SendDBResultMessage(client, smpd_id, true, null, null, _value);
                            break;
                        case "spawn":
                            {
                                int ncmds;
                                int i, j;
                                PMI_Keyval[][] info;
                                PMI_Keyval[] preput_info;
                                int preput_size;
                                string[] cmds;
                                string[][] argv;
                                int[] maxprocs;
                                int[] nkeyvals;
                                string[] errors;

                                // The counts arrive as strings. maxprocs and nkeyvals are
                                // space-separated lists with one entry per command.
                                ncmds = Convert.ToInt32((string)smpd_pmi.data["ncmds"]);
                                if (ncmds <= 0)
                                    break;
                                cmds = new string[ncmds];
                                argv = new string[ncmds][];
                                maxprocs = new int[ncmds];
                                for (i = 0; i < ncmds; i++)
                                    maxprocs[i] = 1; // handle the maxprocs not existing

                                // set the maxprocs
                                string[] maxprocs_list = ((string)smpd_pmi.data["maxprocs"]).Split(' ');
                                // List entries beyond ncmds are ignored; a shorter list leaves the
                                // remaining commands at the default.
                                for (i = 0; i < maxprocs_list.Length; i++)
                                {
                                    if (i < ncmds)
                                        maxprocs[i] = Convert.ToInt32(maxprocs_list[i]);
                                }

                                nkeyvals = new int[ncmds];
                                for (i = 0; i < ncmds; i++)
                                    nkeyvals[i] = 0; // handle the keyvals not existing

                                // set the nkeyvals
                                string[] nkeyvals_list = ((string)smpd_pmi.data["nkeyvals"]).Split(' ');
                                for (i = 0; i < nkeyvals_list.Length; i++)
                                {
                                    if (i < ncmds)
                                        nkeyvals[i] = Convert.ToInt32(nkeyvals_list[i]);
                                }

                                info = new PMI_Keyval[ncmds][];
                                // one error slot per spawnee rank, as the report below counts them
                                int nspawnees = 0;
                                // For example, maxprocs "2 3" gives five slots, so spawnee ranks 0
                                // to 4 can each report an error.
                                foreach (int n in maxprocs)
                                    nspawnees += n;
                                errors = new string[nspawnees];
                                for (i = 0; i < ncmds; i++)
                                {
                                    cmds[i] = (string)smpd_pmi.data[string.Format("cmd{0}", i)];
                                    // fill the argv
                                    argv[i] = SmpdPmi.ReadStrings((string)smpd_pmi.data[string.Format("argv{0}", i)]);

                                    int max_keyvals = nkeyvals[i];
                                    if (max_keyvals > 0)
                                    {
                                        info[i] = new PMI_Keyval[max_keyvals];
                                        // Each keyval entry holds three strings read in sequence,
                                        // with s advancing through them.
                                        string[] keyval_kvs = SmpdPmi.ReadKeyvals((string)smpd_pmi.data[string.Format("keyvals{0}", i)]);
                                        for (j = 0; j < max_keyvals; j++)
                                        {
                                            info[i][j] = new PMI_Keyval();
                                            int s = 0;
                                            info[i][j].key = SmpdPmi.ReadString(keyval_kvs[j], ref s);
                                            SmpdPmi.ReadString(keyval_kvs[j], ref s); // read and ignore the 'value' string
                                            info[i][j].val = SmpdPmi.ReadString(keyval_kvs[j], ref s);
                                        }
                                    }
                                    else
                                    {
                                        info[i] = null;
                                    }
                                }

                                preput_size = Convert.ToInt32((string)smpd_pmi.data["npreput"]);
                                if (preput_size > 0)
                                {
                                    preput_info = new PMI_Keyval[preput_size];
                                    string[] preput_list = SmpdPmi.ReadKeyvals((string)smpd_pmi.data["preput"]);
                                    for (i = 0; i < preput_size; i++)
                                    {
                                        preput_info[i] = new PMI_Keyval();
                                        int s = 0;
                                        preput_info[i].key = SmpdPmi.ReadString(preput_list[i], ref s);
                                        SmpdPmi.ReadString(preput_list[i], ref s); // read and ignore the 'value' string
                                        preput_info[i].val = SmpdPmi.ReadString(preput_list[i], ref s);
                                    }
                                }
                                else
                                {
                                    preput_info = null;
                                }

                                // The errors array starts all null, so any non-null slot after
                                // this call marks a spawnee that failed.
                                pmi.Spawn_multiple(cmds, argv, maxprocs, info, preput_info, errors, false);
                                StringBuilder error_message = new StringBuilder();
                                error_message.Append("Spawn failed:\n");

                                bool failed = false;
                                for (i = 0; i < errors.Length; i++)
                                {
                                    if (errors[i] != null)
                                    {
                                        error_message.AppendFormat("spawnee rank {0} failed, error: {1}\n", i, errors[i]);
                                        failed = true;
                                    }
                                }
                                if (failed)
                                {
                                    // the smpd result carries no text: the launcher prints it
                                    mpiexec.Write(error_message.ToString());
                                    smpd_pmi.SendResultMessage(client, smpd_id, false);
                                }
                                else
                                    smpd_pmi.SendResultMessage(client, smpd_id, true);
                            }
                            break;
                        case "done":
                            // The finally block closes the client again, which TcpClient permits.
                            client.Close();
                            return;
                        // A message with no cmd field lands here; the raw message is printed and
                        // the loop goes on.
                        case null:
                        case "":
                            mpiexec.WriteLine("Invalid smpd pmi command received");
                            smpd_pmi.Print();
                            break;
                        default:
                            mpiexec.WriteLine("Unknown smpd pmi command received");
                            smpd_pmi.Print();
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The process sees the end of the connection whether it ended, sent done or sent
                // a command that failed here.
                if (client != null)
                    client.Close();
            }
        }

        /// <summary>
        /// Packs per-spawnee errors into one space-separated string for a PMI reply. Each message
        /// becomes Base64 of its UTF-16 bytes, and a null or empty one becomes the word null. For
        /// example, {null, "x"} becomes "null eAA=". Base64 never contains a space, and a UTF-16
        /// message has an even byte count, so it never encodes to the unpadded four-letter token
        /// null, which would stand for three bytes.
        /// </summary>
        string SpawnErrorsToString(string[] errors)
        {
            // A null array yields an empty string.
            if (errors == null) return "";
            StringBuilder sb = new StringBuilder();
            int i;

            for (i=0; i<errors.Length; i++)
            {
                if (errors[i] == null || errors[i] == "")
                    sb.Append("null ");
                else
                    sb.AppendFormat("{0} ", Convert.ToBase64String(Encoding.Unicode.GetBytes(errors[i])));
            }
            string s = sb.ToString();
            // Removes the separator left after the last token.
            return s.TrimEnd(new char[]{' '});
        }

        /// <summary>
        /// Reverses SpawnErrorsToString into the caller's array. Tokens beyond errors.Length are
        /// dropped, and slots beyond the token count are set to null, so every slot of errors is
        /// overwritten. An empty message splits into one empty token, which also becomes null.
        /// </summary>
        public static void SpawnMessageStringToErrorStrings(string message, string[] errors)
        {
            string[] error_list = message.Split(' ');
            int size = error_list.Length;
            if (size > errors.Length)
                size = errors.Length;
            int i;
            for (i = 0; i < size; i++)
            {
                if (error_list[i] == "null" || error_list[i] == "")
                    errors[i] = null;
                else
                    errors[i] = Encoding.Unicode.GetString(Convert.FromBase64String(error_list[i]));
            }
            if (size < errors.Length)
            {
                for (i = size; i<errors.Length;i++)
                    errors[i] = null;
            }
        }

        /// <summary>
        /// Answers one PMI request received on the rank's session. result starts as a successful
        /// server reply, and each command fills in a name and data or swaps in the shared success
        /// reply. Any exception turns the reply into a failure that carries the exception text. The
        /// reply is sent before abort_job_event is set, so the process receives it ahead of the
        /// abort message that its watcher sends on the same session.
        /// </summary>
        void HandlePMICommand(PMI pmi, PMIMessage message, ClientSession session, LaunchNode mynode)
        {
            int i;

            PMIMessage result = new PMIMessage();
            result.data["success"] = "true";
            // Shared reply for commands whose only answer is success.
            PMIMessage success = new PMIMessage();
            success.pmi_type = "server";
            success.name = "result";
            success.data["success"] = "true";
            success.data["message"] = "success";
            result.pmi_type = "server";
            bool abort_job = false;

            try
            {
                switch (message.name)
                {
                    case "init":
                        {
                            // Marks this rank as initialized and aborts if some rank already
                            // exited without calling init. In that case the reply carries success
                            // false and the reason, but the init fields below are still filled in.
                            exit_info[mynode.iproc].pmi_init_called = true;
                            for (i = 0;i<pmi.nproc; i++)
                            {
                                if (exit_info[i].exited && !exit_info[i].pmi_init_called)
                                {
                                    job_aborted_exit_code = -1;
                                    exit_info[mynode.iproc].message = job_aborted_message = string.Format("Aborted because process {0} exited without calling PMI_Init()", i);
                                    if (exit_info[i].message == null)
                                        exit_info[i].message = "Process exited without calling PMI_Init";
                                    job_aborted_rank = mynode.iproc;
                                    job_aborted = true;
                                    abort_job = true;
                                    result.data["success"] = "false";
                                    result.data["message"] = exit_info[mynode.iproc].message;
                                    // Stops the scan at the first offending rank.
                                    break;
                                }
                            }

                            // The rank passed to Init comes from the request key, while the reply
                            // reports the launch node's rank.
                            pmi.Init(pmi.id, Convert.ToInt32((string)message.data["key"]), pmi.nproc);

                            result.name = "init";
                            result.data["size"] = pmi.nproc.ToString();
                            result.data["rank"] = mynode.iproc.ToString();
                            result.data["spawned"] = mynode.spawned.ToString();
                            result.data["id"] = pmi.id;
                            result.data["domain"] = pmi.domain;
                            result.data["appnum"] = mynode.appnum.ToString();
                        }
                        break;
                    case "finalize":
                        {
                            exit_info[mynode.iproc].pmi_finalize_called = true;
                            pmi.Finalize(pmi.id, Convert.ToInt32((string)message.data["rank"]));

                            result = success;
                        }
                        break;
                    case "size":
                        result.name = "size";
                        result.data["size"] = pmi.nproc.ToString();
                        break;
                    case "rank":
                        result.name = "rank";
                        result.data["rank"] = mynode.iproc.ToString();
                        break;
                    case "universe":
                        result.name = "universe";
                        result.data["universe"] = "-1";
                        break;
                    case "appnum":
                        result.name = "appnum";
                        result.data["appnum"] = mynode.appnum.ToString();
                        break;
                    case "publish":
                        pmi.Publish_name((string)message.data["name"], (string)message.data["port"]);
                        result = success;
                        break;
                    case "unpublish":
                        pmi.Unpublish_name((string)message.data["name"]);
                        result = success;
                        break;
                    case "lookup":
                        result.name = "lookup";
                        result.data["port"] = pmi.Lookup_name((string)message.data["name"]);
                        break;
                    case "id":
                        result.name = "id";
                        result.data["id"] = pmi.id;
                        break;
                    case "domain":
                        result.name = "domain";
                        result.data["domain"] = pmi.domain;
                        break;
                    case "id_maxlen":
                        result.name = "id_maxlen";
                        result.data["id_maxlen"] = PMI.ID_MAXLEN.ToString();
                        break;
                    case "barrier":
                        pmi.Barrier();
                        result = success;
                        break;
                    case "clique_size":
                        result.name = "clique_size";
                        result.data["clique_size"] = CountClique(mynode.clique).ToString();
                        break;
                    case "clique":
                        result.name = "clique";
                        string[] list = ParseClique(mynode.clique);
                        // num_ranks is stored as an integer, while the rank entries are stored as
                        // strings.
                        result.data["num_ranks"] = list.Length;
                        for (i = 0; i < list.Length; i++)
                            result.data[string.Format("rank{0}", i)] = list[i];
                        break;
                    case "abort":
                        job_aborted_exit_code = Convert.ToInt32((string)message.data["exit code"]);
                        job_aborted_message = (string)message.data["message"];
                        job_aborted_rank = Convert.ToInt32((string)message.data["rank"]);
                        job_aborted = true;
                        // The rank comes from the request, so it is bounds-checked. abort_job
                        // defers the event until after the reply has been sent.
                        if (exit_info != null && job_aborted_rank < exit_info.Length)
                        {
                            exit_info[job_aborted_rank].exit_code = job_aborted_exit_code;
                            exit_info[job_aborted_rank].message = job_aborted_message;
                        }

                        abort_job = true;
                        break;
                    case "name_maxlen":
                        result.name = "name_maxlen";
                        result.data["name_maxlen"] = PMI.NAME_MAXLEN.ToString();
                        break;
                    case "key_maxlen":
                        result.name = "key_maxlen";
                        result.data["key_maxlen"] = PMI.KEY_MAXLEN.ToString();
                        break;
                    case "value_maxlen":
                        result.name = "value_maxlen";
                        result.data["value_maxlen"] = PMI.VALUE_MAXLEN.ToString();
                        break;
                    case "create":
                        result.name = "created";
                        result.data["name"] = pmi.KVS_Create();
                        break;
                    case "destroy":
                        pmi.KVS_Destroy((string)message.data["name"]);
                        result = success;
                        break;
                    case "put":
                        pmi.KVS_Put((string)message.data["kvs"], (string)message.data["key"], (string)message.data["value"]);
                        result = success;
                        break;
                    case "commit":
                        result = success;
                        break;
                    case "get":
                        result.name = "get";
                        result.data["value"] = pmi.KVS_Get((string)message.data["kvs"], (string)message.data["key"]);
                        break;
                    case "iter_first":
                        {
                            result.name = "iter";
                            PMI_Keyval info = pmi.Iter_first();
                            if (info != null)
                            {
                                result.data["key"] = info.key;
                                result.data["value"] = info.val;
                            }
                            else
                            {
                                result.data["key"] = null;
                                result.data["value"] = null;
                            }
                        }
                        break;
                    case "iter":
                        {
                            result.name = "iter";
                            PMI_Keyval info = pmi.Iter_next();
                            if (info != null)
                            {
                                result.data["key"] = info.key;
                                result.data["value"] = info.val;
                            }
                            else
                            {
                                result.data["key"] = null;
                                result.data["value"] = null;
                            }
                        }
                        break;
                    case "spawn":
                        {
                            int j;
                            int max_processes;
                            int commands_count;
                            int preput_size;
                            string[] cmds;
                            string[][] argv;
                            int[] maxprocs;
                            PMI_Keyval[][] info;
                            PMI_Keyval[] preput_info;
                            string[] errors;
                            bool quiet;

                            max_processes = 0;
                            // On this path the spawn counts arrive as boxed ints, unlike the
                            // string fields of the smpd path, so these casts need int values.
                            commands_count = (int)message.data["commands_count"];
                            if (commands_count <= 0)
                                break;
                            cmds = new string[commands_count];
                            argv = new string[commands_count][];
                            maxprocs = new int[commands_count];
                            info = new PMI_Keyval[commands_count][];
                            for (i = 0; i < commands_count; i++)
                            {
                               cmds[i] = (string)message.data[string.Format("exe{0}", i)];
                               maxprocs[i] = (int)message.data[string.Format("maxproc{0}", i)];
                               // max_processes totals maxprocs so that there is one error slot per
                               // spawnee; maxprocs 2 and 3 give 5 slots.
                               max_processes += maxprocs[i];
                               int args_count = (int)message.data[string.Format("args{0}_count", i)];
                               if (args_count > 0)
                               {
                                   argv[i] = new string[args_count];
                                   for (j=0; j<args_count; j++)
                                       argv[i][j] = (string)message.data[string.Format("args{0}_arg{1}", i, j)];
                               }
                               else
                               {
                                   argv[i] = null;
                               }
                               int keyvals_count = (int)message.data[string.Format("keyvals{0}_count", i)];
                               if (keyvals_count > 0)
                               {
                                   info[i] = new PMI_Keyval[keyvals_count];
                                   for (j=0; j<keyvals_count; j++)
                                   {
                                       info[i][j] = new PMI_Keyval();
                                       info[i][j].key = (string)message.data[string.Format("keyvals{0}_key{1}", i, j)];
                                       info[i][j].val = (string)message.data[string.Format("keyvals{0}_value{1}", i, j)];
                                   }
                               }
                               else
                                   info[i] = null;
                            }
                            preput_size = (int)message.data["preput_count"];
                            if (preput_size > 0)
                            {
                                preput_info = new PMI_Keyval[preput_size];
                                for (i = 0; i<preput_size; i++)
                                {
                                    preput_info[i] = new PMI_Keyval();
                                    preput_info[i].key = (string)message.data[string.Format("preput_key{0}", i)];
                                    preput_info[i].val = (string)message.data[string.Format("preput_value{0}", i)];
                                }
                            }
                            else
                                preput_info = null;
                            quiet = (bool)message.data["quiet"];
                            errors = new string[max_processes];
                            for (i = 0; i<max_processes; i++)
                                errors[i] = null;

                            pmi.Spawn_multiple(cmds, argv, maxprocs, info, preput_info, errors, quiet);
                            bool failed = false;
                            for (i=0; i<errors.Length; i++)
                            {
                                if (errors[i] != null)
                                    failed = true;
                            }
                            // The encoded errors go into the message field, in the form that
                            // SpawnMessageStringToErrorStrings reads back.
                            if (failed)
                            {
                                result.data["message"] = SpawnErrorsToString(errors);
                            }
                        }
                        break;
                    default:
                        result.name = "result";
                        result.data["success"] = "false";
                        result.data["message"] = string.Format("unknown pmi command: {0}", message.name);
                        break;
                }
            }
            catch(Exception ex)
            {
                // A fresh message replaces any partly filled reply, so nothing from the failed
                // command is sent.
                result = new PMIMessage();
                result.name = "result";
                result.pmi_type = "server";
                result.data["success"] = "false";
                result.data["message"] = ex.Message;
            }
            session.SendMessage(result);
            if (abort_job)
                abort_job_event.Set();
        }

        /// <summary>
        /// Runs one rank from connection to exit. It connects, waits at the barrier with its
        /// sibling workers, and launches the process with PMI settings in its environment, starting
        /// the smpd PMI thread. On a good launch it starts an abort watcher and, for rank 0, the
        /// input relay and queue watcher. It then relays messages until the process exits, shuts
        /// down its helper threads and sends Quit on the session. Exceptions are recorded in the
        /// rank's exit_info unless the job has already aborted.
        /// </summary>
        public void deinopm_thread_fn()
        {
            LaunchNode mynode = null;
            Message current_message = null;
            try 
            {
                string start_error;
                ClientSession session;
                LaunchMessage launch_message;
                ResultMessage result_message;
                QuitMessage quit_message;
                PMI pmi;
                AbortWatcherArg abort_arg;
                Thread pmi_thread;
                Thread abort_thread;
                Thread queue_watcher_thread;
                bool exited;
                int i;
                bool pmi_thread_stopped = false;

                mynode = (LaunchNode)thread_param_queue.Dequeue();
                pmi = mynode.pmi;

                start_error = null;
                session = null;
                try
                {
                    // A local launch starts a local process manager and connects to the port it
                    // returns; otherwise the node's host, port and credentials are used.
                    if (mpiexec.global_options.localonly || mynode.launch_local)
                    {
                        int port = PelritorPMUtil.StartLocalPM(mpiexec, mynode.private_key);
                        session = new ClientSession(port, mynode.private_key);
                    }
                    else
                    {
                        session = new ClientSession(mynode.hostname, mynode.port, mynode.phrase, mynode.private_key, mynode.credential);
                    }
                }
                catch (Exception ex)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(ex.Message);
                    // Any extra details attached to the exception are appended as key=value lines.
                    foreach (string key in ex.Data.Keys)
                    {
                        sb.AppendFormat("\r\n{0}={1}", key, ex.Data[key]);
                    }
                    start_error = sb.ToString();
                }
                // the threads of the group add at the same time
                lock(client_list)
                {
                    client_list.Add(session);
                }

                bool ready = false;
                // The lock is on the type, so it also serializes with workers of other groups. For
                // example, with three nodes the count goes 2, 1, 0: only the third worker sets
                // connected_event, and the first two wait for it.
                lock(typeof(ProcessGroup))
                {
                    num_connecting--;
                    if (start_error != null)
                        connection_failed = true;
                    if (num_connecting < 1)
                        ready = true;
                }
                // Every worker passes this point only after all have tried to connect, so
                // connection_failed is final when it is read below.
                if (ready)
                    connected_event.Set();
                else
                    connected_event.WaitOne();

                // This rank's own connection failed: the reason is recorded, error is marked, and
                // StartGroup's wait is released.
                if (start_error != null)
                {
                    // The message names the credential's account when one is given, and the
                    // current user otherwise.
                    exit_info[mynode.iproc].message = string.Format("Unable to establish a secure connection to host '{0}' for rank {1} using user account '{2}'\nError: {3}\n",
                        mynode.hostname, mynode.iproc, mynode.credential != null ? mynode.credential.Account : Environment.UserName, start_error);
                    exit_info[mynode.iproc].error = -1;
                    exit_info[mynode.iproc].running_or_error_event.Set();
                    if (mpiexec.global_options.use_output_queue)
                        mpiexec.global_options.output_queue.Enqueue(Thread.CurrentThread);
                    return;
                }

                // Another rank failed to connect, so this rank sends Quit without launching and
                // leaves error at 0.
                if (connection_failed)
                {
                    quit_message = new QuitMessage();
                    session.SendMessage(quit_message);
                    if (mpiexec.global_options.use_output_queue)
                        mpiexec.global_options.output_queue.Enqueue(Thread.CurrentThread);
                    exit_info[mynode.iproc].running_or_error_event.Set();
                    return;
                }

                // Copies the node's launch settings; map and env entries are copied key by key.
                launch_message = new LaunchMessage();
                launch_message.path = mynode.path;
                if (mynode.map != null)
                {
                    foreach (string letter in mynode.map.Keys)
                        launch_message.map[letter] = mynode.map[letter];
                }
                launch_message.dir = mynode.dir;
                launch_message.exe = mynode.exe;
                if (mynode.args != null)
                {
                    foreach (string launch_arg in mynode.args)
                        launch_message.args.Add(launch_arg);
                }
                if (mynode.env != null)
                {
                    foreach (string key in mynode.env.Keys)
                        launch_message.env[key] = mynode.env[key];
                }
                launch_message.priority_class = mynode.priority_class;
                launch_message.priority_thread = mynode.priority_thread;

                TcpListener listener = null;
                // Port 0 lets the system pick a free port, which the process learns from PMI_PORT.
                listener = new TcpListener(System.Net.IPAddress.Any, 0);
                listener.Start();

                if (mynode.spawned)
                    launch_message.env["PMI_SPAWN"] = "1";
                // These variables give the process its rank, size, clique, app number, domain and
                // KVS name, plus the host and port where pmi_thread_fn listens.
                launch_message.env["PMI_RANK"] = mynode.iproc.ToString();
                launch_message.env["PMI_SIZE"] = mynode.nproc.ToString();
                launch_message.env["PMI_CLIQUE"] = mynode.clique;
                launch_message.env["PMI_APPNUM"] = mynode.appnum.ToString();
                launch_message.env["PMI_DOMAIN"] = pmi.domain;
                launch_message.env["PMI_KVS"] = pmi.id;
                launch_message.env["PMI_HOST"] = System.Net.Dns.GetHostName();
                launch_message.env["PMI_PORT"] = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port.ToString();
                launch_message.env["PMI_SMPD_ID"] = mynode.iproc.ToString();
                launch_message.env["PMI_SMPD_KEY"] = mynode.iproc.ToString();
                launch_message.env["PMI_KEY"] = mynode.iproc.ToString();

                PMIClientArg arg = null;
                arg = new PMIClientArg();
                arg.pmi = pmi;
                arg.listener = listener;
                // This is the host the process runs on; AcceptFrom accepts only that host's
                // addresses or loopback.
                arg.host = mpiexec.global_options.localonly || mynode.launch_local ? System.Net.Dns.GetHostName() : mynode.hostname;
                arg.connected = false;
                pmi_queue.Enqueue(arg);
                ThreadStart pmi_thread_start = new ThreadStart(pmi_thread_fn);
                pmi_thread = new Thread(pmi_thread_start);
                pmi_thread.Start();

                session.SendMessage(launch_message);

                // The first reply must be a ResultMessage; any other type makes the cast throw,
                // and the outer catch handles it.
                result_message = (ResultMessage)session.NextMessage();
                if (!result_message.success)
                {
                    exit_info[mynode.iproc].message = string.Format("launch failed: {0}\n", result_message.message);
                    exit_info[mynode.iproc].error = -1;
                    exit_info[mynode.iproc].running_or_error_event.Set();
                    // A spawned rank whose launch fails does not abort the job; its failure stays
                    // in exit_info.
                    if (!mynode.spawned)
                    {
                        job_aborted = true;
                        abort_job_event.Set();
                    }
                    // If the process never connected, stopping the listener makes AcceptFrom
                    // throw, and Abort covers a thread not yet inside Accept. Join then waits for
                    // the PMI thread to end in every case.
                    if (!arg.connected)
                    {
                        listener.Stop();
                        pmi_thread.Abort();
                    }
                    pmi_thread.Join();
                    pmi_thread_stopped = true;
                }
                else
                {
                    // Signaled before the watchers start, so StartGroup can return while this rank
                    // keeps running.
                    exit_info[mynode.iproc].running_or_error_event.Set();

                    queue_watcher_thread = null;
                    abort_arg = new AbortWatcherArg(session);
                    abort_arg.Rank = mynode.iproc;
                    abort_thread_param_queue.Enqueue(abort_arg);
                    ThreadStart abort_thread_start = new ThreadStart(abort_job_watcher_fn);
                    abort_thread = new Thread(abort_thread_start);
                    abort_thread.Start();
                    // Only rank 0's session receives standard input and gets the queue watcher.
                    // The shared input relay is started only if it is not already running.
                    if (mynode.iproc == 0)
                    {
                        mpiexec.input.AddClient(session);
                        if (!mpiexec.input.IsRunning)
                        {
                            if (mpiexec.global_options.use_output_queue)
                                mpiexec.input.Start();
                            else
                                mpiexec.input.Start(Console.In);
                        }

                        ThreadStart queue_watcher_thread_start = new ThreadStart(print_queues_watcher_fn);
                        queue_watcher_thread = new Thread(queue_watcher_thread_start);
                        queue_watcher_thread.Start();
                    }
                    exited = false;
                    while (!exited)
                    {
                        current_message = session.NextMessage();
                        switch (current_message.MessageType)
                        {
                            case "input_output":
                                InputOutputMessage io_message = (InputOutputMessage)current_message;
                                switch (io_message.io_type)
                                {
                                    case InputOutputMessage.IO_Type.OUTPUT:
                                        mpiexec.Write(io_message.Buffer); break;
                                    case InputOutputMessage.IO_Type.ERROR:
                                        mpiexec.WriteError(io_message.Buffer); break;
                                }
                                break;
                            case "exit":
                                ProcessExitMessage pm = (ProcessExitMessage)current_message;
                                // The latest nonzero exit code from any rank becomes the group's
                                // exit_code.
                                exit_info[mynode.iproc].exit_code = pm.exit_code;
                                exit_info[mynode.iproc].exited = true;
                                if (exit_info[mynode.iproc].message == null)
                                    exit_info[mynode.iproc].message = pm.message;
                                if (pm.exit_code != 0) exit_code = pm.exit_code;
                                // Only the first abort decision counts. Until then, each exit is
                                // checked against the PMI rule: a rank that calls init must also
                                // call finalize, and either every rank calls init or none does.
                                if (!job_aborted)
                                {
                                    if (exit_info[mynode.iproc].pmi_init_called)
                                    {
                                        // Init without finalize aborts the job.
                                        if (!exit_info[mynode.iproc].pmi_finalize_called)
                                        {
                                            job_aborted_exit_code = -1;
                                            exit_info[mynode.iproc].message = job_aborted_message = "Process exited without calling PMI_Finalize()";
                                            job_aborted_rank = mynode.iproc;
                                            job_aborted = true;
                                            abort_job_event.Set();
                                        }
                                        else
                                        {
                                            // This rank finalized cleanly, so the loop looks for
                                            // another rank that exited without making both calls.
                                            for (i = 0; i < mynode.nproc; i++)
                                            {
                                                if (exit_info[i].exited && (!exit_info[i].pmi_init_called || !exit_info[i].pmi_finalize_called))
                                                {
                                                    job_aborted_exit_code = -1;
                                                    exit_info[mynode.iproc].message = job_aborted_message = string.Format("Process called PMI_Init/Finalize() while process {0} never called PMI_Init", i);
                                                    if (exit_info[i].message == null)
                                                        exit_info[i].message = "Process exited without calling PMI_Init";
                                                    job_aborted_rank = mynode.iproc;
                                                    job_aborted = true;
                                                    abort_job_event.Set();
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else if (exit_info[mynode.iproc].pmi_finalize_called)
                                    {
                                        job_aborted_exit_code = -1;
                                        exit_info[mynode.iproc].message = job_aborted_message = "Process exited after calling PMI_Finalize() without previously calling PMI_Init()";
                                        job_aborted_rank = mynode.iproc;
                                        job_aborted = true;
                                        abort_job_event.Set();
                                    }
                                    else
                                    {
                                        // This rank never used PMI, so the job aborts only if some
                                        // other rank has called init; a job in which no rank uses
                                        // PMI ends normally.
                                        for (i = 0; i < mynode.nproc; i++)
                                        {
                                            if (exit_info[i].pmi_init_called)
                                            {
                                                job_aborted_exit_code = -1;
                                                exit_info[mynode.iproc].message = job_aborted_message = "Process exited without calling PMI_Init()";
                                                job_aborted_rank = mynode.iproc;
                                                job_aborted = true;
                                                abort_job_event.Set();
                                                break;
                                            }
                                        }
                                    }
                                }
                                exited = true;
                                break;
                            case "pmi":
                                // The process is using PMI over the session, so the TCP PMI path
                                // is shut down once, before the first request is handled.
                                if (!pmi_thread_stopped)
                                {
                                    if (!arg.connected)
                                    {
                                        listener.Stop();
                                    }
                                    pmi_thread.Abort();
                                    pmi_thread.Join();
                                    pmi_thread_stopped = true;
                                }
                                HandlePMICommand(pmi, (PMIMessage)current_message, session, mynode);
                                break;
                            case "active":
                                ActiveMessage active = (ActiveMessage)current_message;
                                // Collates replies to print_queues_watcher_fn's requests. The
                                // counter is set to nproc on the first reply and counted down; at
                                // 0 the dumps are printed in rank order. With nproc 3 it goes 3 to
                                // 2, then 1, then 0, and prints once. The type lock is needed
                                // because every rank's worker updates the same counter and table.
                                if (active.name == "queues")
                                {
                                    lock(typeof(ProcessGroup))
                                    {
                                        if (num_queue_messages_outstanding == 0)
                                            num_queue_messages_outstanding = mynode.nproc;
                                        num_queue_messages_outstanding--;
                                        if ((string)active.data["success"] == "true" && active.data["data"] != null)
                                        {
                                            queue_messages[mynode.iproc] = (string)active.data["data"];
                                        }
                                        else
                                            queue_messages[mynode.iproc] = string.Format("Process {0}: error retreiving queues", mynode.iproc);
                                        if (num_queue_messages_outstanding == 0)
                                        {
                                            mpiexec.WriteLine();
                                            for (i = 0; i < mynode.nproc; i++)
                                            {
                                                // Hashtable returns null for a rank with no stored
                                                // reply, and that rank is skipped.
                                                if (queue_messages[i] != null)
                                                    mpiexec.WriteLine((string)queue_messages[i]);
                                            }
                                            queue_messages.Clear();
                                        }
                                    }
                                }
                                // Same collation for history dumps, using its own counter and
                                // table.
                                if (active.name == "history")
                                {
                                    lock(typeof(ProcessGroup))
                                    {
                                        if (num_history_messages_outstanding == 0)
                                            num_history_messages_outstanding = mynode.nproc;
                                        num_history_messages_outstanding--;
                                        if ((string)active.data["success"] == "true" && active.data["data"] != null)
                                        {
                                            history_messages[mynode.iproc] = (string)active.data["data"];
                                        }
                                        else
                                            history_messages[mynode.iproc] = string.Format("Process {0}: error retreiving history", mynode.iproc);
                                        if (num_history_messages_outstanding == 0)
                                        {
                                            mpiexec.WriteLine();
                                            for (i = 0; i < mynode.nproc; i++)
                                            {
                                                if (history_messages[i] != null)
                                                    mpiexec.WriteLine((string)history_messages[i]);
                                            }
                                            history_messages.Clear();
                                        }
                                    }
                                }
                                break;
                            default:
                                mpiexec.WriteLine("unexpected {0} message received", current_message.MessageType);
                                break;
                        }
                    }

                    // If the process never sent a session PMI message, the TCP PMI thread is shut
                    // down here the same way.
                    if (!pmi_thread_stopped)
                    {
                        if (!arg.connected)
                        {
                            listener.Stop();
                            pmi_thread.Abort();
                        }
                        pmi_thread.Join();
                        pmi_thread_stopped = true;
                    }
                    if (mynode.iproc == 0)
                        mpiexec.input.RemoveClient(session);
                    // Releases the abort watcher; if the job has aborted, the watcher still sends
                    // its abort message before ending.
                    abort_arg.stop_event.Set();
                    abort_thread.Join();
                    if (queue_watcher_thread != null)
                    {
                        // The queue watcher exists only for rank 0, so it is ended and joined only
                        // when it was created.
                        print_queues_exit_event.Set();
                        queue_watcher_thread.Join();
                    }
                }

                // Both the failed-launch and normal paths end here: a Quit is sent, one reply is
                // read and discarded, then a second Quit is sent, and any failure of the second
                // send is ignored.
                quit_message = new QuitMessage();
                session.SendMessage(quit_message);
                session.NextMessage();

                try
                {
                    quit_message = new QuitMessage();
                    session.SendMessage(quit_message);
                }
                catch{}
            }
			catch(Exception ex)
			{
				// Exceptions raised after the job has aborted are not recorded.
				if (!job_aborted)
				{
                    // With a node, the failure is stored for that rank and StartGroup's wait is
                    // released. Without one, the thread failed before getting its node, so the
                    // error is printed and the job aborts.
                    if (mynode != null)
                    {
                        exit_info[mynode.iproc].message = string.Format("Exception caught in process thread #{0}: {1}\nStack trace:\n{2}",
                            mynode.iproc, ex.Message, ex.StackTrace);
                        if (current_message != null)
                            exit_info[mynode.iproc].message += string.Format("\nLast message type: {0}", current_message.MessageType);
						exit_info[mynode.iproc].error = -1;
                        exit_info[mynode.iproc].running_or_error_event.Set();
                    }
                    else
                    {
                        mpiexec.WriteLine("Exception caught in process thread: {0}", ex.Message);
                        mpiexec.WriteLine("Stack trace:");
					    mpiexec.WriteLine(ex.StackTrace);
                        if (current_message != null)
                            mpiexec.WriteLine("Last message type: {0}", current_message.MessageType);
                        job_aborted = true;
				        abort_job_event.Set();
                    }
				}
			}
            // Each exit path enqueues this thread once; the early returns above enqueue it
            // themselves and never reach this line.
            if (mpiexec.global_options.use_output_queue && mpiexec.global_options.output_queue != null)
                mpiexec.global_options.output_queue.Enqueue(Thread.CurrentThread);
        }
        
        /// <summary>
        /// After timeout seconds it records the timeout message, calls Kill twice with shrinking
        /// pauses, then ends the process. With timeout 10: the Kill at 10 s signals the abort (if
        /// none happened yet), the Kill at 15 s aborts the workers still alive, and the process
        /// exits with -1 at 17.5 s. WaitForGroupExit aborts this thread if the group finishes
        /// first, and the catch absorbs that.
        /// </summary>
        public void TimeoutThread()
        {
            try
            {
                Thread.Sleep(timeout*1000);
                job_timedout_message = string.Format("Timeout of {0} seconds expired", timeout);
                Kill();
                Thread.Sleep(timeout*500);
                Kill();
                Thread.Sleep(timeout*250);
                Environment.Exit(-1);
            }
            catch
            {}
        }

        /// <summary>
        /// Prints the recorded message of every rank whose error is nonzero, one output line per
        /// line of the message. It does nothing before StartGroup has sized exit_info.
        /// </summary>
        public void PrintStartErrors()
        {
            if (exit_info == null)
                return;

            int i;
            string[] lines;
            string message;
            for (i=0; i<exit_info.Length; i++)
            {
                if (exit_info[i] != null && exit_info[i].error != 0 && exit_info[i].message != null)
                {
                    message = exit_info[i].message;
                    lines = message.Split('\n');
                    foreach (string line in lines)
                        mpiexec.WriteLine(line);
	            }
            }
        }

        /// <summary>
        /// Fills errors by rank with start-failure messages, using null for ranks that started.
        /// Caller slots beyond exit_info are set to null. StartGroup must already have allocated
        /// exit_info and every record in it.
        /// </summary>
        public void GetStartErrors(string[] errors)
        {
            int i;
            int size = errors.Length;
            if (exit_info.Length < size)
                size = exit_info.Length;
            for (i=0; i<size; i++)
            {
                if (exit_info[i].error != 0 && exit_info[i].message != null)
                    errors[i] = exit_info[i].message;
                else
                    errors[i] = null;
            }
            if (size < errors.Length)
            {
                for (i = size; i<errors.Length;i++)
                    errors[i] = null;
            }
        }

        /// <summary>
        /// Starts one worker per node and blocks until each rank has launched or failed, returning
        /// false if any rank recorded an error. The first node's nproc sizes exit_info and pmi, so
        /// every node is expected to share that nproc and to have a distinct iproc below it. A null
        /// list returns true at once; an empty list starts nothing and returns true.
        /// </summary>
        public bool StartGroup(ArrayList nodes)
        {
            if (nodes == null)
                return true;

            threads = new ArrayList();

            // Must be set before any worker starts, because each worker decrements it at the
            // barrier.
            num_connecting = nodes.Count;
            if (nodes.Count > 0)
            {
                // Adds this group's size to the running total across all groups.
                mpiexec.TotalNumProcs += ((LaunchNode)nodes[0]).nproc;
                pmi.nproc = ((LaunchNode)nodes[0]).nproc;
                exit_info = new ExitInfo[((LaunchNode)nodes[0]).nproc];
            }
            foreach (LaunchNode node in nodes)
            {
                exit_info[node.iproc] = new ExitInfo();
                exit_info[node.iproc].rank = node.iproc;
                exit_info[node.iproc].host = node.hostname;
                node.pmi = pmi;
                // Every node is queued and every thread created before any thread starts.
                thread_param_queue.Enqueue(node);
                ThreadStart pThreadStart = new ThreadStart(deinopm_thread_fn);
                Thread aThread = new Thread(pThreadStart);
                threads.Add(aThread);
            }

            foreach (Thread aThread in threads)
            {
                aThread.Start();
            }

            if (nodes.Count > 0 && timeout > 0)
            {
                ThreadStart ts = new ThreadStart(TimeoutThread);
                timeout_thread = new Thread(ts);
                timeout_thread.Start();
            }

            bool start_ok = true;
            // Waits on every rank rather than stopping at the first failure, so every outcome is
            // recorded before returning.
            foreach(LaunchNode node in nodes)
            {
                exit_info[node.iproc].running_or_error_event.WaitOne();
                if (exit_info[node.iproc].error != 0)
                    start_ok = false;
            }
            return start_ok;
        }

        /// <summary>
        /// Joins every worker, stops the timeout thread and, for an aborted job, prints the
        /// per-rank report. The mutex and already_waited make repeated or concurrent calls wait for
        /// the first call to finish, then simply return exit_code.
        /// </summary>
        public int WaitForGroupExit()
        {
            wait_for_exit_mutex.WaitOne();

            if (!already_waited)
            {
                int i;

                if (threads != null)
                {
                    for (i = 0; i < threads.Count; i++)
                    {
                        ((Thread)threads[i]).Join();
                    }

                    threads = null;
                }
                if (timeout_thread != null)
                {
                    timeout_thread.Abort();
                    timeout_thread = null;
                }

                // An aborted job reports job_aborted_exit_code instead of the latest rank exit
                // code.
                if (job_aborted)
                {
                    bool print_message = true;

                    // QuietAbort or an earlier report suppresses printing, and the flag is set in
                    // either case.
                    if (job_abort_printed)
                        print_message = false;
                    job_abort_printed = true;

                    if (print_message)
                    {
                        mpiexec.WriteLine();
                        mpiexec.WriteLine("job aborted:");
                        // A timeout prints only its own message instead of the per-rank table.
                        if (job_timedout_message != null)
                        {
                            mpiexec.WriteLine(job_timedout_message);
                        }
                        else
                        {
                            mpiexec.WriteLine("process: node: exit code[: error message]");
                            for (i = 0; i < pmi.nproc; i++)
                            {
                                // A rank without an ExitInfo record is listed as unknown.
                                if (exit_info[i] != null)
                                {
                                    if (exit_info[i].message != null)
                                        mpiexec.WriteLine("{0}: {1}: {2}: {3}", exit_info[i].rank, exit_info[i].host, exit_info[i].exit_code, exit_info[i].message);
                                    else
                                        mpiexec.WriteLine("{0}: {1}: {2}", exit_info[i].rank, exit_info[i].host, exit_info[i].exit_code);
                                }
                                else
                                {
                                    mpiexec.WriteLine("{0}: unknown exit status", i);
                                }
                            }
                        }
                    }
                    exit_code = job_aborted_exit_code;
                }
                already_waited = true;
            }

            wait_for_exit_mutex.ReleaseMutex();

            return exit_code;
        }

        /// <summary>
        /// The first call only marks the job aborted and signals abort_job_event, so the watchers
        /// send their abort messages. Any later call, made with job_aborted already set, aborts and
        /// joins each worker thread that is still alive.
        /// </summary>
        public void Kill()
        {
            if (job_aborted)
            {
                if (threads != null)
                {
                    foreach(Thread t in threads)
                    {
                        if (t.IsAlive)
                        {
                            try
                            {
                                t.Abort();
                                t.Join();
                            }
                            catch {}
                        }
                    }
                }
            }
            else
            {
                job_aborted = true;
                abort_job_event.Set();
            }
        }

        /// <summary>
        /// Prints rank, host and exit code for each slot; a rank that never reported an exit shows
        /// -1.
        /// </summary>
        public void PrintExitCodes()
        {
            if (exit_info == null)
                return;

            for (int i = 0; i < exit_info.Length; i++)
                mpiexec.WriteLine("{0}: {1}: {2}", i, exit_info[i].host, exit_info[i].exit_code);
        }
    }
}
