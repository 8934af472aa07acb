/*
 * Collects keystrokes typed into the output box and forwards each finished line to the running
 * job's input queue, keeps a web browser's address box in step with it, and manages a host list
 * whose icon index records each host's state (the index key is given in the click handler). Hosts
 * come from domain browsing, manual entry or the local machine, and scans run on a
 * BackgroundWorker that fills the shared version_hosts_queue and starts up to 32 threads running
 * version_thread. Each thread dequeues hosts, calls GetHostInfo, and reports back through
 * Control.Invoke so that list items are changed on the UI thread. GetHostInfo opens the credential
 * store under store_mutex if it is not yet open, connects with the account chosen in the
 * credential box, and trades an info request and a quit message. The cached HostInfo in each
 * item's Tag feeds the detail text, the list columns and the XML list export.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using PrilaBex;

namespace TalteTo
{
    public partial class TalteTo : Form
    {
        /// <summary>
        /// Typed characters are echoed by the rich text box itself; this handler only keeps
        /// current_input, the line being typed, so it can be sent as a whole when it ends.
        /// </summary>
        private void output_richTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            switch (e.KeyChar)
            {
                case '\b':
                    {
                        // A backspace on an empty buffer changes nothing, so erasing text that was
                        // already sent cannot fail.
                        if (current_input.Length > 0)
                        {
                            current_input.Remove(current_input.Length - 1, 1);
                        }
                    } break;
                // Enter sends the buffered line as "\r\n" and starts a new buffer; with no job
                // running the line is dropped, as a paste is.
                case '\r':
                    {
                        current_input.Append(e.KeyChar);
                        current_input.Append('\n');
                        if (mpiexec != null)
                            mpiexec.input.EnqueueInput(current_input.ToString());
                        current_input = new StringBuilder();
                    } break;
                // Character 22 is what Ctrl+V produces in KeyPress, so this branch takes a
                // clipboard paste into the buffer.
                case (char)22:
                    {
                        if (Clipboard.ContainsText())
                        {
                            // The cursor goes to the end first so the pasted text appears after
                            // the existing output, matching where the buffer is being built.
                            MoveCursorToEndOfOutput();
                            string clipboard_data = Clipboard.GetText();
                            current_input.Append(clipboard_data);
                            // Pasted text that holds a line break is sent at once, together with
                            // anything typed before it, with no "\r\n" added; a paste with no
                            // break stays buffered until Enter.
                            if (clipboard_data.Contains("\n") || clipboard_data.Contains("\r"))
                            {
                                if (mpiexec != null)
                                    mpiexec.input.EnqueueInput(current_input.ToString());
                                current_input = new StringBuilder();
                            }
                        }
                    } break;
                default:
                    {
                        // Any other control character is neither buffered nor sent.
                        if (char.IsControl(e.KeyChar))
                            return;
                        current_input.Append(e.KeyChar);
                    } break;
            }
        }

        private void TalteTo_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Ends the whole process with exit code 0 when the form closes, so any other threads
            // stop along with the window.
            Environment.Exit(0);
        }

        private void high_security_label_Click(object sender, EventArgs e)
        {
            // The high security preset selects a password, protection and removable storage
            // together in one click.
            use_password_radioButton.Checked = true;
            protect_radioButton.Checked = true;
            removable_radioButton.Checked = true;
        }

        private void convenient_security_label_Click(object sender, EventArgs e)
        {
            // The convenient preset selects no password, protection and registry storage.
            no_password_radioButton.Checked = true;
            protect_radioButton.Checked = true;
            registry_radioButton.Checked = true;
        }

        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Runs after every navigation, including back, forward and clicked links, so the
            // address box always shows the page actually loaded.
            url_textBox.Text = webBrowser.Url.ToString();
        }

        private void url_textBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Return key navigates; other keys just edit the address text.
            if (e.KeyCode == Keys.Return)
            {
                webBrowser.Navigate(url_textBox.Text);
            }
        }

        private void back_button_Click(object sender, EventArgs e)
        {
            webBrowser.GoBack();
        }

        private void forward_button_Click(object sender, EventArgs e)
        {
            webBrowser.GoForward();
        }

        /// <summary>
        /// Lists domains through ComputerBrowser with the domain enumeration type, adds each name
        /// not already in the combo box, and then selects the entry of the user's own domain,
        /// adding that entry if browsing did not return it.
        /// </summary>
        internal void PopulateDomainList()
        {
            string current_server;
            string local_server = Environment.UserDomainName;
            int local_server_index = -1;

            Cursor.Current = Cursors.WaitCursor;
            ComputerBrowser browser = new ComputerBrowser(ComputerBrowser.ServerType.SV_TYPE_DOMAIN_ENUM);
            for (int i = 0; i < browser.Length; i++)
            {
                current_server = browser[i].Name;

                bool found = false;
                // Duplicates are checked ignoring case across every existing entry, so a name
                // already present in other casing is not added a second time.
                foreach ( string s in domain_comboBox.Items )
                {
                    if (s.ToLower() == current_server.ToLower())
                        found = true;
                }
                if (!found)
                    domain_comboBox.Items.Add(current_server);

                // The combo box entry of the local domain, found ignoring case as above.
                if (current_server.ToLower() == local_server.ToLower())
                    local_server_index = domain_comboBox.FindStringExact(current_server);
            }
            // When the local domain was not among the browsed names, it is added and selected;
            // Items.Add returns the index of the new entry.
            if (local_server_index == -1)
                local_server_index = domain_comboBox.Items.Add(local_server);

            domain_comboBox.SelectedIndex = local_server_index;

            Cursor.Current = Cursors.Default;
        }

        private void domain_comboBox_DropDown(object sender, EventArgs e)
        {
            // The list is filled once, on the first drop-down; the flag is set only after
            // PopulateDomainList returns, so a call that throws is tried again on the next
            // drop-down.
            if (!domain_populated)
            {
                PopulateDomainList();
                domain_populated = true;
            }
        }

        /// <summary>
        /// Browses the machines of the domain typed in the combo box and returns their names, or
        /// null when the browser reports an error in LastError.
        /// </summary>
        internal string[] GetHostNames()
        {
            string[] hostnames = null;
            Cursor.Current = Cursors.WaitCursor;
            ComputerBrowser browser = new ComputerBrowser(domain_comboBox.Text);
            int length = browser.Length;
            if (browser.LastError.Length == 0)
            {
                IEnumerator enumerator = browser.GetEnumerator();

                bool found = false;
                // Unlike PopulateDomainList, this match is case-sensitive, so a typed domain that
                // differs only in case from an entry is added as a new entry.
                foreach (string s in domain_comboBox.Items)
                {
                    if (s == domain_comboBox.Text)
                        found = true;
                }
                if (!found)
                    domain_comboBox.Items.Add(domain_comboBox.Text);

                // The array is sized from browser.Length, and the enumerator only counts the steps
                // while the names are read by index.
                hostnames = new string[length];
                int i = 0;
                while (enumerator.MoveNext())
                {
                    hostnames[i] = browser[i].Name;
                    i++;
                }
            }
            Cursor.Current = Cursors.Default;
            return hostnames;
        }

        private void GetHosts()
        {
            string[] hostnames;
            // An empty box or the local machine name (in any case) skips browsing and yields just
            // this machine.
            if (domain_comboBox.Text.ToLower() == Environment.MachineName.ToLower() ||
                domain_comboBox.Text == "")
            {
                hostnames = new string[1];
                hostnames[0] = Environment.MachineName;

            }
            else
            {
                hostnames = GetHostNames();
            }
            // A browse error gives null, and then no host is added.
            if (hostnames != null)
            {
                foreach (string hostname in hostnames)
                {
                    AddHost(hostname);
                }
            }
        }

        private void get_hosts_button_Click(object sender, EventArgs e)
        {

            GetHosts();
        }

        private void view_comboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Text not matching one of the five labels leaves the view unchanged.
            switch (view_comboBox.Text)
            {
                case "Large icons":
                    {
                        hosts_listView.View = View.LargeIcon;
                    } break;
                case "Small icons":
                    {
                        hosts_listView.View = View.SmallIcon;
                    } break;
                case "List":
                    {
                        hosts_listView.View = View.List;
                    } break;
                case "Tiles":
                    {
                        hosts_listView.View = View.Tile;
                    } break;
                case "Details":
                    {
                        hosts_listView.View = View.Details;
                    } break;
            }
        }

        private bool CheckCredentialBox()
        {
            // A blank or whitespace-only account shows the message and returns false, and callers
            // then give up before any scan starts.
            if (credential_comboBox.Text.Trim() == "" || credential_comboBox.Text == null)
            {
                MessageBox.Show("Scanning hosts requires that you select an account from the Credential store that is valid on all the hosts.\r\n" +
                    "If the Credential store is empty you must add an account before you can scan hosts.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans only hosts whose icon is 0 (unknown); it does nothing when the list is empty, a
        /// scan is already running or no account is chosen.
        /// </summary>
        private void scan_hosts_button_Click(object sender, EventArgs e)
        {
            if (hosts_listView.Items.Count < 1)
                return;
            if (scan_host_backgroundWorker.IsBusy)
                return;
            if (!CheckCredentialBox())
                return;
        
            // Both scan controls stay disabled until RunWorkerCompleted turns them back on, so one
            // worker run is active at a time.
            scan_hosts_button.Enabled = false;
            scanToolStripMenuItem.Enabled = false;
            int i;
            // Count the number of hosts to scan.  We only want to scan unknown hosts (it's lame to scan non-responsive hosts).
            int length = 0;
            // The first pass counts unknown hosts so the array below is sized exactly.
            for (i = 0; i < hosts_listView.Items.Count; i++)
            {
                if (hosts_listView.Items[i].ImageIndex == 0)
                {
                    length++;
                }
            }
            // Build an array of hosts to scan.
            string[] hosts = new string[length];
            for (i = 0; i < hosts_listView.Items.Count; i++)
            {
                if (hosts_listView.Items[i].ImageIndex == 0)
                {
                    // Counting down with --length fills the array from its end, so hosts go in
                    // reverse list order, e.g. unknown items A, B, C give {C, B, A}, and length is
                    // back to 0 when the loop ends. With no unknown hosts an empty array is
                    // passed, zero threads start and the buttons come back on at once.
                    hosts[--length] = hosts_listView.Items[i].Text;
                }
            }
            scan_host_backgroundWorker.RunWorkerAsync(hosts);

        }

        private string GetCredentialStoreAccount()
        {
            // Reads a control, so callers on other threads reach the account through
            // Control.Invoke.
            return credential_comboBox.Text;
        }

        /// <summary>
        /// Returns the host's HostInfo, or null on any failure: a store needing a password, no
        /// credential for the chosen account, a failed connect or a failed exchange. When
        /// bPrintErrors is true the reason is written to the detail box; version_thread passes
        /// false so worker threads touch no controls here.
        /// </summary>
        private HostInfo GetHostInfo(string host, bool bPrintErrors)
        {
            // The lock applies to the whole if statement below, so only one thread at a time can
            // find store null and create it.
            lock (store_mutex)
            if (store == null)
            {
                // In the event that the credential store wasn't opened, but also doesn't have a password
                // go ahead and open it.
                if (CredentialStore.RequiresPassword())
                {
                    // CredentialRequiredMessage is also what hosts_listView_Click compares against
                    // to tell a credential problem from an unreachable host.
                    if (bPrintErrors)
                        hostinfo_richTextBox.Text = CredentialRequiredMessage;
                    return null;
                }
                else
                {
                    // A store that needs no password is opened with an empty password.
                    store = new CredentialStore("");
                    if (bPrintErrors)
                    {
                        // These control updates run only when bPrintErrors is set, which the click
                        // handler passes from the UI thread.
                        store_password_textBox.Text = "";
                        store_password_textBox.Enabled = false;
                        login_button.Enabled = false;
                        LoadDialogFromStore();
                    }
                }
            }

            // Control.Invoke runs the delegate on the UI thread and waits for it; called from the
            // UI thread it simply runs the delegate there.
            string account = (string)Invoke(get_credential_storeAccount_delegate);
            SecureCredential credential = store.GetCredential(account);
            // No credential stored for the account ends the query before any connection is made.
            if (credential == null)
            {
                if (bPrintErrors)
                {
                    hostinfo_richTextBox.Text = CredentialRequiredMessage;
                }
                return null;
            }

            ClientSession s;
            try
            {
                // The phrase from mpiexec's global options is passed when a job object exists;
                // otherwise null is passed.
                if (mpiexec != null)
                    s = new ClientSession(host, -1, mpiexec.global_options.phrase,
                        store.Keys, credential);
                else
                    s = new ClientSession(host, -1, null,
                        store.Keys, credential);
            }
            catch (Exception e)
            {
                if (bPrintErrors)
                {
                    StringBuilder error_message = new StringBuilder();
                    error_message.Append(e.Message);
                    // Entries in the exception's Data are added as key=value lines beneath its
                    // message.
                    foreach (String s1 in e.Data.Keys)
                    {
                        error_message.AppendFormat("\r\n{0}={1}", s1, e.Data[s1]);
                    }
                    hostinfo_richTextBox.Text = error_message.ToString();
                }
                return null;
            }

            // The order is fixed: request info, read the reply, send quit, read its reply. A
            // reply of another type, or a dropped connection, is shown like a failed connect.
            HostInfoMessage message;
            QuitMessage quit_request;
            try
            {
                InfoRequestMessage info_request = new InfoRequestMessage("host_info");
                s.SendMessage(info_request);
                message = (HostInfoMessage)s.NextMessage();
                quit_request = new QuitMessage();
                s.SendMessage(quit_request);
                s.NextMessage();
            }
            catch (Exception e)
            {
                // The session is closed here because the query is abandoned before its normal end.
                s.Close();
                if (bPrintErrors)
                {
                    hostinfo_richTextBox.Text = e.Message;
                }
                return null;
            }

            try
            {
                // A further QuitMessage follows the exchange; any exception from it is ignored,
                // since the info is already in hand.
                quit_request = new QuitMessage();
                s.SendMessage(quit_request);
            }
            catch (Exception)
            { }

            return message.Info;
        }

        /// <summary>
        /// Picks the largest binary unit that n reaches; above 10 units the value is floored,
        /// otherwise up to two decimals are shown. E.g. 1536 gives k = 1.5, shown as "1.5
        /// Kilobytes", and 16 GiB gives g = 16, floored to "16 Gigabytes".
        /// </summary>
        private String NiceNumberString(long n)
        {
            if (n >= (1L << 30))
            {
                double g = ((double)n) / (double)((1L << 30));
                // Exactly 10 does not pass g > 10, so it goes through "#.##" and shows as "10".
                if (g > 10)
                    return string.Format("{0} Gigabytes", Math.Floor(g));
                else
                    return string.Format("{0:#.##} Gigabytes", g);
            }
            if (n >= (1L << 20))
            {
                double m = ((double)n) / (double)((1L << 20));
                if (m > 10)
                    return string.Format("{0} Megabytes", Math.Floor(m));
                else
                    return string.Format("{0:#.##} Megabytes", m);
            }
            if (n >= (1L << 10))
            {
                double k = ((double)n) / (double)((1L << 10));
                if (k > 10)
                    return string.Format("{0} Kilobytes", Math.Floor(k));
                else
                    return string.Format("{0:#.##} Kilobytes", k);
            }
            return string.Format("{0} bytes", n);
        }

        /// <summary>
        /// Decimal units for NIC speeds; the Gigabit branch starts above 100,000,000 rather than at
        /// a billion. E.g. 1,000,000,000 gives g = 1, "1 Gigabit", while 100,000,000 itself gives m
        /// = 100, "100 Megabit".
        /// </summary>
        private String NiceNumberStringMetric(long n)
        {
            if (n > 100000000)
            {
                double g = ((double)n) / (double)(1000000000);
                if (g > 10)
                    return string.Format("{0} Gigabit", Math.Floor(g));
                else
                    return string.Format("{0:#.##} Gigabit", g);
            }
            if (n >= 1000000)
            {
                double m = ((double)n) / (double)(1000000);
                if (m > 10)
                    return string.Format("{0} Megabit", Math.Floor(m));
                else
                    return string.Format("{0:#.##} Megabit", m);
            }
            if (n >= 1000)
            {
                double k = ((double)n) / (double)(1000);
                if (k > 10)
                    return string.Format("{0} Kilobit", Math.Floor(k));
                else
                    return string.Format("{0:#.##} Kilobit", k);
            }
            // Values under 1000 are printed unchanged with "baud".
            return string.Format("{0} baud", n);
        }

        private void UpdateHostInfoString(HostInfo info)
        {
            // A null info leaves whatever the detail box already shows.
            if (info == null)
                return;
            if (!info.Valid)
            {
                // An info with Valid false, such as the one the click handler builds for an
                // unreachable host, shows this fixed text in place of details.
                hostinfo_richTextBox.Text = "PrilaBex not installed";
                return;
            }
            StringBuilder s = new StringBuilder();
            s.AppendLine(info.OS);
            // Anything other than WIN32 is shown as Win64.
            s.AppendFormat("{0} - {1}\n", info.Arch == HostInfo.ARCH.WIN32 ? "Win32" : "Win64", info.ArchString);
            s.AppendFormat("CPU: {0}\n", info.CPU);
            s.AppendFormat("CPU name: {0}\n", info.CPUName);
            s.AppendFormat("Number of CPUs: {0}\n", info.NumCPUs);
            s.AppendFormat("Physical memory: {0}\n", NiceNumberString(info.Memory));
            s.AppendFormat("Free disk space: {0}\n", NiceNumberString(info.FreeDisk));
            // Each space-separated address gets its own line; an empty address string still splits
            // into one empty entry and gives one bare "IP: " line.
            foreach (string ip in info.IPAddresses.Split(' '))
                s.AppendFormat("IP: {0}\n", ip);
            foreach (string speed in info.NicSpeeds.Split(' '))
            {
                try
                {
                    // Convert.ToInt64 throws on an empty or non-numeric entry, and the empty catch
                    // drops that entry.
                    s.AppendFormat("NIC speed: {0}\n", NiceNumberStringMetric(Convert.ToInt64(speed)));
                }
                catch { }
            }
            s.AppendLine();
            s.AppendFormat("PrilaBex: {0}\n", info.Version);
            hostinfo_richTextBox.Text = s.ToString();
        }

        private void hosts_listView_Click(object sender, EventArgs e)
        {
            // Details are shown only for a single selection; ItemSelectionChanged handles several.
            if (hosts_listView.SelectedItems.Count == 1)
            {
                ListViewItem item = hosts_listView.SelectedItems[0];
                hostname_label.Text = item.Text;
                // A null Tag means no info is cached for this host yet, so the icon decides how to
                // get it.
                if (item.Tag == null)
                {
                    // Image indexes used across this form: 0 unknown, 1 not reachable, 2
                    // PrilaBex present, 3 being scanned, 4 version mismatch.
                    if (item.ImageIndex == 1) // not reachable
                    {
                        // An unreachable host gets an invalid HostInfo, so later clicks show "not
                        // installed" with no network call.
                        HostInfo new_info = new HostInfo();
                        new_info.Host = item.Text;
                        new_info.Valid = false;
                        item.Tag = new_info;

                    }
                    else if (item.ImageIndex == 2) // Valid host
                    {
                        // A host marked valid with no cached info is queried again at once, with
                        // errors shown in the detail box.
                        HostInfo info = GetHostInfo(item.Text, true);
                        // On a failure the message stays in the detail box.
                        if (info != null)
                        {
                            SetSubItems(item, info);
                            item.Tag = info;
                        }
                    }
                    else if (item.ImageIndex == 4) // mismatched version
                    {
                        // The version shown is the one UpdateVersion stored in column 1; the Tag
                        // stays null, so this text is rebuilt on each click.
                        hostinfo_richTextBox.Text = string.Format("The version of PrilaBex installed does not match the version " +
                            "installed locally.  In order to launch jobs the versions must match.\n\n" +
                            "PrilaBex: {0}", item.SubItems[1].Text);
                    }
                    else
                    {
                        hostinfo_richTextBox.Text = "";
                        // The remaining icons (unknown, being scanned) are queried on the UI
                        // thread only when no scan is running, so a click cannot race the worker
                        // threads for the same item.
                        if (!scan_host_backgroundWorker.IsBusy)
                        {
                            // Check credential store:
                            Cursor.Current = Cursors.WaitCursor;

                            hostinfo_richTextBox.Text = "";

                            HostInfo info = GetHostInfo(item.Text, true);

                            if (info == null)
                            {
                                // A credential failure leaves the host's icon as it was; any other
                                // failure marks the host unreachable through UpdateInfo.
                                if (hostinfo_richTextBox.Text != CredentialRequiredMessage)
                                    UpdateInfo(item.Text, null);
                            }
                            else
                                UpdateInfo(item.Text, info);

                            Cursor.Current = Cursors.Default;
                        }
                    }
                }
                // Any info cached now, whether old or just fetched, is shown in the detail box.
                if (item.Tag != null)
                    UpdateHostInfoString((HostInfo)(item.Tag));
            }
        }

        private void hosts_listView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // With two or more hosts selected, the detail box lists their names one per line.
            if (hosts_listView.SelectedItems.Count > 1)
            {
                hostname_label.Text = "Hosts";
                StringBuilder hosts_string = new StringBuilder();
                foreach (ListViewItem item in hosts_listView.SelectedItems)
                {
                    hosts_string.AppendLine(item.Text);
                }
                hostinfo_richTextBox.Text = hosts_string.ToString();
            }
        }

        /// <summary>
        /// Every item whose text equals host exactly (case-sensitive) gets a copy of info as its
        /// Tag, and it is marked reachable only when info carries a non-empty version.
        /// </summary>
        private void UpdateInfo(string host, HostInfo info)
        {
            foreach (ListViewItem item in hosts_listView.Items)
            {
                if (item.Text == host)
                {
                    item.Tag = new HostInfo(info);
                    if (info == null || info.Version == null || info.Version == "")
                    {
                        // A failed or empty result blanks all twelve columns and sets icon 1, so
                        // stale details from an earlier scan are not left behind.
                        ClearSubItems(item);
                        item.SubItems[1].Text = "";
                        item.ImageIndex = 1; // "No"
                    }
                    else
                    {
                        SetSubItems(item, info);
                        item.ImageIndex = 2; // yes
                    }
                }
            }
        }

        /// <summary>
        /// Sets the icon from a version string alone: null or empty means unreachable (1), "?"
        /// means the scan is in progress (3), and any other text is taken as a mismatched version
        /// (4) and shown in column 1.
        /// </summary>
        private void UpdateVersion(string host, string version)
        {
            foreach (ListViewItem item in hosts_listView.Items)
            {
                if (item.Text == host)
                {
                    if (version == null || version == "")
                    {
                        // not reachable
                        ClearSubItems(item);
                        item.SubItems[1].Text = "";
                        item.ImageIndex = 1;
                    }
                    else if (version == "?")
                    {
                        ClearSubItems(item);
                        item.SubItems[1].Text = version;
                        item.ImageIndex = 3;
                    }
                    else
                    {
                        // mismatched version
                        ClearSubItems(item);
                        item.SubItems[1].Text = version;
                        item.ImageIndex = 4;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker's thread: it loads the shared queue, starts one thread per host up to
        /// 32 and waits for all of them, so RunWorkerCompleted fires only after every host is done.
        /// E.g. 5 hosts start 5 threads, and 100 hosts start 32 threads that share the queue.
        /// </summary>
        private void scan_host_backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string[] hosts = (string[])e.Argument;
                if (hosts == null)
                    return;

                // Clearing first drops any hosts still queued from an earlier run.
                version_hosts_queue.Clear();
                foreach (string host in hosts)
                {
                    version_hosts_queue.Enqueue(host);
                }

                int num_threads = hosts.Length > 32 ? 32 : hosts.Length;
                Thread[] threads = new Thread[num_threads];
                for (int i = 0; i < num_threads; i++)
                {
                    threads[i] = new Thread(new ParameterizedThreadStart(version_thread));
                    threads[i].Start();
                }
                for (int i = 0; i < num_threads; i++)
                {
                    threads[i].Join();
                }
            }
            catch { }
        }

        private void hosts_listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Determine if the clicked column is already the column that is being sorted.
            if (e.Column == lvwColumnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    // A second click on the sorted column flips the direction each time.
                    lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                lvwColumnSorter.SortColumn = e.Column;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            hosts_listView.Sort();
        }

        /// <summary>
        /// Adds a host with icon 0 unless it is null, empty or already listed in any case; a name
        /// with no dot is uppercased, so host7 becomes HOST7, while a dotted name keeps its case.
        /// </summary>
        private void AddHost(string host)
        {
            if (host == null || host == "")
                return;
            bool exists = false;
            foreach (ListViewItem item in hosts_listView.Items)
            {
                if (item.Text.ToLower() == host.ToLower())
                {
                    exists = true;
                    break;
                }
            }
            if (!exists)
            {
                if (!host.Contains("."))
                    host = host.ToUpper();
                ListViewItem host_item = new ListViewItem(host, 0);
                // Twelve empty subitems are created so that the indexes 1 to 12 used by
                // SetSubItems and ClearSubItems exist on every item.
                host_item.SubItems.AddRange(new string[] { "", "", "", "", "", "", "", "", "", "", "", "" });
                hosts_listView.Items.Add(host_item);
            }
        }

        private void one_host_button_Click(object sender, EventArgs e)
        {
            AddHost(one_host_textBox.Text);
            // The box is cleared and refocused so the next name can be typed at once.
            one_host_textBox.Text = "";
            one_host_textBox.Focus();
        }

        private void reset_hosts_button_Click(object sender, EventArgs e)
        {
            // Setting icon 0 and dropping the cached Tag makes the next click or scan query every
            // host again.
            foreach (ListViewItem item in hosts_listView.Items)
            {
                item.ImageIndex = 0;
                item.Tag = null;
            }
        }

        private void clear_hosts_button_Click(object sender, EventArgs e)
        {
            // Removes every host along with its cached info.
            hosts_listView.Items.Clear();
        }

        private void sendTompiexecTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Does nothing with no selection; otherwise the selected names are copied in selection
            // order.
            if (hosts_listView.SelectedItems.Count > 0)
            {
                string[] hosts = new string[hosts_listView.SelectedItems.Count];
                for (int i = 0; i < hosts_listView.SelectedItems.Count; i++)
                {
                    hosts[i] = hosts_listView.SelectedItems[i].Text;
                }
                // The mpiexec tab takes hosts as one space-separated string; the extra-options box
                // is checked, so that field is shown.
                hosts_textBox.Text = string.Join(" ", hosts);
                if (!extra_options_checkBox.Checked)
                {
                    extra_options_checkBox.Checked = true;
                }
                tabControl.SelectedTab = mpiexec_tabPage;
                hosts_textBox.Focus();
                // Focus moves last to the execute button, so pressing Enter next starts the job
                // with these hosts.
                execute_button.Focus();
            }
        }

        /// <summary>
        /// Scans the selected hosts whatever their icon, unlike the scan button, which takes only
        /// unknown ones; the same guards and reverse fill apply.
        /// </summary>
        private void scanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (hosts_listView.SelectedItems.Count < 1)
                return;
            if (scan_host_backgroundWorker.IsBusy)
                return;
            if (!CheckCredentialBox())
                return;
            scan_hosts_button.Enabled = false;
            scanToolStripMenuItem.Enabled = false;
            int i;
            int length = 0;
            length = hosts_listView.SelectedItems.Count;
            // Build an array of selected hosts to scan.
            string[] hosts = new string[length];
            for (i = 0; i < hosts_listView.SelectedItems.Count; i++)
            {
                hosts[--length] = hosts_listView.SelectedItems[i].Text;
            }
            scan_host_backgroundWorker.RunWorkerAsync(hosts);
        }

        private void removeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (hosts_listView.SelectedItems.Count < 1)
                return;
            // The selection is copied first because removing items while enumerating SelectedItems
            // would change the collection being enumerated.
            ArrayList a = new ArrayList();
            foreach (ListViewItem item in hosts_listView.SelectedItems)
            {
                a.Add(item);
            }
            foreach (ListViewItem item in a)
            {
                hosts_listView.Items.Remove(item);
            }
        }

        private void resetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Resets only the selected hosts to unknown with no cached info.
            foreach (ListViewItem item in hosts_listView.SelectedItems)
            {
                item.ImageIndex = 0;
                item.Tag = null;
            }
        }

        private void scan_host_backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Turns the controls back on once DoWork has joined every thread.
            scan_hosts_button.Enabled = true;
            scanToolStripMenuItem.Enabled = true;

            // Refreshes the detail box from the info the scan cached for a single selected host.
            if (hosts_listView.SelectedItems.Count == 1 && hosts_listView.SelectedItems[0].Tag != null)
                UpdateHostInfoString((HostInfo)hosts_listView.SelectedItems[0].Tag);
        }

        /// <summary>
        /// Writes the host list as UTF-8 XML under a PrilaBex_HostList root, with one element for
        /// each item named by its icon: icons 0 and 3 both become Unknown, 1 becomes No, 2 becomes
        /// PrilaBex with the HostInfo's own content, and 4 becomes oldPrilaBex with its version.
        /// Items with any other icon are left out.
        /// </summary>
        private void save_list_button_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                using (XmlTextWriter writer = new XmlTextWriter(sfd.FileName, Encoding.UTF8))
                {
                    // indentation will be 2 spaces.
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("PrilaBex_HostList");

                    foreach (ListViewItem item in hosts_listView.Items)
                    {
                        switch(item.ImageIndex)
                        {
                            case 0: // Unknown:
                                writer.WriteStartElement("Unknown");
                                writer.WriteElementString("Host", item.Text);
                                writer.WriteEndElement();
                                break;
                            case 1: // No
                                writer.WriteStartElement("No");
                                writer.WriteElementString("Host", item.Text);
                                writer.WriteEndElement();
                                break;
                            case 2: // yes
                                writer.WriteStartElement("PrilaBex");
                                ((HostInfo)(item.Tag)).Write(writer);
                                writer.WriteEndElement();
                                break;
                            case 3: // Unknown
                                writer.WriteStartElement("Unknown");
                                writer.WriteElementString("Host", item.Text);
                                writer.WriteEndElement();
                                break;
                            case 4: // oldPrilaBex
                                writer.WriteStartElement("oldPrilaBex");
                                writer.WriteElementString("Host", item.Text);
                                writer.WriteElementString("Version", item.SubItems[1].Text);
                                writer.WriteEndElement();
                                break;
                        }
                    }


                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    // Close ends the file here; the using block then disposes the writer.
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Fills columns 1 to 12 from info; memory and free disk go in as raw numbers, not through
        /// NiceNumberString.
        /// </summary>
        private void SetSubItems(ListViewItem item, HostInfo info)
        {
            item.SubItems[1].Text = info.Version;
            item.SubItems[2].Text = info.Arch == HostInfo.ARCH.WIN32 ? "Win32" : "Win64";
            item.SubItems[3].Text = info.ArchString;
            item.SubItems[4].Text = info.NumCPUs.ToString();
            item.SubItems[5].Text = info.Memory.ToString();
            long maxspeed = 0;
            foreach (string speed in info.NicSpeeds.Split(' '))
            {
                // A non-numeric or empty speed is skipped, as in the detail text; the gigabit
                // flag is set at 1,000,000,000 or more.
                long candidate;
                if (long.TryParse(speed, out candidate))
                    maxspeed = candidate > maxspeed ? candidate : maxspeed;
            }
            // E.g. speeds "100000000 1000000000" give a maximum of 1,000,000,000, so the gigabit
            // column reads "yes"; with no parsable speed the maximum stays 0 and it reads "no".
            if (maxspeed >= 1000000000) // Gigabit
                item.SubItems[6].Text = "yes";
            else
                item.SubItems[6].Text = "no";

            // Columns 7 and 8 take the first two addresses; with only one address, both columns
            // show it.
            string[] s = info.IPAddresses.Split(' ');
            if (s != null && s.Length > 0)
            {
                item.SubItems[7].Text = s[0];
                if (s.Length > 1)
                    item.SubItems[8].Text = s[1];
                else
                    item.SubItems[8].Text = s[0];
            }
            else
            {
                item.SubItems[7].Text = "";
                item.SubItems[8].Text = "";
            }
            item.SubItems[9].Text = info.FreeDisk.ToString();
            item.SubItems[10].Text = info.CPU;
            item.SubItems[11].Text = info.CPUName;
            item.SubItems[12].Text = info.OS;
        }
        /// <summary>
        /// Blanks every detail column, leaving the host name; the item must have the twelve
        /// subitems AddHost creates.
        /// </summary>
        private void ClearSubItems(ListViewItem item)
        {
            item.SubItems[1].Text = "";
            item.SubItems[2].Text = "";
            item.SubItems[3].Text = "";
            item.SubItems[4].Text = "";
            item.SubItems[5].Text = "";
            item.SubItems[6].Text = "";
            item.SubItems[7].Text = "";
            item.SubItems[8].Text = "";
            item.SubItems[9].Text = "";
            item.SubItems[10].Text = "";
            item.SubItems[11].Text = "";
            item.SubItems[12].Text = "";
        }

        /// <summary>
        /// Worker loop shared by the scan threads: each dequeued host is first marked "?" and
        /// queried in full, and if that fails a bare session is opened only to read its version.
        /// The loop ends when Dequeue yields null, and any exception ends the thread quietly.
        /// </summary>
        private void version_thread(object o)
        {
            try
            {
                while (true)
                {
                    string host = (string)version_hosts_queue.Dequeue();
                    if (host == null)
                        break;

                    // Invoke blocks this thread until the UI thread has run the delegate, so the
                    // "?" mark is shown before the query starts.
                    this.Invoke(version_delegate, host, "?");

                    bool bSuccess = false;

                    try
                    {
                        // bPrintErrors is false, so GetHostInfo touches no controls from this
                        // thread.
                        HostInfo info = GetHostInfo(host, false);
                        if (info != null)
                        {
                            this.Invoke(info_delegate, host, info);
                            bSuccess = true;
                        }
                    }
                    catch {}

                    if (!bSuccess)
                    {
                        try
                        {
                            string version = null;
                            // This session constructor reports the host's version through the ref
                            // argument; that version, or null, is passed on to version_delegate.
                            ClientSession s = new ClientSession(host, -1, ref version);
                            this.Invoke(version_delegate, host, version);
                        }
                        catch
                        {
                            // A failure to connect at all reports a null version for the host.
                            this.Invoke(version_delegate, host, null);
                        }
                    }
                }
            }
            catch { }
        }
    }
}
