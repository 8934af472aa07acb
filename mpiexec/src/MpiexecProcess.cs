/*
 * Runs a command-line launcher: it parses the arguments, loads a store and credentials, and then
 * either checks each target node or starts the process groups and waits for them to exit. For a
 * check, Main starts one thread per node running verify_thread. Each thread opens a session, asks
 * for launch info about its node and records the result in the shared static vnode array. Main
 * reads that array only after joining every thread. For a real run, an optional staging job runs
 * and is polled through its output queue before the main group starts, and every process group is
 * killed before the process exits with the recorded exit code.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Security;
using System.Runtime.Remoting;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Win32;

namespace mpiexec
{
	internal class MpiexecProcess
	{
        private const string CredentialRequiredMessage = "In order to retrieve host information an account must be selected from the Credential store first.";

		/// <summary>
		/// Verification results, one per launch node. Main creates and fills this array before any
		/// verify thread starts, verify_thread writes to it by node.iproc, and Main reads it only
		/// after all threads are joined.
		/// </summary>
		static private PrilaBex.VerifiedNode [] vnode = null;
		/// <summary>
		/// Shared instance set by Main; verify threads read its global_options and store, so it
		/// must be assigned before they start.
		/// </summary>
		static private PrilaBex.Mpiexec mpiexec = null;

		/// <summary>
		/// Sorts a launch-info reply into three states, checking the BAD conditions first so they
		/// take priority. For example, a reply with both a bad exe path and a bad working directory
		/// is BAD. A reply with only missing delayed DLLs is OK. A reply with all four fields empty
		/// is GOOD.
		/// </summary>
		static private void UpdateVerifyNode(int index, PrilaBex.LaunchInfoMessage message)
		{
			vnode[index].message = message;

			if(message.bad_exe_path != "" || message.missing_dlls != "")
			{
				vnode[index].state = PrilaBex.VerifiedNode.VerificationState.BAD;
				return;
			}
			if(message.bad_wdir != "" || message.missing_delayed_dlls != "")
			{
				vnode[index].state = PrilaBex.VerifiedNode.VerificationState.OK;
				return;
			}

			vnode[index].state = PrilaBex.VerifiedNode.VerificationState.GOOD;
		}

		/// <summary>
		/// Thread body for one node. It connects, sends an info request followed by a launch
		/// message built from the node, reads the launch-info reply and then shuts the session
		/// down. It never prints; all results and errors go into vnode so Main can print them in
		/// order.
		/// </summary>
		static private void verify_thread(object o)
		{
			PrilaBex.LaunchNode node = null;

			try
			{
				node = (PrilaBex.LaunchNode)o;

				int nodeport = -1;
				PrilaBex.ClientSession session;
				try
				{
					// A local node gets a freshly started local PM that is reached by port with
					// the node's private key. A remote node is reached by hostname with nodeport
					// still at -1, using the passphrase, store keys and node credential.
					if(mpiexec.global_options.localonly || node.launch_local)
					{
						nodeport = PrilaBex.PelritorPMUtil.StartLocalPM(mpiexec, node.private_key);
						session = new PrilaBex.ClientSession(nodeport, node.private_key);
					}
					else
					{
                        session = new PrilaBex.ClientSession(node.hostname, nodeport, mpiexec.global_options.phrase, mpiexec.store.Keys, node.credential);
					}
				}
				catch(Exception ex)
				{
					// A connection failure produces "ERROR: " plus the message, then one
					// "key=value" line per entry in ex.Data. The node is marked BAD and nothing is
					// sent.
					StringBuilder sb = new StringBuilder("ERROR: ");
					sb.Append(ex.Message);
					foreach(string s in ex.Data.Keys)
					{
						sb.AppendFormat("\r\n{0}={1}",s,ex.Data[s]);
					}
					vnode[node.iproc].error_msg = sb.ToString();
					vnode[node.iproc].state = PrilaBex.VerifiedNode.VerificationState.BAD;
					return;
				}

				PrilaBex.PMI pmi = node.pmi;

				//
				// Create a launch message from the node stuct
				//
				PrilaBex.LaunchMessage lMessage = new PrilaBex.LaunchMessage();

				//
				// Handle the PATH explicitly, since we parse it out of the environment earlier as a way
				// of implementing "prepend -path", while submessages sent by the PM will never be merged.
				//
				lMessage.path = node.path;

				foreach(string s in node.map.Keys)
				{
					lMessage.map[s] = node.map[s];
				}
				lMessage.dir = node.dir;
				lMessage.exe = node.exe;
				foreach(string s in node.args)
				{
					lMessage.args.Add(s);
				}

				foreach(string s in node.env.Keys)
				{
					lMessage.env[s] = node.env[s];
				}

				lMessage.priority_class = node.priority_class;
				lMessage.priority_thread = node.priority_thread;

				if(node.spawned)
				{
					lMessage.env["PMI_SPAWN"] = "1";
				}

				// Rank and size come from the node's iproc and nproc; for example, the third of
				// four processes gets PMI_RANK=2 and PMI_SIZE=4.
				lMessage.env["PMI_RANK"] = node.iproc.ToString();
				lMessage.env["PMI_SIZE"] = node.nproc.ToString();
				lMessage.env["PMI_CLIQUE"] = node.clique;
				lMessage.env["PMI_APPNUM"] = node.appnum.ToString();
				// With no PMI object, fixed literal domain and KVS values are sent instead of
				// pmi.domain and pmi.id.
				if(pmi != null)
				{
					lMessage.env["PMI_DOMAIN"] = pmi.domain;
					lMessage.env["PMI_KVS"] = pmi.id;
				}
				else
				{
					lMessage.env["PMI_DOMAIN"] = "any_domain";
					lMessage.env["PMI_KVS"] = "any_id";
				}
				lMessage.env["PMI_HOST"] = Dns.GetHostName();
				lMessage.env["PMI_PORT"] = "-1";
				lMessage.env["PMI_SMPD_ID"] = node.iproc.ToString();
				lMessage.env["PMI_SMPD_KEY"] = node.iproc.ToString();
				lMessage.env["PMI_KEY"] = node.iproc.ToString();

                // The info request is sent before the launch message it describes. The reply is
                // cast to LaunchInfoMessage, so a reply of any other type throws, and the outer
                // catch marks the node BAD.
                PrilaBex.InfoRequestMessage infoRequest = new PrilaBex.InfoRequestMessage("launch_info");
                session.SendMessage(infoRequest);
                session.SendMessage(lMessage);

				PrilaBex.LaunchInfoMessage inMessage = (PrilaBex.LaunchInfoMessage)session.NextMessage();

				// One reply to the first quit is read and discarded. Only the second quit is
				// protected, so a failure up to this point still loses the launch info and marks
				// the node BAD.
				PrilaBex.QuitMessage outMessage = new PrilaBex.QuitMessage();
				session.SendMessage(outMessage);

				PrilaBex.Message message = session.NextMessage();

				try
				{
					outMessage = new PrilaBex.QuitMessage();
					session.SendMessage(outMessage);
				}
				catch
				{
					//Ignore if the quit message cannot be sent, it is just to try and orderly shutdown smpd.
				}
                // The result is recorded only after the session exchange has finished, so a node's
                // state stays at its initial value until this call or an error path sets it.
                UpdateVerifyNode(node.iproc, inMessage);
			}
			catch(Exception ex)
			{
				// Builds the same error text as a connection failure, for exceptions raised after
				// the session exists.
				StringBuilder sb = new StringBuilder("ERROR: ");
				sb.Append(ex.Message);
				foreach(string s in ex.Data.Keys)
				{
					sb.AppendFormat("\r\n{0}={1}",s,ex.Data[s]);
				}

				if(node != null)
				{
					// Let the main thread print the error, otherwise the message can come out at unpredictable times
					vnode[node.iproc].error_msg = sb.ToString();
					vnode[node.iproc].state = PrilaBex.VerifiedNode.VerificationState.BAD;
				}
				else
				{
					vnode[node.iproc].error_msg = sb.ToString();
					vnode[node.iproc].state = PrilaBex.VerifiedNode.VerificationState.BAD;
				}
			}
		}
		
		/// <summary>
		/// Entry point. Help and version requests return early. All other arguments go through
		/// parsing, store and credential loading, and then validation or launch. Every path after
		/// construction ends by killing all process groups and exiting with mpiexec_exit_code.
		/// </summary>
		[MTAThread]
		static int Main(string[] args)
		{
            mpiexec = null;

            try
            {
                mpiexec = new PrilaBex.Mpiexec();

                if (mpiexec == null)
                {
                    return -1;
                }

                // With no arguments, or exactly "-help", the short option list is printed.
                // "-help2" passes true to print the extended list.
                if (args == null || args.Length == 0)
                {
                    mpiexec.PrintOptions(false);
                    return mpiexec.mpiexec_exit_code;
                }
                else if (args.Length == 1)
                {
                    if (args[0] == "-help")
                    {
                        mpiexec.PrintOptions(false);
                        return mpiexec.mpiexec_exit_code;
                    }
                    else if (args[0] == "-help2")
                    {
                        mpiexec.PrintOptions(true);
                        return mpiexec.mpiexec_exit_code;
                    }
                }

                // "-version" alone prints the local version, while "-version <host>" queries that
                // host instead.
                if (args.Length == 1 && args[0] == "-version")
                {
                    mpiexec.PrintVersion();
                    return mpiexec.mpiexec_exit_code;
                }
                if (args.Length == 2 && args[0] == "-version")
                {
                    mpiexec.GetHostVersion(args[1]);
                    return mpiexec.mpiexec_exit_code;
                }
    
                // The current directory becomes the global working directory before defaults are
                // loaded and the arguments are parsed.
                mpiexec.global_options.dir = Environment.CurrentDirectory;

                mpiexec.GetDefaultSettings();

                ArrayList nodes = mpiexec.ParseArgs(args);

                // Environment.Exit ends the process here, so the process-group cleanup at the end
                // of Main does not run on this path.
                if (nodes == null)
                {
                    Environment.Exit(mpiexec.mpiexec_exit_code);
                }

                int store_result = 0;
                // A local-only run needs just the store; any other run also needs a credential. A
                // nonzero result becomes the process exit code.
                if (mpiexec.global_options.localonly)
                {
                    store_result = mpiexec.GetStore(nodes);
                }
                else
                {
                    store_result = mpiexec.GetStoreAndCredential(nodes);
                }
                if (store_result != 0)
                {
                    return store_result;
                }

                // Validation mode checks the nodes without launching the job. For example, with
                // three nodes whose states are GOOD, OK and BAD, three lines are printed and -1 is
                // returned; an OK node alone does not fail the run.
                if (mpiexec.global_options.validate)
                {
                    int retval = -1;
                    try
                    {
                        if (nodes == null)
                        {
                            return 0;
                        }
                        int count = nodes.Count;
                        Thread[] threads = new Thread[count];
                        vnode = new PrilaBex.VerifiedNode[count];
                        for (int i = 0; i < count; i++)
                        {
                            vnode[i] = new PrilaBex.VerifiedNode();
                            vnode[i].node = (PrilaBex.LaunchNode)nodes[i];
                            ParameterizedThreadStart pstart = new ParameterizedThreadStart(verify_thread);
                            threads[i] = new Thread(pstart);
                            threads[i].Start(nodes[i]);
                        }
                        for (int i = 0; i < count; i++)
                        {
                            threads[i].Join();
                        }
                        retval = 0;
                        for (int i = 0; i < count; i++)
                        {
                            if (vnode[i].state == PrilaBex.VerifiedNode.VerificationState.BAD)
                                retval = -1;
                            string info = vnode[i].GetLaunchInfoString();
                            // The info string's trailing line breaks are removed so WriteLine puts
                            // exactly one newline after each node.
                            info = info.TrimEnd(new char[] { '\r', '\n' });
                            Console.WriteLine(info);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ERROR: Exception caught: {0}", e.Message);
                    }
                    return retval;
                }

                //
                // Run the staging job, if there is any
                //
                ArrayList stage_nodes = null;

                PrilaBex.Mpiexec staging_mpiexec = null;
                PrilaBex.ProcessGroup staging_group = null;
                // Staging uses its own instance with an output queue, and the queue is polled
                // until a result arrives. A failed staging step only prints a warning, and the
                // main job still starts afterwards.
                if (mpiexec.global_options.stage_src != null)
                {
                    staging_mpiexec = new PrilaBex.Mpiexec();
                    staging_mpiexec.global_options.use_output_queue = true;

                    string msg = null;
                    // If the staging nodes cannot be generated, the run stops with -1 before
                    // anything is launched, printing msg when one was provided.
                    if (!staging_mpiexec.GenerateStagingNodes(ref stage_nodes, ref msg, nodes, mpiexec.global_options))
                    {
                        if (msg != null)
                        {
                            Console.WriteLine(msg);
                        }
                        return -1;
                    }

                    staging_group = new PrilaBex.ProcessGroup(staging_mpiexec);
                    if (staging_group.StartGroup(stage_nodes))
                    {
                        while (true)
                        {

                            if (staging_mpiexec.global_options.output_queue.Count > 0)
                            {

                                object o = staging_mpiexec.global_options.output_queue.Dequeue();

                                // A Thread in the queue signals a staging error. It is joined
                                // before the staging instance is killed, and both references are
                                // cleared so the later staging cleanup is skipped.
                                if (o is Thread)
                                {
                                    // Staging error
                                    ((Thread)o).Join();
                                    staging_mpiexec.Kill();

                                    staging_group = null;
                                    staging_mpiexec = null;
                                    Console.WriteLine("WARNING: Directory staging failed");
                                    break;
                                }
                                else if (o is string)
                                {
                                    // Message from directory tree copier, it should be "READY"
                                    string line = (string)o;
                                    line = line.TrimEnd(new char[] { '\r', '\n', ' ' });
                                    // Trailing CR, LF and spaces are removed first, so "READY\r\n"
                                    // still counts as success. Any other text is treated as an
                                    // error report.
                                    if (line == "READY")
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // Received the message "ERROR ..."
                                        staging_mpiexec.Kill();

                                        staging_group = null;
                                        staging_mpiexec = null;
                                        Console.WriteLine(string.Format("WARNING: Directory staging failed: {0}", line));
                                        break;
                                    }
                                }
                                else
                                {
                                    // A queue item that is neither a Thread nor a string ends
                                    // polling without killing staging.
                                    break;
                                }
                            }

                            // An empty queue is polled again every 100 ms. The loop has no timeout
                            // and ends only at one of the breaks above.
                            Thread.Sleep(100);
                        }
                    }
                    else
                    {
                        // Just kill the staging group, we don't want to Kill the mpiexec instance 
                        // yet
                        staging_group.Kill();
                    }
                }
                // The main group starts even after a staging failure. If StartGroup fails, the
                // group is killed but Main still waits on WaitForAllExit.
                PrilaBex.ProcessGroup group = new PrilaBex.ProcessGroup(mpiexec);

                if (!group.StartGroup(nodes))
                {
                    group.Kill();
                }


                //
                // Process all of the messages from the processes
                //
                mpiexec.WaitForAllExit();
                // This is reached only when staging succeeded, because every failure path above
                // set staging_mpiexec to null.
                if (staging_mpiexec != null)
                {
                    try
                    {
                        //
                        // Send a newline to the output thread so that it can go
                        // back to waiting for single lines
                        //
                        staging_mpiexec.input.EnqueueInput("\n");
                        
                        //
                        // EnqueueInput() operates independently of the Console.In calls, 
                        // so we need to synchronize before we kill the InputSource.
                        //
                        staging_mpiexec.WaitForAllExit();
                        staging_mpiexec.input.Stop();

                        staging_mpiexec = null;
                        staging_group = null;
                    }
                    catch
                    {
                        // Don't throw if we've already exited.
                    }
                }
                // The main input source is stopped only after every main process has exited.
                mpiexec.input.Stop();
            }
            catch (Exception e)
            {
                // Any exception is printed and forces an exit code of -1, and the group cleanup
                // below still runs.
                Console.WriteLine("Error: {0}", e.Message);
                if (mpiexec != null)
                {
                    mpiexec.mpiexec_exit_code = -1;
                }
            }

            // If the constructor threw, no instance exists, so there are no groups to kill and -1
            // is returned directly.
            if (mpiexec != null)
            {

                //
                // Make sure there are no stray processes by killing each process group,
                // this will harmlessly 'fail' for process groups that exited gracefully
                //
                foreach(PrilaBex.ProcessGroup g in mpiexec.process_groups)
                {
                    g.Kill();
                }

            

                // E X I T
                Environment.Exit(mpiexec.mpiexec_exit_code);
                return mpiexec.mpiexec_exit_code;
            }
            else
            {
                return -1;
            }
		}
    }

    
}
