/*
 * Parses an mpiexec-style command line into blocks, each holding the recognized options, a command
 * and that command's arguments, and it also prints usage help. The constructor fills a table of
 * ArgDescription entries, and ArgInstance matches one token against that table by name, taking any
 * inline value from the "/name:value", "/name+" or "/name-" forms. ParseCommandLine walks the
 * tokens with a single enumerator and reads the tokens after an option as its values. The first
 * token that is not an option becomes the command, its arguments run until a ":" starts a new
 * block, and every block is then printed. PrintOptions prints fixed usage text, then each table
 * entry in order.
 */
using System;
using System.Collections;

namespace PrilaBex
{
	/// <summary>
	/// An instance owns two lists: the option table, built once in the constructor, and the block
	/// list, which each ParseCommandLine call clears and rebuilds.
	/// </summary>
	public class MpiexecCmdArgs
	{
		/// <summary>
		/// NOT_ARG marks a token with no "-", "--" or "/" prefix, which is taken as the command.
		/// UNKNOWN marks a prefixed token whose name matched no table entry. INT, STRING and
		/// BOOLEAN carry values; SIMPLE carries none.
		/// </summary>
		private enum ArgType {INT, STRING, BOOLEAN, SIMPLE, NOT_ARG, UNKNOWN};

		/// <summary>
		/// One option table entry: one or more alias names, the value type, the count of value
		/// tokens, placeholder names for help output, and help text. Constructors that take no
		/// ArgType produce INT with one value.
		/// </summary>
		private class ArgDescription
		{
			public string [] name;
			public ArgType type;
			/// <summary>
			/// Count of value slots. A BOOLEAN built without an explicit count gets 0, so its name
			/// alone sets it; the other types built that way get 1.
			/// </summary>
			public int num_values;
			/// <summary>
			/// One placeholder per value slot, printed in help as "&lt;placeholder&gt;".
			/// </summary>
			public string [] example_values;
			public string help_string;
			
			public ArgDescription(string name, string help_string)
			{
				// A single name is wrapped in a one-element array, so matching and printing handle
				// it the same way as an alias list.
				this.name = new string[]{name};
				type = ArgType.INT;
				num_values = 1;
				this.help_string = help_string;
				this.example_values = new string[]{"number"};
			}
			public ArgDescription(string [] names, string help_string)
			{
				// The alias array is copied, so the table does not share the caller's array.
				this.name = (string []) names.Clone();
				type = ArgType.INT;
				num_values = 1;
				this.help_string = help_string;
				this.example_values = new string[]{"number"};
			}
			public ArgDescription(string name, string example_value, string help_string)
			{
				this.name = new string[]{name};
				type = ArgType.INT;
				num_values = 1;
				this.help_string = help_string;
				this.example_values = new string[]{example_value};
			}
			public ArgDescription(string [] names, string example_value, string help_string)
			{
				this.name = (string []) names.Clone();
				type = ArgType.INT;
				num_values = 1;
				this.help_string = help_string;
				this.example_values = new string[]{example_value};
			}
			public ArgDescription(string name, ArgType type, string help_string)
			{
				this.name = new string[]{name};
				this.type = type;
				if (type == ArgType.BOOLEAN)
					num_values = 0;
				else
					num_values = 1;
				this.help_string = help_string;
				// One slot is kept even when num_values is 0. BOOLEAN and SIMPLE get an empty
				// string, which PrintDescription never reads for those types.
				this.example_values = new string[1];
				switch (type)
				{
					case ArgType.BOOLEAN:
						this.example_values[0] = "";
						break;
					case ArgType.INT:
						this.example_values[0] = "number";
						break;
					case ArgType.SIMPLE:
						this.example_values[0] = "";
						break;
					case ArgType.STRING:
						this.example_values[0] = "string";
						break;
				}
			}
			public ArgDescription(string [] names, ArgType type, string help_string)
			{
				this.name = (string []) names.Clone();
				this.type = type;
				if (type == ArgType.BOOLEAN)
					num_values = 0;
				else
					num_values = 1;
				this.help_string = help_string;
				this.example_values = new string[1];
				switch (type)
				{
					case ArgType.BOOLEAN:
						this.example_values[0] = "";
						break;
					case ArgType.INT:
						this.example_values[0] = "number";
						break;
					case ArgType.SIMPLE:
						this.example_values[0] = "";
						break;
					case ArgType.STRING:
						this.example_values[0] = "string";
						break;
				}

			}
			public ArgDescription(string name, ArgType type, string example_value, string help_string)
			{
				this.name = new string[]{name};
				this.type = type;
				if (type == ArgType.BOOLEAN)
					num_values = 0;
				else
					num_values = 1;
				this.help_string = help_string;
				this.example_values = new string[]{example_value};
			}
			public ArgDescription(string [] names, ArgType type, string example_value, string help_string)
			{
				this.name = (string []) names.Clone();
				this.type = type;
				if (type == ArgType.BOOLEAN)
					num_values = 0;
				else
					num_values = 1;
				this.help_string = help_string;
				this.example_values = new string[]{example_value};
			}
			/// <summary>
			/// Placeholders are numbered from 1. For example, INT with num_values 2 gives "num1"
			/// and "num2", and STRING with 2 gives "str1" and "str2".
			/// </summary>
			public ArgDescription(string name, ArgType type, int num_values, string help_string)
			{
				this.name = new string[]{name};
				this.type = type;
				this.num_values = num_values;
				this.help_string = help_string;
				this.example_values = new string[num_values];
				for (int i=0; i<num_values; i++)
				{
					switch (type)
					{
						case ArgType.BOOLEAN:
							this.example_values[i] = "";
							break;
						case ArgType.INT:
							this.example_values[i] = String.Format("num{0}", i+1);
							break;
						case ArgType.SIMPLE:
							this.example_values[i] = "";
							break;
						case ArgType.STRING:
							this.example_values[i] = String.Format("str{0}", i+1);
							break;
					}
				}
			}
			public ArgDescription(string [] names, ArgType type, int num_values, string help_string)
			{
				this.name = (string []) names.Clone();
				this.type = type;
				this.num_values = num_values;
				this.help_string = help_string;
				this.example_values = new string[num_values];
				for (int i=0; i<num_values; i++)
				{
					switch (type)
					{
						case ArgType.BOOLEAN:
							this.example_values[i] = "";
							break;
						case ArgType.INT:
							this.example_values[i] = String.Format("num{0}", i+1);
							break;
						case ArgType.SIMPLE:
							this.example_values[i] = "";
							break;
						case ArgType.STRING:
							this.example_values[i] = String.Format("str{0}", i+1);
							break;
					}
				}
			}

			/// <summary>
			/// Supplied examples fill the leading slots, and missing ones fall back to numbered
			/// defaults. For example, STRING with num_values 3 and {"var","val"} gives "var",
			/// "val", "str3"; supplied examples beyond num_values are ignored.
			/// </summary>
			public ArgDescription(string name, ArgType type, int num_values, string [] example_value, string help_string)
			{
				this.name = new string[]{name};
				this.type = type;
				this.num_values = num_values;
				this.help_string = help_string;
				this.example_values = new string[num_values];
				for (int i=0; i<num_values; i++)
				{
					if (i < example_value.Length)
						this.example_values[i] = example_value[i];
					else
						switch (type)
						{
							case ArgType.BOOLEAN:
								this.example_values[i] = "";
								break;
							case ArgType.INT:
								this.example_values[i] = String.Format("num{0}", i+1);
								break;
							case ArgType.SIMPLE:
								this.example_values[i] = "";
								break;
							case ArgType.STRING:
								this.example_values[i] = String.Format("str{0}", i+1);
								break;
						}
				}
			}

			public ArgDescription(string [] names, ArgType type, 
				int num_values, string [] example_value, string help_string)
			{
				this.name = (string []) names.Clone();
				this.type = type;
				this.num_values = num_values;
				this.help_string = help_string;
				this.example_values = new string[num_values];
				for (int i=0; i<num_values; i++)
				{
					if (i < example_value.Length)
						this.example_values[i] = example_value[i];
					else
						switch (type)
						{
							case ArgType.BOOLEAN:
								this.example_values[i] = "";
								break;
							case ArgType.INT:
								this.example_values[i] = String.Format("num{0}", i+1);
								break;
							case ArgType.SIMPLE:
								this.example_values[i] = "";
								break;
							case ArgType.STRING:
								this.example_values[i] = String.Format("str{0}", i+1);
								break;
						}
				}
			}

			/// <summary>
			/// Splits the help text on '\n' so each line of multi-line help is indented two spaces;
			/// empty help prints nothing.
			/// </summary>
			private void PrintHelpString()
			{
				if (help_string.Length > 0)
				{
					string [] str = help_string.Split('\n');
					foreach (string line in str)
						Console.WriteLine("  {0}", line);
				}
			}
			/// <summary>
			/// Prints every alias in its accepted forms, then the help text once. Value
			/// placeholders come from example_values.
			/// </summary>
			public void PrintDescription()
			{
				switch (type)
				{
					case ArgType.STRING:
					{
						for (int n=0; n < name.Length; n++)
						{
							// A single value is shown in both the dash and the slash form.
							// Multi-value options show only the dash form, e.g. "-env <var> <val>
							// ", because ArgInstance fills only slot 0 from an inline
							// "/name:value".
							if (num_values == 1)
							{
								Console.WriteLine("-{0} <{1}>", name[n], example_values[0]);
								Console.WriteLine("/{0}:<{1}>", name[n], example_values[0]);
							}
							else
							{
								Console.Write("-{0} ", name[n]);
								for (int i=0; i<num_values; i++)
									Console.Write("<{0}> ", example_values[i]);
								Console.WriteLine();
							}
						}
						PrintHelpString();
					}
					break;
					case ArgType.SIMPLE:
						for (int n=0; n < name.Length; n++)
						{
							Console.WriteLine("-{0}", name[n]);
							Console.WriteLine("/{0}", name[n]);
						}
						PrintHelpString();
						break;
					case ArgType.INT:
					{
						for (int n=0; n < name.Length; n++)
						{
							Console.WriteLine("-{0} <{1}>", name[n], example_values[0]);
							Console.WriteLine("/{0}:<{1}>", name[n], example_values[0]);
						}
						PrintHelpString();
					}
					break;
					case ArgType.BOOLEAN:
						for (int n=0; n < name.Length; n++)
						{
							Console.WriteLine("-{0}", name[n]);
							// "[+-]" matches ArgInstance, which strips a trailing "+" or "-" from
							// a slash token as the flag value.
							Console.WriteLine("/{0}[+-]", name[n]);
						}
						PrintHelpString();
						break;
				}
			}
		}

		/// <summary>
		/// Entry order matters: ArgInstance takes the first entry whose alias matches, and
		/// PrintOptions prints in this order.
		/// </summary>
		private ArrayList arg_descriptions;

		/// <summary>
		/// One parsed token, either an option or the command. Only the value array matching type is
		/// allocated; the others stay null. first_value_set records that slot 0 was filled from an
		/// inline value, so ParseCommandLine starts reading following tokens at slot 1.
		/// </summary>
		private class ArgInstance
		{
			public string name;
			public ArgType type;
			public string [] str;
			public int [] n;
			public bool [] b;
			public bool first_value_set;
			
			public ArgInstance()
			{
				this.name = null;
				this.type = ArgType.NOT_ARG;
				this.str = null;
				this.n = null;
				this.b = null;
				this.first_value_set = false;
			}
			/// <summary>
			/// Prefixes are checked longest first. "--name" and "-name" give the name with no
			/// inline value. "/host:node1" splits at the first colon into name "host" and value
			/// "node1", and "/dbg+" or "/dbg-" give the value "+" or "-". A token without a prefix,
			/// including the empty string, becomes NOT_ARG, and a bare "-" gives the empty name,
			/// which matches nothing.
			/// </summary>
			public ArgInstance(string str, ArrayList arg_descriptions)
			{
				string val = null;
				if (str.Length > 1 && str[0] == '-' && str[1] == '-')
				{
					name = str.Remove(0, 2);
				}
				else if (str.Length > 0 && str[0] == '-')
				{
					name = str.Remove(0, 1);
				}
				else if (str.Length > 0 && str[0] == '/')
				{
					name = str.Remove(0, 1);
					if (name.Contains(":"))
					{
						int index;
						index = name.IndexOf(':');
						// Everything after the first colon is kept, so "/priority:2:3" gives name
						// "priority" and value "2:3".
						val = name.Remove(0, index + 1);
						name = name.Substring(0, index);
					}
					else if (name.EndsWith("+"))
					{
						name = name.Substring(0, name.Length - 1);
						val = "+";
					}
					else if (name.EndsWith("-"))
					{
						name = name.Substring(0, name.Length - 1);
						val = "-";
					}
				}
				else
				{
					this.name = str;
					this.type = ArgType.NOT_ARG;
					return;
				}
				// The first matching description wins, in table order. "localonly" is listed as
				// INT before BOOLEAN, so it parses as INT; ParseCommandLine turns it into the flag
				// when no number follows.
				foreach (ArgDescription def in arg_descriptions)
				{
					foreach (string n in def.name)
					{
						// Matching uses string equality, so it is case-sensitive: "-N" does not
						// match "n".
						if (n == name)
						{
							type = def.type;
							switch (def.type)
							{
								case ArgType.BOOLEAN:
									// At least one slot is allocated so b[0] exists even when
									// num_values is 0.
									b = new bool[def.num_values > 0 ? def.num_values : 1];
									// A flag without a value, such as "-dbg", is set and takes no
									// token after it.
									if (val == null && def.num_values == 0)
									{
										b[0] = true;
										first_value_set = true;
									}
									// Only "+" and "-" are read as inline flag values. With
									// "/dbg:yes", b[0] stays false and first_value_set stays
									// false, so ParseCommandLine then reads the next token into
									// slot 0.
									if (val != null)
									{
										if (val == "+")
										{
											b[0] = true;
											first_value_set = true;
										}
										else if (val == "-")
										{
											b[0] = false;
											first_value_set = true;
										}
									}
									break;
								case ArgType.INT:
									this.n = new int[def.num_values > 0 ? def.num_values : 1];
									if (val != null)
									{
										// Convert.ToInt32 throws FormatException for non-numeric
										// inline text such as "/n:abc" or "/n:", which ends the
										// parse.
										this.n[0] = Convert.ToInt32(val);
										first_value_set = true;
									}
									break;
								// A SIMPLE option is complete by its name; all value arrays stay
								// null.
								case ArgType.SIMPLE:
									break;
								case ArgType.STRING:
									this.str = new string[def.num_values > 0 ? def.num_values : 1];
									if (val != null)
									{
										this.str[0] = val;
										first_value_set = true;
									}
									break;
							}
							return;
						}
					}
				}
				// Reached only when no alias matched. The inline value is kept in str so Print can
				// show it. ParseCommandLine reads no following tokens for an UNKNOWN option.
				type = ArgType.UNKNOWN;
				if (val != null)
					this.str = new string[]{val};
			}

			/// <summary>
			/// Debug dump of one instance. Each value is printed with a trailing comma, and str is
			/// null-checked for UNKNOWN because it is set only when an inline value was given.
			/// </summary>
			public void Print()
			{
				switch (type)
				{
					case ArgType.INT:
						Console.WriteLine("arg name: {0}", name);
						Console.Write("arg value: ");
						foreach (int i in n)
							Console.Write("{0},", i);
						Console.WriteLine();
						break;
					case ArgType.STRING:
						Console.WriteLine("arg name: {0}", name);
						Console.Write("arg value: ");
						foreach (string st in str)
							Console.Write("{0},", st);
						Console.WriteLine();
						break;
					case ArgType.BOOLEAN:
						Console.WriteLine("arg name: {0}", name);
						Console.Write("arg value: ");
						foreach (bool bo in b)
							Console.Write("{0},", bo);
						Console.WriteLine();
						break;
					case ArgType.SIMPLE:
						Console.WriteLine("arg name: {0}", name);
						break;
					case ArgType.NOT_ARG:
						Console.WriteLine("not an arg");
						Console.WriteLine(name);
						break;
					case ArgType.UNKNOWN:
						Console.WriteLine("unknown arg");
						Console.WriteLine("arg name: {0}", name);
						Console.Write("arg value: ");
						if (this.str != null)
							foreach (string st in this.str)
								Console.Write("{0},", st);
						Console.WriteLine();
						break;
				}
			}
		}

		/// <summary>
		/// One ":"-separated section of the command line: the options that came before the command,
		/// the command itself, and its arguments. cmd_args stays null until a command is found.
		/// </summary>
		private class ArgBlock
		{
			public ArrayList mpiexec_args;
			public string command;
			public string [] cmd_args;

			public ArgBlock()
			{
				this.mpiexec_args = new ArrayList();
				this.command = null;
				this.cmd_args = null;
			}
		}

		/// <summary>
		/// Filled by ParseCommandLine in the order the sections appear.
		/// </summary>
		private ArrayList arg_blocks;

		/// <summary>
		/// Entries built without an ArgType are INT with one value: "n"/"np", the first
		/// "localonly", "port"/"p", "user" and "timeout".
		/// </summary>
		public MpiexecCmdArgs()
		{
			arg_blocks = new ArrayList();
			arg_descriptions = new ArrayList();
			arg_descriptions.Add(new ArgDescription(new string[]{"n", "np"}, "x", "launch x number of processes"));
			arg_descriptions.Add(new ArgDescription("localonly", "x", "launch x number of processes (launched on the local machine only)"));
			// This BOOLEAN "localonly" is never reached by ArgInstance, because the INT entry
			// above matches first. IsFlag finds it so ParseCommandLine can fall back to the flag.
			arg_descriptions.Add(new ArgDescription("localonly", ArgType.BOOLEAN, "launch processes on the local machine only"));
			arg_descriptions.Add(new ArgDescription("machinefile", ArgType.STRING, "filename", "use a file to list the names of machines to launch on"));
			arg_descriptions.Add(new ArgDescription("host", ArgType.STRING, "hostname", "launch processes on the specified host"));
			arg_descriptions.Add(new ArgDescription("map", ArgType.STRING, "drive:\\\\host\\share", "map a network drive on all the nodes\nthis mapping will be removed when the processes exit"));
			arg_descriptions.Add(new ArgDescription(new string[]{"wdir", "dir"}, ArgType.STRING, "drive:\\my\\working\\directory", "use the specified working directory when launching processes"));
			// Two value slots, so "-env FOO 1" consumes two tokens and stores {"FOO","1"}.
			arg_descriptions.Add(new ArgDescription("env", ArgType.STRING, 2, new string[]{"var","val"}, "set the environment variable to the specified value"));
			arg_descriptions.Add(new ArgDescription(new string[]{"logon", "login"}, ArgType.BOOLEAN, "prompt for a user account and password"));
			arg_descriptions.Add(new ArgDescription("pwdfile", ArgType.STRING, "filename", "read the account and password from the specified file\nput the account on the first line and the password on the second"));
			arg_descriptions.Add(new ArgDescription("nompi", ArgType.BOOLEAN, "launch non-MPI processes"));
			arg_descriptions.Add(new ArgDescription("nopopup_debug", ArgType.BOOLEAN, "disable the system popup dialog if the process crashes"));
			arg_descriptions.Add(new ArgDescription("dbg", ArgType.BOOLEAN, "catch unhandled exceptions"));
			arg_descriptions.Add(new ArgDescription(new string[]{"nodbg", "dbgoff"}, ArgType.BOOLEAN, "don't catch unhandled exceptions"));
			arg_descriptions.Add(new ArgDescription("exitcodes", ArgType.BOOLEAN, "print the process exit code when each process exits"));
			arg_descriptions.Add(new ArgDescription("noprompt", ArgType.BOOLEAN, "prevent mpiexec from prompting for user credentials"));
			arg_descriptions.Add(new ArgDescription("priority", ArgType.STRING, "class[:level]", "set the process startup priority and optionally level\nclass = 0,1,2,3,4   = idle, below, normal, above, high\nlevel = 0,1,2,3,4,5 = idle, lowest, below, normal, above, highest\nthe default is -priority 2:3"));
			arg_descriptions.Add(new ArgDescription("localroot", ArgType.BOOLEAN, "launch the root process directly from mpiexec bypassing the process manager\n(This allows the root process to create windows and be debugged)"));
			arg_descriptions.Add(new ArgDescription(new string[]{"port", "p"}, "specify the port where the process manager is listening"));
			arg_descriptions.Add(new ArgDescription("phrase", ArgType.STRING, "specify the passphrase used to authenticate with the process manager"));
			arg_descriptions.Add(new ArgDescription("smpdfile", ArgType.STRING, "specify the file where the smpd options are stored"));
			arg_descriptions.Add(new ArgDescription("path", ArgType.STRING, "search path for executables, ; separated"));
			arg_descriptions.Add(new ArgDescription("register", ArgType.BOOLEAN, "encrypt a user name and password"));
			arg_descriptions.Add(new ArgDescription("user", "specify the user slot"));
			arg_descriptions.Add(new ArgDescription("remove", ArgType.SIMPLE, "delete the encrypted user name and password"));
			arg_descriptions.Add(new ArgDescription("validate", ArgType.SIMPLE, "validate the encrypted user credentials"));
			arg_descriptions.Add(new ArgDescription("timeout", "seconds", "timeout for the job"));
			arg_descriptions.Add(new ArgDescription("plaintext", ArgType.SIMPLE, "don't encrypt data on the wire"));
			arg_descriptions.Add(new ArgDescription("delegate", ArgType.BOOLEAN, "use passwordless delegation to launch processes"));
			arg_descriptions.Add(new ArgDescription("impersonate", ArgType.BOOLEAN, "use passwordless authentication to launch processes"));
			arg_descriptions.Add(new ArgDescription("add_job", ArgType.STRING, 2, new string[]{"job_name", "domain\\user"}, "add a job key for the specified user on the local or specified host"));
			arg_descriptions.Add(new ArgDescription("remove_job", ArgType.STRING, "name", "remove a job key from the local or specified host"));
			arg_descriptions.Add(new ArgDescription("associate_job", ArgType.STRING, "name", "associate the current user's token with the specified job on the local or specified host"));
			arg_descriptions.Add(new ArgDescription("job", ArgType.STRING, "launch the processes in the context of the specified job"));
			arg_descriptions.Add(new ArgDescription("whoami", ArgType.SIMPLE, "print the current user name"));
			arg_descriptions.Add(new ArgDescription("l", ArgType.BOOLEAN, "prefix output with the process number\n(This option is a lowercase L not the number one)"));
			arg_descriptions.Add(new ArgDescription("input", ArgType.STRING, "filename", "redirect standard input from the specified file"));
			arg_descriptions.Add(new ArgDescription("inputto", ArgType.STRING, "range of ranks", "redirect standard input to the specified ranks\nexamples: 1 or 1..10 or 1..5,7 or all"));
			arg_descriptions.Add(new ArgDescription("output", ArgType.STRING, "filename", "redirect standard output to the specified file"));
			arg_descriptions.Add(new ArgDescription("error", ArgType.STRING, "filename", "redirect error output to the specified file"));
			arg_descriptions.Add(new ArgDescription("alloutput", ArgType.STRING, "filename", "redirect both standard output and error output to the specified file"));
		}

		/// <summary>
		/// The fixed text names options such as -configfile, -hosts and -genvlist that have no
		/// table entry. ParseCommandLine parses those as UNKNOWN, reads no value for them, and
		/// takes the next plain token as the command.
		/// </summary>
		public void PrintOptions()
		{
			Console.WriteLine();
			Console.WriteLine("Usage:");
			Console.WriteLine("mpiexec -n <maxprocs> [options] executable [args ...]");
			Console.WriteLine("mpiexec [options] executable [args ...] : [options] exe [args] : ...");
			Console.WriteLine("mpiexec -configfile <configfile>");
			Console.WriteLine();
			Console.WriteLine("options:");
			Console.WriteLine();
			Console.WriteLine("standard:");
			Console.WriteLine("-n <maxprocs>");
			Console.WriteLine("-wdir <working directory>");
			Console.WriteLine("-configfile <filename>");
			Console.WriteLine("       each line contains a complete set of mpiexec options");
			Console.WriteLine("       including the executable and arguments");
			Console.WriteLine("-host <hostname>");
			Console.WriteLine("-path <search path for executable, ; separated>");
			Console.WriteLine();
			Console.WriteLine("extensions:");
			Console.WriteLine("-env <variable value>");
			Console.WriteLine("-hosts <n host1 host2 ... hostn>");
			Console.WriteLine("-hosts <n host1 m1 host2 m2 ... hostn mn>");
			Console.WriteLine("-machinefile <filename> - one host per line, #commented");
			Console.WriteLine("-localonly <numprocs>");
			Console.WriteLine("-exitcodes - print the exit codes of processes as they exit");
			Console.WriteLine("-genvlist <list of env var names a,b,c,...> - pass current values of these vars");
			Console.WriteLine("-g<local arg name> - global version of local options");
			Console.WriteLine("  genv, gwdir, ghost, gpath, gmap");
			Console.WriteLine();
			Console.WriteLine("All options to mpiexec:");
			// Printed in table order, so "localonly" appears twice: first its INT form, then its
			// BOOLEAN form.
			foreach (ArgDescription option in arg_descriptions)
			{
				option.PrintDescription();
			}
			Console.WriteLine();
			Console.WriteLine("examples:");
			Console.WriteLine("mpiexec -n 4 cpi");
			Console.WriteLine("mpiexec -n 1 -host foo master : -n 8 worker");
		}

		/// <summary>
		/// Scans the whole table rather than stopping at the first alias match. This is how
		/// "localonly" counts as a flag even though ArgInstance parses it as INT.
		/// </summary>
		private bool IsFlag(string name)
		{
			foreach (ArgDescription def in arg_descriptions)
			{
				if (def.type == ArgType.BOOLEAN && Array.IndexOf(def.name, name) >= 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Rebuilds arg_blocks from args. Options are parsed one token at a time, and their values
		/// are pulled from the same enumerator. The first plain token ends the option list of the
		/// current block. For example, "-n 1 -host a master : -n 8 worker" gives two blocks, each
		/// with an n option and a command.
		/// </summary>
		public void ParseCommandLine(string [] args)
		{
			this.arg_blocks.Clear();
			ArgBlock block = new ArgBlock();
			IEnumerator argpos = args.GetEnumerator();
			// A token read as a value that turned out not to be one, parsed as the next argument.
			string pending = null;
			// The pending token is used before the enumerator advances, so a token pushed back by
			// the INT case is parsed and not skipped.
			while (pending != null || argpos.MoveNext())
			{
				ArgInstance arg = new ArgInstance(pending != null ? pending : (string)argpos.Current, this.arg_descriptions);
				pending = null;
				if (arg.type != ArgType.NOT_ARG)
				{ // command line args for MPIEXEC
					switch (arg.type)
					{
						case ArgType.BOOLEAN:
						{
							// b always has at least one slot, so the loop runs for every BOOLEAN.
							// For "-dbg", first_value_set is true and b.Length is 1, so no tokens
							// are read.
							if (arg.b.Length > 0)
							{
								int start = 0;
								if (arg.first_value_set)
									start++;
								for (int i=start; i<arg.b.Length; i++)
								{
									// If the tokens run out, the remaining slots keep the default
									// false.
									if (argpos.MoveNext())
									{
										// Only "true" or "+" sets the slot; any other token, such
										// as "1" or "yes", sets it false. BOOLEAN options built
										// with a type have num_values 0 and are set by their name
										// alone, so "-dbg" takes no token.
										if ((string) argpos.Current == "true" || (string) argpos.Current == "+")
										    arg.b[i] = true;
										else
											arg.b[i] = false;
									}
								}
							}
							break;
						}
						case ArgType.INT:
						{
							// The INT case allocates at least one slot, so this holds for every
							// INT option.
							if (arg.n.Length > 0)
							{
								int start = 0;
								if (arg.first_value_set)
									start++;
								for (int i=start; i<arg.n.Length; i++)
								{
									// Convert.ToInt32 throws on a non-numeric token, which ends
									// the parse, unless the option is also a flag ("-localonly
									// prog"): then it is the flag and the token is parsed next.
									if (argpos.MoveNext())
									{
										int value;
										// "-localonly 4" stores 4. "-localonly prog" turns the
										// instance into the flag set true, and "prog" is parsed
										// next as the command. "-n prog" throws, because "n" has
										// no BOOLEAN entry.
										if (IsFlag(arg.name) && !Int32.TryParse((string) argpos.Current, out value))
										{
											arg.type = ArgType.BOOLEAN;
											arg.b = new bool[] { true };
											pending = (string) argpos.Current;
											// This break leaves only the slot loop; the converted
											// instance is still added to the block below.
											break;
										}
										arg.n[i] = Convert.ToInt32((string) argpos.Current);
									}
								}
							}
							break;
						}
						case ArgType.STRING:
						{
							if (arg.str.Length > 0)
							{
								int start = 0;
								if (arg.first_value_set)
									start++;
								for (int i=start; i<arg.str.Length; i++)
								{
									// Following tokens are stored verbatim even when they look
									// like options or ":", so "-host -n" stores "-n" as the host.
									// If the tokens run out, the remaining slots stay null.
									if (argpos.MoveNext())
										arg.str[i] = (string) argpos.Current;
								}
							}
							break;
						}
					}
					// Options collect in the current block in command-line order.
					block.mpiexec_args.Add(arg);
				}
				else
				{
					// Every token after the command up to ":" is a command argument, even one
					// beginning with "-" or "/".
					block.command = arg.name;
					ArrayList cmd_args = new ArrayList();
					bool done = false;
					while (argpos.MoveNext())
					{
						// A ":" closes this block and opens a new one. The outer loop then goes on
						// parsing options for the next block.
						if ((string) argpos.Current == ":")
						{
							block.cmd_args = new string[cmd_args.Count];
							Array.Copy(cmd_args.ToArray(), block.cmd_args, cmd_args.Count);
							arg_blocks.Add(block);
							block = new ArgBlock();
							done = true;
							break;
						}
						cmd_args.Add((string) argpos.Current);
					}
					// With no ":" left, every token has been consumed, so the outer loop ends here
					// and the block is added after it.
					if (!done)
					{
						block.cmd_args = new string[cmd_args.Count];
						Array.Copy(cmd_args.ToArray(), block.cmd_args, cmd_args.Count);
						break;
					}
				}
			}
			// A block is always added, even an empty one. Empty input, or input ending in ":",
			// leaves a final block whose command and cmd_args are null.
			arg_blocks.Add(block);

			// The null check is needed because a block without a command has null cmd_args.
			foreach (ArgBlock b in arg_blocks)
			{
				Console.WriteLine("Block:");
				Console.WriteLine("command: {0}", b.command);
				if (b.cmd_args != null)
					foreach (string arg in b.cmd_args)
						Console.WriteLine("cmd_arg: {0}", arg);
				foreach (ArgInstance arg in b.mpiexec_args)
					arg.Print();
			}
		}
	}
}
