/*
 * Starts a requested program on this host for a remote session and relays its traffic back.
 * LaunchProcess builds the command line, environment and priorities, opens a TCP listener for PMI,
 * starts the process with redirected streams, and then starts helper threads: a PMI forwarder, one
 * reader per redirected stream (each with its own coalescer), and a process waiter. Each helper
 * takes its argument object from a shared queue that LaunchProcess fills just before starting it,
 * and every helper blocks on ready_event until LaunchProcess has sent its ResultMessage. Every
 * send on a session happens under session_mutex, so messages from different threads never
 * interleave. GetLaunchInfo, MapDrives and CheckDlls check an executable, its working directory
 * and its DLLs without launching it, and GetHostInfo reports facts about this machine.
 */
namespace PrilaBex {
    using System;
    using System.IO;
    using System.Threading;
    using System.Diagnostics;
    using System.EnterpriseServices;
    using System.Net;
    using System.Net.Sockets;
    using System.Net.NetworkInformation;
    using System.Management;

    public partial class PelritorPM_Shell
    {
        /// <summary>
        /// Relays PMI traffic between the launched process and the session. It accepts a single
        /// connection from the child, then forwards each message it reads to arg.session. The loop
        /// has no normal exit: an exception from accept, read or send (including an Abort from
        /// process_waiter_thread_fn) ends the thread and closes the client.
        /// </summary>
        private static void pmi_forwarder_thread_fn() {
            TcpListener listener = null;
            TcpClient client = null;
            try {
                // LaunchProcess enqueues exactly one PMIServerArg before starting this thread, so
                // this Dequeue always finds the matching argument.
                PMIServerArg arg = (PMIServerArg)pmi_queue.Dequeue();
                listener = arg.listener;
                // the process runs on this host
                client = ProcessGroup.AcceptFrom(listener, Dns.GetHostName());
                client.NoDelay = true;
                // we only support one connection. PMI has no provisions for disconnecting, so there's no reason to accept again
                arg.connected = true;
                listener.Stop();
                listener = null;
                arg.pmi_session = new ServerSession(client, true);
                // let the io threads know we've established a connection and they can send/receive output
                arg.ready_event.WaitOne();
                // until the application side of PMI has exited, forward messages
                while(true) {
                    // NextMessage blocks until the child sends something. When the connection
                    // closes it throws, and that is how this loop ends.
                    Message msg = arg.pmi_session.NextMessage();
                    // init needs to include an arg with info about where to connect for receiving work requests
                    // use this to establish a connection with the active PM's Session object for forwarding work reqs
                    try {
                        // Any bad cast, missing key or unparsable port is swallowed, so the
                        // message is still forwarded below. For example, an init message with
                        // active_port "5000" opens a ClientSession to port 5000 on active_host.
                        if (((PMIMessage)msg).name == "init") {
                            string host = (string)((PMIMessage)msg).data["active_host"];
                            int port = System.Convert.ToInt32((string)((PMIMessage)msg).data["active_port"]);
                            arg.active_session = new ClientSession(host, port, false);
                        }
                    } catch {}
                    
                    // The session is shared with the output, waiter and launch code, so every
                    // writer must hold session_mutex.
                    lock(session_mutex) {
                        arg.session.SendMessage(msg);
                    }
                }
            } catch (System.Exception) {
                if (client != null) {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Batches the characters that output_thread_fn collects into InputOutputMessages.
        /// wait_event[0] signals that new data is present and wait_event[1] signals end of stream,
        /// so WaitAny wakes on either. The shared cur_output list is only touched under
        /// output_mutex.
        /// </summary>
        private static void output_thread_coalescer_fn(Object object_arg) {
            try {
                output_thread_arg thread_arg = (output_thread_arg)object_arg;
                ServerSession session = thread_arg.session;
                OutputStruct output_struct = thread_arg.output_struct;
                do {
                    // wait for output or for the end of output, then wait 200 ms to coalesce the output
                    WaitHandle.WaitAny(output_struct.wait_event);
                    // The 200 ms pause lets a burst of single characters pile up, so they go out
                    // as one message instead of one message per character.
                    Thread.Sleep(200);
                    lock(output_struct.output_mutex) {
                        // generate a message
                        if (output_struct.cur_output.Count > 0) {
                            char[] output = (char[])output_struct.cur_output.ToArray(typeof(char));
                            InputOutputMessage msg = new InputOutputMessage();
                            msg.io_type = thread_arg.io_type;
                            msg.SetBuffer(output, 0, output.Length);
                            lock(session_mutex) {
                                session.SendMessage(msg);
                            }
                            output_struct.cur_output.Clear();
                            // The reset happens under the same lock the producer holds when it
                            // adds a character and sets the event. A character added after the
                            // drain therefore always sets the event again and is never missed.
                            output_struct.wait_event[0].Reset();
                        }
                    }
                } while(!output_struct.wait_event[1].WaitOne(0, false));
                // do one last time to make sure remaining output is sent after thread join returns
                if (output_struct.cur_output.Count > 0) {
                    char[] output = (char[])output_struct.cur_output.ToArray(typeof(char));
                    InputOutputMessage msg = new InputOutputMessage();
                    msg.io_type = thread_arg.io_type;
                    msg.SetBuffer(output, 0, output.Length);
                    lock(session_mutex) {
                        session.SendMessage(msg);
                    }
                    output_struct.cur_output.Clear();
                }
            } catch {
                Console.WriteLine("coalesce thread exiting due to exeption");
            }
        }

        /// <summary>
        /// Reads one redirected stream (stdout or stderr) of the child. It publishes its
        /// OutputStruct through arg.output_struct so that the coalescer thread it starts works on
        /// the same buffer and events.
        /// </summary>
        private static void output_thread_fn() {
            StreamReader reader = null;
            output_thread_arg arg = null;
            char[] buffer = new char[4096];
            int count = 0;
            // This msg is configured but never sent; the coalescer builds its own messages.
            InputOutputMessage msg = new InputOutputMessage();
            OutputStruct output_struct = new OutputStruct();
            arg = (output_thread_arg)output_queue.Dequeue();
            ServerSession session = arg.session;
            reader = arg.stream;
            msg.io_type = arg.io_type;
            arg.output_struct = output_struct;
            // wait until the message forwarding channels are setup
            arg.pmi_arg.ready_event.WaitOne();
            ParameterizedThreadStart thread_start = new ParameterizedThreadStart(output_thread_coalescer_fn);
            Thread thread = new Thread(thread_start);
            thread.Start(arg);
            try {
                // thread blocks trying to read output from the existing process
                while((count = reader.ReadBlock(buffer, 0, 1)) > 0) {
                    lock(output_struct.output_mutex) {
                        output_struct.cur_output.Add(buffer[0]);
                        output_struct.wait_event[0].Set();
                    }
                }
            } catch(Exception e) {
                // EndOfStream only decides which message is logged; both paths fall through to the
                // shutdown below.
                if(reader.EndOfStream) {
                    Console.WriteLine("Output from process closed.");
                } else {
                    Console.WriteLine("Reading from output failed: {0}", e.Message);
                }
            }

            // Signalling the end and then joining means the coalescer's final flush has finished
            // before this thread exits. The waiter joins this thread, so the exit message always
            // follows the last output.
            output_struct.wait_event[1].Set();
            thread.Join();
        }

        /// <summary>
        /// Sends the final ProcessExitMessage only after both output threads have finished and the
        /// PMI forwarder has been shut down.
        /// </summary>
        private static void process_waiter_thread_fn() {
            process_waiter_arg thread_arg = (process_waiter_arg)process_queue.Dequeue();
            try {
                thread_arg.pmi_arg.ready_event.WaitOne();
                // wait for the output threads to exit
                thread_arg.output_thread.Join();
                thread_arg.error_thread.Join();
                
                if (thread_arg.pmi_arg != null) {
                    // the pmi_listener is still listening, and no connection has been made
                    // stop the listener and kill off the pmi handler threads
                    if (!thread_arg.pmi_arg.connected) {
                        thread_arg.pmi_arg.listener.Stop();
                        thread_arg.pmi_arg.pmi_thread.Abort();
                    }
                
                    // wait for the pmi forwarder threads to exit
                    thread_arg.pmi_arg.pmi_thread.Join();
                }
            } catch (System.Exception e) {
                Console.WriteLine("Error waiting for the output threads to exit: {0}", e.Message);
            }

            // wait for the process to exit so we can transfer the resulting exit code
            try {
                ProcessExitMessage msg = new ProcessExitMessage();
                try {
                    // If waiting or reading the exit code throws, the session receives -1 instead.
                    thread_arg.process.WaitForExit();
                    msg.exit_code = thread_arg.process.ExitCode;
                }
                catch {
                    msg.exit_code = -1;
                }

                // if there is a message, include it
                msg.message = thread_arg.pmi_arg.exit_message;
                
                lock(session_mutex) {
                    thread_arg.session.SendMessage(msg);
                }

            } catch (Exception e) {
                Console.WriteLine("Error waiting for the process to exit and transfer the exit code: {0}", e.Message);
            }
        }

        /// <summary>
        /// Quotes one argument so that the standard Windows command-line parsing rules read it back
        /// unchanged. Null gives null. A string with no space, tab, newline, vertical tab or double
        /// quote is returned as it is.
        /// </summary>
        private static string QuoteArg(string str) {
            if (str == null) {
                return null;
            } else {
                if (str.IndexOfAny(new char[] { ' ', '\t', '\n', '\v', '"' }) != -1) {
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();
                    builder.Append('"');
                    int backslashes = 0;
                    // Backslashes are counted and held back, because their meaning depends on what
                    // follows them. Before a quote they are doubled plus one, to escape the quote.
                    // Before any other character they are copied as they are. For example, a b\"
                    // becomes "a b\\\"".
                    foreach (char c in str) {
                        if (c == '\\') {
                            backslashes++;
                            continue;
                        }
                        if (c == '"') {
                            builder.Append('\\', backslashes * 2 + 1);
                        } else {
                            builder.Append('\\', backslashes);
                        }
                        backslashes = 0;
                        builder.Append(c);
                    }
                    // Trailing backslashes are doubled so the closing quote is not read as
                    // escaped. For example, a b\ becomes "a b\\".
                    builder.Append('\\', backslashes * 2);
                    builder.Append('"');
                    return builder.ToString();
                }
                return str;
            }
        }

        /// <summary>
        /// Starts the requested process and all of its relay threads, then sends the session a
        /// ResultMessage. The caller receives the new PMIServerArg through pmi_arg. The order
        /// matters: the listener and forwarder exist before the child starts, so the child can
        /// connect at once. The helper threads are started before ready_event is set, so each of
        /// them waits for the ResultMessage to go out first.
        /// </summary>
        private static Process LaunchProcess(LaunchMessage message, ServerSession session, ref PMIServerArg pmi_arg) {
            ProcessPriorityClass priority_class;
            ThreadPriorityLevel priority_level;
            Process process = new Process();
            // Codes 0 to 4 map to Idle through High. Any other value becomes Normal, so RealTime
            // can never be requested.
            switch(message.priority_class) {
            case 0:
                priority_class = ProcessPriorityClass.Idle;
                break;
            case 1:
                priority_class = ProcessPriorityClass.BelowNormal;
                break;
            case 2:
                priority_class = ProcessPriorityClass.Normal;
                break;
            case 3:
                priority_class = ProcessPriorityClass.AboveNormal;
                break;
            case 4:
                priority_class = ProcessPriorityClass.High;
                break;
            default:
                priority_class = ProcessPriorityClass.Normal;
                break;
            }
            // Codes 0 to 5 map to Idle through Highest. Any other value becomes Normal.
            switch(message.priority_thread) {
            case 0:
                priority_level = ThreadPriorityLevel.Idle;
                break;
            case 1:
                priority_level = ThreadPriorityLevel.Lowest;
                break;
            case 2:
                priority_level = ThreadPriorityLevel.BelowNormal;
                break;    
            case 3:
                priority_level = ThreadPriorityLevel.Normal;
                break;
            case 4:
                priority_level = ThreadPriorityLevel.AboveNormal;
                break;
            case 5:
                priority_level = ThreadPriorityLevel.Highest;
                break;
            default:
                priority_level = ThreadPriorityLevel.Normal;
                break;
            }

            System.Text.StringBuilder arg_string = new System.Text.StringBuilder();
            if (message.args != null) {
                foreach(string arg in message.args) {
                    // Each argument gets a leading space, so the string always starts with a
                    // space. For example, ["a", "b c"] becomes ' a "b c"'. GetLaunchInfo builds
                    // the same string.
                    arg_string.AppendFormat(" {0}", QuoteArg(arg));
                }
            }
            process.StartInfo.Arguments = arg_string.ToString();

            if (message.env != null) {
                foreach(String key in message.env.Keys) {
                    // Supplied values override inherited variables of the same name. These are set
                    // before PMI_WHOST and PMI_WPORT, so those two cannot be overridden by the
                    // caller.
                    process.StartInfo.EnvironmentVariables[key] = (String)message.env[key];
                }
            }

            pmi_arg = new PMIServerArg();
            pmi_arg.session = session;
            // Port 0 lets the system choose a free port. The actual port is read back from
            // LocalEndpoint after Start and passed to the child in PMI_WPORT.
            pmi_arg.listener = new TcpListener(IPAddress.Any, 0);
            pmi_arg.listener.Start();
            string host = Dns.GetHostName();
            string port = ((IPEndPoint)pmi_arg.listener.LocalEndpoint).Port.ToString();
            process.StartInfo.EnvironmentVariables["PMI_WHOST"] = host;
            process.StartInfo.EnvironmentVariables["PMI_WPORT"] = port;
            Console.WriteLine("adding PMI_WHOST={0}, PMI_WPORT={1}", host, port);
            
            // The queue must hold this argument before the thread starts, since the thread
            // dequeues immediately.
            pmi_queue.Enqueue(pmi_arg);
            ThreadStart pmi_thread_start = new ThreadStart(pmi_forwarder_thread_fn);
            pmi_arg.pmi_thread = new Thread(pmi_thread_start);
            pmi_arg.pmi_thread.Start();

            process.StartInfo.FileName = SearchForExecutable(message.path, message.exe);

            try {
                if (message.dir != null && message.dir.Length > 0) {
                    // Setting Environment.CurrentDirectory changes the current directory of this
                    // whole shell process, not only the child's. If this throws, WorkingDirectory
                    // is cleared and the child starts in this process's current directory.
                    Environment.CurrentDirectory = message.dir;
                }
                process.StartInfo.WorkingDirectory = message.dir;
            } catch {
                process.StartInfo.WorkingDirectory = null;
            }

            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            // Redirecting the three streams requires UseShellExecute to be false.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.ErrorDialog = false;
            process.StartInfo.LoadUserProfile = true;

            
            launch_exe = process.StartInfo.FileName;
            Console.WriteLine("starting process: {0}", process.StartInfo.FileName);
            process.Start();
            
            
            // now setup the output threads and the process watcher
            // set the priority, need to do this after process starts, we need permissions to do so
            try {
                // Threads[0] is the first thread in the process's thread list. A failure here, for
                // example from missing permission, is ignored and the launch continues.
                process.PriorityClass = priority_class;
                process.Threads[0].PriorityLevel = priority_level;
            } catch (System.Exception) {
                // I don't think we want to fail just because we can't set some thread priorities, however it might be worth a warning
            }
            
            output_thread_arg stdout_arg = new output_thread_arg();
            stdout_arg.io_type = InputOutputMessage.IO_Type.OUTPUT;
            stdout_arg.session = session;
            stdout_arg.stream = process.StandardOutput;
            stdout_arg.pmi_arg = pmi_arg;
            // Both reader threads dequeue from the same queue, so either one may take either
            // argument. Each argument carries its own stream and io_type, which makes the two
            // threads interchangeable.
            output_queue.Enqueue(stdout_arg);
            ThreadStart stdout_thread_start = new ThreadStart(output_thread_fn);
            Thread stdout_thread = new Thread(stdout_thread_start);
            stdout_thread.Start();

            
            output_thread_arg stderr_arg = new output_thread_arg();
            stderr_arg.io_type = InputOutputMessage.IO_Type.ERROR;
            stderr_arg.session = session;
            stderr_arg.stream = process.StandardError;
            stderr_arg.pmi_arg = pmi_arg;
            output_queue.Enqueue(stderr_arg);
            ThreadStart stderr_thread_start = new ThreadStart(output_thread_fn);
            Thread stderr_thread = new Thread(stderr_thread_start);
            stderr_thread.Start();
            
            
            // The waiter gets both reader threads so it can join them before reporting the exit
            // code.
            process_waiter_arg waiter_arg = new process_waiter_arg();
            waiter_arg.session = session;
            waiter_arg.error_thread = stderr_thread;
            waiter_arg.output_thread = stdout_thread;
            waiter_arg.process = process;
            waiter_arg.pmi_arg = pmi_arg;
            process_queue.Enqueue(waiter_arg);
            ThreadStart process_thread_start = new ThreadStart(process_waiter_thread_fn);
            Thread process_thread = new Thread(process_thread_start);
            process_thread.Start();
            
            
            // The result goes out before ready_event is set. The launch reply therefore precedes
            // every output, PMI and exit message from the helper threads.
            ResultMessage result = new ResultMessage();
            lock(session_mutex) {
               session.SendMessage(result);
            }
            
            // unblock the threads that are holding until the channels are ready
            if (pmi_arg != null)
                pmi_arg.ready_event.Set();
            
            return(process);
        }

        /// <summary>
        /// Gathers version, host, OS, architecture, CPUs, disk, network and memory facts. Valid is
        /// set only after every step has succeeded. An exception anywhere returns the fields filled
        /// so far, with Valid left unset.
        /// </summary>
        private static HostInfo GetHostInfo() {
            HostInfo info = new HostInfo();
            try {
                info.Version = Session.Version;
                info.Host = Dns.GetHostName();
                info.OS = Environment.OSVersion.VersionString;
                // IntPtr.Size reflects the bitness of this process, so a 32-bit process on a
                // 64-bit OS reports WIN32.
                info.Arch = IntPtr.Size == 8 ? HostInfo.ARCH.WIN64 : HostInfo.ARCH.WIN32;
                info.NumCPUs = Environment.ProcessorCount;
                info.FreeDisk = 0;

                // This adds up the free bytes available on every fixed drive; removable and
                // network drives are skipped.
                foreach (System.IO.DriveInfo diskinfo in System.IO.DriveInfo.GetDrives()) {
                    if (diskinfo.DriveType == System.IO.DriveType.Fixed) {
                        info.FreeDisk += diskinfo.AvailableFreeSpace;
                    }
                }

                info.NicSpeeds = "";
                IPHostEntry hostinfo = Dns.GetHostEntry(Dns.GetHostName());
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                // Addresses are joined with single spaces, and the trailing space is removed
                // below.
                foreach (IPAddress addr in hostinfo.AddressList) {
                    builder.AppendFormat("{0} ", addr.ToString());
                }
                if (builder.Length > 0) {
                    builder.Remove(builder.Length-1, 1);
                }
                info.IPAddresses = builder.ToString();

                builder = new System.Text.StringBuilder();
                NetworkInterface[] interface_array = NetworkInterface.GetAllNetworkInterfaces();
                if (interface_array != null) {
                    foreach (NetworkInterface iface in interface_array)
                    {
                        // Speeds are in bits per second, one per non-loopback interface, separated
                        // by spaces.
                        if (iface.NetworkInterfaceType != NetworkInterfaceType.Loopback) {
                            IPInterfaceProperties ip_properties = iface.GetIPProperties();
                            builder.AppendFormat("{0} ", iface.Speed);
                        }
                    }
                }
                if (builder.Length > 0) {
                    builder.Remove(builder.Length-1, 1);
                }
                info.NicSpeeds = builder.ToString();

                ObjectQuery os_query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                ManagementObjectSearcher os_searcher = new ManagementObjectSearcher(os_query);
                ManagementObjectCollection os_info = os_searcher.Get();
                foreach (ManagementObject os in os_info) {
                    // Only the text before the first '|' in the WMI name is kept. This replaces
                    // the Environment.OSVersion string set above. If WMI returns more than one
                    // entry, the last one wins.
                    string[] os_name = os["name"].ToString().Split('|');
                    if (os_name != null) {
                        info.OS = String.Format("{0} {1}", os_name[0], os["version"].ToString());
                    }
                }
                os_query = new ObjectQuery("SELECT * FROM Win32_Processor");
                os_searcher = new ManagementObjectSearcher(os_query);
                os_info = os_searcher.Get();
                // On a machine with several processors, the values of the last processor returned
                // are kept.
                foreach (ManagementObject os in os_info) {
                    info.CPU = os["Description"].ToString();
                    info.CPUName = os["Name"].ToString();
                }
                os_query = new ObjectQuery("SELECT * FROM Win32_ComputerSystem");
                os_searcher = new ManagementObjectSearcher(os_query);
                os_info = os_searcher.Get();
                foreach (ManagementObject os in os_info) {
                    info.ArchString = os["systemtype"].ToString();
                    // TotalPhysicalMemory is reported in bytes.
                    info.Memory = Convert.ToInt64(os["totalphysicalmemory"]);
                }
                info.Valid = true;
            } catch {}
            return(info);
        }

        /// <summary>
        /// Maps the drives listed in message.map, using the first character of each key as the
        /// drive letter. A failure for one entry is logged and the rest are still tried. The caller
        /// owns the returned map and must call UnmapDrives.
        /// </summary>
        private static DriveMapping MapDrives(LaunchMessage message) {
            DriveMapping map = new DriveMapping();

            if (message.map == null || message.map.Count < 1) {
                return(map);
            }
            
            foreach(String key in message.map.Keys) {
                try {
                    map.MapDrive(key[0], (String)message.map[key]);
                } catch(Exception e) {
                    Console.WriteLine("Exception mapping drive {0} to location {1}, {2}", key, message.map[key], e.Message);
                }
            }
            return(map);
        }

        /// <summary>
        /// Writes the embedded depends helper to disk, runs it on exe so it writes a report to a
        /// temporary file, and then checks each DLL named in the report. result[0] holds the
        /// missing normally loaded DLLs and result[1] the missing delay-loaded ones, each as
        /// space-separated names. If anything throws, result[0] holds the exception message and
        /// result[1] the chosen directory.
        /// </summary>
        private static string[] CheckDlls(string exe, string wdir) {
            string exe_dir = null;
            string user_dir = null;
            string temp_output = null;
            string[] result = new string[2];
            try {
		        result[0] = "";
		        result[1] = "";

		        //First make sure a copy of depends.exe is in the users local data directory
		        String app_dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
		        if (app_dir != null && app_dir != "") {
			        app_dir = Path.Combine(app_dir, "PrilaBex");
			        if (Directory.Exists(app_dir)) {
				        user_dir = app_dir;
			        }
			        else {
				        DirectoryInfo folder = Directory.CreateDirectory(app_dir);
				        if (folder.Exists) {
					        user_dir = folder.FullName;
				        }
                    }
                }

		        // If the per-user folder is unavailable, the fallbacks are the system temp path,
		        // then TEMP, then TMP.
		        if (user_dir == null) {
			        user_dir = Path.GetTempPath();
			        if (user_dir == null || user_dir == "") {
				        user_dir = Environment.GetEnvironmentVariable("TEMP");
				        if (user_dir == null || user_dir == "") {
					        user_dir = Environment.GetEnvironmentVariable("TMP");
                        }
                    }
                }
                // GetTempFileName creates an empty file, so each early return below deletes it.
                temp_output = Path.GetTempFileName();
		        //if we still don't have a path, we give up
		        if (user_dir == null || user_dir == "") {
			        if (File.Exists(temp_output))
				        File.Delete(temp_output);
			        return(result);
		        } else {
			        user_dir = user_dir.TrimEnd('\\');
			        if(!Directory.Exists(user_dir)) {
				        if (File.Exists(temp_output))
					        File.Delete(temp_output);
				        return(result);
			        }
		        }
		        String depends_exe_file = Path.Combine(user_dir, "depends" + Process.GetCurrentProcess().Id + ".exe");
		        String depends_dll_file = Path.Combine(user_dir, "depends" + Process.GetCurrentProcess().Id + ".dll");
                byte[] depends_exe_bytes = Convert.FromBase64String(depends_exe_base64);
                byte[] depends_dll_bytes = Convert.FromBase64String(depends_dll_base64);
                // The file names carry the process id, since a named mutex does not reach across
                // processes under Mono; the mutex serialises the threads of this process.
                Mutex mutex = new Mutex(false, "PELRITOR_PM_DEPENDS_MUTEX");
                mutex.WaitOne();
                try {
                // Closing the BinaryWriter also closes the stream it shares with the StreamWriter,
                // which releases the file before the helper runs.
                StreamWriter writer = new StreamWriter(depends_exe_file);
                BinaryWriter bwriter = new BinaryWriter(writer.BaseStream);
                try { bwriter.Write(depends_exe_bytes); } finally { bwriter.Close(); }
                writer = new StreamWriter(depends_dll_file);
                bwriter = new BinaryWriter(writer.BaseStream);
                try { bwriter.Write(depends_dll_bytes); } finally { bwriter.Close(); }
                bwriter = null;
                writer = null;

		        Process child = new Process();
		        child.StartInfo.FileName = depends_exe_file;
		        // The helper is told to write its report to temp_output. The parser below expects
		        // one entry per line, with the DLL name in double quotes.
		        child.StartInfo.Arguments = String.Format("/c /oc:\"{0}\" \"{1}\"", temp_output, exe);
                child.StartInfo.CreateNoWindow = true;
                child.StartInfo.ErrorDialog = false;
                child.StartInfo.LoadUserProfile = true;
                child.Start();
                child.WaitForExit();
                child.Dispose();
                child = null;
                // wait for file to really be deleted
                while (File.Exists(depends_exe_file)) {
                    try {
                        File.Delete(depends_exe_file);
                    } catch {
                        Thread.Sleep(1);
                    }
                }
                while (File.Exists(depends_dll_file)) {
                    try {
                        File.Delete(depends_dll_file);
                    } catch {
                        Thread.Sleep(1);
                    }
                }
                } finally { mutex.ReleaseMutex(); mutex.Close(); }

		        exe_dir = Path.GetDirectoryName(exe);

		        using (StreamReader reader = new StreamReader(temp_output)) {
		            System.Text.StringBuilder missing_buffer = new System.Text.StringBuilder();
		            System.Text.StringBuilder missing_delayed_buffer = new System.Text.StringBuilder();
		            String line = reader.ReadLine();
		            // The first line of the report is skipped; parsing starts with the second.
		            line = reader.ReadLine();
		            while (line != null) {
			            int first_quote = -1;
                        int second_quote = -1;
                        // A line whose first character is 'D' is counted as a delay-loaded DLL.
                        bool delayed_load_dll = line.Length > 0 && line[0] == 'D';
			            // The name is the text between the first two double quotes. For example,
			            // in x,"ABC.DLL" the quotes are at 2 and 10, so Substring(3, 7) gives
			            // ABC.DLL. A line with fewer than two quotes is skipped.
			            for(int i = 0; i < line.Length; i++) {
				            if (line[i] == '"') {
					            if (first_quote == -1) {
						            first_quote = i;
					            } else if (second_quote == -1) {
						            second_quote = i;
                                }
                            }
				            if (second_quote != -1)
					            break;
                        }
			            if (second_quote != -1) {
				            String dll = line.Substring(first_quote+1, second_quote - first_quote - 1);
				            // The extension check ignores case; entries that do not end in .DLL
				            // are not checked.
				            if (dll.ToUpper().EndsWith(".DLL")) {
                                string buf = new string(' ', 1024);
                                int[] file_part = new int[1];
                                bool missing = false;
                                // not found on the search path, so check the working directory and then the executable's directory
                                if (System.EnterpriseServices.Internal.GenerateMetadata.SearchPath(null, dll, null, buf.Length, buf, file_part) == 0) {
                                    if (wdir != null && wdir != "") {
                                        if (System.EnterpriseServices.Internal.GenerateMetadata.SearchPath(wdir, dll, null, buf.Length, buf, file_part) == 0) {
                                            if (exe_dir != "") {
                                                missing = System.EnterpriseServices.Internal.GenerateMetadata.SearchPath(exe_dir, dll, null, buf.Length, buf, file_part) == 0;
                                            } else {
                                                missing = true;
                                            }
                                        }
                                    } else if (exe_dir != "") {
                                        missing = System.EnterpriseServices.Internal.GenerateMetadata.SearchPath(exe_dir, dll, null, buf.Length, buf, file_part) == 0;
                                    } else {
                                        missing = true;
                                    }
                                }
                                if (missing) {
                                    if (delayed_load_dll) {
                                        missing_delayed_buffer.AppendFormat("{0} ", dll);
                                    } else {
                                        missing_buffer.AppendFormat("{0} ", dll);
                                    }
                                }
				            }
                        }
				        line = reader.ReadLine();
                    }
		            reader.Close();
		            // The report file is deleted only after it has been read completely.
		            File.Delete(temp_output);

		            result[0] = missing_buffer.ToString();
		            result[1] = missing_delayed_buffer.ToString();
                }
            } catch (System.Exception exception) {
                result[0] = exception.Message;
                result[1] = user_dir;
                if (temp_output != null && File.Exists(temp_output)) {
                    File.Delete(temp_output);
                }
            }

            return(result);
        }

        /// <summary>
        /// Reports whether the requested executable and working directory exist, and which DLLs the
        /// executable lacks. The drives are mapped first so that mapped paths resolve, and they are
        /// unmapped in the finally block even when a check throws. The executable is looked for as
        /// path plus exe, then through SearchForExecutable with msg.path, then with msg.dir. The
        /// first match goes into good_exe_path with the argument string appended.
        /// </summary>
        private static LaunchInfoMessage GetLaunchInfo(LaunchMessage msg) {
            LaunchInfoMessage info = new LaunchInfoMessage();
            String args;
            String exe_path;
            
            info.missing_dlls="";
            DriveMapping map = MapDrives(msg);
            try {
            System.Text.StringBuilder arg_string = new System.Text.StringBuilder();
            if (msg.args != null) {
                foreach(string arg in msg.args) {
                    arg_string.AppendFormat(" {0}", QuoteArg(arg));
                }
            }
            args = arg_string.ToString();
			
            if (msg.path != null && msg.path != "") {
                // If msg.exe is an absolute path, Path.Combine returns it unchanged and msg.path
                // is ignored.
                exe_path = Path.Combine(msg.path, msg.exe);
            } else {
                exe_path = msg.exe;
            }
            string[] missing;
            if (File.Exists(exe_path)) {
                info.good_exe_path = exe_path+args;
                info.bad_exe_path="";
                missing = CheckDlls(exe_path, msg.dir);
                info.missing_dlls = missing[0];
                info.missing_delayed_dlls = missing[1];
		    } else {
                string path = SearchForExecutable(msg.path, msg.exe);
                if (File.Exists(path)) {
                    info.good_exe_path = path+args;
                    info.bad_exe_path="";
                    missing = CheckDlls(path, msg.dir);
                    info.missing_dlls = missing[0];
                    info.missing_delayed_dlls = missing[1];
    		    } else {
                    // search work ing directory
                    path = SearchForExecutable(msg.dir, msg.exe);
                    if (File.Exists(path)) {
                        info.good_exe_path = path+args;
                        info.bad_exe_path="";
                        missing = CheckDlls(path, msg.dir);
                        info.missing_dlls = missing[0];
                        info.missing_delayed_dlls = missing[1];
                    } else {
                        // When every lookup fails, the reported bad path is the path plus exe
                        // combination, not either of the searched results.
                        info.bad_exe_path = exe_path;
                        info.good_exe_path = "";
                    }
                }
            }
            // An empty or null directory sets both fields to empty. Otherwise the directory goes
            // into good_wdir or bad_wdir, depending on whether it exists.
            if (msg.dir != "" && msg.dir != null) {
                DirectoryInfo dir_info = new DirectoryInfo(msg.dir);
                if (dir_info.Exists) {
			        info.good_wdir = msg.dir;
			        info.bad_wdir="";
			    } else {
				    info.good_wdir="";
				    info.bad_wdir = msg.dir;
				}
			} else {
				info.good_wdir="";
				info.bad_wdir="";
            }

            return(info);
            } finally {
                // also when a check throws
                map.UnmapDrives();
            }
        }
    }
}
