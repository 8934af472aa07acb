/*
 * Builds and drives the launch dialog of a Windows Forms front end for starting parallel jobs: it
 * restores and saves form settings in the current user's registry, shows or hides a block of extra
 * option controls, and turns the dialog fields or a configuration file into a list of launch nodes
 * for an Mpiexec object. GenerateLaunchNodes works in two modes: an interactive one that reports
 * problems in message boxes or the output box and re-enables the Execute controls, and a silent
 * one that returns the message through error_str. GenerateStagingNodes turns those launch nodes
 * into a second job of pelritor_stager.exe processes: one local stager, plus either one remote
 * stager or one stager per connected clique group of the launch nodes. DisableExecute and
 * EnableExecute toggle the buttons around a run. When a stager job is still alive, EnableExecute
 * hands off to a worker thread that waits for it and then calls EnableExecute again on the UI
 * thread.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;
using System.IO;
using System.Text;
using PrilaBex;

namespace TalteTo
{
    /// <summary>
    /// Summary description for TalteTo.
    /// </summary>

    public partial class TalteTo : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the output box colour that EnableExecute puts back. DisableExecute copies the
        /// box's current colour here just before painting it green, so the saved value is whatever
        /// the box shows at the moment DisableExecute runs.
        /// </summary>
        Color output_background_color = Color.FromKnownColor(KnownColor.Window);

        /// <summary>
        /// Print the exitcodes if the Exitcodes check box is checked
        /// </summary>
        public void PrintExitcodes()
        {
            // No job object exists before the first launch, so this does nothing until an Mpiexec
            // has been created.
            if(mpiexec != null)
            {
                mpiexec.PrintExitcodes();
            }
        }

        /// <summary>
        /// Queue.Synchronized wraps the queue so Enqueue and Dequeue from different threads are
        /// serialized through one lock.
        /// </summary>
        Queue version_hosts_queue = Queue.Synchronized(new Queue());

        /// <summary>
        /// Append text with replace '\r' with ""
        /// </summary>
        public void AppendText(string str)
        {
            // Every carriage return is removed before appending, so "a\r\nb" is appended as
            // "a\nb".
            output_richTextBox.AppendText(str.Replace("\r",""));
        }

        /// <summary>
        /// Takes the program's command-line arguments, which may be null. InitializeComponent must
        /// run first because every later line reads designer-created controls.
        /// </summary>
        public TalteTo(string[] args)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // All job, stager, verify and credential-store references start null; later code tests
            // these for null to decide whether a job or store already exists.
            mpiexec = null;
            stager_mpiexec = null;
            verify_mpiexec = null;
            stager_pg = null;
            store = null;
            job_threads = new ArrayList();
            current_input = new StringBuilder();

            // Each delegate is bound once, here, to one of this form's UI update methods, so the
            // same instances can be reused for every update.
            version_delegate = new UpdateVersionDelegate(UpdateVersion);
            info_delegate = new UpdateInfoDelegate(UpdateInfo);
            verified_delegate = new UpdateVerifiedMessageDelegate(UpdateVerifyListboxItem);
            verified_error_delegate = new UpdateVerifiedErrorDelegate(UpdateVerifyListboxItemError);
            verified_state_delegate = new UpdateVerifiedStateDelegate(UpdateVerifyListboxItemState);
            get_credential_storeAccount_delegate = new CredentialStoreAccountDelegate(GetCredentialStoreAccount);

            
            // The sorter is attached to the hosts list so that column sorting goes through
            // lvwColumnSorter.
            lvwColumnSorter = new ListViewColumnSorter();
            hosts_listView.ListViewItemSorter = lvwColumnSorter;

            // make a list of extra controls to Hide
            extra_controls = new ArrayList();
            // Every control in extra_controls is hidden or shown together by HideExtraOptions and
            // ShowExtraOptions and toggled by EnableExtraOptions and DisableExtraOptions, so a
            // control added here joins all four behaviours.
            extra_controls.Add(options_tabControl);
            extra_controls.Add(hosts_textBox);
            extra_controls.Add(hosts_label);
            extra_controls.Add(env_vars_textBox);
            extra_controls.Add(env_label);
            extra_controls.Add(wdir_textBox);
            extra_controls.Add(wdir_browse_button);
            extra_controls.Add(wdir_label);
            extra_controls.Add(channel_comboBox);
            extra_controls.Add(channel_label);
            extra_controls.Add(show_msg_queues_button);
            extra_controls.Add(load_job_button);
            extra_controls.Add(save_job_button);
            extra_controls.Add(exitcodes_checkBox);
            extra_controls.Add(log_checkBox);
            extra_controls.Add(jumpshot_button);
            extra_controls.Add(localroot_checkBox);
            extra_controls.Add(localonly_checkBox);
            extra_controls.Add(map_label);
            extra_controls.Add(map_textBox);
            extra_controls.Add(use_configfile_checkBox);
            extra_controls.Add(configfile_textBox);
            extra_controls.Add(configfile_browse_button);
            extra_controls.Add(configfile_label);
            extra_controls.Add(use_history_checkBox);
            extra_controls.Add(use_smp_optimizations_checkBox);
            extra_controls.Add(use_staging_checkBox);
            extra_controls.Add(staging_src_dir_textBox);
            extra_controls.Add(staging_src_dir_browse_button);
            extra_controls.Add(staging_src_label);
            extra_controls.Add(staging_recursive_checkBox);
            extra_controls.Add(staging_wildcards_textBox);
            extra_controls.Add(staging_wildcards_label);
            extra_controls.Add(staging_dest_dir_textBox);
            extra_controls.Add(staging_dest_label);
            extra_controls.Add(staging_pull_checkBox);

            // The window title carries the version string reported by Session.Version.
            this.Text = String.Format("PrilaBex {0}", Session.Version);

            // Parse command line arguments
            if(args != null)
            {
                // "/execute" is matched case-insensitively and sets onload_execute_job. Any other
                // argument is taken as the job file name, and the last one wins. For example,
                // {"a.job", "/EXECUTE"} gives file a.job with execute on. TalteTo_Load acts on
                // both values.
                foreach (string arg in args)
                {
                    if (arg.ToLower() == "/execute")
                    {
                        onload_execute_job = true;
                    }
                    else
                    {
                        onload_job_filename = arg;
                    }
                }
            }


        }


        /// <summary>
        /// Runs on the worker thread that EnableExecute starts when a stager job is still
        /// registered.
        /// </summary>
        private void WaitForStager()
        {
            // Any exception here is swallowed, so control still reaches the Invoke below and the
            // Execute button is re-enabled.
            try
            {
                // a stager process might be waiting for input, give it a new line
                stager_mpiexec.input.EnqueueInput("\n");

                // wait for it to exit
                stager_mpiexec.WaitForAllExit();
                // The stager references are cleared only after every stager process has exited.
                stager_mpiexec = null;
                stager_pg = null;
            }
            catch
            {
            }

            // Invoke runs EnableExecute on the UI thread and blocks this worker until it returns.
            // Because wait_for_stager_thread is still set at that point, that call takes the
            // clean-up branch and re-enables the buttons.
            EnableExecuteDelegate del = new EnableExecuteDelegate(EnableExecute);
            Invoke(del);
        }

        /// <summary>
        /// Three cases apply. If the waiter thread is set, this is the callback from WaitForStager,
        /// so the thread reference is dropped and the buttons are enabled. If a stager job exists
        /// but no waiter is running, a waiter is started and the method returns with the buttons
        /// left disabled. Otherwise the buttons are enabled at once. A typical staged run calls
        /// this twice: first it starts the waiter, then the waiter invokes it again.
        /// </summary>
        public void EnableExecute()
        {
            if(wait_for_stager_thread != null)
            {
                // clean up
                wait_for_stager_thread = null;
            }
            else if(stager_mpiexec != null)
            {
                // we have not started the wait for stager thread
                // so do it
                ThreadStart thread_start = new ThreadStart(WaitForStager);
                // The wait runs on a separate thread so the UI thread does not block while stager
                // processes finish.
                wait_for_stager_thread = new Thread(thread_start);
                wait_for_stager_thread.Start();
                return;
            }

            // Reverses each change made by DisableExecute, including the saved background colour.
            execute_button.Enabled = true;
            break_button.Enabled = false;
            show_msg_queues_button.Enabled = false;
            output_richTextBox.ReadOnly = true;
            output_richTextBox.BackColor = output_background_color;
            verify_job_button.Enabled = true;
        }

        /// <summary>
        /// Puts the form in running state: Break and message-queue buttons on, Execute and Verify
        /// off. The output box becomes editable and green, and its previous colour is kept in
        /// output_background_color.
        /// </summary>
        private void DisableExecute()
        {
            execute_button.Enabled = false;
            break_button.Enabled = true;
            show_msg_queues_button.Enabled = true;
            output_richTextBox.ReadOnly = false;
            output_background_color = output_richTextBox.BackColor;
            output_richTextBox.BackColor = Color.FromArgb(200, 255, 200);
            verify_job_button.Enabled = false;
        }


        /// <summary>
        /// Returns false only when the settings key is missing. Any exception while reading is
        /// swallowed and the method still returns true, leaving the controls that were not yet
        /// reached with their old values. Each GetValue default supplies the value for a setting
        /// that is missing.
        /// </summary>
        private bool GetLastSettings()
        {
            RegistryKey key;
            string window_state;
            int X, Y, width, height;
            string[] vnames;

            try
            {
                key = Registry.CurrentUser.OpenSubKey(SettingsRegistryKey, false);

                if (key != null)
                {
                    app_comboBox.Text = (string)key.GetValue("application", "");
                    // Convert.ToDecimal accepts the string that SaveSettings writes for a decimal.
                    // A value outside the control's Minimum to Maximum range throws, and the outer
                    // catch then skips every later setting.
                    numericUpDown.Value = Convert.ToDecimal(key.GetValue("nproc", "1"));
                    hosts_textBox.Text = (string)key.GetValue("hosts", "");
                    env_vars_textBox.Text = (string)key.GetValue("environment", "");
                    wdir_textBox.Text = (string)key.GetValue("wdir", "");
                    channel_comboBox.Text = (string)key.GetValue("channel", "sock");
                    credential_comboBox.Text = (string)key.GetValue("account", "");
                    extra_options_checkBox.Checked = Convert.ToBoolean(key.GetValue("expanded", "false"));
                    exitcodes_checkBox.Checked = Convert.ToBoolean(key.GetValue("exitcodes", "false"));
                    log_checkBox.Checked = Convert.ToBoolean(key.GetValue("log", "false"));
                    // The Jumpshot button's enabled state follows the log check box here and in
                    // EnableExtraOptions.
                    jumpshot_button.Enabled = log_checkBox.Checked;
                    localroot_checkBox.Checked = Convert.ToBoolean(key.GetValue("localroot", "false"));
                    localonly_checkBox.Checked = Convert.ToBoolean(key.GetValue("localonly", "false"));
                    if(localroot_checkBox.Checked && localonly_checkBox.Checked)
                    {
                        // if both are checked, after we turn off localonly we end up with 
                        // both check boxes unchecked, so turn one on again.
                        localroot_checkBox.Checked = false; 
                    }
                    map_textBox.Text = (string)key.GetValue("map", "");
                    staging_src_dir_textBox.Text = (string)key.GetValue("staging_src", "");
                    staging_dest_dir_textBox.Text = (string)key.GetValue("staging_dest", "");
                    staging_recursive_checkBox.Checked = Convert.ToBoolean(key.GetValue("staging_subdirs", "false"));
                    staging_pull_checkBox.Checked = Convert.ToBoolean(key.GetValue("staging_pull", "true"));
                    staging_wildcards_textBox.Text = (string)key.GetValue("staging_wildcards", "");
                    use_staging_checkBox.Checked = Convert.ToBoolean(key.GetValue("use_staging", "false"));
                    configfile_textBox.Text = (string)key.GetValue("cfg", "");
                    use_configfile_checkBox.Checked = Convert.ToBoolean(key.GetValue("use_cfg", "false"));
                   

                    // A stored string other than Normal, Maximized or Minimized matches no case
                    // and leaves WindowState unchanged.
                    window_state = (string)key.GetValue("window_state", FormWindowState.Normal.ToString());
                    switch(window_state)
                    {
                        case "Normal":
                            this.WindowState = FormWindowState.Normal;
                            break;
                        case "Maximized":
                            this.WindowState = FormWindowState.Maximized;
                            break;
                        case "Minimized":
                            this.WindowState = FormWindowState.Minimized;
                            break;
                    }

                    // X,Y,width and height only make sense when the window is in normal state
                    if (this.WindowState == FormWindowState.Normal)
                    {
                        // Minus one marks a coordinate as absent. A saved value of exactly -1 is
                        // therefore treated the same as a missing one.
                        X = -1;
                        Y = -1;
                        width = -1;
                        height = -1;

                        // does value exist or does it need default
                        vnames = key.GetValueNames();
                        if(vnames != null)
                        {
                            foreach(string vname in vnames)
                            {
                                if(vname == "X")
                                {
                                    X = Convert.ToInt32(key.GetValue("X", "-1"));
                                    continue;
                                }
                                if(vname == "Y")
                                {
                                    Y = Convert.ToInt32(key.GetValue("Y", "-1"));
                                    continue;
                                }
                                if(vname == "width")
                                {
                                    width = Convert.ToInt32(key.GetValue("width", "-1"));
                                    continue;
                                }
                                if(vname == "height")
                                {
                                    height = Convert.ToInt32(key.GetValue("height", "-1"));
                                    continue;
                                }
                            }
                        }

                        // Both coordinates must be present; for example X=40 with no Y leaves the
                        // designer location in place.
                        if(X != -1 && Y != -1)
                        {
                            // window has been moved before set it back
                            Location = new Point(X, Y);
                        }

                        // Width and height are applied only as a pair, like the location.
                        if(width != -1 && height != -1)
                        {
                            // window has been resized before set it back
                            Size = new Size(width, height);
                        }
                    }

                    key.Close();
                }
                else
                {
                    // no key exists return bad
                    return false;
                }
            }
            catch
            {
            }
            // Also reached after a swallowed exception, so a failed read is reported to the caller
            // as success.
            return true;
        }

        /// <summary>
        /// CreateSubKey opens the settings key or creates it. RegistryKey.SetValue stores int
        /// values as DWORD and other types, such as bool and decimal, as their ToString text, for
        /// example "True". GetLastSettings reads those strings back with Convert. Any failure is
        /// swallowed, and settings not yet written are lost.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsRegistryKey);

                if (key != null)
                {
                    key.SetValue("application", app_comboBox.Text);
                    key.SetValue("nproc", numericUpDown.Value);
                    key.SetValue("hosts", hosts_textBox.Text);
                    key.SetValue("environment", env_vars_textBox.Text);
                    key.SetValue("wdir", wdir_textBox.Text);
                    key.SetValue("channel", channel_comboBox.Text);
                    key.SetValue("account", credential_comboBox.Text);
                    key.SetValue("expanded", extra_options_checkBox.Checked);

                    // Writes the same three names that GetLastSettings matches in its switch.
                    switch (this.WindowState)
                    {
                        case FormWindowState.Normal:
                            key.SetValue("window_state", "Normal");
                            break;
                        case FormWindowState.Maximized:
                            key.SetValue("window_state", "Maximized");
                            break;
                        case FormWindowState.Minimized:
                            key.SetValue("window_state", "Minimized");
                            break;
                    }

                    // only save location and size information if our window state is Normal
                    if (this.WindowState == FormWindowState.Normal)
                    {
                        // Bounds of a maximized or minimized window are not the normal bounds, so
                        // saving them would restore the wrong position and size at the next start.
                        key.SetValue("X", this.Location.X);
                        key.SetValue("Y", this.Location.Y);
                        key.SetValue("width", this.Size.Width);
                        key.SetValue("height", this.Size.Height);
                    }

                    key.SetValue("exitcodes", exitcodes_checkBox.Checked);
                    key.SetValue("log", log_checkBox.Checked);
                    key.SetValue("localroot", localroot_checkBox.Checked);
                    key.SetValue("localonly", localonly_checkBox.Checked);
                    key.SetValue("map", map_textBox.Text);
                    key.SetValue("cfg", configfile_textBox.Text);
                    key.SetValue("use_cfg", use_configfile_checkBox.Checked);
                   
                    // staging stuff
                    key.SetValue("use_staging", use_staging_checkBox.Checked);
                    key.SetValue("staging_src", staging_src_dir_textBox.Text);
                    key.SetValue("staging_dest", staging_dest_dir_textBox.Text);
                    key.SetValue("staging_subdirs", staging_recursive_checkBox.Checked);
                    key.SetValue("staging_pull", staging_pull_checkBox.Checked);
                    key.SetValue("staging_wildcards", staging_wildcards_textBox.Text);

                    key.Close();
                }
            }
            catch
            {
            }
        }



        /// <summary>
        /// The output box's Y position serves as the state flag: it equals hidden_Y when the extras
        /// are collapsed, so a repeated call returns early.
        /// </summary>
        private void HideExtraOptions()
        {
            // if we are already hidden return
            Point p = output_richTextBox.Location;
            if (p.Y == hidden_Y)
            {
                return;
            }


            // Hide all the extra controls
            foreach (Control c in extra_controls)
            {
                c.Hide();
            }

            // move output window up
            int new_height;

            // The box moves up by visisble_Y - hidden_Y and grows by the same amount, so its
            // bottom edge stays put. For example, with visisble_Y=300, hidden_Y=122 and height
            // 200, the box becomes height 378 at Y=122 and still ends at 500.
            new_height = output_richTextBox.Height + (visisble_Y - hidden_Y);
            output_richTextBox.Location = new Point(output_richTextBox.Location.X, hidden_Y);
            output_richTextBox.Height = new_height;

        }

        /// <summary>
        /// Mirror of HideExtraOptions. With the same numbers, height 378 at Y=122 becomes height
        /// 200 at Y=300. It returns early if the box is already at visisble_Y.
        /// </summary>
        private void ShowExtraOptions()
        {
            // if we are already visible return
            Point p = output_richTextBox.Location;
            if (p.Y == visisble_Y)
            {
                return;
            }

            int new_height;
            new_height = output_richTextBox.Height - (visisble_Y - hidden_Y);
            output_richTextBox.Location = new Point(output_richTextBox.Location.X, visisble_Y);
            output_richTextBox.Height = new_height;

            // The controls are shown only after the box has shrunk out of their area.
            foreach (Control c in extra_controls)
            {
                c.Show();
            }
        }



        /// <summary>
        /// Sets the enabled states for dialog-driven jobs. The loop enables every extra control
        /// except the three job buttons, and the assignments that follow then override dependent
        /// controls, so the loop must run first.
        /// </summary>
        private void EnableExtraOptions()
        {
            foreach (Control io in extra_controls)
            {
                if (io != show_msg_queues_button &&
                    io != load_job_button &&
                    io != save_job_button)
                {
                    io.Enabled = true;
                }
            }

            // Hosts are disabled when the job is local-only. For example, with localonly checked,
            // the hosts label and box are greyed out.
            hosts_label.Enabled
                = hosts_textBox.Enabled
                = !localonly_checkBox.Checked;
            jumpshot_button.Enabled = log_checkBox.Checked;
            // Configuration file fields are disabled in this mode, while the use-configfile check
            // box itself stays enabled from the loop.
            configfile_textBox.Enabled
                = configfile_browse_button.Enabled
                = configfile_label.Enabled
                = false;

            app_comboBox.Enabled
                = browse_application_button.Enabled
                = numericUpDown.Enabled
                = num_procs_label.Enabled
                = true;

            // Every staging field follows the Use Staging check box through one chained
            // assignment.
            staging_src_dir_textBox.Enabled
                = staging_src_dir_browse_button.Enabled
                = staging_src_label.Enabled
                = staging_recursive_checkBox.Enabled
                = staging_wildcards_textBox.Enabled
                = staging_wildcards_label.Enabled
                = staging_dest_dir_textBox.Enabled
                = staging_dest_label.Enabled
                = staging_pull_checkBox.Enabled
                = use_staging_checkBox.Checked;
        }


        /// <summary>
        /// Sets the enabled states for configuration-file jobs. All extra controls are disabled
        /// except the three job buttons and the tab control, which stays usable so tab pages can
        /// still be switched.
        /// </summary>
        private void DisableExtraOptions()
        {
            foreach (Control io in extra_controls)
            {
                if (io != show_msg_queues_button &&
                    io != load_job_button &&
                    io != save_job_button &&
                    io != options_tabControl)
                {
                    io.Enabled = false;
                }
            }

            // The configuration file controls are turned back on after the loop disabled them.
            use_configfile_checkBox.Enabled = true;
            configfile_textBox.Enabled = true;
            configfile_browse_button.Enabled = true;
            configfile_label.Enabled = true;

            // The application and process count are disabled because, in configuration-file mode,
            // GenerateLaunchNodes fills them from the first parsed node.
            app_comboBox.Enabled =
                browse_application_button.Enabled =
                numericUpDown.Enabled =
                num_procs_label.Enabled = false;
        }


        /// <summary>
        /// hidden_Y is set five pixels below the extra-options check box; for example, a check box
        /// at Y=100 and 17 high gives 122. visisble_Y must be captured from the designer layout
        /// before HideExtraOptions moves the box, otherwise both would record the collapsed
        /// position.
        /// </summary>
        private void TalteTo_Load(object sender, System.EventArgs e)
        {
            // figure out a good location to toggle extra options
            // is immediately below the extra_options_checkbox
            hidden_Y = extra_options_checkBox.Location.Y + extra_options_checkBox.Height + 5;
            visisble_Y = output_richTextBox.Location.Y;

            HideExtraOptions();

            break_button.Enabled = false;
            show_msg_queues_button.Enabled = false;
            output_richTextBox.ReadOnly = true;

            // Treated as a first run when no settings key exists and no credential store exists
            // yet. In that case the store-creation group boxes are highlighted, creation is
            // enabled, the keys tab is selected, and a modal warning is shown before the colours
            // are restored.
            bool error = !GetLastSettings();
            new_keys_button.Enabled = enable_create_keys_checkBox.Checked;
            if (error == true && !CredentialStore.Exists())
            {
                Color startcolor1, startcolor2;

                // paint the Create Credential Store controls
                startcolor1 = location_groupBox.BackColor;
                startcolor2 = create_store_groupBox.BackColor;
                location_groupBox.BackColor = Color.Aquamarine;
                create_store_groupBox.BackColor = Color.Aquamarine;
                enable_create_checkBox.Checked = true;
                SetCreateCredentialsEnabled(enable_create_checkBox.Checked);
                tabControl.SelectedTab = keys_tabPage;

                CreateCredentailStoreWarning w = new CreateCredentailStoreWarning();
                w.ShowDialog();

                // set back
                location_groupBox.BackColor = startcolor1;
                create_store_groupBox.BackColor = startcolor2;
            }
            else
            {
                // On a normal start, the credential-creation controls only follow the current
                // state of their check box.
                SetCreateCredentialsEnabled(enable_create_checkBox.Checked);
            }


            // Runs after GetLastSettings, so values that LoadJobFromFile puts into the dialog are
            // not overwritten by restored settings. With /execute, the job starts through the
            // Execute click handler with null arguments.
            if(onload_job_filename != null)
            {
                LoadJobFromFile(onload_job_filename);
                if(onload_execute_job == true)
                {
                    execute_button_Click(null, null);
                }
            }
        }

        #region GUI control functions
        private void extra_options_checkBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Shows or collapses the extra controls to match the check box.
            if (extra_options_checkBox.Checked)
            {
                ShowExtraOptions();
            }
            else
            {
                HideExtraOptions();
            }
        }


        private void browse_application_button_Click(object sender, System.EventArgs e)
        {
            string exe;
            // When the current text yields a first token naming an existing file, the dialog opens
            // on that file.
            string[] args = Mpiexec.ParseStrings(app_comboBox.Text);

            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Filter = "Executable files (*.exe)|*.exe|All files (*.*)|*.*" ;
            if (args != null && File.Exists(args[0]))
            {
                dialog.FileName = args[0];
            }

            if(dialog.ShowDialog() == DialogResult.OK)
            {
                // check if there is a space in the path
                exe = dialog.FileName;
                // A path containing a space is wrapped in double quotes; for example, C:\My
                // Apps\a.exe becomes "C:\My Apps\a.exe". A path with no space is used as is.
                if(exe.IndexOf(' ') != -1)
                {
                    app_comboBox.Text = "\"" + dialog.FileName + "\"";
                }
                else
                {
                    app_comboBox.Text = dialog.FileName;
                }
            }
        }

       

        #endregion


        /// <summary>
        /// Returns the launch node list, or null on any failure, and passes the created Mpiexec
        /// back through the ref parameter. With update_mpiexec_tab true, problems are shown in
        /// message boxes or the output box and the Execute controls are restored. With it false,
        /// the message goes into error_str and no dialog is shown. Input checks happen before
        /// DisableExecute, so those early returns have nothing to undo. Every later failure in
        /// interactive mode calls EnableExecute.
        /// </summary>
        private ArrayList GenerateLaunchNodes(bool update_mpiexec_tab, ref Mpiexec mpiexec, ref string error_str)
        {
            // Configuration-file mode needs only an existing file path; dialog mode needs a
            // non-blank application string.
            if (use_configfile_checkBox.Checked)
            {
                // check if the file exists
                if (File.Exists(configfile_textBox.Text.Trim()) == false)
                {
                    if(update_mpiexec_tab)
                    {
                        MessageBox.Show("Please enter a valid configuration file before executing the job.");
                        configfile_textBox.Focus();
                    }
                    else
                    {
                        error_str = "Please enter a valid configuration file before executing the job.";
                    }
                    return null;
                }
            }
            else if (app_comboBox.Text.Trim().Length < 1)
            {
                if (update_mpiexec_tab)
                {
                    MessageBox.Show("Please enter the path to an executable before executing a job.");
                    app_comboBox.Focus();
                }
                else
                {
                    error_str = "Please enter the path to an executable before executing a job.";
                }
                return null;
            }

            // From here on, interactive failures must call EnableExecute because the buttons have
            // been switched to running state.
            if (update_mpiexec_tab)
            {
                DisableExecute();
                output_richTextBox.Clear();
            }

            ArrayList nodes;

            // generate the nodes
            if (store == null)
            {
                // With no open store, a password-protected store blocks the launch. Otherwise the
                // store is opened with an empty password and the login controls are disabled,
                // because no login is needed.
                if (CredentialStore.RequiresPassword())
                {
                    if (update_mpiexec_tab)
                    {
                        MessageBox.Show("Please log in to the Credential Store before launching a job.");
                        EnableExecute();
                    }
                    else
                    {
                        error_str = "Please log in to the Credential Store before launching a job.";
                    }
                    return null;
                }

                store = new CredentialStore("");
                // set the textboxes correctly again
                store_password_textBox.Text = "";
                store_password_textBox.Enabled = false;
                login_button.Enabled = false;
                // load the store into the dialog
                LoadDialogFromStore();
            }
            else if(store.UseRegistry == false && File.Exists(store.FileName) == false)
            {
                string str = String.Format("The Credential store is not available: {0}\r\n" +
                                            "This can be a result of the store being on a removable media device that is not plugged in\r\n" +
                                            "or it could be that the store has been deleted.\r\n" +
                                            "Please select a valid Credential store or create a new one and then try again.", store.FileName);
                if(update_mpiexec_tab)
                {
                    output_richTextBox.Text = str;
                    EnableExecute();
                }
                else
                {
                    error_str = str;
                }
                return null;
            }

            if (use_configfile_checkBox.Checked)
            {
                try
                {
                    // The file is parsed as if "-configfile <path>" had been typed, with the
                    // process total reset to zero first. A null result ends the launch without
                    // setting error_str.
                    mpiexec = new Mpiexec();
                    mpiexec.TotalNumProcs = 0;
                    string[] args = { "-configfile", configfile_textBox.Text.Trim() };
                    nodes = mpiexec.ParseArgs(args);
                    if(nodes == null)
                    {
                        if(update_mpiexec_tab)
                        {
                            EnableExecute();
                        }
                        return null;
                    }

                    // get the keys and credentials
                    int ret_val = 0;
                    // For a local-only file, only the store keys are fetched and every node is
                    // forced to launch locally. Otherwise keys and credentials are fetched
                    // together. A non-zero return is a failure and sets no message here.
                    if (mpiexec.global_options.localonly == true)
                    {
                        ret_val = mpiexec.GetStore(nodes);
                        // need to set this explicity
                        foreach (LaunchNode node in nodes)
                        {
                            node.launch_local = true;
                        }
                    }
                    else
                    {
                        ret_val = mpiexec.GetStoreAndCredential(nodes);
                    }

                    if(ret_val != 0)
                    {
                        if(update_mpiexec_tab)
                        {
                            EnableExecute();
                        }
                        return null;
                    }

                    // update the dialog
                    if(update_mpiexec_tab)
                    {
                        // The dialog is refreshed from the first node only. An empty node list
                        // throws here and is reported through the catch below.
                        LaunchNode node = (LaunchNode)nodes[0];
                        app_comboBox.Text = node.exe;
                        numericUpDown.Value = node.nproc;
                    }
                }
                catch (Exception e)
                {
                    // Any exception from parsing or store access becomes a message that names the
                    // file and the exception text.
                    string str = String.Format("Unable to parse the configuration file:\r\n{0}\r\nError:\r\n{1}", configfile_textBox.Text.Trim(), e.Message);

                    if(update_mpiexec_tab)
                    {
                        output_richTextBox.Text = str;
                        EnableExecute();
                    }
                    else
                    {
                        error_str = str;
                    }
                    return null;
                }
            }
            else
            {
                // check if the credential is in the store
                SecureCredential credential = null;
                // The credential is resolved only when the job is not local-only. Four cases
                // apply: a name found in the store is used; a blank name while the store lists
                // accounts is an error; a blank name with an empty list prompts for a user name
                // and password; and an unknown name is an error.
                if (localonly_checkBox.Checked == false)
                {
                    credential = store.GetCredential(credential_comboBox.Text);
                    if (credential == null)
                    {
                        if (credential_comboBox.Text.Trim().Length == 0)
                        {
                            if (credential_comboBox.Items.Count > 0)
                            {
                                if (update_mpiexec_tab)
                                {
                                    MessageBox.Show("Please enter an account from the Credential store before launching a job.");
                                    credential_comboBox.Focus();
                                    EnableExecute();
                                }
                                else
                                {
                                    error_str = "Please enter an account from the Credential store before launching a job.";
                                }
                                return null;
                            }
                            // prompt for password
                            UsernameAndPassword u = new UsernameAndPassword();
                            if (u.ShowDialog() == DialogResult.OK)
                            {
                                // create a new one to use temporarily, but don't save it to the store
                                credential = new SecureCredential(store.Keys);
                                credential.Account = u.UserName;
                                credential.Password = u.Password;
                            }
                            else
                            {
                                if (update_mpiexec_tab)
                                {
                                    EnableExecute();
                                }
                                return null;
                            }
                        }
                        else
                        {
                            // In this case, credential stays null, so the check below returns
                            // after the message.
                            string error = String.Format("The account '{0}' does not exist in the Credential store", credential_comboBox.Text);
                            if (update_mpiexec_tab)
                            {
                                MessageBox.Show(error);
                            }
                            else
                            {
                                error_str = error;
                            }

                        }
                        if (credential == null)
                        {
                            if (update_mpiexec_tab)
                            {
                                EnableExecute();
                            }
                            return null;
                        }
                    }
                }

                // parse the applications string					
                if (update_mpiexec_tab)
                {
                    // The application string is added to the combo box history once, by exact text
                    // match, and only in interactive mode.
                    bool found = false;
                    foreach (string str in app_comboBox.Items)
                    {
                        if (str == app_comboBox.Text) { found = true; }
                    }
                    if (found == false)
                    {
                        app_comboBox.Items.Add(app_comboBox.Text);
                    }
                }

                // A fresh Mpiexec takes its exit-code, local-only and local-root options from the
                // check boxes. The process total starts at zero.
                mpiexec = new Mpiexec();
                mpiexec.global_options.exitcodes = exitcodes_checkBox.Checked;
                mpiexec.global_options.localonly = localonly_checkBox.Checked;
                mpiexec.global_options.localroot = localroot_checkBox.Checked;
                mpiexec.TotalNumProcs = 0;

                string env_channel;
                if (channel_comboBox.Text.Trim().Length > 0)
                {
                    // The channel is placed at the front of the environment string, and the
                    // logging variable is placed ahead of both. For example, channel "sock" with
                    // logging on gives "MPI_WRAP_DLL_NAME=mpe PrilaBex_CHANNEL=sock ...".
                    env_channel = String.Format("PrilaBex_CHANNEL={0} {1}", channel_comboBox.Text, env_vars_textBox.Text);
                }
                else
                {
                    // With no channel, the environment text is used alone; for example, an empty
                    // channel, log off and env "A=1" give "A=1".
                    env_channel = env_vars_textBox.Text;
                }

                if(log_checkBox.Checked)
                {
                    if(env_channel.Length > 0)
                    {
                        env_channel = String.Format("MPI_WRAP_DLL_NAME=mpe {0}", env_channel);
                    }
                    else
                    {
                        // With logging on and nothing else set, the string is just the logging
                        // variable.
                        env_channel = "MPI_WRAP_DLL_NAME=mpe";
                    }
                }

                if (map_textBox.Text.Trim().Length > 0)
                {
                    // The map text is split on ';' into entries, and each entry is split on ':'.
                    // Only the first two parts are used, and later duplicates overwrite earlier
                    // ones. For example, "z:\\srv\data;y:\\srv\bin" maps z to \\srv\data and y to
                    // \\srv\bin. An entry such as "q" with no colon is skipped.
                    string[] pairs = map_textBox.Text.Trim().Split(';');
                    if(pairs != null)
                    {
                        foreach(string s in pairs)
                        {
                            string[] pair = s.Split(':');
                            if(pair.Length > 1)
                            {
                                mpiexec.global_options.map[pair[0]] = pair[1];
                            }
                        }
                    }
                }

                try
                {
                    // Application text, process count, hosts, the built environment string and the
                    // working directory go into CreateLaunchNodes. A null result or any exception
                    // is reported as a failure.
                    nodes = mpiexec.CreateLaunchNodes(app_comboBox.Text, (int)numericUpDown.Value, hosts_textBox.Text, env_channel, wdir_textBox.Text);
                    if (nodes == null)
                    {
                        if(update_mpiexec_tab)
                        {
                            MessageBox.Show("The information entered in the dialog was not sufficient to describe a valid job.");
                            EnableExecute();
                        }
                        else
                        {
                            error_str = "The information entered in the dialog was not sufficient to describe a valid job.";
                        }
                        return null;
                    }
                }
                catch (Exception e)
                {
                    if (update_mpiexec_tab)
                    {
                        output_richTextBox.Text = e.Message;
                        EnableExecute();
                    }
                    else
                    {
                        error_str = e.Message;
                    }
                    return null;
                }

                // add the key and credential to each of the nodes
                foreach (LaunchNode node in nodes)
                {
                    // Every node receives the same credential and the store's keys. In local-only
                    // mode the credential is null.
                    node.credential = credential;
                    node.private_key = store.Keys;
                }
            }
            return nodes;
        }

        /// <summary>
        /// Interactive wrapper: it reports failure as false and discards the message, which has
        /// already been shown to the user.
        /// </summary>
        private bool GenerateLaunchNodes(ref ArrayList nodes, ref Mpiexec mpiexec)
        {
            string str = null;
            nodes = GenerateLaunchNodes(true, ref mpiexec, ref str);
            if(nodes == null)
            {
                return false;
            }

            return true;
        }

        private ArrayList GenerateLaunchNodes(ref string error_str)
        {
            // Silent wrapper: the created Mpiexec is kept in the verify_mpiexec field rather than
            // returned.
            return GenerateLaunchNodes(false, ref verify_mpiexec, ref error_str);
        }

        /// <summary>
        /// Returns true with nodes null when there is nothing to stage, true with a node list for a
        /// stager job, or false after showing a message and calling EnableExecute on bad input. The
        /// source must be an existing directory. The destination must be free of invalid path
        /// characters and must not start with '.'.
        /// </summary>
        private bool GenerateStagingNodes(ref ArrayList nodes, Mpiexec mpiexec, ArrayList launch_nodes)
        {
            string src;
            string dest;
            string wildcards;
            bool dest_remote = false;

            if(launch_nodes == null || launch_nodes.Count == 0)
            {
                nodes = null;
                return true;
            }

            // test fields
            if(staging_src_dir_textBox.Text.Trim() == "")
            {
                MessageBox.Show("Please enter a valid path in the source directory field or uncheck the Use Directory Staging check box.");
                EnableExecute();
                staging_src_dir_textBox.Focus();
                return false;
            }
            if(Directory.Exists(staging_src_dir_textBox.Text.Trim()) == false)
            {
                MessageBox.Show(String.Format("The specified directory does not exist: {0}", staging_src_dir_textBox.Text));
                EnableExecute();
                staging_src_dir_textBox.Focus();
                return false;
            }

            // The source is made absolute so that stagers on other machines receive a full path.
            src = Path.GetFullPath(staging_src_dir_textBox.Text.Trim());
            dest = staging_dest_dir_textBox.Text.Trim();

            if(staging_dest_dir_textBox.Text.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                MessageBox.Show(String.Format("The specified destination directory contains invalid path characters: {0}", staging_dest_dir_textBox.Text));
                EnableExecute();
                staging_dest_dir_textBox.Focus();
                return false;
            }

            if(dest.Length > 0)
            {
                if(dest[0] == '.')
                {
                    MessageBox.Show(String.Format("The destination directory must be an absolute path, relative paths are not valid: {0}", staging_dest_dir_textBox.Text));
                    EnableExecute();
                    staging_dest_dir_textBox.Focus();
                    return false;
                }

                // A UNC destination is remote. If it equals the source, ignoring case, no copy is
                // needed.
                if(dest.StartsWith(@"\\"))
                {
                    // destination is remote
                    if(dest.ToUpper() == src.ToUpper())
                    {
                        nodes = null;
                        return true;
                    }
                    else
                    {
                        dest_remote = true;
                    }
                }
            }
            else
            {
                // A blank destination means "the same path as the source". If the source is itself
                // a UNC path, there is nothing to copy.
                dest = src;
                if(dest.StartsWith(@"\\"))
                {
                    // destination is remote
                    nodes = null;
                    return true;
                }
            }

            // Blank wildcards mean "*.*", and the default is not passed on to the stager.
            wildcards = staging_wildcards_textBox.Text.Trim();
            if(wildcards.Length == 0)
            {
                wildcards = "*.*";
            }

            // create the stager arguments
            ArrayList args = new ArrayList();
            // Example: source C:\jobs\in, destination D:\run, recursive on, pull on and wildcards
            // *.dat give the arguments C:\jobs\in, /dest_dir:D:\run, /recursive, /ignore_src,
            // /wc:*.dat.
            args.Add(src);            
            args.Add(String.Format("/dest_dir:{0}", dest));
          
            if(staging_recursive_checkBox.Checked == true)
            {
                args.Add("/recursive");
            }

            args.Add("/ignore_src");

            if(staging_pull_checkBox.Checked == false)
            {
                args.Add("/nopull");
            }

            if(wildcards != "*.*")
            {
                args.Add(String.Format("/wc:{0}", wildcards));
            }

            // Rank 0 is a stager on this machine, launched locally with no credential, using the
            // first launch node's private key. Its nproc of -1 is overwritten in both branches
            // below.
            LaunchNode stager = new LaunchNode(mpiexec);
            stager.appnum = 0;
            stager.args = (ArrayList)args.Clone();
            stager.clique = "0";
            stager.credential = null;
            stager.dir = null;
            stager.env = null;
            stager.exe = "pelritor_stager.exe";
            stager.hostname = Environment.MachineName;
            stager.iproc = 0;
            stager.launch_local = true;
            stager.map = null;
            stager.nproc = -1;
            stager.path = "%PRILABEX_DIR%";
            stager.phrase = null;
            stager.pmi = null;
            stager.port = -1;
            stager.private_key = ((LaunchNode)launch_nodes[0]).private_key;
            stager.secure_user = null;
            stager.spawned = false;
            nodes = new ArrayList();
            nodes.Add(stager);

            // With a remote destination, exactly two stagers run. The second is cloned from the
            // first launch node, so it keeps that node's host and credential, and it gets clique
            // "1" so it is separate from the local clique "0". Each stager gets its own copy of
            // the argument list.
            if (dest_remote)
            {
                // stager copies to a remote machine
                // run the stager on both machines
                stager.nproc = 2;
                LaunchNode stager_2 = ((LaunchNode)launch_nodes[0]).Clone();
                stager_2.appnum = 0;
                stager_2.args = (ArrayList)args.Clone();
                stager_2.clique = "1";
                stager_2.exe = "pelritor_stager.exe";
                stager_2.iproc = 1;
                stager_2.nproc = 2;
                stager_2.path = "%PRILABEX_DIR%";
                stager_2.env = null;
                nodes.Add(stager_2);
            }
            else
            {
                // We have to add a stager into connected component
                // one way to do this is to figure out how many stagers we need
                // from the job nodes then run them
                int i;
                // The component array is sized by the first node's nproc, and each index in it is
                // also used as an index into launch_nodes.
                int num_launch_nodes = ((LaunchNode)launch_nodes[0]).nproc;
                int[] connected_component = new int[num_launch_nodes];

                for (i = 0; i < num_launch_nodes; i++)
                {
                    connected_component[i] = -1;
                }

                Boolean all_done_flag = false;
                int valid_start = 0;

                // Each pass finds the first unassigned node from valid_start, makes it its own
                // component, and then labels every rank in its parsed clique with the clique's
                // first rank. The loop ends after a pass that finds nothing unassigned. For
                // example, four nodes with clique ranks {0,1}, {0,1}, {2,3} and {2,3} give
                // [0,0,2,2] after two passes.
                while (!all_done_flag)
                {
                    all_done_flag = true;
                    for (i = valid_start; i < num_launch_nodes; i++)
                    {
                        if (connected_component[i] == -1)
                        {
                            valid_start = i; // As of i-1 all the entries have been filled in.
                            all_done_flag = false;
                            // A node whose clique cannot be parsed, or does not hold its own
                            // rank, is a component of its own, so every pass fills this entry.
                            connected_component[i] = i;
                            int[] ints = ProcessGroup.ParseCliqueInts(((LaunchNode)launch_nodes[i]).clique);
                            if (ints == null)
                            {
                                break;
                            }
                            // Each node in the ints array is in the same connected component.
                            // Set the connected_component appropriately.
                            foreach(int j in ints)
                            {
                                 connected_component[j] = ints[0];
                            }
                            break; // Out of the for loop only.
                        }
                    }
                }

                // hash into another hash to find unique components
                Hashtable component_table = new System.Collections.Hashtable();
                for (i = 0; i < num_launch_nodes; i++)
                {
                    component_table[connected_component[i]] = connected_component[i];
                }

                // now make an array and store the unique connected components
                int[] component_array = new int[component_table.Count];
                i = 0;
                foreach (int j in component_table.Keys)
                {
                    component_array[i++] = j;
                }
                // sort the array, so they appear in increasing order
                Array.Sort(component_array);

                // now aggregate the values into the first launch node as nproc
                stager.nproc = component_array.Length + 1;

                for (i = 0; i < component_array.Length; i++)
                {
                    // Each stager is cloned from the launch node whose index is the component
                    // label, so it runs where that node runs. It takes rank i+1 and its own
                    // clique, for example ranks 1 and 2 cloned from launch_nodes[0] and
                    // launch_nodes[2].
                    LaunchNode stager_i = ((LaunchNode)launch_nodes[component_array[i]]).Clone();
                    stager_i.appnum = 0;
                    stager_i.args = (ArrayList)args.Clone();
                    stager_i.clique = String.Format("{0}", i + 1);
                    stager_i.exe = "pelritor_stager.exe";
                    stager_i.iproc = i + 1;
                    stager_i.nproc = component_array.Length + 1;
                    stager_i.path = "%PRILABEX_DIR%";
                    stager_i.env = null;
                    nodes.Add(stager_i);
                }
            }

            // done
            return true;
        }
    }
}
