/*
 * Mpiexec turns mpiexec command lines, config files, environment variables and PMI spawn requests
 * into ArrayLists of LaunchNode records, one per rank, and carries the job-wide settings and
 * credentials used to start them. ParseArgs splits the arguments at ":" into blocks, hands each
 * block to ParseSet, then stamps every node with the total rank count and builds per-host clique
 * strings through ParseCliques. Host assignment is round-robin, and its position lives in
 * global_options (cur_host, cur_processor, cur_rank), so it carries across blocks and across
 * calls. After parsing, GetStore or GetStoreAndCredential opens the credential store once and
 * attaches keys and credentials to the nodes. GenerateStagingNodes builds a separate stager job,
 * and WaitForAllExit drains process_groups into one exit code.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Management;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Microsoft.Win32;
using PrilaBex;

namespace PrilaBex
{
	/// <summary>
	/// State is kept across calls: store is opened once and reused, and the host and rank counters
	/// in global_options are advanced by every node-building method rather than reset per call.
	/// </summary>
	public class Mpiexec
	{
		/// <summary>
		/// Stays null until GetStore opens it, and GetStore skips reopening it afterwards. Its Keys
		/// property is copied into each node's private_key and into every SecureCredential built
		/// here.
		/// </summary>
		public CredentialStore store = null;
		/// <summary>
		/// Process result. It is set to -1 by credential and version failures, and to the combined
		/// group code by WaitForAllExit.
		/// </summary>
		public int mpiexec_exit_code;
		/// <summary>
		/// Holds the -g options, the host list and the round-robin counters. ParseSet and
		/// CreateLaunchNodes both read and advance these, so their results depend on what ran
		/// before.
		/// </summary>
		public Options global_options;
		/// <summary>
		/// ProcessGroup entries. WaitForAllExit removes each group once it has exited, so the list
		/// is empty when that method returns.
		/// </summary>
		public ArrayList process_groups;
		private int total_nproc;
		public InputHandling input;

		public int TotalNumProcs
		{
			get { return total_nproc; }
			set { total_nproc = value; }
		}

		public Mpiexec()
		{
			total_nproc = 0;
			process_groups = new ArrayList();
			input = new InputHandling();
			global_options = new Options();
			// ParseSet and the PMI CreateLaunchNodes clone global_options.env for every rank, so
			// this entry reaches every launched process unless a per-block -env overrides it.
			global_options.env["PMI_WDLL_NAME"] = "PelritorPMI.dll";
		}

		/// <summary>
		/// Forwards the kill to every registered group and does not remove them from
		/// process_groups.
		/// </summary>
		public void Kill()
		{
			foreach (ProcessGroup pg in process_groups)
			{
				pg.Kill();
			}
		}
		/// <summary>
		/// Blocks until every group has exited, then folds all nonzero exit codes into
		/// mpiexec_exit_code.
		/// </summary>
		public void WaitForAllExit()
		{
			// Removing from process_groups while enumerating it would throw
			// InvalidOperationException, so each pass iterates over a copy. The outer loop repeats
			// until the live list is empty.
			ArrayList pg_to_wait_for = new ArrayList();
			int max_exitcode = 0, min_exitcode = 0;
			while (process_groups.Count > 0)
			{
				pg_to_wait_for.Clear();
				foreach (ProcessGroup pg in process_groups)
				{
					pg_to_wait_for.Add(pg);
				}
				foreach (ProcessGroup pg in pg_to_wait_for)
				{
					int process_exit_code = pg.WaitForGroupExit();
					if (process_exit_code != 0)
					{
						// Only nonzero codes are tracked. max starts at 0, so it stays 0 unless
						// some code is positive, and min stays 0 unless some code is negative.
						max_exitcode = max_exitcode > process_exit_code ? max_exitcode : process_exit_code;
						min_exitcode = min_exitcode < process_exit_code ? min_exitcode : process_exit_code;
					}
					if (global_options.exitcodes)
						pg.PrintExitCodes();
					process_groups.Remove(pg);
				}
			}
			// A positive code wins over a negative one. For codes 3, -2 and 0, max is 3 and min is
			// -2, so the result is 3. For codes -1 and -5, max stays 0 and the result is -5.
			if (max_exitcode != 0)
				mpiexec_exit_code = max_exitcode;
			else if (min_exitcode != 0)
				mpiexec_exit_code = min_exitcode;
			else
				mpiexec_exit_code = 0;
		}

		/// <summary>
		/// Returns true with nodes set to null when nothing needs copying, and false with error_msg
		/// set on bad input. Otherwise nodes holds a stager job: element 0 is a local
		/// pelritor_stager.exe at rank 0, and each later element is a clone of a target node
		/// running the stager.
		/// </summary>
		public bool GenerateStagingNodes(ref ArrayList nodes, ref string error_msg, ArrayList launch_nodes, Options options)
		{
			bool remote_dest = false;
			// With no job nodes there is nothing to stage onto, so this is a success with no
			// staging job.
			if (launch_nodes == null || launch_nodes.Count == 0)
			{
				nodes = null;
				return true;
			}
			if (options.stage_src.Trim() == "")
			{
				error_msg = "Please enter a valid path in the source directory field or uncheck the Use Directory Staging check box.";
				return false;
			}
			if (!Directory.Exists(options.stage_src.Trim()))
			{
				error_msg = string.Format("The specified directory does not exist: {0}", options.stage_src);
				return false;
			}
			// A relative source is resolved against the current directory. For example, "data" run
			// from C:\work becomes C:\work\data.
			string stage_src = Path.GetFullPath(options.stage_src.Trim());
			string stage_dest;
			// The destination is a path on the target machines, so it is not resolved here.
			if (options.stage_dest != null)
				stage_dest = options.stage_dest.Trim();
			else
				stage_dest = stage_src;

			// validate the destination argument
			if (stage_dest.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
			{
				error_msg = string.Format("The specified destination directory contains invalid path characters: {0}", stage_dest);
				return false;
			}
			if (stage_dest.Length > 0)
			{
				// A leading '.' is the only relative form rejected here, so paths such as ".\out"
				// and "..\out" fail while every other form passes.
				if (stage_dest[0] == '.')
				{
					error_msg = string.Format("The destination directory must be an absolute path, relative paths are not valid: {0}", stage_dest);
					return false;
				}
				// A UNC destination that equals the source (compared case-insensitively) needs no
				// copy. Any other UNC destination is written by a single remote stager instead of
				// one per clique.
				if (stage_dest.StartsWith(@"\\"))
				{
					if (stage_dest.ToUpper() == stage_src.ToUpper())
					{
						nodes = null;
						return true;
					}
					remote_dest = true;
				}
			}
			else
			{
				// An empty destination means copy in place. When that place is a UNC share, no
				// staging job is built.
				stage_dest = stage_src;
				if (stage_dest.StartsWith(@"\\"))
				{
					nodes = null;
					return true;
				}
			}

			// get the wildcards
			string wildcards;
			// "*.*" is the default, and it is left off the stager command line, which passes /wc:
			// only for other patterns.
			if (options.stage_wildcards != null)
				wildcards = options.stage_wildcards.Trim();
			else
				wildcards = @"*.*";
			if (wildcards.Length == 0)
				wildcards = @"*.*";

			// The stagers of a -localonly job start through local managers, as the job's ranks do.
			global_options.localonly = options.localonly;
			// Every stager rank receives a clone of this same argument list: source, /dest_dir:,
			// the optional /recursive and /nopull, always /ignore_src, and /wc: for non-default
			// patterns.
			ArrayList command_args = new ArrayList();
			command_args.Add(stage_src);
			command_args.Add(string.Format("/dest_dir:{0}", stage_dest));
			if (options.stage_recursive)
				command_args.Add("/recursive");
			command_args.Add("/ignore_src");
			if (options.stage_nopull)
				command_args.Add("/nopull");
			if (wildcards != @"*.*")
				command_args.Add(string.Format("/wc:{0}", wildcards));

			// The local stager runs as rank 0 of the staging job on this machine. Its nproc of -1
			// is overwritten below in both branches. It borrows the first job node's private key.
			LaunchNode node = new LaunchNode(this);
			node.appnum = 0;
			node.args = (ArrayList)command_args.Clone();
			node.clique = "0";
			node.credential = null;
			node.dir = null;
			node.env = null;
			node.exe = "pelritor_stager.exe";
			node.hostname = Environment.MachineName;
			node.iproc = 0;
			node.launch_local = true;
			node.map = null;
			node.nproc = -1;
			node.path = @"%PRILABEX_DIR%";
			node.phrase = null;
			node.pmi = null;
			node.port = -1;
			node.private_key = ((LaunchNode)launch_nodes[0]).private_key;
			node.secure_user = null;
			node.spawned = false;
			nodes = new ArrayList();
			nodes.Add(node);
			// Remote destination: a two-rank job. Rank 0 is the local stager and rank 1 is a clone
			// of the first job node. Clique strings "0" and "1" keep each rank in a clique of its
			// own.
			if (remote_dest)
			{
				node.nproc = 2;
				LaunchNode node2 = ((LaunchNode)launch_nodes[0]).Clone();
				node2.appnum = 0;
				node2.args = (ArrayList)command_args.Clone();
				node2.clique = "1";
				node2.exe = "pelritor_stager.exe";
				node2.iproc = 1;
				node2.nproc = 2;
				node2.path = @"%PRILABEX_DIR%";
				node2.env = null;
				nodes.Add(node2);
			}
			else
			{
				int i;
				// The size comes from the first node, and launch_nodes is then indexed by rank up
				// to that size. nproc on each node is the world size set by ParseArgs or
				// CreateLaunchNodes.
				int nproc = ((LaunchNode)launch_nodes[0]).nproc;
				// For each rank, this holds the first rank listed in that rank's clique string, or
				// -1 while the rank is still unassigned.
				int[] nodes_in_clique_with = new int[nproc];
				for (i=0; i<nproc; i++)
				{
					nodes_in_clique_with[i]=-1;
				}
				bool all_assigned = false;
				int k = 0;
				// Each pass finds the first unassigned rank from k onward, parses its clique
				// string and marks every member with that string's first rank. For cliques "0..1"
				// and "2,3", rank 0 marks 0 and 1 with 0, then rank 2 marks 2 and 3 with 2.
				while (!all_assigned)
				{
					all_assigned = true;
					for (i=k; i<nproc; i++)
					{
						if (nodes_in_clique_with[i] == -1)
						{
							k = i;
							all_assigned = false;
							int[] ints = ProcessGroup.ParseCliqueInts(((LaunchNode)launch_nodes[i]).clique);
							if (ints == null)
								break;
							foreach (int a in ints)
							{
								nodes_in_clique_with[a] = ints[0];
							}
							break;
						}
					}
				}
				// The Hashtable collapses duplicate leader values, so only one entry remains per
				// clique.
				Hashtable cliques = new Hashtable();
				for (i=0; i<nproc; i++)
				{
					cliques[nodes_in_clique_with[i]] = nodes_in_clique_with[i];
				}
				int[] clique_leaders = new int[cliques.Count];
				i = 0;
				foreach (int a in cliques.Keys)
				{
					clique_leaders[i++] = a;
				}
				// Hashtable key order is unspecified, so the leaders are sorted to give stager
				// ranks a fixed order.
				Array.Sort(clique_leaders);
				// One stager per clique plus the local one. With leaders {0, 2}, the staging job
				// has 3 ranks: rank 1 on leader 0's host and rank 2 on leader 2's host.
				node.nproc = clique_leaders.Length + 1;
				for(i=0; i<clique_leaders.Length; i++)
				{
					// Cloning the leader keeps its host and other launch settings, while exe,
					// args, path and env are replaced. Each stager gets clique i+1, so no two
					// stagers share a clique.
					LaunchNode node2 = ((LaunchNode)launch_nodes[clique_leaders[i]]).Clone();
					node2.appnum = 0;
					node2.args = (ArrayList)command_args.Clone();
					node2.clique = string.Format("{0}", i+1);
					node2.exe = "pelritor_stager.exe";
					node2.iproc = i + 1;
					node2.nproc = clique_leaders.Length + 1;
					node2.path = @"%PRILABEX_DIR%";
					node2.env = null;
					nodes.Add(node2);
				}
			}
			return true;
		}

		/// <summary>
		/// Prints the codes of groups still registered. WaitForAllExit removes groups, so after it
		/// runs this prints nothing.
		/// </summary>
		public void PrintExitcodes()
		{
			foreach (ProcessGroup pg in process_groups)
			{
				pg.PrintExitCodes();
			}
		}

		/// <summary>
		/// Each Write and WriteLine overload sends its text to global_options.output_queue when
		/// use_output_queue is set, and to the console otherwise. Queued lines end in "\n", not
		/// Environment.NewLine.
		/// </summary>
		public void WriteLine()
		{
			if (global_options.use_output_queue)
				global_options.output_queue.Enqueue("\n");
			else
				Console.WriteLine();
		}
		public void WriteLine(string str)
		{
			if (global_options.use_output_queue)
				global_options.output_queue.Enqueue(str + "\n");
			else
				Console.WriteLine(str);
		}
		public void WriteLine(string format, params Object[] args)
		{
			if (global_options.use_output_queue)
			{
				string str = string.Format(format, args);
				global_options.output_queue.Enqueue(str + "\n");
			}
			else
				Console.WriteLine(format, args);
		}
		public void Write(string format, params Object[] args)
		{
			if (global_options.use_output_queue)
			{
				string str = string.Format(format, args);
				global_options.output_queue.Enqueue(str);
			}
			else
				Console.Write(format, args);
		}
		public void Write(string str)
		{
			if (global_options.use_output_queue)
				global_options.output_queue.Enqueue(str);
			else
				Console.Write(str);
		}
		public void Write(char[] char_array)
		{
			if (global_options.use_output_queue)
				global_options.output_queue.Enqueue(new string(char_array));
			else
				Console.Write(char_array);
		}
		/// <summary>
		/// In queue mode, error text goes into the same queue as normal output, so the two can no
		/// longer be told apart.
		/// </summary>
		public void WriteError(char[] char_array)
		{
			if (global_options.use_output_queue)
				global_options.output_queue.Enqueue(new string(char_array));
			else
				Console.Error.Write(char_array);
		}
		
		private string GetCachedPassword()
		{
			return null;
		}
		private void DeleteCachedPassword()
		{
		}
		/// <summary>
		/// Reads a secret from the console without echoing it, printing one '*' per key, and stops
		/// at Enter. When input is redirected, ReadKey throws InvalidOperationException and a whole
		/// line is read from standard input instead.
		/// </summary>
		static private string GetPassword(string message)
		{
			StringBuilder input = new StringBuilder();
			Console.WriteLine(message);
			try
			{
				for(ConsoleKeyInfo cki = Console.ReadKey(true); cki.Key != ConsoleKey.Enter; cki = Console.ReadKey(true))
				{
					if (cki.Key == ConsoleKey.Backspace)
					{
						if (input.Length > 0)
						{
							input.Remove(input.Length-1, 1);
							// Writing the backspace character, a space, then backspace again moves
							// the cursor back, blanks the last '*' and leaves the cursor on that
							// blank.
							Console.Write(cki.KeyChar);
							Console.Write(" ");
							Console.Write(cki.KeyChar);
						}
					}
					else
					{
						input.Append(cki.KeyChar);
						Console.Write("*");
					}
				}
			}
			catch (InvalidOperationException)
			{
				// At end of input ReadLine returns null. StringBuilder treats null as empty, so
				// the result is an empty password.
				input = new StringBuilder(Console.In.ReadLine());
			}
			Console.WriteLine();
			return input.ToString();
		}

		/// <summary>
		/// Opens the credential store on the first call only, then copies its Keys into every node
		/// in nodes, which may be null. Returns 0 on success. On failure it returns -1, and the
		/// same value is left in mpiexec_exit_code. Its messages bypass the output queue and go
		/// straight to the console.
		/// </summary>
		public int GetStore(ArrayList nodes)
		{
			if (store == null)
			{
				// try to open the credential store
				if (!CredentialStore.Exists())
				{
					// No credential store found
					// check its availability
					string location = CredentialStore.GetLocation();
					// Removable media is reported first. Otherwise a known but missing location
					// gets a longer explanation, and with no location at all the user is told to
					// create a store.
					if (CredentialStore.IsRemovableMedia())
					{
						Console.WriteLine("Error encountered:");
						Console.WriteLine("Please insert the media containing the Credential store and try again: {0}", location);
					}
					else if (location != null)
					{
						Console.WriteLine("Error encountered:");
						Console.WriteLine("The Credential store is not available: {0}", location);
						Console.WriteLine("This can be a result of the store being on a removable media device that is not plugged in or it could be that the store has been deleted.");
						Console.WriteLine("Please select a valid Credential store or create a new one and then try again.");
					}
					else
					{
						Console.WriteLine("Error encountered:");
						Console.WriteLine("No Credential store available.  Please set up a Credential store before running mpiexec.");
					}
					mpiexec_exit_code = -1;
					return mpiexec_exit_code;
				}

				string passphrase = null;
				// get cached passphrase, if available
				if (CredentialStore.RequiresPassword())
				{
					// The credential store is protected by a passphrase
					passphrase = GetCachedPassword();
					if (passphrase != null)
					{
						try
						{
							store = new CredentialStore(passphrase);
						}
						catch
						{
							DeleteCachedPassword();
							store = null;
						}
					}
					
					// Falls back to an interactive prompt when no cached passphrase opened the
					// store.
					if (store == null)
					{
						passphrase = GetPassword("Please enter the passphrase used to protect the keys in the Credential Store:");
					}
				}

				// A wrong passphrase or an unreadable store surfaces here as an exception. Its
				// message is printed and the method returns -1.
				try
				{
					if (store == null)
					{
						store = new CredentialStore(passphrase);
					}
				}
				catch(Exception e)
				{
					Console.WriteLine("Unable to open the Credential Store: {0}", e.Message);
					mpiexec_exit_code = -1;
					return mpiexec_exit_code;
				}
			}
			if (nodes != null)
			{
				foreach (LaunchNode node in nodes)
				{
					node.private_key = store.Keys;
				}
			}
			return 0;
		}

		/// <summary>
		/// Passes this.store, which may still be null here. The other overload falls back to
		/// this.store after GetStore has opened it.
		/// </summary>
		public int GetStoreAndCredential(ArrayList nodes)
		{
			return GetStoreAndCredential(store, nodes);
		}

		/// <summary>
		/// Per node, the first matching source wins: a credential prompted for by -logon, then the
		/// secure_user account looked up in the store, then the -pwdfile username and password,
		/// then the store's default credential. Nodes still without a credential share one
		/// credential prompted for afterwards. -noprompt turns any needed prompt into a -1 return.
		/// </summary>
		public int GetStoreAndCredential(CredentialStore store, ArrayList nodes)
		{
			SecureCredential global_credential = null;
			int result = GetStore(nodes);
			if (result != 0)
				return result;
			// The store parameter is null when called through the one-argument overload, so the
			// store that GetStore has just opened is used.
			if (store == null)
				store = this.store;
			if (global_options.logon)
			{
				Console.WriteLine("In order to launch processes a user account and password must be provided.");
				// -logon needs console input, so combining it with -noprompt fails immediately.
				if (global_options.noprompt)
				{
					Console.WriteLine("Error: -noprompt prevents user input");
					mpiexec_exit_code = -1;
					return mpiexec_exit_code;
				}
				Console.WriteLine("Account:");
				global_credential = new SecureCredential(store.Keys);
				global_credential.Account = Console.ReadLine().Trim();
				global_credential.Password = GetPassword("Password:");
			}
			if (nodes != null)
			{
				// set the credential for any nodes using secure_user
				foreach (LaunchNode node in nodes)
				{
					if (global_credential != null)
					{
						node.credential = global_credential;
						continue;
					}
					if (node.secure_user != null)
					{
						// Account names are compared case-insensitively, and the first match in
						// store order is taken.
						foreach (SecureCredential credential in store)
						{
							if (string.Compare(credential.Account, node.secure_user, true) == 0)
							{
								node.credential = credential;
								break;
							}
						}
						if (node.credential == null)
						{
							Console.WriteLine("Error, account not found in the Credential Store: {0}", node.secure_user);
							mpiexec_exit_code = -1;
							return mpiexec_exit_code;
						}
						continue;
					}
					// ParseCredentials reads at most two lines, so a one-line -pwdfile leaves the
					// password null here.
					if (global_options.username != null)
					{
						node.credential = new SecureCredential(store.Keys);
						node.credential.Account = global_options.username;
						node.credential.Password = global_options.password;
					}
					// DefaultCredential may itself be null. Such nodes are caught by the prompting
					// loop below.
					if (node.credential == null)
					{
						node.credential = store.DefaultCredential;
					}
				}
				
				// get a credential, if necessary
				SecureCredential new_credential = null;
				// At most one prompt happens per call: the first node lacking a credential
				// triggers it, and every later such node reuses the same credential.
				foreach (LaunchNode node in nodes)
				{
					if (node.credential == null)
					{
						if (new_credential == null)
						{
							Console.WriteLine("The Credential store does not contain any user account information.");
							Console.WriteLine("In order to launch processes a user account and password must be provided.");
							// Under -noprompt this returns -1 after printing the two explanatory
							// lines, with no separate error line.
							if (global_options.noprompt)
							{
								mpiexec_exit_code = -1;
								return mpiexec_exit_code;
							}
							Console.WriteLine("Account:");
							new_credential = new SecureCredential(store.Keys);
							new_credential.Account = Console.ReadLine().Trim();
							new_credential.Password = GetPassword("Password:");
						}
						node.credential = new_credential;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Applies settings from environment variables. Names are matched in lower case, so
		/// PRILABEX_TIMEOUT and prilabex_timeout are treated alike. Bad values are ignored
		/// silently, and any exception aborts the remaining variables quietly.
		/// </summary>
		public void GetDefaultSettings()
		{
			try
			{
				IDictionary environment_variables = Environment.GetEnvironmentVariables();
				foreach (string key_name in environment_variables.Keys)
				{
					string key_name_lower = key_name.ToLower();
					switch (key_name_lower)
					{
						case "prilabex_timeout":
						case "mpiexec_timeout":
							try
							{
								// Non-numeric values throw and are swallowed, and zero or negative
								// values are skipped, so the timeout keeps its earlier value.
								int num = Convert.ToInt32((string)environment_variables[key_name]);
								if (num > 0)
								{
									global_options.timeout = num;
								}
							}
							catch { }
							break;
						case "prilabex_channel":
							global_options.channel = (string)environment_variables[key_name];
							break;
						// Only the variable's presence matters: PRILABEX_LOCALONLY=0 still turns
						// localonly on. The same holds for the noprompt variables.
						case "prilabex_localonly":
						case "mpiexec_localonly":
							global_options.localonly = true;
							break;
						case "prilabex_noprompt":
						case "mpiexec_noprompt":
							global_options.noprompt = true;
							break;
						// The hosts are appended to global_options.hosts, and the rotation
						// restarts only when the string parsed into at least one host.
						case "prilabex_host":
						case "prilabex_hosts":
							GetHostsFromString((string)environment_variables[key_name]);
							break;
						case "prilabex_machinefile":
							ParseMachinefile((string)environment_variables[key_name]);
							break;
						case "prilabex_priority":
							{
								// The format is class[:thread]. The thread value is checked and
								// stored before the class, so "5:2" sets thread 2 and ignores
								// class 5, while "1:x" throws on "x" and sets neither.
								string[] words = ((string)environment_variables[key_name]).Split(new char[] { ':' });
								try
								{
									int p1 = Convert.ToInt32(words[0]);
									if (words.Length > 1)
									{
										int p2 = Convert.ToInt32(words[1]);
										if (p2 >= 0 && p2 <= 5)
											global_options.priority_thread = p2;
									}
									if (p1 >= 0 && p1 <= 4)
										global_options.priority_class = p1;
								}
								catch { }
							}
							break;
					}
				}
			}
			catch { }
		}
		/// <summary>
		/// Splits a line into arguments at spaces, where a double-quoted run forms one argument.
		/// Inside quotes, \" and \\ become " and \, and any other backslash is kept. Example: run
		/// "C:\My Dir\x.exe" -v gives run, C:\My Dir\x.exe, -v. Runs of spaces produce no empty
		/// arguments, and an empty line yields null rather than an empty array.
		/// </summary>
		static public string[] ParseStrings(string str)
		{
			if (str == null)
				return null;
			ArrayList parsed_strings = new ArrayList();
			str = str.Trim();
			if (str == null)
				return null;
			int i=0;
			while (i< str.Length)
			{
				if (str[i] == '"')
				{
					// Skips the opening quote. The closing quote, or the end of the string, ends
					// the argument.
					i++;
					StringBuilder one_str = new StringBuilder();
					for (;i<str.Length && str[i] != '"';i++)
					{
						if (str[i] == '\\' && i<str.Length-1)
						{
							if (str[i+1] == '"' || str[i+1] == '\\')
							{
								i++;
							}
						}
						one_str.Append(str[i]);
					}
					parsed_strings.Add(one_str.ToString());
					// Steps past the closing quote. Any text that follows it directly starts the
					// next argument, so "ab"cd yields ab and cd.
					i++;
					for (;i<str.Length && str[i] == ' ';i++);
				}
				else
				{
					// Unquoted arguments process no escapes, so a backslash or quote character is
					// copied literally.
					StringBuilder one_str = new StringBuilder();
					for (;i<str.Length && str[i] != ' ';i++)
					{
						one_str.Append(str[i]);
					}
					parsed_strings.Add(one_str.ToString());
					for (;i<str.Length && str[i] == ' ';i++);
				}
			}
			if (parsed_strings.Count > 0)
			{
				string[] arg_string = new string[parsed_strings.Count];
				for (int j=0; j<parsed_strings.Count; j++)
					arg_string[j] = (string)parsed_strings[j];
				return arg_string;
			}
			return null;
		}

		/// <summary>
		/// Returns the directory holding the executable, after DriveMapping.ExeToUNC, or null when
		/// it is not found. It tries, in order: an absolute path, the name in the current
		/// directory, the name plus each PATHEXT extension there, then each PATH entry. A relative
		/// path with a separator that matches nothing throws instead of searching PATH.
		/// </summary>
		private string GetPath(string exe)
		{
			if (exe == null || exe.Length == 0)
				return null;
			// A leading '\' or '/' or a drive letter counts as fully qualified. The directory is
			// returned without checking that the file exists.
			if (exe[0] == '\\' || exe[0] == '/' || (exe.Length>1 && exe[1] == ':'))
			{
				// fully qualified
				exe = DriveMapping.ExeToUNC(exe);
				// An absolute path is not checked for existence; only its directory part is
				// returned.
				FileInfo fi = new FileInfo(exe);
				return fi.DirectoryName;
			}
			
			// check the current directory first
			FileInfo f = new FileInfo(exe);
			if (f.Exists)
			{
				exe = DriveMapping.ExeToUNC(f.FullName);
				f = new FileInfo(exe);
				return f.DirectoryName;
			}

			// check the PATHEXT to setup new
			string pathexts = Environment.GetEnvironmentVariable("PATHEXT");
			string[] pathext = null;
			if (pathexts != null)
				pathext = pathexts.Split(new char[] {';'});

			// handle the case where PATHEXT is not set
			if (pathext == null)
			{
				pathext = new string[] {".COM",".EXE",".BAT",".CMD",".VBS",".VBE",".JS",".JSE",".WSF",".WSH"};
			}

			// check the current directory for the executables in pathext
			foreach (string ext in pathext)
			{
				f = new FileInfo(exe+ext);
				if (f.Exists)
				{
					exe = DriveMapping.ExeToUNC(f.FullName);
					f = new FileInfo(exe);
					return f.DirectoryName;
				}
			}

			// see if we were given a relative path and just didn't find it
			if (exe.IndexOfAny(new char[] {'\\', '/'}) > 0)
			{
				throw new Exception("The specified file does not exist: "+exe);
			}

			// check the search path
			string path = Environment.GetEnvironmentVariable("PATH");
			if (path != null)
			{
				bool exe_is_implied = true;
				// The leading backslash lets each PATH entry be concatenated directly. For
				// example, C:\Tools plus \cpi gives C:\Tools\cpi.
				exe = '\\'+exe;
				int index = exe.IndexOf(".exe");
				if (index == -1)
				{
					index = exe.IndexOf(".EXE");
				}
				// An extension counts as given only when ".exe" or ".EXE" ends the name. For
				// example, \cpi.exe has its match at index 4, which equals its length 8 minus 4.
				// Other extensions or mixed case still get every PATHEXT extension appended.
				if (index != -1 && index == exe.Length-4)
				{
					// an extension is already provided
					exe_is_implied = false;
				}
				string[] search_path = path.Split(new char[] {';'});
				foreach (string p in search_path)
				{
					try
					{
						// PATH entries may be quoted, so quotes are removed before the path is
						// built.
						string search_dir = p.Replace("\"","");
						// check as is
						f = new FileInfo(search_dir + exe);
						if (f.Exists)
						{
							exe = DriveMapping.ExeToUNC(f.FullName);
							f = new FileInfo(exe);
							return f.DirectoryName;
						}
						// check each extension as required
						if (exe_is_implied)
						{
							foreach (string ext in pathext)
							{
								f = new FileInfo(search_dir + exe + ext);
								if (f.Exists)
								{
									exe = DriveMapping.ExeToUNC(f.FullName);
									f = new FileInfo(exe);
									return f.DirectoryName;
								}
							}
						}
					}
					catch{}
				}
			}

			return null;
		}

		/// <summary>
		/// Keeps only the file name part. For example, C:\a\b.exe becomes b.exe, and "cpi" stays
		/// "cpi" even when GetPath found cpi.exe.
		/// </summary>
		private string GetExecutable(string exe)
		{
			FileInfo f = new FileInfo(exe);
			return f.Name;
		}

		/// <summary>
		/// For each node that has no clique yet, collects the ranks of all later nodes with the
		/// identical hostname (case-sensitive ==) and writes them as a clique string, compressing
		/// consecutive runs with "..". Ranks 0, 1, 2 and 5 on one host give "0..2,5", and ranks 0
		/// and 2 give "0,2". The string is copied to every member, so each host is processed once.
		/// </summary>
		private void ParseCliques(ArrayList launch_nodes)
		{
			for ( int i=0; i<launch_nodes.Count; i++ )
			{
				LaunchNode node = (LaunchNode)launch_nodes[i];
				if (node.clique == null)
				{
					int j, k;
					j = k = node.iproc;
					StringBuilder clique_str = new StringBuilder();
					clique_str.AppendFormat("{0}", j);
					for (int x=i+1; x<launch_nodes.Count; x++)
					{
						LaunchNode node2 = (LaunchNode)launch_nodes[x];
						if (node2.hostname == node.hostname)
						{
							// A run grows only when the next same-host node has exactly the next
							// rank, so list order matters.
							if (node2.iproc == j + 1)
							{
								j = node2.iproc;
							}
							else
							{
								// A lone rank is followed by a comma. A run is first closed with
								// "..j" before the new rank is appended.
								if (k == j)
								{
									clique_str.AppendFormat(",{0}", node2.iproc);
								}
								else
								{
									clique_str.AppendFormat("..{0},{1}", j, node2.iproc);
								}
								k = j = node2.iproc;
							}
						}
					}
					// Closes a run that is still open at the end of the list.
					if (k!=j)
					{
						clique_str.AppendFormat("..{0}", j);
					}
					node.clique = clique_str.ToString();
					// set the clique string on all other nodes that are in this clique
					for (int x=i+1; x<launch_nodes.Count; x++)
					{
						if (((LaunchNode)launch_nodes[x]).hostname == node.hostname)
						{
							((LaunchNode)launch_nodes[x]).clique = clique_str.ToString();
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes the hosts as one space-joined string to the machine-wide registry key. Any
		/// exception is printed and swallowed, so the caller cannot tell that the save failed.
		/// </summary>
		private void SetDefaultHosts(string[] hosts)
		{
			try
			{
				string hosts_str = string.Join(" ", hosts);
				RegistryKey hosts_key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Pelritor\PelritorPM");
				if (hosts_key != null)
				{
					hosts_key.SetValue("hosts", hosts_str);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Unable to save the host list to the machine registry:");
				Console.WriteLine("{0}", e.Message );
			}
		}
		/// <summary>
		/// Same as SetDefaultHosts, but under the current user's key.
		/// </summary>
		private void SetMyDefaultHosts(string[] hosts)
		{
			try
			{
				string hosts_str = string.Join(" ", hosts);
				RegistryKey hosts_key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Pelritor\PelritorPM");
				if (hosts_key != null)
				{
					hosts_key.SetValue("hosts", hosts_str);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Unable to save the host list to the current user's registry:");
				Console.WriteLine("{0}", e.Message);
			}
		}

		/// <summary>
		/// Uses the same per-user-then-machine lookup as GetMyDefaultHostsStrings, so -get_hosts
		/// and -get_myhosts print the same list.
		/// </summary>
		private string[] GetDefaultHostsStrings()
		{
			return GetMyDefaultHostsStrings();
		}

		/// <summary>
		/// Reads the current user's value first, then the machine value. A blank value or any
		/// exception falls through, and the result is just this machine's name. Entries come back
		/// exactly as stored, so "nodeA:2" is not split.
		/// </summary>
		private string[] GetMyDefaultHostsStrings()
		{
			string hosts;
			try
			{
				RegistryKey hosts_key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Pelritor\PelritorPM");
				if (hosts_key != null)
				{
					hosts = (string)hosts_key.GetValue("hosts");
					hosts = hosts.Trim();
					if (hosts.Length < 1)
						hosts = null;
					hosts_key.Close();
				}
				else
					hosts = null;
				if (hosts == null)
				{
					hosts_key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Pelritor\PelritorPM");
					if (hosts_key != null)
					{
						hosts = (string)hosts_key.GetValue("hosts");
						hosts = hosts.Trim();
						if (hosts.Length < 1)
							hosts = null;
						hosts_key.Close();
					}
					else
						hosts = null;
				}
			}
			catch
			{
				hosts = null;
			}
			if (hosts == null)
			{
				string[] arr = new string[1];
				arr[0] = Environment.MachineName;
				return arr;
			}
			hosts = hosts.Trim();
			string[] arr1 = hosts.Split(new char[] { ' ' });
			if (arr1 == null || arr1.Length < 1)
			{
				string[] arr2 = new String[1];
				arr2[0] = Environment.MachineName;
				return arr2;
			}
			return arr1;
		}

		/// <summary>
		/// Performs the same registry lookup, then appends the parsed hosts to global_options.hosts
		/// and restarts the rotation at the first host. "nodeA:2 nodeB" adds nodeA with 2 and nodeB
		/// with 1. A non-numeric count becomes 1, and counts below 1 are kept as given.
		/// </summary>
		private void GetDefaultHosts()
		{
			string hosts;
			try
			{
				RegistryKey hosts_key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Pelritor\PelritorPM");
				if (hosts_key != null)
				{
					hosts = (string)hosts_key.GetValue("hosts");
					hosts = hosts.Trim();
					if (hosts.Length < 1)
						hosts = null;
					hosts_key.Close();
				}
				else
					hosts = null;
				if (hosts == null)
				{
					hosts_key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Pelritor\PelritorPM");
					if (hosts_key != null)
					{
						hosts = (string)hosts_key.GetValue("hosts");
						hosts = hosts.Trim();
						if (hosts.Length < 1)
							hosts = null;
						hosts_key.Close();
					}
					else
						hosts = null;
				}
			}
			catch
			{
				hosts = null;
			}
			// The rotation is reset before hosts are appended. It therefore starts at entries that
			// may have been in the list before this call.
			global_options.cur_host = 0;
			global_options.cur_processor = 0;
			if (hosts == null)
			{
				global_options.hosts.Add(new HostNode(Environment.MachineName, 1));
				return;
			}
			hosts = hosts.Trim();
			string[] host_list = hosts.Split(new char[] {' '});
			foreach (string host in host_list)
			{
				string[] host_parts = host.Split(new char[] {':'});
				if (host_parts.Length > 1)
				{
					int nproc;
					try
					{
						nproc = Convert.ToInt32(host_parts[1]);
					}
					catch(Exception)
					{
						nproc = 1;
					}
					global_options.hosts.Add(new HostNode(host_parts[0], nproc));
				}
				else
				{
					global_options.hosts.Add(new HostNode(host, 1));
				}
			}
			if (global_options.hosts.Count == 0)
			{
				global_options.hosts.Add(new HostNode(Environment.MachineName, 1));
			}
		}

		/// <summary>
		/// A null or blank string falls back to the registry defaults. Otherwise it parses
		/// "name[:count]" words exactly as GetDefaultHosts does and appends them.
		/// </summary>
		private void GetHostsFromStringOrDefault(string hosts_str)
		{
			if (hosts_str == null)
			{
				GetDefaultHosts();
				return;
			}

			hosts_str = hosts_str.Trim();
			if (hosts_str.Length < 1)
			{
				GetDefaultHosts();
				return;
			}

			global_options.cur_host = 0;
			global_options.cur_processor = 0;
			string[] host_list = hosts_str.Split(new char[] {' '});
			foreach (string host in host_list)
			{
				string[] host_parts = host.Split(new char[] {':'});
				if (host_parts.Length > 1)
				{
					int nproc;
					try
					{
						nproc = Convert.ToInt32(host_parts[1]);
					}
					catch(Exception)
					{
						nproc = 1;
					}
					global_options.hosts.Add(new HostNode(host_parts[0], nproc));
				}
				else
				{
					global_options.hosts.Add(new HostNode(host, 1));
				}
			}
			if (global_options.hosts.Count == 0)
			{
				global_options.hosts.Add(new HostNode(Environment.MachineName, 1));
			}
		}

		/// <summary>
		/// Parses into a temporary list first, so the rotation is reset only when at least one host
		/// was read. Counts below 1 or non-numeric become 1. A null or blank string changes
		/// nothing.
		/// </summary>
		private void GetHostsFromString(string hosts_str)
		{
			if (hosts_str == null)
				return;

			hosts_str = hosts_str.Trim();
			if (hosts_str.Length < 1)
				return;

			ArrayList new_hosts = new ArrayList();
			string[] host_list = hosts_str.Split(new char[] {' '});
			foreach (string host in host_list)
			{
				string[] host_parts = host.Split(new char[] {':'});
				if (host_parts.Length > 1)
				{
					int nproc;
					try
					{
						nproc = Convert.ToInt32(host_parts[1]);
						if (nproc < 1)
							nproc = 1;
					}
					catch(Exception)
					{
						nproc = 1;
					}
					new_hosts.Add( new HostNode(host_parts[0], nproc) );
				}
				else
				{
					new_hosts.Add( new HostNode(host, 1) );
				}
			}
			if (new_hosts.Count > 0)
			{
				global_options.cur_host = 0;
				global_options.cur_processor = 0;
				for (int i=0; i<new_hosts.Count; i++)
				{
					global_options.hosts.Add(new_hosts[i]);
				}
			}
		}

		/// <summary>
		/// Any string Convert.ToInt32 accepts counts, including null, which converts to 0.
		/// Overflowing values such as 99999999999 do not count.
		/// </summary>
		private bool IsNumber(string str)
		{
			try
			{
				Convert.ToInt32(str);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Goes through WriteLine, so in queue mode the help text lands in the output queue.
		/// </summary>
		public void PrintOptions(bool extended)
		{
			WriteLine();
			WriteLine("Usage:");
			WriteLine(@"mpiexec -n <maxprocs> [options] executable [args ...]");
			WriteLine(@"mpiexec [options] executable [args ...] : [options] exe [args] : ...");
			WriteLine(@"mpiexec -configfile <configfile>");
			WriteLine();
			WriteLine("options:");
			WriteLine();
			WriteLine("standard:");
			WriteLine("-n <maxprocs>");
			WriteLine(@"-wdir <working directory>");
			WriteLine("-configfile <filename> -");
			WriteLine("       each line contains a complete set of mpiexec options");
			WriteLine("       including the executable and arguments");
			WriteLine("-host <hostname>");
			WriteLine("-path <search path for executable, ; separated>");
			WriteLine();
			WriteLine("extensions:");
			WriteLine("-env <variable value>");
			WriteLine("-hosts <n host1 host2 ... hostn>");
			WriteLine("-hosts <n host1 m1 host2 m2 ... hostn mn>");
			WriteLine("-machinefile <filename> - one host per line, #commented");
			WriteLine("-localonly <numprocs>");
			WriteLine("-exitcodes - print the exit codes of processes as they exit");
			WriteLine("-genvlist <list of env var names a,b,c,...> - pass current values of these vars");
			WriteLine("-g<local arg name> - global version of local options");
			WriteLine("  genv, gwdir, ghost, gpath, gmap");
			WriteLine();
			WriteLine("examples:");
			WriteLine("mpiexec -n 4 cpi");
			WriteLine(@"mpiexec -n 1 -host foo master : -n 8 worker");
			WriteLine();

			if (extended)
			{
				WriteLine();
				WriteLine("All options to mpiexec:");
				WriteLine();
				WriteLine("-n x");
				WriteLine("-np x");
				WriteLine("  Launch x processes.");
				WriteLine("-localonly x");
				WriteLine("-n x -localonly");
				WriteLine("  Launch x processes on the local machine.");
				WriteLine("-machinefile filename");
				WriteLine("  Use a file to list the names of machines to launch on.");
				WriteLine("-host hostname");
				WriteLine("-hosts n host1 host2 ... hostn");
				WriteLine("-hosts n host1 m1 host2 m2 ... hostn mn");
				WriteLine("  Launch on the specified hosts.");
				WriteLine("  In the second version the number of processes = m1 + m2 + ... + mn.");
				WriteLine(@"-map drive:\\host\share");
				WriteLine("  Map a drive on all the nodes.");
				WriteLine("  The mapping will be removed when the processes exit.");
				WriteLine(@"-dir drive:\my\working\directory");
				WriteLine(@"-wdir drive:\my\working\directory");
				WriteLine("  Launch processes in the specified directory.");
				WriteLine("-env var val");
				WriteLine("  Set an environment variable before launching the processes.");
				WriteLine("-logon");
				WriteLine("  Prompt for user account and password.");
				WriteLine("-pwdfile filename");
				WriteLine("  Read the account and password from the file specified.");
				WriteLine("  Put the account on the first line and the password on the second.");
				WriteLine("-user <user name>");
				WriteLine("  Use the specified user account from the Credential store to launch the job.");
				WriteLine("-exitcodes");
				WriteLine("  Print the process exit codes when each process exits.");
				WriteLine("-noprompt");
				WriteLine("  Prevent mpiexec from prompting for user credentials.");
				WriteLine("-priority class[:level]");
				WriteLine("  Set the process startup priority class and optionally level.");
				WriteLine("  class = 0,1,2,3,4   = idle, below, normal, above, high");
				WriteLine("  level = 0,1,2,3,4,5 = idle, lowest, below, normal, above, highest");
				WriteLine("  The default is -priority 2:3");
				WriteLine("-localroot");
				WriteLine("  Launch the root process directly from mpiexec if the host is local.");
				WriteLine("  (This allows the root process to create windows and be debugged.)");
				WriteLine("-path search_path");
				WriteLine("  Specify the search path for the executable, ; separated");
				WriteLine("-timeout seconds");
				WriteLine("  Specify the timeout for the job in seconds.");
				WriteLine("-log");
				WriteLine("  Select the MPE logging wrapper to generate a Jumpshot viewable log file.");
				WriteLine("-set_hosts hostA hostB:N hostC ...");
				WriteLine("  Set the default hosts and optionally the number of processes per host.");
				WriteLine("  This is a machine wide setting that affects all PrilaBex users.");
				WriteLine("-set_myhosts hostA hostB:N hostC ...");
				WriteLine("  Set the default hosts and optionally the number of processes per host.");
				WriteLine("  This setting only affects the current user.");
				WriteLine("-validate");
				WriteLine("  Validate that the job can run without actually starting the job.");
				WriteLine("  Add this flag along with all the rest of the mpiexec command line.");
				WriteLine("  The hosts are contacted to determine if the job can run but executables");
				WriteLine("  are not started.");
				WriteLine(@"-stage path");
				WriteLine("  Specify the source directory you want to copy out to all the nodes before");
				WriteLine("  the job is started.");
				WriteLine(@"  Example: -stage c:\data\myjob or -stage \\myserver\myshare\data");
				WriteLine(@"-stage_dest path");
				WriteLine("  Specify the destination directory where you want the staged directory to be");
				WriteLine("  copied to.  If this option is not specified then the source directory is used");
				WriteLine("  as the destination.");
				WriteLine(@"  Example: mpiexec -stage \\myserver\myshare\data -stage_dest c:\temp\data ...");
				WriteLine(@"-stage_recursive");
				WriteLine("  Specify this flag to indicate that you want the source directory to be");
				WriteLine("  copied and all of its sub-directories also.");
				WriteLine(@"-stage_wildcards pattern");
				WriteLine("  Specify a wild-card pattern to limit which files are copied to the worker");
				WriteLine("  nodes when staging a directory.  Only files that match this pattern will");
				WriteLine("  be copied.");
				WriteLine(@"  Example: mpiexec -stage_wildcards *.txt -stage c:\temp\data ...");
				WriteLine("-stage_nopull");
				WriteLine("  Specify this flag to indicate that you do not want any modified files");
				WriteLine("  copied back to the source directory after the job has finished.  The default");
				WriteLine("  behavior is for new or modified files in the staging destination directory to");
				WriteLine("  be copied back to the source directory after the job has completed.  This");
				WriteLine("  flag overrides that option.");
				WriteLine(@"-version [hostname]");
				WriteLine("  Print the version of PrilaBex installed on the specified machine.  If no host");
				WriteLine("  is specified then print the version installed on the local machine.");
			}
			else
				WriteLine("For a list of all mpiexec options, execute 'mpiexec -help2'");
		}


		/// <summary>
		/// Adds one host per non-blank, non-# line. The text after the name may include "-ifhn
		/// name", which is exported to the process as PrilaBex_INTERFACE_HOSTNAME. The position
		/// resets to the first host.
		/// </summary>
		private void ParseMachinefile(string filename)
		{
			using(StreamReader sr = new StreamReader(filename))
			{
				String line;
				while ((line = sr.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length > 0 && line[0] != '#')
					{
						HostNode node;
						// Words are split on single spaces. The first word is the host, and any
						// later "-ifhn name" pair sets the alternate name, with the last one
						// winning.
						string[] args = line.Trim().Split(new char[] { ' ' });
						try { node = new HostNode(args[0]); }
						catch (Exception e) { throw new Exception("Invalid line in the machinefile, '" + line + "', " + e.Message); }
						if (args.Length > 1)
						{
							for (int i = 1; i < args.Length; i++)
							{
								if (args[i] == "-ifhn" && (i + 1) < args.Length)
								{
									node.alt_hostname = args[i + 1];
								}
							}
						}
						global_options.hosts.Add(node);
					}
				}
				sr.Close();
			}
			// These hosts are appended to any already present, and the rotation restarts at the
			// first host in the combined list.
			if (global_options.hosts.Count > 0)
			{
				global_options.cur_host = 0;
				global_options.cur_processor = 0;
			}
		}

		/// <summary>
		/// The first line is the account and the second the password, both untrimmed. ReadLine
		/// returns null for a missing line.
		/// </summary>
		private void ParseCredentials(string filename)
		{
			using(StreamReader sr = new StreamReader(filename))
			{
				global_options.username = sr.ReadLine();
				global_options.password = sr.ReadLine();
				sr.Close();
			}
		}

		/// <summary>
		/// Turns each non-blank line not starting with '#' into one argument array through
		/// ParseStrings. ParseArgs treats each array as a separate block.
		/// </summary>
		private ArrayList ParseConfigfile(string filename)
		{
			ArrayList sets = new ArrayList();
			using(StreamReader sr = new StreamReader(filename))
			{
				String line;
				while ((line = sr.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length > 0 && line[0] != '#')
					{
						string[] args = ParseStrings(line);
						sets.Add(args);
					}
				}
				sr.Close();
			}
			return sets;
		}
		/// <summary>
		/// Same line handling as ParseConfigfile, used for -file.
		/// </summary>
		private ArrayList ParseFile(string filename)
		{
			ArrayList sets = new ArrayList();
			using(StreamReader sr = new StreamReader(filename))
			{
				String line;
				while ((line = sr.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length > 0 && line[0] != '#')
					{
						string[] args = ParseStrings(line);
						sets.Add(args);
					}
				}
				sr.Close();
			}
			return sets;
		}

		/// <summary>
		/// Builds the ranks for one block: options first, then the executable, and every later
		/// token is a program argument. The block starts from the global localonly, priority and
		/// channel, its own options override them, and unset fields are then filled from
		/// global_options. It adds set_options.nproc nodes whose ranks come from
		/// global_options.cur_rank, so numbering continues across blocks.
		/// </summary>
		private ArrayList ParseSet(string[] args, int appnum)
		{
			ArrayList launch_nodes = new ArrayList();
			Options set_options = new Options();
			set_options.appnum = appnum;
			set_options.localonly = global_options.localonly;
			set_options.priority_class = global_options.priority_class;
			set_options.priority_thread = global_options.priority_thread;
			set_options.channel = global_options.channel;
			int argi;
			string arg;
			for (argi=0; argi<args.Length; argi++)
			{
				if (args[argi][0] == '-')
				{
					// All leading dashes are removed, so "--n" equals "-n". Matching here is
					// case-sensitive.
					arg = args[argi].TrimStart(new char[] { '-' });
					switch (arg)
					{
						// These flags are accepted and ignored.
						case "hide_console":
							continue;
						case "quiet_abort":
							continue;
						case "smpd":
							continue;

						// These are valid only as the first token of a block, where ParseArgs
						// expands them.
						case "configfile":
							throw new Exception("The -configfile option must be the first and only option specified");
						case "file":
							throw new Exception("The -file option must be the first and only option specified");

						case "n":
						case "np":
							argi++;
							if (argi == args.Length)
								throw new Exception(string.Format("No number specified after the -{0} option", arg));
							// nproc is -1 while unset, so any second source of the count is
							// rejected.
							if (set_options.nproc != -1)
								throw new Exception("Only one option is allowed to determine the number of processes, -hosts, -n, -np and -localonly x are mutually exclusive");
							try
							{
								set_options.nproc = Convert.ToInt32(args[argi]);
							}
							catch (Exception e)
							{
								throw new Exception(string.Format("Unable to interpret the size argument after the -{0} option: {1}", arg, e.Message));
							}
							break;

						case "localonly":
							// Also set globally, so later blocks start with localonly on.
							global_options.localonly = true;
							set_options.localonly = true;
							// "-localonly 4" sets the count to 4. "-n 4 -localonly" leaves the
							// count to -n. In both cases the block's hosts become just this
							// machine, whose -1 count is replaced by the block size after the
							// loop.
							if (argi + 1 != args.Length && IsNumber(args[argi + 1]))
							{
								int value = Convert.ToInt32(args[argi + 1]);
								if (set_options.nproc != -1)
									throw new Exception("Only one option is allowed to determine the number of processes, -hosts, -n, -np and -localonly x are mutually exclusive.");
								if (value < 1)
									throw new Exception("Invalid size parameter following the -localonly option.");
								if(set_options.hosts.Count > 0)
									throw new Exception("Only one options is allowed to determine the location of of processes, -localonly and -host are mutually exclusive.");
								set_options.nproc = value;
								argi++;
							}
							set_options.hosts.Clear();
							set_options.hosts.Add(new HostNode(Environment.MachineName, -1));
							break;

						// Hosts go to the global list, used by blocks that name no hosts of their
						// own.
						case "machinefile":
							argi++;
							if (argi == args.Length)
								throw new Exception("No filename specified after the -machinefile option");
							ParseMachinefile(args[argi]);
							break;

						case "map":
						case "gmap":
							argi++;
							if (argi == args.Length)
								throw new Exception(string.Format("No argument specified after the -{0} option", arg));
							// "Z:\\srv\share" becomes key "Z" with value "\\srv\share". Anything
							// shorter than 3 characters or lacking ':' in second place is
							// rejected.
							if (args[argi].Length < 3 || args[argi][1] != ':')
								throw new Exception(string.Format("Invalid argument specified after the -{0} option: {1}", arg, args[argi]));
							if (arg == "map")
								set_options.map[args[argi].Substring(0, 1)] = args[argi].Remove(0, 2);
							else
								global_options.map[args[argi].Substring(0, 1)] = args[argi].Remove(0, 2);
							break;

						case "wdir":
						case "dir":
							argi++;
							if (argi == args.Length)
								throw new Exception(string.Format("No path specified after the -{0} option", arg));
							set_options.dir = args[argi];
							break;
						case "gwdir":
						case "gdir":
							argi++;
							if (argi == args.Length)
								throw new Exception(string.Format("No path specified after the -{0} option", arg));
							global_options.dir = args[argi];
							break;

						case "env":
						case "genv":
							// -env needs two following tokens, a name and a value, and both are
							// consumed.
							if (argi + 2 >= args.Length)
								throw new Exception(string.Format("No keyval pair specified after the -{0} option", arg));
							if (arg == "env")
								set_options.env[args[argi + 1]] = args[argi + 2];
							else
								global_options.env[args[argi + 1]] = args[argi + 2];
							argi += 2;
							break;
						case "genvlist":
							argi++;
							if (argi == args.Length)
								throw new Exception("No list of environment variable names specified after the -genvlist option");
							// Names are split on ','. An unset variable stores a null value.
							foreach (string name in args[argi].Split(','))
								global_options.env[name] = Environment.GetEnvironmentVariable(name);
							break;

						case "logon":
						case "login":
							global_options.logon = true;
							break;
						case "impersonate":
							global_options.impersonation = true;
							break;
						case "delegate":
							global_options.delegation = true;
							break;
						case "pwdfile":
							argi++;
							if (argi == args.Length)
								throw new Exception("No filename specified after the -pwdfile option");
							ParseCredentials(args[argi]);
							break;
						case "user":
							argi++;
							if (argi == args.Length)
								throw new Exception("No user name specified after the -user option");
							set_options.secure_user = args[argi];
							break;
						case "guser":
							argi++;
							if (argi == args.Length)
								throw new Exception("No user name specified after the -guser option");
							global_options.secure_user = args[argi];
							break;

						case "host":
							argi++;
							if (argi == args.Length)
								throw new Exception("No hostname specified after the -host option");
							// -host after -localonly is rejected. -localonly with a count after
							// -host is rejected too.
							if (set_options.localonly)
								throw new Exception("Either -hosts or -localonly may be specified but not both.  They are mutually exclusive.");
							set_options.hosts.Add(new HostNode(args[argi], -1));
							break;
						case "ghost":
							argi++;
							if (argi == args.Length)
								throw new Exception("No hostname specified after the -ghost option");
							// The global hostname is also given to later blocks that name no
							// hosts, after the loop.
							global_options.hostname = args[argi];
							set_options.hosts.Add(new HostNode(args[argi], -1));
							break;
						// "-hosts 2 a 3 b 1" starts nproc at 2, then adds each given count minus
						// 1: 2 + 2 + 0 = 4, which equals 3 + 1.
						case "hosts":
							if (set_options.nproc != -1)
								throw new Exception("Only one option is allowed to determine the number of processes, -hosts, -n, -np and -localonly x are mutually exclusive");
							if (set_options.localonly)
								throw new Exception("Either -hosts or -localonly may be specified but not both.  They are mutually exclusive.");
							argi++;
							if (argi == args.Length || !IsNumber(args[argi]))
								throw new Exception("No number of hosts specified after the -hosts option");
							int nhosts = Convert.ToInt32(args[argi]);
							set_options.nproc = nhosts;
							argi++;
							// Ensures at least one token remains for every host name.
							if (argi + nhosts > args.Length)
								throw new Exception("Not enough hosts specified after the -hosts option");
							for (int i = 0; i < nhosts; i++)
							{
								if (argi == args.Length)
									throw new Exception("Not enough hosts specified after the -hosts option");
								HostNode node = new HostNode();
								node.hostname = args[argi];
								argi++;
								// A numeric token after a host name is always read as that host's
								// count.
								if (argi < args.Length && IsNumber(args[argi]))
								{
									node.nproc = Convert.ToInt32(args[argi]);
									if (node.nproc < 1)
									{
										throw new Exception(string.Format("Invalid number of processors argument: \"{0}\"", args[argi]));
									}
									set_options.nproc += node.nproc - 1;
									argi++;
								}
								set_options.hosts.Add(node);
							}
							// Steps back one, because the for loop's argi++ would otherwise skip
							// the token after the last one consumed.
							argi--;
							break;

						case "nompi":
							global_options.nompi = true;
							break;
						// Help is printed and parsing continues.
						case "help":
							PrintOptions(false);
							break;
						case "help2":
							PrintOptions(true);
							break;
						case "exitcodes":
							global_options.exitcodes = true;
							break;
						case "localroot":
							global_options.localroot = true;
							break;
						// Unlike the environment variable, no range check is made here.
						case "priority":
							argi++;
							if (argi == args.Length)
								throw new Exception("No number specified after the -priority option");
							string[] num = args[argi].Split(new char[] { ':' });
							try
							{
								set_options.priority_class = Convert.ToInt32(num[0]);
								if (num.Length > 1)
								{
									set_options.priority_thread = Convert.ToInt32(num[1]);
								}
							}
							catch (Exception e)
							{
								throw new Exception(string.Format("Unable to interpret the priority argument, \"{0}\", after the -priority option: {1}", args[argi], e.Message));
							}
							break;
						case "p":
						case "port":
							argi++;
							if (argi == args.Length)
								throw new Exception(string.Format("No number specified after the -{0} option", arg));
							try
							{
								set_options.port = Convert.ToInt32(args[argi]);
							}
							catch (Exception e)
							{
								throw new Exception(string.Format("Unable to interpret the port number argument after the -{0} option: {1}", arg, e.Message));
							}
							break;
						case "path":
							argi++;
							if (argi == args.Length)
								throw new Exception("No path specified after the -path option");
							set_options.path = args[argi];
							break;
						case "gpath":
							argi++;
							if (argi == args.Length)
								throw new Exception("No path specified after the -gpath option");
							global_options.path = args[argi];
							break;
						case "noprompt":
							global_options.noprompt = true;
							break;

						case "phrase":
							argi++;
							if (argi == args.Length)
								throw new Exception("No phrase specified after the -phrase option");
							set_options.phrase = args[argi];
							break;

						case "timeout":
							argi++;
							if (argi == args.Length)
								throw new Exception(string.Format("No number specified after the -{0} option", arg));
							try
							{
								// A value below 1 throws inside the try, and the catch rewraps it,
								// so the message also carries the inner explanation.
								global_options.timeout = Convert.ToInt32(args[argi]);
								if (
									global_options.timeout < 1)
								{
									throw new Exception(string.Format("Invalid timeout value specified '{0}' - must be greater than zero.", global_options.timeout));
								}
							}
							catch (Exception e)
							{
								throw new Exception(string.Format("Unable to interpret the timeout argument after the -{0} {1} option: {2}", arg, args[argi], e.Message));
							}
							break;

						case "channel":
							argi++;
							if (argi == args.Length)
								throw new Exception("No channel specified after the -channel option");
							set_options.channel = args[argi];
							break;

						// Set in the global env, so every rank of every block gets the logging
						// wrapper.
						case "log":
							global_options.env["MPI_WRAP_DLL_NAME"] = "mpe";
							break;
						case "validate":
						case "verify":
							global_options.validate = true;
							break;
						case "stage":
							argi++;
							if (argi == args.Length)
								throw new Exception(string.Format("No directory specified after the -{0} option", arg));
							global_options.stage_src = args[argi];
							break;
						case "stage_dest":
							argi++;
							if (argi == args.Length)
								throw new Exception(string.Format("No directory specified after the -{0} option", arg));
							global_options.stage_dest = args[argi];
							break;
						case "stage_nopull":
							global_options.stage_nopull = true;
							break;
						case "stage_recursive":
							global_options.stage_recursive = true;
							break;
						case "stage_wildcards":
							argi++;
							if (argi == args.Length)
								throw new Exception(string.Format("No wildcard specified after the -{0} option", arg));
							global_options.stage_wildcards = args[argi];
							break;

						default:
							// Only the option is skipped. A value meant for it is read as the next
							// token, and a non-dash value becomes the executable.
							WriteLine("Unknown option -{0}", arg);
							break;
					}
				}
				else
				{
					// The first token without a leading dash is the executable. The rest are
					// copied as its arguments, and argi jumps to the end to finish the loop.
					set_options.exe = GetExecutable(args[argi]);
					if (set_options.path == null)
					{
						set_options.path = GetPath(args[argi]);
					}
					else
					{
						// A -path given earlier comes before the directory where the executable
						// was found, separated by ';'.
						set_options.path = set_options.path + ";" + GetPath(args[argi]);
					}
					for (int i = argi + 1; i < args.Length; i++)
					{
						set_options.args.Add(args[i]);
					}
					argi = args.Length - 1;
				}
			}

			// verify that the required fields are not null or empty
			if (set_options.exe == null)
				throw new Exception("No executable specified in this block: " + String.Join(" ", args));
			// -n, -np, -hosts or -localonly x is required in every block.
			if (set_options.nproc == -1)
				throw new Exception("No number of processes option specified: -n, -np, -hosts, or -localonly x");

			// Blocks with no -host of their own fall back to a -ghost host, which then receives
			// the whole block.
			if (global_options.hostname != null)
			{
				if (set_options.hosts == null || set_options.hosts.Count == 0)
				{
					if (set_options.hosts == null)
						set_options.hosts = new ArrayList();
					set_options.hosts.Add(new HostNode(global_options.hostname,-1));
				}
			}

			// set the proper value for the nproc on the first host
			if (set_options.hosts != null && set_options.hosts.Count > 0 && ((HostNode)(set_options.hosts[0])).nproc == -1)
				((HostNode)(set_options.hosts[0])).nproc = set_options.nproc;

			// set all unset options from global values
			if (set_options.dir == null) set_options.dir = global_options.dir;
			// The global -gpath comes after the block's own path.
			if (global_options.path != null)
				if (set_options.path == null)
					set_options.path = global_options.path;
				else
					set_options.path = set_options.path + ";" + global_options.path;

			if (set_options.port == -1) set_options.port = global_options.port;
			if (set_options.phrase == null) set_options.phrase = global_options.phrase;
			if (set_options.secure_user == null) set_options.secure_user = global_options.secure_user;

			for (int i=0; i<set_options.nproc; i++)
			{
				LaunchNode lpcinfo = new LaunchNode(this);
				// Each rank gets its own copy of the global env with the block's entries layered
				// on top, so a block -env wins over -genv.
				lpcinfo.env = (Hashtable)global_options.env.Clone();
				foreach (string key in set_options.env.Keys)
				{
					lpcinfo.env[key] = set_options.env[key];
				}
				// sock and auto are not exported, so processes see PrilaBex_CHANNEL only for other
				// channels.
				if (set_options.channel != null &&
					set_options.channel.Length > 0 &&
					set_options.channel.ToLower() != "sock" &&
					set_options.channel.ToLower() != "auto")
				{
					lpcinfo.env["PrilaBex_CHANNEL"] = set_options.channel;
				}
				// Drive maps are merged the same way: global first, then the block's entries.
				lpcinfo.map = (Hashtable)global_options.map.Clone();
				foreach (string key in set_options.map.Keys)
				{
					lpcinfo.map[key] = set_options.map[key];
				}
				// Registry defaults are loaded only when this block has no hosts and the global
				// rotation has never started. A -machinefile sets cur_host to 0, which skips this.
				if (set_options.hosts.Count == 0 && global_options.cur_host == -1)
				{
					GetDefaultHosts();
				}
				if (set_options.hosts.Count > 0 && set_options.cur_host == -1)
				{
					set_options.cur_host = 0;
					set_options.cur_processor = 0;
				}
				// Each host takes its count of consecutive ranks before the rotation moves on,
				// wrapping at the end. Hosts a:2 and b:1 with 5 ranks give a, a, b, a, a.
				if (set_options.hosts.Count > 0)
				{
					HostNode host = (HostNode)set_options.hosts[set_options.cur_host];
					lpcinfo.hostname = host.hostname;
					if (host.alt_hostname != null)
						lpcinfo.env["PrilaBex_INTERFACE_HOSTNAME"] = host.alt_hostname;
					set_options.cur_processor++;
					if (set_options.cur_processor >= host.nproc)
					{
						set_options.cur_processor = 0;
						set_options.cur_host++;
						if (set_options.cur_host >= set_options.hosts.Count)
							set_options.cur_host = 0;
					}
				}
				else
				{
					// This is the global rotation, so a second block continues from where the
					// first one stopped.
					HostNode host = (HostNode)global_options.hosts[global_options.cur_host];
					lpcinfo.hostname = host.hostname;
					if (host.alt_hostname != null)
						lpcinfo.env["PrilaBex_INTERFACE_HOSTNAME"] = host.alt_hostname;
					global_options.cur_processor++;
					if (global_options.cur_processor >= host.nproc)
					{
						global_options.cur_processor = 0;
						global_options.cur_host++;
						if (global_options.cur_host >= global_options.hosts.Count)
							global_options.cur_host = 0;
					}
				}
				// cur_rank is global, so ranks run on across blocks. ParseArgs uses its final
				// value as the world size.
				lpcinfo.iproc = global_options.cur_rank++;
				// Only the job's rank 0 is launched locally, and clearing the flag stops any later
				// use.
				if (lpcinfo.iproc == 0 && global_options.localroot)
				{
					lpcinfo.launch_local = true;
					global_options.localroot = false;
				}
				lpcinfo.appnum = set_options.appnum;
				lpcinfo.priority_class = set_options.priority_class;
				lpcinfo.priority_thread = set_options.priority_thread;
				lpcinfo.dir = set_options.dir;
				lpcinfo.path = set_options.path;
				lpcinfo.exe = set_options.exe;
				// All ranks of the block share this one args list rather than a copy.
				lpcinfo.args = set_options.args;
				lpcinfo.port = set_options.port;
				lpcinfo.phrase = set_options.phrase;
				lpcinfo.secure_user = set_options.secure_user;
				launch_nodes.Add(lpcinfo);
			}
			return launch_nodes;
		}

		/// <summary>
		/// Returns every rank of the job, or null after a host setting or query command has been
		/// carried out. Blocks are separated by ":" tokens, and each block is parsed in order so
		/// ranks and the host rotation continue across blocks.
		/// </summary>
		public ArrayList ParseArgs(string[] args)
		{
			// A leading -validate or -verify, in any case, is removed before blocks are split.
			if (args != null && args.Length > 0 &&
				(string.Compare(args[0].TrimStart(new char[] { '-' }), "validate", true) == 0 ||
				 string.Compare(args[0].TrimStart(new char[] { '-' }), "verify", true) == 0))
			{
				global_options.validate = true;
				if (args.Length > 1)
				{
					string[] temp_args = new string[args.Length - 1];
					for (int i = 1; i < args.Length; i++)
						temp_args[i - 1] = args[i];
					args = temp_args;
				}
			}

			ArrayList launch_nodes = new ArrayList();
			
			// The indices of ":" plus a final args.Length mark block ends. For -n 1 a : -n 2 b,
			// the ends are 3 and 7, giving blocks [0,3) and [4,7).
			ArrayList colons = new ArrayList();
			for (int i=0; i<args.Length; i++)
			{
				if (args[i] == ":")
					colons.Add(i);
			}
			colons.Add(args.Length);

			ArrayList aggregated_args = new ArrayList();
			int last = 0;
			for (int j=0; j<colons.Count; j++)
			{
				string[] current_args = new string[(int)(colons[j]) - last];
				for (int i=last; i<(int)(colons[j]); i++)
				{
					current_args[i-last] = args[i];
				}
				// A block starting with -configfile or -file becomes one block per usable line of
				// that file. Tokens after the file name are ignored.
				if (current_args.Length > 0 && 
					current_args[0].Length > 0 && 
					current_args[0][0] == '-' && 
					string.Compare(current_args[0].TrimStart(new char[]{'-'}), "configfile", true) == 0)
				{
					if (current_args.Length < 2)
						throw new Exception("No configfile filename specified");
					ArrayList config_args = ParseConfigfile(current_args[1]);
					foreach (string[] config_arg in config_args)
					{
						aggregated_args.Add(config_arg);
					}
				}
				else if (current_args.Length > 0 && 
					current_args[0].Length > 0 && 
					current_args[0][0] == '-' && 
					string.Compare(current_args[0].TrimStart(new char[]{'-'}), "file", true) == 0)
				{
					if (current_args.Length < 2)
						throw new Exception("No filename specified after the -file option");
					ArrayList file_args = ParseFile(current_args[1]);
					foreach (string[] file_arg in file_args)
					{
						aggregated_args.Add(file_arg);
					}
				}
				else if (current_args.Length > 0 &&
					current_args[0].Length > 0 &&
					current_args[0][0] == '-' && 
					string.Compare(current_args[0].TrimStart(new char[]{'-'}), "set_hosts", true) == 0)
				{
					if (current_args.Length < 2)
						throw new Exception("No hosts specified after the -set_hosts option");
					string[] host_args = new string[current_args.Length-1];
					for (int i=1; i<current_args.Length; i++)
					{
						host_args[i-1] = current_args[i];
					}
					// Carries out the command and ends parsing. Blocks gathered so far are
					// discarded and nothing is launched.
					SetDefaultHosts(host_args);
					return null;
				}
				else if (current_args.Length > 0 && 
					current_args[0].Length > 0 &&
					current_args[0][0] == '-' &&
					string.Compare(current_args[0].TrimStart(new char[] { '-' }), "set_myhosts", true) == 0)
				{
					if (current_args.Length < 2)
						throw new Exception("No hosts specified after the -set_myhosts option");
					string[] host_args = new string[current_args.Length-1];
					for (int i=1; i<current_args.Length; i++)
					{
						host_args[i-1] = current_args[i];
					}
					SetMyDefaultHosts(host_args);
					return null;
				}
				else if (current_args.Length > 0 && 
					current_args[0].Length > 0 &&
					current_args[0][0] == '-' &&
					string.Compare(current_args[0].TrimStart(new char[] { '-' }), "get_hosts", true) == 0)
				{
					string[] hosts = GetDefaultHostsStrings();
					foreach (string host in hosts)
					{
						Console.WriteLine("{0}", host);
					}
					return null;
				}
				else if (current_args.Length > 0 &&
					current_args[0].Length > 0 &&
					current_args[0][0] == '-' &&
					string.Compare(current_args[0].TrimStart(new char[] { '-' }), "get_myhosts", true) == 0)
				{
					string[] hosts = GetMyDefaultHostsStrings();
					foreach (string host in hosts)
					{
						Console.WriteLine("{0}", host);
					}
					return null;
				}
				else
					aggregated_args.Add(current_args);
				// Skips past the ":" separator to the start of the next block.
				last = (int)colons[j]+1;
			}

			// do default action for all options that should have been read as default
			// and then read the local options
			foreach (Object[] argument in aggregated_args)
			{
				// Array elements compare by reference, so IndexOf yields this block's position,
				// which becomes the appnum for all of its ranks.
				launch_nodes.AddRange(ParseSet((string[])argument, aggregated_args.IndexOf(argument)));
			}
			// Every node gets the world size, meaning the total rank count across all blocks.
			foreach (LaunchNode node in launch_nodes)
			{
				node.nproc = global_options.cur_rank;
			}

			// create the clique strings on the launch nodes
			ParseCliques(launch_nodes);

			return launch_nodes;
		}

		/// <summary>
		/// Builds nodes for a PMI spawn: maxprocs[i] ranks of commands[i], numbered from 0 across
		/// all commands and sharing one PMI object whose nproc is the sum of maxprocs. keyvals[i]
		/// can adjust path, env, host, map, dir, priority and more for command i. With maxprocs
		/// null, no nodes are produced.
		/// </summary>
		public ArrayList CreateLaunchNodes(string[] commands, string[][] argvs, int[] maxprocs, PMI_Keyval[][] keyvals)
		{
			if (commands == null)
				return null;

			ArrayList launch_nodes = new ArrayList();
			PMI pmi = new PMI();
			pmi.mpiexec = this;
			int current_rank = 0;
			pmi.nproc = 0;
			if (maxprocs != null)
			{
				foreach (int max in maxprocs)
					pmi.nproc += max;
			}

			for (int i=0; i<commands.Length; i++)
			{
				string exe = GetExecutable(commands[i]);
				string path = GetPath(commands[i]);
				ArrayList args = new ArrayList();
				if (argvs != null && argvs.Length > i && argvs[i] != null)
					for (int j=0; j<argvs[i].Length; j++)
					{
						args.Add(argvs[i][j]);
					}

				LaunchNode info = new LaunchNode(this);
				if (global_options != null)
					info.dir = global_options.dir;
				if (global_options.env != null)
					info.env = (Hashtable)global_options.env.Clone();
				if (keyvals != null && keyvals.Length > i && keyvals[i] != null)
				{
					for (int j=0; j<keyvals[i].Length; j++)
					{
						switch (keyvals[i][j].key)
						{
							// The keyval path comes after the directory where the command was
							// found, or stands alone when the command was not found.
							case "path":
								// path is null when the command was not found
								if (path != null && path.Length > 0)
									path = path + ";" + keyvals[i][j].val;
								else
									path = keyvals[i][j].val;
								break;
							case "env":
								Hashtable map = SmpdPmi.ParseLineTrue(keyvals[i][j].val);
								foreach (string key in map.Keys)
								{
									info.env[key] = map[key];
								}
								break;
							case "host":
								info.hostname = keyvals[i][j].val;
								break;
							// Appends to the global host list used by ranks that have no host
							// keyval.
							case "hosts":
								GetHostsFromString(keyvals[i][j].val);
								break;
							case "log":
								info.env["MPI_WRAP_DLL_NAME"] = "mpe";
								break;
							case "nompi":
								break;
							case "machinefile":
								ParseMachinefile(keyvals[i][j].val);
								break;
							case "wdir":
							case "dir":
								info.dir = keyvals[i][j].val;
								break;
							// "Z:\\srv\share;Y:\\srv2\x" maps Z and Y. Only the text between the
							// first and second ':' of each pair is kept as the share.
							case "map":
								try
								{
									string[] drive_share = keyvals[i][j].val.Trim().Split(new char[] { ';' });
									if (drive_share != null)
									{
										foreach (string pair in drive_share)
										{
											string[] pair_words = pair.Split(new char[] { ':' });
											if (pair_words.Length > 1)
												info.map[pair_words[0]] = pair_words[1];
										}
									}
								}
								catch
								{ }
								break;
							case "localonly":
								info.launch_local = true;
								break;
							// Parse errors are swallowed. A valid class is kept even when the
							// thread part fails.
							case "priority":
								try
								{
									string[] words = keyvals[i][j].val.Split(new char[] { ':' });
									info.priority_class = Convert.ToInt32(words[0]);
									if (words.Length > 1)
									{
										info.priority_thread = Convert.ToInt32(words[1]);
									}
								}
								catch
								{ }
								break;
							case "exitcodes":
								global_options.exitcodes = true;
								break;
						}
					}
				}

				if (maxprocs != null)
				{
					for (int j=0; j<maxprocs[i]; j++)
					{
						LaunchNode exe_info = new LaunchNode(this);
						exe_info.spawned = true;
						exe_info.exe = exe;
						exe_info.path = path;
						exe_info.env = (Hashtable)info.env.Clone();
						exe_info.dir = info.dir;
						exe_info.iproc = current_rank++;
						exe_info.nproc = pmi.nproc;
						exe_info.appnum = i;
						exe_info.args = (ArrayList)args.Clone();
						// Without a host keyval, the rank takes the next slot in the global
						// rotation, which is loaded from the registry if it has never started.
						if (info.hostname == null || info.hostname.Length < 1)
						{
							if (global_options.hosts == null || global_options.cur_host < 0)
							{
								// load the default hosts from the registry
								GetDefaultHosts();
							}
							HostNode host = (HostNode)global_options.hosts[global_options.cur_host];
							exe_info.hostname = host.hostname;
							global_options.cur_processor++;
							if (global_options.cur_processor >= host.nproc)
							{
								global_options.cur_processor = 0;
								global_options.cur_host++;
								if (global_options.cur_host >= global_options.hosts.Count)
									global_options.cur_host = 0;
							}
						}
						else
						{
							exe_info.hostname = info.hostname;
						}
						exe_info.launch_local = info.launch_local;
						exe_info.priority_class = info.priority_class;
						exe_info.priority_thread = info.priority_thread;
						exe_info.map = (Hashtable)info.map.Clone();
						// Every spawned rank shares the same PMI object.
						exe_info.pmi = pmi;
						launch_nodes.Add(exe_info);
					}
				}
			}
			// create the clique strings on the launch nodes
			ParseCliques(launch_nodes);

			return launch_nodes;
		}

		/// <summary>
		/// Builds an nproc-rank job for one command line. Its environment comes only from env_str,
		/// with no global env. Hosts from hosts_str, or else the registry, are appended to the
		/// global list, and the rotation then restarts at the list's first entry. Counts below 1
		/// become 1, and an empty command line returns null.
		/// </summary>
		public ArrayList CreateLaunchNodes(string command_line, int nproc, string hosts_str, string env_str, string wdir)
		{
			Hashtable environment;
			if (env_str != null)
				environment = SmpdPmi.ParseLineTrue(env_str);
			else
				environment = new Hashtable();
			GetHostsFromStringOrDefault(hosts_str);

			if (nproc < 1)
				nproc = 1;
			string[] args = ParseStrings(command_line);
			if (args == null)
				return null;
			ArrayList cmd_args = new ArrayList();
			for (int i=1; i<args.Length; i++)
			{
				cmd_args.Add(args[i]);
			}
			string exe = GetExecutable(args[0]);
			string path = GetPath(args[0]);
			global_options.cur_host = 0;
			global_options.cur_processor = 0;
			ArrayList launch_nodes = new ArrayList();
			for (int i=0; i<nproc; i++)
			{
				LaunchNode info = new LaunchNode(this);
				info.exe = exe;
				info.path = path;
				info.env = (Hashtable)environment.Clone();
				info.dir = wdir;
				info.iproc = i;
				// localroot is not cleared here, so only rank 0 of each call runs locally.
				if (info.iproc == 0 && global_options.localroot)
					info.launch_local = true;
				info.nproc = nproc;
				info.appnum = 0;
				info.args = (ArrayList)cmd_args.Clone();
				if (global_options.map != null)
					info.map = (Hashtable)global_options.map.Clone();
				// Same round-robin as ParseSet, starting at the first global host.
				HostNode host = (HostNode)global_options.hosts[global_options.cur_host];
				info.hostname = host.hostname;
				global_options.cur_processor++;
				if (global_options.cur_processor >= host.nproc)
				{
					global_options.cur_processor = 0;
					global_options.cur_host++;
					if (global_options.cur_host >= global_options.hosts.Count)
						global_options.cur_host = 0;
				}
				launch_nodes.Add(info);
			}
			// create the clique strings on the launch nodes
			ParseCliques(launch_nodes);

			return launch_nodes;
		}

		/// <summary>
		/// Connects to the host and prints its version, then sends host_info, reads the reply, and
		/// sends quit twice, ignoring errors on the second. A "Version mismatch: " failure still
		/// prints the message's third space-separated word. Other failures print ERROR with any
		/// exception Data pairs and set the exit code to -1.
		/// </summary>
		private void PrintHostVersion(string host, SecureCredential credential)
		{
			try
			{
				ClientSession session;
				try
				{
					session = new ClientSession(host, -1, global_options.phrase, store.Keys, credential);
				}
				catch (Exception e)
				{
					if (e.Message.StartsWith("Version mismatch: "))
					{
						string[] ver = e.Message.Split(new char[] { ' ' });
						Console.WriteLine(ver[2]);
					}
					else
					{
						StringBuilder msg = new StringBuilder("ERROR: ");
						msg.Append(e.Message);
						foreach (string str in e.Data.Keys)
						{
							msg.AppendFormat("\r\n{0}={1}", str, e.Data[str]);
						}
						Console.WriteLine(msg.ToString());
						mpiexec_exit_code = -1;
					}
					return;
				}
				InfoRequestMessage request = new InfoRequestMessage("host_info");
				session.SendMessage(request);
				// A reply of any other type fails the cast, and the outer catch reports it as an
				// error.
				HostInfoMessage response = (HostInfoMessage)session.NextMessage();
				QuitMessage quit = new QuitMessage();
				session.SendMessage(quit);
				session.NextMessage();
				try
				{
					quit = new QuitMessage();
					session.SendMessage(quit);
				}
				catch { }
				if (response.Info != null)
				{
					Console.WriteLine("{0}", response.Info.Version);
					Console.Out.Flush();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("ERROR: {0}", e.Message);
				mpiexec_exit_code = -1;
			}
		}
		/// <summary>
		/// A placeholder node runs the usual store and credential chain, so the connection uses the
		/// same account a job would.
		/// </summary>
		public void GetHostVersion(string hostname)
		{
			LaunchNode dummy_node = new LaunchNode(this);
			ArrayList dummy_list = new ArrayList();
			dummy_list.Add(dummy_node);
			int result = GetStoreAndCredential(dummy_list);
			if (result != 0)
			{
				mpiexec_exit_code = result;
				return;
			}
			mpiexec_exit_code = 0;
			PrintHostVersion(hostname, dummy_node.credential);
		}
		/// <summary>
		/// Prints the local version only, without contacting any host.
		/// </summary>
		public void PrintVersion()
		{
			Console.WriteLine(Session.Version);
			mpiexec_exit_code = 0;
		}
	}
}
