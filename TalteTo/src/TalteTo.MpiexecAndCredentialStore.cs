/*
 * Runs the form's job actions and its credential store screens. A launch may first start directory
 * stagers, then polls their output queue until one item reports success or failure, and only then
 * starts the job's process group and an output watcher thread. The shared fields mpiexec,
 * stager_mpiexec, stager_pg and watcher_thread carry the running job between the execute and break
 * handlers. Job settings go to and from a text file with one "key value" line per field. The
 * credential store field, store, is opened, created, rekeyed and edited by the key tab handlers,
 * and each change is shown again through LoadDialogFromStore.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PrilaBex;

namespace TalteTo {
    public partial class TalteTo : System.Windows.Forms.Form {
        // =========================================
        // execute
        // =========================================
private void execute_button_Click(object sender, System.EventArgs e) {
    // node_array is filled by GenerateLaunchNodes. staging_node_array is filled only when one of
    // the two staging paths below is taken.
    ArrayList node_array = null;
    ArrayList staging_node_array = null;
    // The wait runs on the UI thread, before any new launch nodes are generated.
    if (mpiexec != null) {
	// wait for the last job to complete
	mpiexec.WaitForAllExit();
    }
    // mpiexec is passed by ref, so GenerateLaunchNodes may replace it. On false the click ends
    // here and nothing is started.
    if(!GenerateLaunchNodes(ref node_array, ref mpiexec)) {
	return;
    }
    bool stage = false;
    string error_msg;
    // A config file takes precedence. While use_configfile is checked, staging comes only from
    // stage_src in the parsed global options, and the staging checkbox is not consulted.
    if (use_configfile_checkBox.Checked) {
	if ((mpiexec != null) && (mpiexec.global_options.stage_src != null)) {
	    // The stagers get their own Mpiexec with an output queue, so this handler can read their
	    // replies before the real job starts.
	    stager_mpiexec = new Mpiexec();
	    stager_mpiexec.global_options.use_output_queue = true;
	    error_msg = null;
	    if (!stager_mpiexec.GenerateStagingNodes(ref staging_node_array, 
		ref error_msg,
		node_array, mpiexec.global_options))
	    {	
		// A failure can come with no message text. In that case no box is shown, but the form is
		// still restored.
		if (error_msg != null) {
		    MessageBox.Show(error_msg, "Error parsing the directory staging options");
		}
		stager_mpiexec = null;
		EnableExecute();
		return;
	    }
	    stage = true;
	}
    }
    else if(use_staging_checkBox.Checked) {
	stager_mpiexec = new Mpiexec();
	stager_mpiexec.global_options.use_output_queue = true;
	// The stagers of a localonly job start through local managers, as the job's ranks do.
	stager_mpiexec.global_options.localonly = mpiexec.global_options.localonly;
	// This is the form's own staging generator, driven by the staging text boxes, not the Mpiexec
	// method used on the config file path.
	if(!GenerateStagingNodes(ref staging_node_array, stager_mpiexec, node_array)) {
	    stager_mpiexec = null;
	    EnableExecute();
	    return;
	}
	stage = true;
    }

    if(stage) {
	output_richTextBox.Text = "Staging directories";
	stager_pg = new ProcessGroup(stager_mpiexec);
	Cursor.Current = Cursors.WaitCursor;
	// If the stagers fail to start, the group is killed and the polling loop is skipped. The main
	// job below is launched anyway.
	if(!stager_pg.StartGroup(staging_node_array)) {
	    stager_pg.Kill();
	}
	else {
	    // Polls every 100 ms on the UI thread and leaves only after one item has been dequeued. A
	    // Thread item means failure: it is joined and the stagers are killed. A string that trims
	    // to "READY" means success, and in that case stager_mpiexec and stager_pg are kept. Any
	    // other string is failure text shown to the user. Any other object ends the loop without
	    // action.
	    while (true) {
		if (stager_mpiexec.global_options.output_queue.Count > 0) {
		    object queue_obj = stager_mpiexec.global_options.output_queue.Dequeue();
		    if (queue_obj is Thread) {
			((Thread)queue_obj).Join();
			stager_mpiexec.Kill();
			stager_pg = null;
			stager_mpiexec = null;
			MessageBox.Show("Directory staging failed", "WARNING");
			break;
		    }
		    else if(queue_obj is string) {
			string queue_str = ((string) queue_obj);
			// For example, "READY\r\n" trims to "READY". "READY " also matches, because trailing
			// spaces are removed too.
			queue_str = queue_str.TrimEnd(new char[] {'\r', '\n', ' '});
			if(queue_str == "READY") {
			    break;
			}
			else {
			    stager_mpiexec.Kill();
			    stager_pg = null;
			    stager_mpiexec = null;
			    MessageBox.Show(string.Format("Directory staging failed: {0}", queue_str), "WARNING");
			    break;
			}
		    }
		    else {
			break;
		    }
		}
		Thread.Sleep(100);
	    }
	}
	// Restores the cursor and removes the "Staging directories" text before the job's own output
	// begins.
	Cursor.Current = Cursors.Default;
	output_richTextBox.Clear();
    }
    else {
	// With no staging, stager objects left from an earlier run are dropped.
	stager_mpiexec = null;
	stager_pg = null;
    }
    // The queue must be enabled before the ProcessGroup is built, because the watcher below reads
    // mpiexec's output_queue.
    mpiexec.global_options.use_output_queue = true;
    ProcessGroup pg = new ProcessGroup(mpiexec);
    // A failed start kills the group, but the watcher thread is still created and started below.
    if(!pg.StartGroup(node_array)) {
        pg.Kill();
    }
    OutputQueueWatcher owatcher = new OutputQueueWatcher();
    owatcher.mpiexec = mpiexec;
    // nproc comes from the first launch node. This relies on GenerateLaunchNodes having returned
    // at least one node, otherwise index 0 throws.
    owatcher.nproc = ((LaunchNode)node_array[0]).nproc;
    owatcher.win = this;
    owatcher.queue = mpiexec.global_options.output_queue;
    ThreadStart start = new ThreadStart(owatcher.Run);
    watcher_thread = new Thread(start);
    watcher_thread.Start();
    output_richTextBox.Focus();
}

/// <summary>
/// While a stager wait thread exists, break targets the stagers: it kills them, waits up to 10 s,
/// then aborts and waits 2 s more. With no such thread, break kills the main job instead.
/// </summary>
private void break_button_Click(object sender, System.EventArgs e) {
    if (wait_for_stager_thread != null) {
	try {
	    stager_mpiexec.Kill();
	    if (!wait_for_stager_thread.Join(10000)) {
		// still stuck waiting for the return, try aborting the thread
		wait_for_stager_thread.Abort();
		wait_for_stager_thread.Join(2000);
		wait_for_stager_thread = null;
	    }
	    stager_mpiexec = null;
	    stager_pg = null;
	    EnableExecute();
	}
	catch { 
	    try {
		wait_for_stager_thread.Abort();
		wait_for_stager_thread.Join(2000);
		wait_for_stager_thread = null;
	    }
	    catch { }
	    stager_mpiexec = null;
	    stager_pg = null;
	    EnableExecute();
	}
    }
    else if (mpiexec != null) {
	mpiexec.Kill();
    }
}

/// <summary>
/// The browser opens at the typed folder, or at the process's current directory when the box is
/// empty.
/// </summary>
private void wdir_browse_button_Click(object sender, System.EventArgs e) {
    FolderBrowserDialog dlg = new FolderBrowserDialog();
    if (wdir_textBox.Text.Length > 0) {
	dlg.SelectedPath = wdir_textBox.Text;
    } else {
	dlg.SelectedPath = System.Environment.CurrentDirectory;
    }
    if (dlg.ShowDialog() == DialogResult.OK) {
	wdir_textBox.Text = dlg.SelectedPath;
    }
}

// ==========================
// Load and Save Dialog
// ==========================
private void LoadJobFromFile(string filename) {
    // Every field is reset before reading, so keys missing from the file do not keep earlier
    // values. credential_comboBox is not reset, so it keeps its value when the file has no
    // credential line. Unknown keys are ignored.
    using (StreamReader sr = new StreamReader(filename)) {
	app_comboBox.Text = "";
	numericUpDown.Value = 1;
	wdir_textBox.Text = "";
	hosts_textBox.Text = "";
	configfile_textBox.Text = "";
	use_configfile_checkBox.Checked = false;
	env_vars_textBox.Text = "";
	map_textBox.Text = "";
	channel_comboBox.Text = "";
	log_checkBox.Checked = false;
	exitcodes_checkBox.Checked = false;
	localroot_checkBox.Checked = false;
	localonly_checkBox.Checked = false;
	use_staging_checkBox.Checked = false;
	staging_src_dir_textBox.Text = "";
	staging_dest_dir_textBox.Text = "";
	staging_recursive_checkBox.Checked = false;
	staging_pull_checkBox.Checked = true;
	staging_wildcards_textBox.Text = "";

	// Each line is split at its first space only. "wdir C:\my dir" gives command "wdir" and
	// parameter "C:\my dir". A line with no space, or one that starts with a space (separator_pos
	// 0), is skipped.
	for (string line = sr.ReadLine(); line != null; line = sr.ReadLine()) {
	    int separator_pos = line.IndexOf(" ");
	    if (separator_pos > 0) {
		string command = line.Substring(0, separator_pos);
		string parameter = line.Substring(separator_pos + 1);
		switch (command) {
		case "exe":
		    app_comboBox.Text = parameter;
		    break;
		case "n":
		    // Convert.ToInt32 throws FormatException for text such as "" or "abc".
		    // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum.
		    // Neither is caught here, so both reach load_job_button_Click.
		    numericUpDown.Value = System.Convert.ToInt32(parameter);
		    break;
		case "wdir":
		    wdir_textBox.Text = parameter;
		    break;
		case "hosts":
		    hosts_textBox.Text = parameter;
		    break;
		case "cfg":
		    configfile_textBox.Text = parameter;
		    break;
		case "env":
		    env_vars_textBox.Text = parameter;
		    break;
		case "map":
		    map_textBox.Text = parameter;
		    break;
		case "channel":
		    channel_comboBox.Text = parameter;
		    break;
		case "log":
		    // Only the exact text "yes" checks the box. "Yes", "true" or an empty value all leave
		    // it unchecked.
		    if (parameter == "yes")
			log_checkBox.Checked = true;
		    else
			log_checkBox.Checked = false;
		    break;
		case "localonly":
		    if (parameter == "yes")
			localonly_checkBox.Checked = true;
		    else
			localonly_checkBox.Checked = false;
		    break;
		case "localroot":
		    if (parameter == "yes")
			localroot_checkBox.Checked = true;
		    else
			localroot_checkBox.Checked = false;
		    break;
		case "exit_codes":
		    if (parameter == "yes")
			exitcodes_checkBox.Checked = true;
		    else
			exitcodes_checkBox.Checked = false;
		    break;
		case "credential":
		    credential_comboBox.Text = parameter;
		    break;
		case "use_cfg":
		    if (parameter == "yes")
			use_configfile_checkBox.Checked = true;
		    else
			use_configfile_checkBox.Checked = false;
		    break;
		case "use_staging":
		    if (parameter == "yes")
			use_staging_checkBox.Checked = true;
		    else
			use_staging_checkBox.Checked = false;
		    break;
		case "staging_subdirs":
		    if (parameter == "yes") {
			staging_recursive_checkBox.Checked = true;
		    } else {
			staging_recursive_checkBox.Checked = false;
		    }
		    break;
		case "staging_pull_files":
		    if (parameter == "yes") {
			staging_pull_checkBox.Checked = true;
		    } else {
			staging_pull_checkBox.Checked = false;
		    }
		    break;
		case "staging_src":
		    staging_src_dir_textBox.Text = parameter;
		    break;
		case "staging_dest":
		    staging_dest_dir_textBox.Text = parameter;
		    break;
		case "staging_wildcards":
		    staging_wildcards_textBox.Text = parameter;
		    break;
		}
	    }
	}
	sr.Close();
    }
}

private void SaveJobToFile(string filename) {
    // Writes every key that LoadJobFromFile reads, with checkboxes as "yes"/"no", so a saved file
    // loads back into the same form state. Most text fields are trimmed. The credential and
    // staging fields are written as they are. The StreamWriter replaces any existing file.
    using (StreamWriter writer = new StreamWriter(filename)) {
	writer.WriteLine("exe {0}", app_comboBox.Text.Trim());
	// Value is a decimal, so the line reads e.g. "n 4", which Convert.ToInt32 parses on load.
	writer.WriteLine("n {0}", numericUpDown.Value);
	writer.WriteLine("wdir {0}", wdir_textBox.Text.Trim());
	writer.WriteLine("hosts {0}", hosts_textBox.Text.Trim());
	writer.WriteLine("cfg {0}", configfile_textBox.Text.Trim());
	writer.WriteLine("env {0}", env_vars_textBox.Text.Trim());
	writer.WriteLine("map {0}", map_textBox.Text.Trim());
	writer.WriteLine("channel {0}", channel_comboBox.Text.Trim());
	if (log_checkBox.Checked)
	    writer.WriteLine("log yes");
	else
	    writer.WriteLine("log no");
	if( localroot_checkBox.Checked)
	    writer.WriteLine("localroot yes");
	else
	    writer.WriteLine("localroot no");
	if (localonly_checkBox.Checked)
	    writer.WriteLine("localonly yes");
	else
	    writer.WriteLine("localonly no");
	if (exitcodes_checkBox.Checked)
	    writer.WriteLine("exit_codes yes");
	else
	    writer.WriteLine("exit_codes no");
	writer.WriteLine("credential {0}", credential_comboBox.Text);
	if (use_configfile_checkBox.Checked)
	    writer.WriteLine("use_cfg yes");
	else
	    writer.WriteLine("use_cfg no");
	if (use_staging_checkBox.Checked)
	    writer.WriteLine("use_staging yes");
	else
	    writer.WriteLine("use_staging no");
	writer.WriteLine("staging_src {0}", staging_src_dir_textBox.Text);
	writer.WriteLine("staging_dest {0}", staging_dest_dir_textBox.Text);
	writer.WriteLine("staging_wildcards {0}", staging_wildcards_textBox.Text);
	if (staging_recursive_checkBox.Checked) {
	    writer.WriteLine("staging_subdirs yes");
	} else {
	    writer.WriteLine("staging_subdirs no");
	}
	if(staging_pull_checkBox.Checked) {
	    writer.WriteLine("staging_pull_files yes");
	} else {
	    writer.WriteLine("staging_pull_files no");
	}
	writer.Close();
    }
}

private void load_job_button_Click(object sender, System.EventArgs e) {
    OpenFileDialog dlg = new OpenFileDialog();
    // The filter offers *.txt and *.mpi together, plus all files. Only a confirmed dialog loads
    // anything.
    dlg.Filter = "Job files (*.txt *.mpi)|*.txt;*.mpi|All files (*.*)|*.*";
    if (dlg.ShowDialog() == DialogResult.OK) {
	LoadJobFromFile(dlg.FileName);
    }
}

private void save_job_button_Click(object sender, System.EventArgs e) {
    SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
    dlg.Filter = "Job files (*.txt *.mpi)|*.txt;*.mpi|All files (*.*)|*.*";
    if (dlg.ShowDialog() == DialogResult.OK) {
	SaveJobToFile(dlg.FileName);
    }
}

/// <summary>
/// Sets print_queues_event on every process group of the current job. The button is disabled while
/// the events are being set.
/// </summary>
private void show_msg_queues_button_Click(object sender, System.EventArgs e) {
    show_msg_queues_button.Enabled = false;
    foreach (ProcessGroup pg in mpiexec.process_groups) {
	pg.print_queues_event.Set();
    }
    show_msg_queues_button.Enabled = true;
    output_richTextBox.Focus();
}

/// <summary>
/// Opens the store on first use, asking for a password only when CredentialStore.RequiresPassword
/// says so. Cancelling leaves the combo box unchanged. The items are then synced with the store's
/// accounts: missing accounts are added, then stale items are removed. Any exception is swallowed,
/// leaving the box as it was.
/// </summary>
private void PopulateCredentialComboBox() {
    try {
	if (store == null) {
	    string password = null;
	    if (CredentialStore.RequiresPassword()) {
		CredentialsPassword passwdDialog = new CredentialsPassword();
		if (passwdDialog.ShowDialog() == DialogResult.OK) {
		    password = passwdDialog.Password;
		} else {
		    return;
		}
	    }
	    store = new CredentialStore(password);
	}
	foreach (SecureCredential cred in store) {
	    bool found = false;
	    foreach (string item in credential_comboBox.Items) {
		if (item == cred.Account) {
		    found = true;
		    break;
		}
	    }
	    if (!found) {
		credential_comboBox.Items.Add(cred.Account);
	    }
	}
	// Stale items are collected first and removed afterwards, because changing Items while
	// enumerating it would invalidate the enumerator.
	ArrayList remove_list = new ArrayList();
	foreach (string item in credential_comboBox.Items) {
	    bool found = false;
	    foreach (SecureCredential cred in store) {
		if (item == cred.Account) {
		    found = true;
		    break;
		}
	    }
	    if (!found) {
		remove_list.Add(item);
	    }
	}
	foreach (string item in remove_list) {
	    credential_comboBox.Items.Remove(item);
	}
	// When no accounts remain, the typed text is cleared as well.
	if (credential_comboBox.Items.Count == 0) {
	    credential_comboBox.Text = "";
	}
    }
    catch {
    }
}

private void TalteTo_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
    SaveSettings();
}
/// <summary>
/// Refreshing on mouse down makes the drop-down list match the store as it is when opened.
/// </summary>
private void credential_comboBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
    PopulateCredentialComboBox();
}

// =========================
// Credential Store
// =========================

private void login_button_Click(object sender, System.EventArgs e) {
    // login to store
    try {
	// The location must be ready before the store is opened. On success the password box and login
	// button are disabled and the handler returns. If the constructor or LoadDialogFromStore
	// throws, the message is shown and focus goes back to the password box.
	if (CredentialStore.LocationReady()) {
	    store = new CredentialStore(store_password_textBox.Text);
	    LoadDialogFromStore();
	    store_password_textBox.Enabled = false;
	    login_button.Enabled = false;
	    credentials_listBox.Focus();
	    return;
	} else {
	    MessageBox.Show("Please insert the removable media and select Login again.", "Drive not ready");
	    return;
	}
    }
    catch (Exception e2) {
	MessageBox.Show(String.Format("Unable to open the Credential store with the provided password:\r\n{0}", e2.Message), "Error");
    }
    // Reached only through the catch, since both branches of the try return.
    store_password_textBox.Focus();
}

private void select_location_button_Click(object sender, System.EventArgs e) {
    SelectLocation location_dlg = new SelectLocation();
    if (location_dlg.ShowDialog() == DialogResult.OK) {
	// Both the registry and file branches ask for a password only when the store needs one.
	// Cancelling the password dialog, or a constructor exception, returns early and leaves the
	// previous store in place.
	if (location_dlg.UseRegistry) {
	    if (CredentialStore.RegistryStoreRequiresPassword()) {
		CredentialsPassword passwd_dlg = new CredentialsPassword();
		if (passwd_dlg.ShowDialog() == DialogResult.OK) {
		    try {
			store = new CredentialStore(passwd_dlg.Password);
		    } catch (Exception e2) {
			MessageBox.Show(String.Format("Unable to load the Credential store from the registry:\r\n{0}", e2.Message), "Error");
			return;
		    }
		} else {
		    return;
		}
	    } else {
		try {
		    store = new CredentialStore("", true);
		} catch (Exception e2) {
		    MessageBox.Show(String.Format("Unable to load the Credential store from the registry:\r\n{0}", e2.Message), "Error");
		    return;
		}
	    }
	    location_textBox.Text = "Registry";
	} else {
	    // from file
	    if (CredentialStore.RequiresPassword(location_dlg.FileName)) {
		CredentialsPassword passwd_dlg = new CredentialsPassword();
		if (passwd_dlg.ShowDialog() == DialogResult.OK) {
		    try {
			store = new CredentialStore(location_dlg.FileName, passwd_dlg.Password);
		    } catch (Exception e2) {
			MessageBox.Show(String.Format("Unable to load the Credential store from the file:\r\n{0}", e2.Message), "Error");
			return;
		    }
		} else {
		    return;
		}
	    } else {
		try {
		    store = new CredentialStore(location_dlg.FileName, "");
		} catch (Exception e2) {
		    MessageBox.Show(String.Format("Unable to load the Credential store from the file:\r\n{0}", e2.Message), "Error");
		    return;
		}
	    }
	    location_textBox.Text = location_dlg.FileName;
	}
	
	// LoadDialogFromStore fills the combo box only when its text is empty, so clearing it first
	// shows the new store's first account.
	credential_comboBox.Text = "";
	LoadDialogFromStore();
    }
}

private void add_cred_button_Click(object sender, System.EventArgs e) {
    if (store != null) {
	if (account_textBox.Text.Length > 0) {
	    // The store is not touched when the password is blank.
	    if (password_textBox.Text.Length == 0) {
		MessageBox.Show("PrilaBex is unable to use accounts with blank passwords, please enter another account.", "Notice");
		return;
	    }
	    // The credential is built from store.Keys, tying it to the keys of the currently open
	    // store.
	    SecureCredential new_cred = new SecureCredential(store.Keys);
	    new_cred.Account = account_textBox.Text;
	    new_cred.Password = password_textBox.Text;
	    try {
		store.AddCredential(new_cred);
	    } 
	    catch (Exception e2) {
		// After a failed add, the inputs are still cleared and the lists reloaded, so the user
		// sees the store's actual contents.
		MessageBox.Show(String.Format("Unable to save the credential.\r\n{0}", e2.Message), "Error");
	    }
	    account_textBox.Text = "";
	    password_textBox.Text = "";
	    LoadDialogFromStore();
	    
	    // Fills in the new account only when no credential is already selected.
	    if (credential_comboBox.Text.Trim() == "") {
		credential_comboBox.Text = new_cred.Account;
	    }
	    account_textBox.Focus();
	}
	else {
	    MessageBox.Show("Please enter the account name and password to add to the Credential store.", "Notice");
	    account_textBox.Focus();
	}
    }
    else {
	MessageBox.Show("You must be logged into a Credential store in order to add accounts.", "Notice");
    }
}

private void remove_cred_button_Click(object sender, System.EventArgs e) {
    if (store != null) {
	if (credentials_listBox.SelectedItem != null) {
	    try {
		store.RemoveCredential((string)credentials_listBox.SelectedItem);
	    }
	    catch (Exception e2) {
		MessageBox.Show(String.Format("Unable to remove the credential from the store.\r\n{0}", e2.Message), "Error");
	    }
	    LoadDialogFromStore();
	    // The combo text is cleared only when the store becomes empty. If other accounts remain,
	    // it keeps its text even when that text named the removed account.
	    if (credentials_listBox.Items.Count == 0) {
		credential_comboBox.Text = "";
	    }
	}
    }
    else {
	MessageBox.Show("You must be logged into a Credential store in order to remove accounts.", "Notice");
    }
}

private void new_keys_button_Click(object sender, System.EventArgs e) {
    if (store  == null) {
	MessageBox.Show("You must be logged into a Credential store before you can change the keys.", "Error");
	login_button.Focus();
    } else { 
	try {
	    // save the existing credentials
	    string locationString = null;
	    // The location and all account/password pairs are read from the old store before it is
	    // replaced, because the new store starts without them.
	    bool use_registry = store.UseRegistry;
	    if (!use_registry) {
		locationString = store.FileName;
	    }
	    // Keyed by account, so if the store held the same account twice, only the password seen
	    // last is re-added.
	    Hashtable accounts = new Hashtable();
	    foreach (SecureCredential cred in store) {
		accounts[cred.Account] = cred.Password;
	    }

	    
	    // get the encryption settings
	    SecurityKeys keys = new SecurityKeys();
	    // The new keys reuse the old password and method. Only the key pair from CreateKeys
	    // differs.
	    keys.Password = store.Keys.Password;
	    keys.Method = store.Keys.Method;
	    
	    // create the new key pair
	    keys.CreateKeys();

	    if (use_registry) {
		store = new CredentialStore(keys);
	    } else {
		store = new CredentialStore(keys, locationString);
	    }
	    // recreate and save the credentials
	    foreach (string account in accounts.Keys) {
		SecureCredential cred = new SecureCredential(keys);
		cred.Account = account;
		cred.Password = (string) accounts[account];
		store.AddCredential(cred);
	    }
	    pubkey_hash_textBox.Text = store.Keys.Hash;
	} catch (Exception e2) {
	    // After any failure the store is dropped and the hash cleared, so the user has to log in
	    // again.
	    MessageBox.Show(String.Format("Unable to create new keys for the Credential store:\r\n{0}", e2.Message), "Error");
	    pubkey_hash_textBox.Text = "";
	    store = null;
	}
    }
}

private void export_keys_button_Click(object sender, System.EventArgs e) {
    if (store == null) {
	MessageBox.Show("You must log in to a Credential store before attempting to export the public key.", "Notice");
    }
    else {
	SaveFileDialog dlg = new SaveFileDialog();
	dlg.Filter = "SecurityKey files (*.secure_key)|*.secure_key|All files (*.*)|*.*";
	if (dlg.ShowDialog() == DialogResult.OK) {
	    // ToKeyFile reports success as a bool, and that result chooses which message is shown.
	    if (store.Keys.ToKeyFile(dlg.FileName, false)) {
		MessageBox.Show(String.Format("Public key successfully exported to file:\r\n{0}", dlg.FileName), "Success");
	    } else {
		MessageBox.Show("Unable to export the public key to a file.", "Error");
	    }
	}
    }
}

        
        /// <summary>
        /// Shows or hides the store-creation group without changing its contents.
        /// </summary>
        private void SetCreateCredentialsEnabled(bool val) {
    if (val) {
        create_store_groupBox.Show();
    } else {
        create_store_groupBox.Hide();
    }
}

private void enable_create_checkBox_CheckedChanged(object sender, System.EventArgs e) {
    SetCreateCredentialsEnabled(enable_create_checkBox.Checked);

    // search for removable media
    if (!removable_media_loaded) {
	// Removable drives are scanned only the first time the box is checked, because
	// removable_media_loaded stays true afterwards. Media inserted later is not listed.
	if(enable_create_checkBox.Checked) {
	    bool media_available = false;
	    removable_media_comboBox.Items.Clear();
	    foreach (DriveInfo info in DriveInfo.GetDrives()) {
		if (info.DriveType == DriveType.Removable) {
		    string item;
		    if (info.IsReady) {
			item = String.Format("{0} {1}", info.Name, info.VolumeLabel);
		    } else {
			item = info.Name;
		    }
		    removable_media_comboBox.Items.Add(item);
		    media_available = true;
		}
	    }
            // With no removable drive, that option is disabled and a selected removable choice
            // moves to the registry.
            if (!media_available) {
                if (removable_radioButton.Checked) {
                    removable_radioButton.Checked = false;
                    registry_radioButton.Checked = true;
                }
                removable_radioButton.Enabled = false;
                removable_media_comboBox.Enabled = false;
            }
	    removable_media_loaded = true;
	}
    }
}

private void help_button_Click(object sender, System.EventArgs e) {
    CreateCredentailStoreWarning warn = new CreateCredentailStoreWarning();
    warn.Text = "Credential store creation";
    warn.ShowDialog();
}

/// <summary>
/// Picking a folder also selects the hard drive radio button, so the chosen path is the one used on
/// creation.
/// </summary>
private void hd_browse_button_Click(object sender, System.EventArgs e) {
    FolderBrowserDialog dlg = new FolderBrowserDialog();
    if (hd_location_textBox.Text.Length > 0) {
        dlg.SelectedPath = hd_location_textBox.Text;
    } else {
        dlg.SelectedPath = System.Environment.CurrentDirectory;
    }
    if (dlg.ShowDialog() == DialogResult.OK) {
        hd_location_textBox.Text = dlg.SelectedPath;
        hard_drive_radioButton.Checked = true;
    }
}


// =========================================
// Init
// =========================================
private void LoadDialogFromStore() {
    // Does nothing without a store. Otherwise it refills the account list, puts the first account
    // into an empty combo box, and enables remove only when accounts exist. It also shows the key
    // hash and the store location.
    if (store == null) return;

    credentials_listBox.Items.Clear();
    foreach (SecureCredential cred in store) {
	if (credential_comboBox.Text == "") {
	    credential_comboBox.Text = cred.Account;
	}
	credentials_listBox.Items.Add(cred.Account);
    }
    remove_cred_button.Enabled = (credentials_listBox.Items.Count > 0);
    pubkey_hash_textBox.Text = store.Keys.Hash;
    if (store.UseRegistry) {
        location_textBox.Text = "Registry";
    } else {
        location_textBox.Text = store.FileName;
    }
}
/// <summary>
/// The keys tab with no open store either prepares for a password login or opens the store directly
/// without a prompt. The web page and the cluster host list are each loaded once, on the first
/// visit to their tab, guarded by their flags.
/// </summary>
private void tabControl_Selecting(object sender, System.Windows.Forms.TabControlCancelEventArgs e) {
    if (e.TabPage == null) return;
    
    if ((e.TabPage == keys_tabPage) && (store == null)) {
	if (CredentialStore.RequiresPassword()) {
	    string location = CredentialStore.GetLocation();
	    if (location != null) {
		location_textBox.Text = location;
	    }
	    store_password_textBox.Focus();
	} else {
	    // load the store
	    store = new CredentialStore("");
	    store_password_textBox.Text = "";
	    store_password_textBox.Enabled = false;
	    login_button.Enabled = false;
	    LoadDialogFromStore();
	}
    }

    if (!web_tab_opened && e.TabPage == this.web_tabPage) {
	webBrowser.Navigate(PrilaBexwebPage);
	web_tab_opened = true;
    }
    if (!cluster_tab_opened && e.TabPage == this.cluster_tabPage) {
	GetHosts();
	cluster_tab_opened = true;
    }
}
private void enable_create_keys_checkBox_CheckedChanged(object sender, System.EventArgs e) {
    new_keys_button.Enabled = enable_create_keys_checkBox.Checked;
}
/// <summary>
/// With no encryption chosen, the password choices and the password box are disabled.
/// </summary>
private void no_encryption_radioButton_CheckedChanged(object sender, System.EventArgs e) {
    if (no_encryption_radioButton.Checked) {
	use_password_radioButton.Enabled = false;
	new_password_textBox.Enabled = false;
	no_password_radioButton.Enabled = false;
    } else {
	use_password_radioButton.Enabled = true;
	new_password_textBox.Enabled = true;
	no_password_radioButton.Enabled = true;
    }
}
private void no_password_radioButton_CheckedChanged(object sender, System.EventArgs e) {
    if (no_password_radioButton.Checked) {
        if (symmetric_radioButton.Checked) {
            protect_radioButton.Checked = true;
        }
        symmetric_radioButton.Enabled = false;
    } else {
        symmetric_radioButton.Enabled = true;
    }
}
private void create_credential_store_button_Click(object sender, System.EventArgs e) {
    // Confirm the location and encryption
    CredentialStoreInfo dlg = new CredentialStoreInfo();
    string locationString = "";
    if (removable_radioButton.Checked) {
	// from removeable media
	
	if (removable_media_comboBox.Text == "") {
	    MessageBox.Show("Please enter the removable media location.", "Incomplete information");
	    removable_media_comboBox.Focus();
	    return;
	}
        // "E:\ USBDISK" gives "E:\CredentialStore.xml". The drive letter is assumed to be the
        // first character.
        locationString = removable_media_comboBox.Text[0] + ":\\CredentialStore.xml";
    } 
    if (registry_radioButton.Checked) {
        locationString = "Registry";
    }
    if (hard_drive_radioButton.Checked) {
	locationString = hd_location_textBox.Text.Trim();
	if (locationString == "") {
	    MessageBox.Show("Please enter the path where you want to save the Credential Store.", "Incomplete information");
	    hd_location_textBox.Focus();
	    return;
	}
	// An existing folder gets the file name appended, with or without a trailing backslash.
	// "D:\keys" and "D:\keys\" both become "D:\keys\CredentialStore.xml". A path that is not an
	// existing folder is used as the file name as it is.
	if (Directory.Exists(locationString)) {
	    if (locationString.EndsWith("\\")) {
		locationString += "CredentialStore.xml";
	    } else {
		locationString += "\\CredentialStore.xml";
	    }
	}
    }
    if (locationString == "Registry") {
	dlg.location_textBox.Text = "Windows Registry";
	// Looks for a SecurityKeys value under the store's key in HKEY_CURRENT_USER, only to warn in
	// the confirmation dialog that an existing registry store will be overwritten.
	RegistryKey pKey = Registry.CurrentUser.OpenSubKey(@"Software\Pelritor\CredentialStore");
	if (pKey != null) {
	    if (pKey.GetValue("SecurityKeys", null) != null) {
		dlg.location_textBox.Text = "Registry - this will override an existing store";
	    }
	    pKey.Close();
	}
    } else {
	dlg.location_textBox.Text = locationString;
    }
    if (protect_radioButton.Checked) {
	dlg.encryption_textBox.Text = "Windows ProtectData API";
    }
    if (symmetric_radioButton.Checked) {
	dlg.encryption_textBox.Text = "symmetric key derived from the password";
    }
    if (no_encryption_radioButton.Checked) {
	dlg.encryption_textBox.Text = "No encryption";
    }
    // A password is required only when password protection is chosen and encryption is on.
    if ((use_password_radioButton.Checked) && (!no_encryption_radioButton.Checked)) {
	if (new_password_textBox.Text == "") {
	    MessageBox.Show("Please enter a password to protect the private key", "Incomplete information");
	    new_password_textBox.Focus();
	    return;
	}
	dlg.password_label.Text = "Password protected";
    }
    if (no_password_radioButton.Checked) {
	dlg.password_label.Text = "No password";
    }


    // The keys and the store are created only after the user confirms the summary dialog. A
    // failure in key creation returns before any store is built.
    if (dlg.ShowDialog() == DialogResult.OK) {
	SecurityKeys keys = new SecurityKeys();
	try {
	if (protect_radioButton.Checked) {
	    keys.Method = SecurityKeys.EncryptionMethod.PROTECT_DATA;
	    if (use_password_radioButton.Checked) {
		keys.Password = new_password_textBox.Text;
	    }
	}
	if (symmetric_radioButton.Checked) {
	    keys.Method = SecurityKeys.EncryptionMethod.SYMMETRIC_KEY;
	    keys.Password = new_password_textBox.Text;
	}
	if (no_encryption_radioButton.Checked) {
	    keys.Method = SecurityKeys.EncryptionMethod.NONE;
	}
	keys.CreateKeys();
	} catch (Exception e2) {
	    MessageBox.Show(String.Format("Unable to create the SecurityKeys for the new Credential store:\r\n{0}", e2.Message), "Error");
	    return;
	}
	try {
	    if (locationString == "Registry") {
		store = new CredentialStore(keys);
	    } else {
	    	store = new CredentialStore(keys, locationString);
	    }
	    LoadDialogFromStore();
	    store_password_textBox.Enabled = false;
	    login_button.Enabled = false;
	    credentials_listBox.Focus();
	    // Unchecking this box fires its CheckedChanged handler, which hides the creation group.
	    enable_create_checkBox.Checked = false;
	} catch (Exception e2) {
	    MessageBox.Show(String.Format("Unable to create the Credential store:\r\n{0}", e2.Message), "Error");
	}
    }
}

private void MoveCursorToEndOfOutput() {
    // A zero-length selection at Text.Length puts the caret after the last character.
    output_richTextBox.Select(output_richTextBox.Text.Length, 0);
}

private void output_richTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
    // Backspace is swallowed while current_input is empty, so earlier output cannot be erased. A
    // non-empty input lets it through.
    if( e.KeyCode == Keys.Back) {
        if (current_input.Length < 1) {
            e.SuppressKeyPress = true;
            return;
        }
    }
    else if (e.Modifiers == Keys.None) {
	MoveCursorToEndOfOutput();
    }

}

        
    }
}
