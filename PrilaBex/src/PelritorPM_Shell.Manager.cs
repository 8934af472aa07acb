namespace PrilaBex {
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Collections;
    using System.Threading;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;

    public partial class PelritorPM_Shell
    {
        /// <summary>
        /// Output after the manager's port goes to a log file unless this is cleared (/start, /stop).
        /// </summary>
        public static bool RedirectOutput = true;
        public static bool DebugMode = false;
        /// <summary>
        /// Set for `/public_key`: one session with the holder of the given public key (a per-user
        /// manager, started by StartLocalPM or by the service).
        /// </summary>
        public static bool IsManager = false;

        // Every send to a session is made under this lock.
        private static object session_mutex = new object();
        // Hand the argument of each new thread over to it (enqueued right before its start).
        private static Queue pmi_queue = Queue.Synchronized(new Queue());
        private static Queue output_queue = Queue.Synchronized(new Queue());
        private static Queue process_queue = Queue.Synchronized(new Queue());
        private static string launch_exe = null;

        private static TcpListener listener = null;
        private static ManualResetEvent stop_event = new ManualResetEvent(false);

        /// <summary>
        /// As a manager, args holds the public key XML, or a read and a write pipe handle: the
        /// key comes as one line of Base64 of UTF-16 XML from the read handle (as on stdin) and
        /// the port goes back as one line on the write handle. The port is the first line of
        /// output; everything after it goes to the log file when RedirectOutput is set.
        /// Otherwise (the service, or /start) sessions are accepted on Session.DefaultPort.
        /// </summary>
        public void OnStart(string[] args) {
            SecurityKeys keys = null;
            if (IsManager) {
                string public_key = args[0];
                TextWriter port_writer = Console.Out;
                if (args.Length > 1) {
                    // A rooted path names the pipe as the service passes it on Unix (see StartManager),
                    // opened unbuffered (1): Mono's buffered FileStream waits to fill its buffer.
                    StreamReader reader = new StreamReader(Path.IsPathRooted(args[0]) ? (Stream)new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1) : new AnonymousPipeClientStream(PipeDirection.In, args[0]));
                    public_key = System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(reader.ReadLine().Trim()));
                    reader.Close();
                    port_writer = new StreamWriter(Path.IsPathRooted(args[1]) ? (Stream)File.OpenWrite(args[1]) : new AnonymousPipeClientStream(PipeDirection.Out, args[1]));
                }
                keys = SecurityKeys.Create(public_key);
                listener = new TcpListener(IPAddress.Any, 0);
                listener.Start();
                port_writer.WriteLine(((IPEndPoint)listener.LocalEndpoint).Port);
                port_writer.Flush();
                if (args.Length > 1) {
                    port_writer.Close();
                }
            } else {
                listener = new TcpListener(IPAddress.Any, Session.DefaultPort);
                listener.Start();
            }
            if (RedirectOutput) {
                string log_dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrilaBex");
                Directory.CreateDirectory(log_dir);
                StreamWriter log = new StreamWriter(Path.Combine(log_dir, string.Format("PelritorPM.{0}.log", Process.GetCurrentProcess().Id)));
                log.AutoFlush = true;
                Console.SetOut(TextWriter.Synchronized(log));
                Console.SetError(Console.Out);
            }
            ParameterizedThreadStart manager_start = IsManager ? new ParameterizedThreadStart(manager_thread_fn) : new ParameterizedThreadStart(service_thread_fn);
            new Thread(manager_start).Start(keys);
        }

        public void OnStop() {
            stop_event.Set();
            if (listener != null) {
                listener.Stop();
            }
        }

        public void WaitForStop() {
            stop_event.WaitOne();
        }

        /// <summary>
        /// Serves the one session of a manager (the holder of keys' private key), then stops.
        /// </summary>
        private static void manager_thread_fn(Object keys) {
            try {
                TcpClient client = listener.AcceptTcpClient();
                listener.Stop();
                Console.WriteLine("session from {0}", client.Client.RemoteEndPoint);
                session_fn(new ServerSession(client, (SecurityKeys)keys));
            } catch (Exception e) {
                Console.WriteLine("Manager session failed: {0}", e.Message);
            }
            stop_event.Set();
        }

        /// <summary>
        /// The service's accept loop, until OnStop stops the listener.
        /// </summary>
        private static void service_thread_fn(Object unused) {
            try {
                while (true) {
                    TcpClient client = listener.AcceptTcpClient();
                    // a client that never answers must not keep a stopped service alive
                    Thread session_thread = new Thread(new ParameterizedThreadStart(service_session_fn));
                    session_thread.IsBackground = true;
                    session_thread.Start(client);
                }
            } catch (Exception e) {
                Console.WriteLine("Service stopped: {0}", e.Message);
            }
        }

        /// <summary>
        /// The service's side of a client's first session: its version in a plain frame to everyone
        /// (a version probe closes here), the client's key checked against the public-key store,
        /// then the account; the reply is the port of a manager started for that account, to
        /// reconnect to on this host, or a failed ResultMessage.
        /// </summary>
        private static void service_session_fn(Object client) {
            ServerSession session = new ServerSession((TcpClient)client, true);
            try {
                Console.WriteLine("session from {0}", ((TcpClient)client).Client.RemoteEndPoint);
                session.SendMessage(Session.LocalVersion());
                session.secure = SecureMessageStream.FromPublicKey(session.stream);
                if (session.secure != null) {
                    ImpersonationMessage account = (ImpersonationMessage)session.NextMessage();
                    Message reply;
                    try {
                        reply = new ReconnectRequestMessage(Dns.GetHostName(), StartManager(account, session.secure.PublicKey.PublicKey));
                    } catch (Exception e) {
                        ResultMessage result = new ResultMessage();
                        result.success = false;
                        result.message = e.Message;
                        reply = result;
                    }
                    session.SendMessage(reply);
                } else {
                    Console.WriteLine("public key rejected");
                }
            } catch (Exception e) {
                Console.WriteLine("Session ended: {0}", e.Message);
            }
            session.Close();
        }

        /// <summary>
        /// Starts `PelritorPM.exe /public_key <read_handle> <write_handle>` as the account (Windows
        /// honours UserName/Password; Mono ignores them and runs it as the service's user), writes
        /// public_key to it through the first pipe and returns the port it writes to the second.
        /// </summary>
        private static int StartManager(ImpersonationMessage account, string public_key) {
            using (AnonymousPipeServerStream key_pipe = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable))
            using (AnonymousPipeServerStream port_pipe = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable)) {
                string read_handle = key_pipe.GetClientHandleAsString();
                string write_handle = port_pipe.GetClientHandleAsString();
                if (Environment.OSVersion.Platform == PlatformID.Unix) {
                    // Mono's Process.Start closes every fd >= 3 in the child, so inherited handles
                    // never arrive there; /proc/<this pid>/fd/<n> opens the same pipe from the
                    // child (same user), so the handles are passed as those paths.
                    read_handle = string.Format("/proc/{0}/fd/{1}", Process.GetCurrentProcess().Id, read_handle);
                    write_handle = string.Format("/proc/{0}/fd/{1}", Process.GetCurrentProcess().Id, write_handle);
                }
                Process manager = new Process();
                manager.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(typeof(PelritorPM_Shell).Assembly.Location), "PelritorPM.exe");
                manager.StartInfo.Arguments = string.Format("/public_key {0} {1}", read_handle, write_handle);
                manager.StartInfo.UseShellExecute = false;
                manager.StartInfo.LoadUserProfile = true;
                if (account.impersonation_type == Session.ImpersonationType.Password) {
                    string[] domain_user = account.account.Split('\\');
                    manager.StartInfo.Domain = domain_user.Length > 1 ? domain_user[0] : null;
                    manager.StartInfo.UserName = domain_user[domain_user.Length - 1];
                    manager.StartInfo.Password = new System.Security.SecureString();
                    foreach (char c in account.password) {
                        manager.StartInfo.Password.AppendChar(c);
                    }
                }
                // The pipe ends stay open here until the port is read (the child opens them by
                // name on Unix), so a manager that ends first must end the read.
                manager.EnableRaisingEvents = true;
                manager.Exited += delegate { port_pipe.DisposeLocalCopyOfClientHandle(); };
                manager.Start();
                StreamWriter key_writer = new StreamWriter(key_pipe);
                key_writer.WriteLine(Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(public_key)));
                key_writer.Flush();
                string port = new StreamReader(port_pipe).ReadLine();
                if (port == null) {
                    throw new Exception("The process manager ended without giving its port");
                }
                return int.Parse(port);
            }
        }

        /// <summary>
        /// The message loop of one session, until quit (answered once) or the end of the stream.
        /// </summary>
        private static void session_fn(ServerSession session) {
            Process process = null;
            PMIServerArg pmi_arg = null;
            DriveMapping map = null;
            bool quit = false;
            try {
                while (!quit) {
                    Message msg = session.NextMessage();
                    switch (msg.MessageType) {
                    case "launch":
                        try {
                            map = MapDrives((LaunchMessage)msg);
                            process = LaunchProcess((LaunchMessage)msg, session, ref pmi_arg);
                        } catch (Exception e) {
                            // the PMI forwarder of a process that never started would wait forever
                            if (pmi_arg != null && !pmi_arg.connected) {
                                pmi_arg.listener.Stop();
                            }
                            ResultMessage result = new ResultMessage();
                            result.success = false;
                            result.message = e.Message;
                            lock(session_mutex) {
                                session.SendMessage(result);
                            }
                        }
                        break;
                    case "info":
                        string request = ((InfoRequestMessage)msg).request;
                        Message reply;
                        if (request == "launch_info") {
                            // the next message is the launch to check, not to run
                            reply = GetLaunchInfo((LaunchMessage)session.NextMessage());
                        } else {
                            reply = new HostInfoMessage(GetHostInfo());
                        }
                        lock(session_mutex) {
                            session.SendMessage(reply);
                        }
                        break;
                    case "input_output":
                        InputOutputMessage io = (InputOutputMessage)msg;
                        if (io.io_type == InputOutputMessage.IO_Type.INPUT && process != null) {
                            process.StandardInput.Write(io.Buffer);
                            process.StandardInput.Flush();
                        }
                        break;
                    case "abort_process":
                        if (process != null) {
                            // The kill cannot carry the job's exit code, so the exit message names it.
                            pmi_arg.exit_message = string.Format("process aborted with exit code {0}", ((AbortProcessMessage)msg).exit_code);
                            try {
                                process.Kill();
                            } catch (Exception e) {
                                Console.WriteLine("Unable to kill the process: {0}", e.Message);
                            }
                        }
                        break;
                    case "pmi":
                    case "active":
                        // mpiexec's answer to a PMI request that the process sent over its PMI link,
                        // or a work request for its active side; a process gone from PMI ends not the
                        // session.
                        try {
                            lock(session_mutex) {
                                if (msg.MessageType == "pmi") {
                                    pmi_arg.pmi_session.SendMessage(msg);
                                } else {
                                    pmi_arg.active_session.SendMessage(msg);
                                }
                            }
                        } catch (Exception e) {
                            Console.WriteLine("Unable to forward the {0} message: {1}", msg.MessageType, e.Message);
                        }
                        break;
                    case "quit":
                        lock(session_mutex) {
                            session.SendMessage(new QuitMessage());
                        }
                        quit = true;
                        break;
                    default:
                        Console.WriteLine("unexpected {0} message received", msg.MessageType);
                        break;
                    }
                }
            } catch (Exception e) {
                Console.WriteLine("Session ended: {0}", e.Message);
            }
            if (map != null) {
                map.UnmapDrives();
            }
            session.Close();
        }

        /// <summary>
        /// Looks for exe in each directory of path (one directory or a ';' list, environment
        /// variables expanded), or, when path names none, on this host's PATH; returns exe in the
        /// first directory of path, or unchanged, when not found.
        /// </summary>
        private static string SearchForExecutable(string path, string exe) {
            string dirs = Environment.ExpandEnvironmentVariables(path == null ? "" : path);
            string first = dirs.Split(';').FirstOrDefault(dir => dir.Length > 0);
            if (first == null) {
                dirs = Environment.GetEnvironmentVariable("PATH") ?? "";
            }
            foreach (string dir in dirs.Split(';', Path.PathSeparator)) {
                try {
                    if (dir.Length > 0 && File.Exists(Path.Combine(dir, exe))) {
                        return Path.GetFullPath(Path.Combine(dir, exe));
                    }
                    if (dir.Length > 0 && File.Exists(Path.Combine(dir, exe + ".exe"))) {
                        return Path.GetFullPath(Path.Combine(dir, exe + ".exe"));
                    }
                } catch {}
            }
            return first == null ? exe : Path.Combine(first, exe);
        }
    }
}
