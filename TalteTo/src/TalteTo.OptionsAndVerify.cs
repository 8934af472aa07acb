using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Threading;
using System.Text;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Reflection;

using PrilaBex;

namespace TalteTo
{
	public partial class TalteTo : System.Windows.Forms.Form
	{
        /// <summary>
        /// The file must have a PrilaBex_HostList root. Each child element type gets its own icon:
        /// 2 for PrilaBex, 4 for oldPrilaBex, 0 for Unknown and 1 for No.
        /// </summary>
        private void load_list_button_Click(object sender, System.EventArgs e) {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";

            if (dialog.ShowDialog() == DialogResult.OK) {
                try {
                    using (StreamReader stream = new StreamReader(dialog.FileName)) {
                        ArrayList nodes = new ArrayList();
                        XmlTextReader reader = new XmlTextReader(stream);
                        reader.ReadStartElement("PrilaBex_HostList");
                        while (reader.IsStartElement()) {
                            switch (reader.Name) {
                                case "PrilaBex":
                                    reader.ReadStartElement("PrilaBex");
                                    PrilaBex.HostInfo info = new HostInfo();
                                    info.Read(reader);

                                    ListViewItem item;
                                    // A dotted host name keeps its case, and a short name is shown
                                    // in upper case.
                                    if (info.Host.Contains(".")) {
                                        item = new ListViewItem(info.Host);
                                    } else {
                                        item = new ListViewItem(info.Host.ToUpper());
                                    }
                                    // Twelve empty columns are added so SetSubItems and the other
                                    // rows have the same column count. oldPrilaBex adds version
                                    // plus eleven.
                                    item.SubItems.AddRange(new String[] { "", "", "", "", "", "", "", "", "", "", "", "" });
                                    SetSubItems(item, info);
                                    item.Tag = info;
                                    item.ImageIndex = 2;
                                    nodes.Add(item);
                                    break;
                                case "oldPrilaBex":
                                    reader.ReadStartElement("oldPrilaBex");

                                    string host = reader.ReadElementString("Host");

                                    item = new ListViewItem(host);

                                    string version = reader.ReadElementString("Version");
                                    item.SubItems.Add(version);

                                    item.SubItems.AddRange(new String[] { "", "", "", "", "", "", "", "", "", "", "" });
                                    item.ImageIndex = 4;
                                    nodes.Add(item);
                                    break;
                                case "Unknown":
                                    reader.ReadStartElement("Unknown");

                                    host = reader.ReadElementString("Host");

                                    item = new ListViewItem(host);
                                    item.SubItems.AddRange(new String[] { "", "", "", "", "", "", "", "", "", "", "", "" });
                                    item.ImageIndex = 0;
                                    nodes.Add(item);
                                    break;
                                case "No":
                                    reader.ReadStartElement("No");

                                    host = reader.ReadElementString("Host");

                                    item = new ListViewItem(host);
                                    item.SubItems.AddRange(new String[] { "", "", "", "", "", "", "", "", "", "", "", "" });
                                    item.ImageIndex = 1;
                                    nodes.Add(item);
                                    break;
                            }
                            // Every case reads its own start tag, so the end tag is consumed here.
                            // An element of another name would make this throw, and the whole file
                            // is then rejected.
                            reader.ReadEndElement();
                        }
                        reader.ReadEndElement();
                        reader.Close();

                        // The list is replaced only after the whole file parsed, so a bad file
                        // leaves the current list unchanged.
                        hosts_listView.Items.Clear();
                        foreach (ListViewItem node in nodes) {
                            hosts_listView.Items.Add(node);
                        }
                    }
                } catch (Exception ex) {
                    MessageBox.Show(String.Format("Unable to parse the selected file: {0}", ex.Message));
                }
            }
        }

        private void cluster_hosts_contextMenuStrip_Opening(object sender, CancelEventArgs cancelEventArgs) {
            if (hosts_listView.SelectedItems.Count < 1) {
                scanToolStripMenuItem.Enabled = false;
                resetToolStripMenuItem.Enabled = false;
                removeToolStripMenuItem.Enabled = false;
                sendTompiexecTabToolStripMenuItem.Enabled = false;
            } else {
                // Scan, reset and remove are blocked while a scan is running, since the scan
                // updates these items. Sending to the mpiexec tab stays allowed.
                if (scan_host_backgroundWorker.IsBusy) {
                    scanToolStripMenuItem.Enabled = false;
                    resetToolStripMenuItem.Enabled = false;
                    removeToolStripMenuItem.Enabled = false;
                } else {
                    scanToolStripMenuItem.Enabled = true;
                    resetToolStripMenuItem.Enabled = true;
                    removeToolStripMenuItem.Enabled = true;
                }
                sendTompiexecTabToolStripMenuItem.Enabled = true;
            }
        }

        public delegate void AppendTextDelegate(String str);

        /// <summary>
        /// Derives the trace file from the exe name plus ".exe.clog2". For example, C:\a\b.exe x
        /// gives C:\a\b.exe.clog2. If that file does not exist, it tries the same name under the
        /// working folder. A path with a space comes back quoted, and any exception, such as an
        /// empty app box, gives "".
        /// </summary>
        private string get_clog2() {
            int start;
            int end;
            string path = app_comboBox.Text;

            try {
                // A leading quote means the whole box is quoted, and all quotes are stripped
                // before searching.
                if (path[0] == '\"') {
                    path = path.Replace("\"", "");
                }

                start = path.LastIndexOf('\\');
                if (start == -1) {
                    start = 0;
                }
                end = start;
                // The .exe search starts at the last backslash, so a ".exe" in a folder name is
                // not used. With no .exe, the name ends at the first space after it, which is
                // where the arguments begin.
                end = path.IndexOf(".exe", end);
                if (end == -1) {
                    end = path.IndexOf(' ', start);
                    if (end == -1) {
                        end = path.Length;
                    }
                }
                path = path.Substring(0, end) + ".exe.clog2";
                path = path.Trim();

                if (!File.Exists(path)) {
                    if (wdir_textBox.Text.Length > 0) {
                        string exe = app_comboBox.Text;
                        if (exe[0] == '\"') {
                            exe = exe.Replace("\"", "");
                        }

                        end = exe.LastIndexOf('\\');
                        if (end != -1) {
                            // Remove keeps the backslash itself, so the name joined with the
                            // folder may carry a doubled separator.
                            exe = exe.Remove(0, end);
                        }
                        end = exe.IndexOf(".exe");
                        if (end != -1) {
                            exe = exe.Substring(0, end + 4);
                        } else {
                            end = exe.IndexOf(' ');
                            if (end != -1) {
                                exe = exe.Substring(0, end) + ".exe";
                            } else {
                                exe += ".exe";
                            }
                        }

                        if (wdir_textBox.Text.EndsWith("\\")) {
                            exe = wdir_textBox.Text + exe + ".clog2";
                        } else {
                            exe = wdir_textBox.Text + "\\" + exe + ".clog2";
                        }

                        if (File.Exists(exe)) {
                            path = exe;

                            // Opening the file gives back its full name from FileStream.Name.
                            FileStream file = File.OpenRead(exe);
                            path = file.Name;
                            file.Close();
                        }
                    }
                }

                if (path.IndexOf(' ') != -1) {
                    //Quote the path if it contains a space
                    path = "\"" + path + "\"";
                }
            } catch (System.Exception) {
                path = "";
            }
            return path;
        }

        private void jumpshot_button_Click(object sender, System.EventArgs e) {
            // The viewer jar is looked for next to the executable, then in the current folder,
            // then left as a bare name for javaw to resolve.
            String jumpshot = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\jumpshot.jar";
            if (!File.Exists(jumpshot)) {
                jumpshot = System.Environment.CurrentDirectory + "\\jumpshot.jar";
                if (!File.Exists(jumpshot)) {
                    jumpshot = "jumpshot.jar";
                }
            }
            // get_clog2 may return "", and the viewer then starts with no file.
            String command = "-Xms32m -Xmx256m -jar \"" + jumpshot + "\" " + get_clog2();
            try {
                System.Diagnostics.Process.Start("javaw.exe", command);
            } catch (Exception ex) {
                MessageBox.Show("Unable to start: javaw.exe " + command + "\r\n" + ex.Message, "Error");
            }
        }

        private void log_checkBox_CheckedChanged(object sender, System.EventArgs e) {
            this.jumpshot_button.Enabled = this.log_checkBox.Checked;
        }

        /// <summary>
        /// Local root and local only exclude each other. Each handler clears the other box, and the
        /// second event then does nothing because its box is already unchecked.
        /// </summary>
        private void localroot_checkBox_CheckedChanged(object sender, System.EventArgs e) {
            if (localroot_checkBox.Checked) {
                localonly_checkBox.Checked = false;
            }
        }

        private void localonly_checkBox_CheckedChanged(object sender, System.EventArgs e) {
            // The hosts box is meaningless when every process runs locally.
            hosts_label.Enabled = !localonly_checkBox.Checked;
            hosts_textBox.Enabled = hosts_label.Enabled;
            if (localonly_checkBox.Checked) {
                localroot_checkBox.Checked = false;
            }
        }

        private void use_configfile_checkBox_CheckedChanged(object sender, System.EventArgs e) {
            if (use_configfile_checkBox.Checked) {
                DisableExtraOptions();
            } else {
                EnableExtraOptions();
            }
        }

        private void configfile_browse_button_Click(object sender, System.EventArgs e) {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Configuration files (*.txt *.mpi *.cfg)|*.txt;*.mpi;*.cfg|All files (*.*)|*.*";
            if (configfile_textBox.Text.Length > 0) {
                if (File.Exists(configfile_textBox.Text)) {
                    dialog.FileName = configfile_textBox.Text;
                }
            }
            if (dialog.ShowDialog() == DialogResult.OK) {
                configfile_textBox.Text = dialog.FileName;
            }
        }

        // The ConfigfileHelp dialog is not part of this version (the help is inline in its tab) and this
        // handler is wired to no control, so both stay out of the build.
#if HELP_DIALOGS
        private void configfile_help_button_Click(object sender, System.EventArgs e) {
            ConfigfileHelp help = new ConfigfileHelp();
            help.ShowDialog();
        }
#endif

        private void use_history_checkBox_CheckedChanged(object sender, System.EventArgs e) {
            // The pattern matches the setting with optional spaces and quotes in any case, so the
            // setting is neither added twice nor left behind on uncheck.
            Regex reg = new Regex("PrilaBex_USE_CALL_HISTORY\\s*=\\s*\"?1\"?", RegexOptions.IgnoreCase);
            if (use_history_checkBox.Checked) {
                //Make sure the setting is in the env variables
                Match match = reg.Match(env_vars_textBox.Text);

                if (!match.Success) {
                    // Appending to the trimmed text and trimming again keeps exactly one space
                    // between settings, and none when the box was empty.
                    env_vars_textBox.Text = (env_vars_textBox.Text.Trim() + " PrilaBex_USE_CALL_HISTORY=1").Trim();
                }
                toolTip.SetToolTip(use_history_checkBox, "Remove MPI history");
            } else {
                env_vars_textBox.Text = reg.Replace(env_vars_textBox.Text, "").Trim();
                toolTip.SetToolTip(use_history_checkBox, "Add MPI history");
            }
        }

        private void use_smp_optimizations_checkBox_CheckedChanged(object sender, System.EventArgs e) {
            // Same add and remove rule as the call history setting.
            Regex reg = new Regex("PrilaBex_USE_SMP_OPTIMIZATIONS\\s*=\\s*\"?1\"?", RegexOptions.IgnoreCase);
            if (use_smp_optimizations_checkBox.Checked) {
                //Make sure the setting is in the env variables
                Match match = reg.Match(env_vars_textBox.Text);

                if (!match.Success) {
                    env_vars_textBox.Text = (env_vars_textBox.Text.Trim() + " PrilaBex_USE_SMP_OPTIMIZATIONS=1").Trim();
                }
                toolTip.SetToolTip(use_smp_optimizations_checkBox, "Remove SMP optimizations");
            } else {
                env_vars_textBox.Text = reg.Replace(env_vars_textBox.Text, "").Trim();
                toolTip.SetToolTip(use_smp_optimizations_checkBox, "Add SMP optimizations");
            }
        }

        /// <summary>
        /// The list is rebuilt only when no verify is running, because the worker threads write
        /// into rows by index.
        /// </summary>
        private void verify_job_button_Click(object sender, System.EventArgs e) {
            if (verify_backgroundWorker.IsBusy) {
                return;
            }

            string error_msg = null;
            verified_hosts_listBox.Items.Clear();
            verified_launch_info_richTextBox.Text = "";
            ArrayList launch_nodes = GenerateLaunchNodes(ref error_msg);

            if (error_msg != null && error_msg.Trim() != "") {
                verified_launch_info_richTextBox.Text = error_msg;
                return;
            }

            if (launch_nodes == null) {
                verified_launch_info_richTextBox.Text = "Empty job: The data in the mpiexec tab did not generate a valid job description.";
                return;
            }

            foreach (LaunchNode node in launch_nodes) {
                VerifiedNode verified_node = new VerifiedNode();
                verified_node.node = node;
                verified_hosts_listBox.Items.Add(verified_node);
            }

            // The extra last row has no node and stands for the whole job. DrawItem treats the
            // last index as this catch-all, so it must stay last.
            VerifiedNode catch_all = new VerifiedNode();
            verified_hosts_listBox.Items.Add(catch_all);

            verify_backgroundWorker.RunWorkerAsync(launch_nodes);
        }

        /// <summary>
        /// The last row is always the catch-all "Entire Job". Selecting it concatenates the launch
        /// info of every other row.
        /// </summary>
        private void verified_hosts_listBox_DrawItem(object sender, DrawItemEventArgs e) {
            VerifiedNode verified_node;

            if (e.Index == verified_hosts_listBox.Items.Count - 1) {
                verified_node = null;
            } else {
                verified_node = (VerifiedNode)verified_hosts_listBox.Items[e.Index];
            }

            //Background
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) {
                //Selected
                e.Graphics.FillRectangle(Brushes.CornflowerBlue, e.Bounds);
            } else {
                // Row colour follows the verification state: green GOOD, yellow-olive OK, red
                // BAD, grey VERIFICATION_PENDING, and default for INDETERMINATE.
                if (verified_node != null) {
                    switch (verified_node.state) {
                        case VerifiedNode.VerificationState.GOOD:
                            using (SolidBrush good_brush = new SolidBrush(Color.FromArgb(200, 255, 200)))
                                e.Graphics.FillRectangle(good_brush, e.Bounds);
                            break;
                        case VerifiedNode.VerificationState.OK:
                            using (SolidBrush warn_brush = new SolidBrush(Color.FromArgb(204, 204, 51)))
                                e.Graphics.FillRectangle(warn_brush, e.Bounds); 
                            break;
                        case VerifiedNode.VerificationState.BAD:
                            e.Graphics.FillRectangle(Brushes.Red, e.Bounds);
                            break;
                        case VerifiedNode.VerificationState.INDETERMINATE:
                            e.DrawBackground();
                            break;
                        case VerifiedNode.VerificationState.VERIFICATION_PENDING:
                            e.Graphics.FillRectangle(Brushes.LightGray, e.Bounds);
                            break;
                    }
                } else {
                    e.DrawBackground();
                }
            }

            //Text
            Font font = verified_hosts_listBox.Font;
            Brush brush = Brushes.Black;
            string text;
            if (verified_node != null) {
                if (verify_mpiexec.global_options.localonly || verified_node.node.launch_local) {
                    text = String.Format("[{0}] {1}\n", verified_node.node.iproc, Environment.MachineName);
                } else {
                    text = String.Format("[{0}] {1}\n", verified_node.node.iproc, verified_node.node.hostname);
                }
            } else {
                text = "Entire Job";
            }
            // Index is -1 when the list is empty, and then no text is drawn.
            if (e.Index >= 0) {
                e.Graphics.DrawString(text, font, brush, e.Bounds.Left, e.Bounds.Top);
            }

            e.DrawFocusRectangle();

            if (e.Index >= 0) {
                // The info pane is refreshed from the paint handler, so it follows selection and
                // state changes whenever UpdateVerify* invalidates the list.
                if (e.Index == verified_hosts_listBox.SelectedIndex) {
                    if (verified_node == null) {
                        verified_launch_info_richTextBox.Clear();
                        for (int i = 0; i < verified_hosts_listBox.Items.Count - 1; i++) {
                            verified_node = (VerifiedNode)verified_hosts_listBox.Items[i];
                            verified_launch_info_richTextBox.AppendText(verified_node.GetLaunchInfoString());
                        }
                    } else {
                        verified_launch_info_richTextBox.Text = verified_node.GetLaunchInfoString();
                    }
                }
            }
        }

        /// <summary>
        /// A bad exe path or missing dlls fails the process. A bad wdir or missing delay-loaded
        /// dlls only warns, because the process may still start.
        /// </summary>
        private void UpdateVerifyListboxItem(int index, LaunchInfoMessage message) {
            VerifiedNode verified_node = (VerifiedNode)verified_hosts_listBox.Items[index];
            verified_node.message = message;
            if (message.bad_exe_path != "" || message.missing_dlls != "") {
                verified_node.state = VerifiedNode.VerificationState.BAD;
            } else if (message.bad_wdir != "" || message.missing_delayed_dlls != "") {
                verified_node.state = VerifiedNode.VerificationState.OK;
            } else {
                verified_node.state = VerifiedNode.VerificationState.GOOD;
            }
            verified_hosts_listBox.Invalidate();
        }

        public delegate void PrintExitcodesDelegate();

        public delegate void EnableExecuteDelegate();

        delegate void UpdateVersionDelegate(String host, String version);

        delegate void UpdateInfoDelegate(String host, HostInfo info);

        delegate void UpdateVerifiedMessageDelegate(int index, LaunchInfoMessage message);

        delegate void UpdateVerifiedErrorDelegate(int index, string error_msg);

        delegate void UpdateVerifiedStateDelegate(int index, VerifiedNode.VerificationState state);

        private void UpdateVerifyListboxItemError(int index, string error_msg) {
            VerifiedNode verified_node = (VerifiedNode)verified_hosts_listBox.Items[index];
            verified_node.error_msg = error_msg;
            verified_node.state = VerifiedNode.VerificationState.BAD;
            verified_hosts_listBox.Invalidate();
        }

        private void UpdateVerifyListboxItemState(int index, VerifiedNode.VerificationState state) {
            VerifiedNode verified_node = (VerifiedNode)verified_hosts_listBox.Items[index];
            verified_node.state = state;
            verified_hosts_listBox.Invalidate();
        }

        private delegate string CredentialStoreAccountDelegate();

        /// <summary>
        /// Runs on its own thread, one per launch node, so every UI update goes through Invoke. The
        /// node's iproc doubles as its row index in verified_hosts_listBox, which holds true
        /// because verify_job_button_Click adds rows in launch_nodes order and DoWork starts
        /// threads in that same order.
        /// </summary>
        void verify_thread(Object o) {
            LaunchNode node = null;
            try {
                node = (LaunchNode)o;
                // Marks the row grey before connecting, so a host that stalls in the connect or
                // launch_info exchange stays visibly pending rather than blank.
                Invoke(verified_state_delegate, new Object[] { node.iproc, VerifiedNode.VerificationState.VERIFICATION_PENDING });
                ClientSession session;
                // A connect failure is reported and the thread returns here, so no quit message is
                // sent on a session that was never made.
                try {
                    if (verify_mpiexec.global_options.localonly || node.launch_local) {
                        // Local processes are checked against a process manager started on this
                        // machine with the node's private key, not against a remote host.
                        int launch_port = PrilaBex.PelritorPMUtil.StartLocalPM(verify_mpiexec, node.private_key);
                        session = new ClientSession(launch_port, node.private_key);
                    } else {
                        session = new ClientSession(node.hostname, -1, verify_mpiexec.global_options.phrase, store.Keys, node.credential);
                    }
                } catch (Exception e) {
                    StringBuilder message = new StringBuilder("ERROR: ");
                    message.Append(e.Message);
                    // Exception.Data entries are appended as key=value lines so the per-process
                    // launch info shows any extra context the library attached.
                    foreach (String key in e.Data.Keys) {
                        message.AppendFormat("\r\n{0}={1}", key, e.Data[key]);
                    }
                    Invoke(verified_error_delegate, new object[] { node.iproc, message.ToString() });
                    return;
                }

                //Setup the message to be sent
                PMI pmi = node.pmi;
                // The launch message is a full copy of what a real launch would send, so the
                // remote side checks exe, wdir and dlls under the same path, drive maps and
                // environment.
                LaunchMessage launch = new LaunchMessage();
                launch.path = node.path;
                foreach (string drive in node.map.Keys) {
                    launch.map[drive] = node.map[drive];
                }
                launch.dir = node.dir;
                launch.exe = node.exe;
                foreach (string arg in node.args) {
                    launch.args.Add(arg);
                }
                foreach (string key in node.env.Keys) {
                    launch.env[key] = node.env[key];
                }
                launch.priority_class = node.priority_class;
                launch.priority_thread = node.priority_thread;
                if (node.spawned) {
                    launch.env["PMI_SPAWN"] = "1";
                }
                // Rank, size, clique and appnum come from the node, so each process is checked
                // with the PMI values it would really get.
                launch.env["PMI_RANK"] = node.iproc.ToString();
                launch.env["PMI_SIZE"] = node.nproc.ToString();
                launch.env["PMI_CLIQUE"] = node.clique;
                launch.env["PMI_APPNUM"] = node.appnum.ToString();


                // With no pmi attached, placeholder domain and kvs names are sent so the variables
                // are still set.
                if (pmi != null) {
                    launch.env["PMI_DOMAIN"] = pmi.domain;
                    launch.env["PMI_KVS"] = pmi.id;
                } else {
                    launch.env["PMI_DOMAIN"] = "any_domain";
                    launch.env["PMI_KVS"] = "any_id";
                }
                launch.env["PMI_HOST"] = System.Net.Dns.GetHostName();
                // Port -1 is passed with this machine's host name.
                launch.env["PMI_PORT"] = "-1";

                launch.env["PMI_SMPD_ID"] = node.iproc.ToString();
                launch.env["PMI_SMPD_KEY"] = node.iproc.ToString();
                launch.env["PMI_KEY"] = node.iproc.ToString();

                // The launch_info request goes first so the launch that follows is answered with a
                // LaunchInfoMessage report. The cast on the reply throws if another message type
                // comes back, and the outer catch then marks the row as failed.
                InfoRequestMessage ir = new InfoRequestMessage("launch_info");
                session.SendMessage(ir);
                session.SendMessage(launch);
                LaunchInfoMessage m = (LaunchInfoMessage)session.NextMessage();

                // One quit is sent and its reply read, then a second quit is sent with any failure
                // ignored, since the session may already be closed by then.
                QuitMessage q = new QuitMessage();
                session.SendMessage(q);
                session.NextMessage();

                try {
                    q = new QuitMessage();
                    session.SendMessage(q);
                } catch {
                }
                // Success is reported last, after the session work is done. Any exception above
                // skips it and goes to the error path.
                Invoke(verified_delegate, new Object[] { node.iproc, m });
            } catch (Exception e) {
                StringBuilder message = new StringBuilder("ERROR: ");
                message.Append(e.Message);
                foreach (String key in e.Data.Keys) {
                    message.AppendFormat("\r\n{0}={1}", key, e.Data[key]);
                }
                if (node != null) {
                    Invoke(verified_error_delegate, new object[] { node.iproc, message.ToString() });
                } else {
                    // If the cast of o failed, there is no iproc, so the error is shown on row 0.
                    Invoke(verified_error_delegate, new object[] { 0, message.ToString() });
                }
            }
        }

        /// <summary>
        /// Starts every verify thread before joining any, so the hosts are checked in parallel. The
        /// worker only finishes when the slowest host is done. Any exception is swallowed, leaving
        /// rows in whatever state they last reached.
        /// </summary>
        private void verify_backgroundWorker_DoWork(object sender, DoWorkEventArgs e) {
            try {
                Thread[] thread_array = null;
                ArrayList launch_nodes = (ArrayList)e.Argument;
                if (launch_nodes == null) {
                    return;
                }
                int num_nodes = launch_nodes.Count;
                thread_array = new Thread[num_nodes];
                for (int i = 0; i < num_nodes; i++) {
                    ParameterizedThreadStart thread_delegate = new ParameterizedThreadStart(verify_thread);
                    thread_array[i] = new Thread(thread_delegate);
                    thread_array[i].Start(launch_nodes[i]);
                }
                for (int i = 0; i < num_nodes; i++) {
                    thread_array[i].Join();
                }
            } catch {
            }
        }

        private void staging_dir_browse_button_Click(object sender, System.EventArgs e) {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            if (staging_src_dir_textBox.Text.Length > 0) {
                dialog.SelectedPath = staging_src_dir_textBox.Text;
            } else {
                dialog.SelectedPath = Environment.CurrentDirectory;
            }
            if (dialog.ShowDialog() == DialogResult.OK) {
                staging_src_dir_textBox.Text = dialog.SelectedPath;
            }
        }

        private void use_staging_checkBox_CheckedChanged(object sender, System.EventArgs e) {
            if (use_staging_checkBox.Checked) {
                staging_src_dir_textBox.Enabled = true;
                staging_src_dir_browse_button.Enabled = true;
                staging_src_label.Enabled = true;
                staging_recursive_checkBox.Enabled = true;
                staging_dest_dir_textBox.Enabled = true;
                staging_dest_label.Enabled = true;
                staging_pull_checkBox.Enabled = true;
                staging_wildcards_textBox.Enabled = true;
                staging_wildcards_label.Enabled = true;
                staging_warning_label.Visible = true;
            } else {
                staging_src_dir_textBox.Enabled = false;
                staging_src_dir_browse_button.Enabled = false;
                staging_src_label.Enabled = false;
                staging_recursive_checkBox.Enabled = false;
                staging_dest_dir_textBox.Enabled = false;
                staging_dest_label.Enabled = false;
                staging_pull_checkBox.Enabled = false;
                staging_wildcards_textBox.Enabled = false;
                staging_wildcards_label.Enabled = false;
                staging_warning_label.Visible = false;
            }
        }

        // The StagingHelp dialog is not part of this version (the help is inline in its tab) and this
        // handler is wired to no control, so both stay out of the build.
#if HELP_DIALOGS
        private void staging_help_button_Click(object sender, System.EventArgs e) {
            StagingHelp help = new StagingHelp();
            help.ShowDialog();
        }
#endif

        private void options_tabControl_SelectedIndexChanged(object sender, System.EventArgs e) {

        }
	}
}
