#pragma warning disable 1591

namespace TalteTo
{
    public partial class TalteTo : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TalteTo));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.mpiexec_tabPage = new System.Windows.Forms.TabPage();
            this.options_tabControl = new System.Windows.Forms.TabControl();
            this.general_tabPage = new System.Windows.Forms.TabPage();
            this.hosts_label = new System.Windows.Forms.Label();
            this.show_msg_queues_button = new System.Windows.Forms.Button();
            this.jumpshot_button = new System.Windows.Forms.Button();
            this.hosts_textBox = new System.Windows.Forms.TextBox();
            this.log_checkBox = new System.Windows.Forms.CheckBox();
            this.localonly_checkBox = new System.Windows.Forms.CheckBox();
            this.channel_comboBox = new System.Windows.Forms.ComboBox();
            this.channel_label = new System.Windows.Forms.Label();
            this.exitcodes_checkBox = new System.Windows.Forms.CheckBox();
            this.localroot_checkBox = new System.Windows.Forms.CheckBox();
            this.env_vars_textBox = new System.Windows.Forms.TextBox();
            this.env_label = new System.Windows.Forms.Label();
            this.wdir_label = new System.Windows.Forms.Label();
            this.wdir_textBox = new System.Windows.Forms.TextBox();
            this.wdir_browse_button = new System.Windows.Forms.Button();
            this.map_label = new System.Windows.Forms.Label();
            this.map_textBox = new System.Windows.Forms.TextBox();
            this.use_history_checkBox = new System.Windows.Forms.CheckBox();
            this.use_smp_optimizations_checkBox = new System.Windows.Forms.CheckBox();
            this.staging_tabPage = new System.Windows.Forms.TabPage();
            this.staging_help_richTextBox = new System.Windows.Forms.RichTextBox();
            this.use_staging_checkBox = new System.Windows.Forms.CheckBox();
            this.staging_wildcards_label = new System.Windows.Forms.Label();
            this.staging_src_dir_textBox = new System.Windows.Forms.TextBox();
            this.staging_wildcards_textBox = new System.Windows.Forms.TextBox();
            this.staging_src_dir_browse_button = new System.Windows.Forms.Button();
            this.staging_dest_dir_textBox = new System.Windows.Forms.TextBox();
            this.staging_pull_checkBox = new System.Windows.Forms.CheckBox();
            this.staging_src_label = new System.Windows.Forms.Label();
            this.staging_recursive_checkBox = new System.Windows.Forms.CheckBox();
            this.staging_dest_label = new System.Windows.Forms.Label();
            this.config_file_tabPage = new System.Windows.Forms.TabPage();
            this.config_file_help_richTextBox = new System.Windows.Forms.RichTextBox();
            this.use_configfile_checkBox = new System.Windows.Forms.CheckBox();
            this.configfile_label = new System.Windows.Forms.Label();
            this.configfile_textBox = new System.Windows.Forms.TextBox();
            this.configfile_browse_button = new System.Windows.Forms.Button();
            this.load_job_button = new System.Windows.Forms.Button();
            this.save_job_button = new System.Windows.Forms.Button();
            this.break_button = new System.Windows.Forms.Button();
            this.extra_options_checkBox = new System.Windows.Forms.CheckBox();
            this.user_label = new System.Windows.Forms.Label();
            this.credential_comboBox = new System.Windows.Forms.ComboBox();
            this.output_richTextBox = new System.Windows.Forms.RichTextBox();
            this.num_procs_label = new System.Windows.Forms.Label();
            this.execute_button = new System.Windows.Forms.Button();
            this.numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.app_comboBox = new System.Windows.Forms.ComboBox();
            this.browse_application_button = new System.Windows.Forms.Button();
            this.keys_tabPage = new System.Windows.Forms.TabPage();
            this.enable_create_checkBox = new System.Windows.Forms.CheckBox();
            this.location_groupBox = new System.Windows.Forms.GroupBox();
            this.select_location_button = new System.Windows.Forms.Button();
            this.location_textBox = new System.Windows.Forms.TextBox();
            this.create_store_groupBox = new System.Windows.Forms.GroupBox();
            this.convenient_security_label = new System.Windows.Forms.Label();
            this.high_security_label = new System.Windows.Forms.Label();
            this.create_credential_store_button = new System.Windows.Forms.Button();
            this.help_button = new System.Windows.Forms.Button();
            this.encryption_groupBox = new System.Windows.Forms.GroupBox();
            this.no_encryption_radioButton = new System.Windows.Forms.RadioButton();
            this.symmetric_radioButton = new System.Windows.Forms.RadioButton();
            this.protect_radioButton = new System.Windows.Forms.RadioButton();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.location2_groupBox = new System.Windows.Forms.GroupBox();
            this.hd_browse_button = new System.Windows.Forms.Button();
            this.hd_location_textBox = new System.Windows.Forms.TextBox();
            this.removable_media_comboBox = new System.Windows.Forms.ComboBox();
            this.hard_drive_radioButton = new System.Windows.Forms.RadioButton();
            this.registry_radioButton = new System.Windows.Forms.RadioButton();
            this.removable_radioButton = new System.Windows.Forms.RadioButton();
            this.password_groupBox = new System.Windows.Forms.GroupBox();
            this.no_password_radioButton = new System.Windows.Forms.RadioButton();
            this.new_password_textBox = new System.Windows.Forms.TextBox();
            this.use_password_radioButton = new System.Windows.Forms.RadioButton();
            this.keys_groupBox = new System.Windows.Forms.GroupBox();
            this.enable_create_keys_checkBox = new System.Windows.Forms.CheckBox();
            this.export_keys_button = new System.Windows.Forms.Button();
            this.new_keys_label = new System.Windows.Forms.Label();
            this.new_keys_button = new System.Windows.Forms.Button();
            this.pubkey_hash_textBox = new System.Windows.Forms.TextBox();
            this.public_key_label = new System.Windows.Forms.Label();
            this.login_button = new System.Windows.Forms.Button();
            this.credentials_groupBox = new System.Windows.Forms.GroupBox();
            this.remove_cred_button = new System.Windows.Forms.Button();
            this.credentials_listBox = new System.Windows.Forms.ListBox();
            this.add_cred_groupBox = new System.Windows.Forms.GroupBox();
            this.add_cred_button = new System.Windows.Forms.Button();
            this.password_textBox = new System.Windows.Forms.TextBox();
            this.account_textBox = new System.Windows.Forms.TextBox();
            this.password_label = new System.Windows.Forms.Label();
            this.account_label = new System.Windows.Forms.Label();
            this.store_password_label = new System.Windows.Forms.Label();
            this.store_password_textBox = new System.Windows.Forms.TextBox();
            this.cluster_tabPage = new System.Windows.Forms.TabPage();
            this.load_list_button = new System.Windows.Forms.Button();
            this.save_list_button = new System.Windows.Forms.Button();
            this.clear_hosts_button = new System.Windows.Forms.Button();
            this.reset_hosts_button = new System.Windows.Forms.Button();
            this.one_host_button = new System.Windows.Forms.Button();
            this.one_host_textBox = new System.Windows.Forms.TextBox();
            this.one_host_label = new System.Windows.Forms.Label();
            this.scan_hosts_button = new System.Windows.Forms.Button();
            this.view_comboBox = new System.Windows.Forms.ComboBox();
            this.view_listbox_label = new System.Windows.Forms.Label();
            this.domain_comboBox = new System.Windows.Forms.ComboBox();
            this.hosts_splitContainer = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.hostname_label = new System.Windows.Forms.Label();
            this.hostinfo_richTextBox = new System.Windows.Forms.RichTextBox();
            this.hosts_listView = new System.Windows.Forms.ListView();
            this.hostname_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.version_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.arch_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.arch2_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.numcpus_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.memory_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.gige_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.ip1_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.ip2_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.freedisk_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.cpu_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.cpu_name_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.os_columnHeader = new System.Windows.Forms.ColumnHeader();
            this.cluster_hosts_contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.sendTompiexecTabToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.host_imageList = new System.Windows.Forms.ImageList(this.components);
            this.host_small_imageList = new System.Windows.Forms.ImageList(this.components);
            this.domain_label = new System.Windows.Forms.Label();
            this.get_hosts_button = new System.Windows.Forms.Button();
            this.verify_tabPage = new System.Windows.Forms.TabPage();
            this.staging_warning_label = new System.Windows.Forms.Label();
            this.verify_results_splitContainer = new System.Windows.Forms.SplitContainer();
            this.verified_hosts_listBox = new System.Windows.Forms.ListBox();
            this.verified_launch_info_richTextBox = new System.Windows.Forms.RichTextBox();
            this.verify_job_label = new System.Windows.Forms.Label();
            this.verify_job_button = new System.Windows.Forms.Button();
            this.web_tabPage = new System.Windows.Forms.TabPage();
            this.forward_button = new System.Windows.Forms.Button();
            this.back_button = new System.Windows.Forms.Button();
            this.url_textBox = new System.Windows.Forms.TextBox();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.scan_host_backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.verify_backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.tabControl.SuspendLayout();
            this.mpiexec_tabPage.SuspendLayout();
            this.options_tabControl.SuspendLayout();
            this.general_tabPage.SuspendLayout();
            this.staging_tabPage.SuspendLayout();
            this.config_file_tabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).BeginInit();
            this.keys_tabPage.SuspendLayout();
            this.location_groupBox.SuspendLayout();
            this.create_store_groupBox.SuspendLayout();
            this.encryption_groupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.location2_groupBox.SuspendLayout();
            this.password_groupBox.SuspendLayout();
            this.keys_groupBox.SuspendLayout();
            this.credentials_groupBox.SuspendLayout();
            this.add_cred_groupBox.SuspendLayout();
            this.cluster_tabPage.SuspendLayout();
            this.hosts_splitContainer.Panel1.SuspendLayout();
            this.hosts_splitContainer.Panel2.SuspendLayout();
            this.hosts_splitContainer.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.cluster_hosts_contextMenuStrip.SuspendLayout();
            this.verify_tabPage.SuspendLayout();
            this.verify_results_splitContainer.Panel1.SuspendLayout();
            this.verify_results_splitContainer.Panel2.SuspendLayout();
            this.verify_results_splitContainer.SuspendLayout();
            this.web_tabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.mpiexec_tabPage);
            this.tabControl.Controls.Add(this.keys_tabPage);
            this.tabControl.Controls.Add(this.cluster_tabPage);
            this.tabControl.Controls.Add(this.verify_tabPage);
            this.tabControl.Controls.Add(this.web_tabPage);
            this.tabControl.Location = new System.Drawing.Point( 12, 12 );
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size( 682, 685 );
            this.tabControl.TabIndex = 1;
            this.tabControl.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabControl_Selecting);
            // 
            // mpiexec_tabPage
            // 
            this.mpiexec_tabPage.Controls.Add(this.options_tabControl);
            this.mpiexec_tabPage.Controls.Add(this.load_job_button);
            this.mpiexec_tabPage.Controls.Add(this.save_job_button);
            this.mpiexec_tabPage.Controls.Add(this.break_button);
            this.mpiexec_tabPage.Controls.Add(this.extra_options_checkBox);
            this.mpiexec_tabPage.Controls.Add(this.user_label);
            this.mpiexec_tabPage.Controls.Add(this.credential_comboBox);
            this.mpiexec_tabPage.Controls.Add(this.output_richTextBox);
            this.mpiexec_tabPage.Controls.Add(this.num_procs_label);
            this.mpiexec_tabPage.Controls.Add(this.execute_button);
            this.mpiexec_tabPage.Controls.Add(this.numericUpDown);
            this.mpiexec_tabPage.Controls.Add(this.app_comboBox);
            this.mpiexec_tabPage.Controls.Add(this.browse_application_button);
            this.mpiexec_tabPage.Location = new System.Drawing.Point( 4, 22 );
            this.mpiexec_tabPage.Name = "mpiexec_tabPage";
            this.mpiexec_tabPage.Padding = new System.Windows.Forms.Padding( 3 );
            this.mpiexec_tabPage.Size = new System.Drawing.Size( 674, 659 );
            this.mpiexec_tabPage.TabIndex = 0;
            this.mpiexec_tabPage.Text = "Mpiexec";
            this.mpiexec_tabPage.UseVisualStyleBackColor = true;
            // 
            // options_tabControl
            // 
            this.options_tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.options_tabControl.Controls.Add(this.general_tabPage);
            this.options_tabControl.Controls.Add(this.staging_tabPage);
            this.options_tabControl.Controls.Add(this.config_file_tabPage);
            this.options_tabControl.Location = new System.Drawing.Point( 6, 87 );
            this.options_tabControl.Name = "options_tabControl";
            this.options_tabControl.SelectedIndex = 0;
            this.options_tabControl.Size = new System.Drawing.Size( 662, 393 );
            this.options_tabControl.TabIndex = 47;
            this.options_tabControl.SelectedIndexChanged += new System.EventHandler(this.options_tabControl_SelectedIndexChanged);
            // 
            // general_tabPage
            // 
            this.general_tabPage.Controls.Add(this.hosts_label);
            this.general_tabPage.Controls.Add(this.show_msg_queues_button);
            this.general_tabPage.Controls.Add(this.jumpshot_button);
            this.general_tabPage.Controls.Add(this.hosts_textBox);
            this.general_tabPage.Controls.Add(this.log_checkBox);
            this.general_tabPage.Controls.Add(this.localonly_checkBox);
            this.general_tabPage.Controls.Add(this.channel_comboBox);
            this.general_tabPage.Controls.Add(this.channel_label);
            this.general_tabPage.Controls.Add(this.exitcodes_checkBox);
            this.general_tabPage.Controls.Add(this.localroot_checkBox);
            this.general_tabPage.Controls.Add(this.env_vars_textBox);
            this.general_tabPage.Controls.Add(this.env_label);
            this.general_tabPage.Controls.Add(this.wdir_label);
            this.general_tabPage.Controls.Add(this.wdir_textBox);
            this.general_tabPage.Controls.Add(this.wdir_browse_button);
            this.general_tabPage.Controls.Add(this.map_label);
            this.general_tabPage.Controls.Add(this.map_textBox);
            this.general_tabPage.Controls.Add(this.use_history_checkBox);
            this.general_tabPage.Controls.Add(this.use_smp_optimizations_checkBox);
            this.general_tabPage.Location = new System.Drawing.Point( 4, 22 );
            this.general_tabPage.Name = "general_tabPage";
            this.general_tabPage.Padding = new System.Windows.Forms.Padding( 3 );
            this.general_tabPage.Size = new System.Drawing.Size( 654, 367 );
            this.general_tabPage.TabIndex = 0;
            this.general_tabPage.Text = "General";
            this.general_tabPage.UseVisualStyleBackColor = true;
            // 
            // hosts_label
            // 
            this.hosts_label.AutoSize = true;
            this.hosts_label.Location = new System.Drawing.Point( 6, 3 );
            this.hosts_label.Name = "hosts_label";
            this.hosts_label.Size = new System.Drawing.Size( 330, 13 );
            this.hosts_label.TabIndex = 9;
            this.hosts_label.Text = "Hosts:  Format: \"hostA hostB:nprocs ...\", example: TigerPC:2 LionPC";
            this.toolTip.SetToolTip(this.hosts_label, "Example: hostA hostB:2 169.123.0.1 123.234.210.1:4");
            // 
            // show_msg_queues_button
            // 
            this.show_msg_queues_button.Location = new System.Drawing.Point( 6, 327 );
            this.show_msg_queues_button.Name = "show_msg_queues_button";
            this.show_msg_queues_button.Size = new System.Drawing.Size( 93, 23 );
            this.show_msg_queues_button.TabIndex = 24;
            this.show_msg_queues_button.Text = "Show Messages";
            this.toolTip.SetToolTip(this.show_msg_queues_button, "Interrupt the running job and print the current state of the message queues");
            this.show_msg_queues_button.UseVisualStyleBackColor = true;
            this.show_msg_queues_button.Click += new System.EventHandler(this.show_msg_queues_button_Click);
            // 
            // jumpshot_button
            // 
            this.jumpshot_button.Location = new System.Drawing.Point( 312, 273 );
            this.jumpshot_button.Name = "jumpshot_button";
            this.jumpshot_button.Size = new System.Drawing.Size( 75, 23 );
            this.jumpshot_button.TabIndex = 23;
            this.jumpshot_button.Text = "Jumpshot";
            this.toolTip.SetToolTip(this.jumpshot_button, "Launch Jumpshot\r\nto view the generated MPE log file");
            this.jumpshot_button.UseVisualStyleBackColor = true;
            this.jumpshot_button.Click += new System.EventHandler(this.jumpshot_button_Click);
            // 
            // hosts_textBox
            // 
            this.hosts_textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.hosts_textBox.Location = new System.Drawing.Point( 6, 19 );
            this.hosts_textBox.Name = "hosts_textBox";
            this.hosts_textBox.Size = new System.Drawing.Size( 642, 20 );
            this.hosts_textBox.TabIndex = 8;
            // 
            // log_checkBox
            // 
            this.log_checkBox.AutoSize = true;
            this.log_checkBox.Location = new System.Drawing.Point( 6, 277 );
            this.log_checkBox.Name = "log_checkBox";
            this.log_checkBox.Size = new System.Drawing.Size( 300, 17 );
            this.log_checkBox.TabIndex = 22;
            this.log_checkBox.Text = "Use MPE to generate a log file of all the MPI function calls";
            this.log_checkBox.UseVisualStyleBackColor = true;
            this.log_checkBox.CheckedChanged += new System.EventHandler(this.log_checkBox_CheckedChanged);
            // 
            // localonly_checkBox
            // 
            this.localonly_checkBox.AutoSize = true;
            this.localonly_checkBox.Location = new System.Drawing.Point( 6, 45 );
            this.localonly_checkBox.Name = "localonly_checkBox";
            this.localonly_checkBox.Size = new System.Drawing.Size( 297, 17 );
            this.localonly_checkBox.TabIndex = 11;
            this.localonly_checkBox.Text = "localonly (all processes will be launched on the local host)";
            this.toolTip.SetToolTip(this.localonly_checkBox, "Launch all processes on the local machine");
            this.localonly_checkBox.UseVisualStyleBackColor = true;
            this.localonly_checkBox.CheckedChanged += new System.EventHandler(this.localonly_checkBox_CheckedChanged);
            // 
            // channel_comboBox
            // 
            this.channel_comboBox.FormattingEnabled = true;
            this.channel_comboBox.Items.AddRange(new object[] {
            "sock",
            "ssm",
            "shm",
            "sshm"});
            this.channel_comboBox.Location = new System.Drawing.Point( 6, 300 );
            this.channel_comboBox.Name = "channel_comboBox";
            this.channel_comboBox.Size = new System.Drawing.Size( 75, 21 );
            this.channel_comboBox.TabIndex = 19;
            // 
            // channel_label
            // 
            this.channel_label.AutoSize = true;
            this.channel_label.Location = new System.Drawing.Point( 87, 303 );
            this.channel_label.Name = "channel_label";
            this.channel_label.Size = new System.Drawing.Size( 45, 13 );
            this.channel_label.TabIndex = 20;
            this.channel_label.Text = "channel";
            // 
            // exitcodes_checkBox
            // 
            this.exitcodes_checkBox.AutoSize = true;
            this.exitcodes_checkBox.Location = new System.Drawing.Point( 6, 254 );
            this.exitcodes_checkBox.Name = "exitcodes_checkBox";
            this.exitcodes_checkBox.Size = new System.Drawing.Size( 195, 17 );
            this.exitcodes_checkBox.TabIndex = 21;
            this.exitcodes_checkBox.Text = "Print the exit codes of each process";
            this.exitcodes_checkBox.UseVisualStyleBackColor = true;
            // 
            // localroot_checkBox
            // 
            this.localroot_checkBox.AutoSize = true;
            this.localroot_checkBox.Location = new System.Drawing.Point( 6, 68 );
            this.localroot_checkBox.Name = "localroot_checkBox";
            this.localroot_checkBox.Size = new System.Drawing.Size( 430, 17 );
            this.localroot_checkBox.TabIndex = 10;
            this.localroot_checkBox.Text = "localroot (the root process will be launched with the ability to interact with the" +
                " desktop)";
            this.toolTip.SetToolTip(this.localroot_checkBox, "Create the root process locally so it can interact with the user");
            this.localroot_checkBox.UseVisualStyleBackColor = true;
            this.localroot_checkBox.CheckedChanged += new System.EventHandler(this.localroot_checkBox_CheckedChanged);
            // 
            // env_vars_textBox
            // 
            this.env_vars_textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.env_vars_textBox.Location = new System.Drawing.Point( 6, 104 );
            this.env_vars_textBox.Name = "env_vars_textBox";
            this.env_vars_textBox.Size = new System.Drawing.Size( 642, 20 );
            this.env_vars_textBox.TabIndex = 12;
            // 
            // env_label
            // 
            this.env_label.AutoSize = true;
            this.env_label.Location = new System.Drawing.Point( 3, 88 );
            this.env_label.Name = "env_label";
            this.env_label.Size = new System.Drawing.Size( 430, 13 );
            this.env_label.TabIndex = 13;
            this.env_label.Text = "Environment variables: Format: \"env=val env2=val2 ...\", example: MAXX=100 MAXY=20" +
                "0";
            this.toolTip.SetToolTip(this.env_label, "Example: FOO=foobar name=\"John Doe\"");
            // 
            // wdir_label
            // 
            this.wdir_label.AutoSize = true;
            this.wdir_label.Location = new System.Drawing.Point( 6, 127 );
            this.wdir_label.Name = "wdir_label";
            this.wdir_label.Size = new System.Drawing.Size( 93, 13 );
            this.wdir_label.TabIndex = 16;
            this.wdir_label.Text = "Working directory:";
            // 
            // wdir_textBox
            // 
            this.wdir_textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.wdir_textBox.Location = new System.Drawing.Point( 6, 143 );
            this.wdir_textBox.Name = "wdir_textBox";
            this.wdir_textBox.Size = new System.Drawing.Size( 612, 20 );
            this.wdir_textBox.TabIndex = 14;
            // 
            // wdir_browse_button
            // 
            this.wdir_browse_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.wdir_browse_button.Location = new System.Drawing.Point( 621, 141 );
            this.wdir_browse_button.Name = "wdir_browse_button";
            this.wdir_browse_button.Size = new System.Drawing.Size( 27, 23 );
            this.wdir_browse_button.TabIndex = 15;
            this.wdir_browse_button.Text = "...";
            this.toolTip.SetToolTip(this.wdir_browse_button, "Browse to the working directory");
            this.wdir_browse_button.UseVisualStyleBackColor = true;
            this.wdir_browse_button.Click += new System.EventHandler(this.wdir_browse_button_Click);
            // 
            // map_label
            // 
            this.map_label.AutoSize = true;
            this.map_label.Location = new System.Drawing.Point( 6, 166 );
            this.map_label.Name = "map_label";
            this.map_label.Size = new System.Drawing.Size( 253, 13 );
            this.map_label.TabIndex = 18;
            this.map_label.Text = "Network drive mappings: Format: \"z:\\\\server\\share\"";
            this.toolTip.SetToolTip(this.map_label, "Example: z:\\\\server\\home;y:\\\\server\\data");
            // 
            // map_textBox
            // 
            this.map_textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.map_textBox.Location = new System.Drawing.Point( 6, 182 );
            this.map_textBox.Name = "map_textBox";
            this.map_textBox.Size = new System.Drawing.Size( 642, 20 );
            this.map_textBox.TabIndex = 17;
            // 
            // use_history_checkBox
            // 
            this.use_history_checkBox.AutoSize = true;
            this.use_history_checkBox.Location = new System.Drawing.Point( 6, 208 );
            this.use_history_checkBox.Name = "use_history_checkBox";
            this.use_history_checkBox.Size = new System.Drawing.Size( 102, 17 );
            this.use_history_checkBox.TabIndex = 34;
            this.use_history_checkBox.Text = "Add MPI History";
            this.toolTip.SetToolTip(this.use_history_checkBox, "Add MPI history");
            this.use_history_checkBox.UseVisualStyleBackColor = true;
            this.use_history_checkBox.CheckedChanged += new System.EventHandler(this.use_history_checkBox_CheckedChanged);
            // 
            // use_smp_optimizations_checkBox
            // 
            this.use_smp_optimizations_checkBox.AutoSize = true;
            this.use_smp_optimizations_checkBox.Location = new System.Drawing.Point( 6, 231 );
            this.use_smp_optimizations_checkBox.Name = "use_smp_optimizations_checkBox";
            this.use_smp_optimizations_checkBox.Size = new System.Drawing.Size( 520, 17 );
            this.use_smp_optimizations_checkBox.TabIndex = 35;
            this.use_smp_optimizations_checkBox.Text = "Add SMP Optimizations (many collective operations have been optimized for multiple" +
                " processes per node)";
            this.toolTip.SetToolTip(this.use_smp_optimizations_checkBox, "Add SMP optimizations");
            this.use_smp_optimizations_checkBox.UseVisualStyleBackColor = true;
            this.use_smp_optimizations_checkBox.CheckedChanged += new System.EventHandler(this.use_smp_optimizations_checkBox_CheckedChanged);
            // 
            // staging_tabPage
            // 
            this.staging_tabPage.Controls.Add(this.staging_help_richTextBox);
            this.staging_tabPage.Controls.Add(this.use_staging_checkBox);
            this.staging_tabPage.Controls.Add(this.staging_wildcards_label);
            this.staging_tabPage.Controls.Add(this.staging_src_dir_textBox);
            this.staging_tabPage.Controls.Add(this.staging_wildcards_textBox);
            this.staging_tabPage.Controls.Add(this.staging_src_dir_browse_button);
            this.staging_tabPage.Controls.Add(this.staging_dest_dir_textBox);
            this.staging_tabPage.Controls.Add(this.staging_pull_checkBox);
            this.staging_tabPage.Controls.Add(this.staging_src_label);
            this.staging_tabPage.Controls.Add(this.staging_recursive_checkBox);
            this.staging_tabPage.Controls.Add(this.staging_dest_label);
            this.staging_tabPage.Location = new System.Drawing.Point( 4, 22 );
            this.staging_tabPage.Name = "staging_tabPage";
            this.staging_tabPage.Padding = new System.Windows.Forms.Padding( 3 );
            this.staging_tabPage.Size = new System.Drawing.Size( 654, 367 );
            this.staging_tabPage.TabIndex = 2;
            this.staging_tabPage.Text = "Directory Staging";
            this.staging_tabPage.UseVisualStyleBackColor = true;
            // 
            // staging_help_richTextBox
            // 
            this.staging_help_richTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.staging_help_richTextBox.Location = new System.Drawing.Point( 3, 154 );
            this.staging_help_richTextBox.Name = "staging_help_richTextBox";
            this.staging_help_richTextBox.ReadOnly = true;
            this.staging_help_richTextBox.Size = new System.Drawing.Size( 645, 207 );
            this.staging_help_richTextBox.TabIndex = 48;
            this.staging_help_richTextBox.Text = resources.GetString("staging_help_richTextBox.Text");
            // 
            // use_staging_checkBox
            // 
            this.use_staging_checkBox.AutoSize = true;
            this.use_staging_checkBox.Location = new System.Drawing.Point( 3, 6 );
            this.use_staging_checkBox.Name = "use_staging_checkBox";
            this.use_staging_checkBox.Size = new System.Drawing.Size( 128, 17 );
            this.use_staging_checkBox.TabIndex = 36;
            this.use_staging_checkBox.Text = "Use directory staging:";
            this.use_staging_checkBox.UseVisualStyleBackColor = true;
            this.use_staging_checkBox.CheckedChanged += new System.EventHandler(this.use_staging_checkBox_CheckedChanged);
            // 
            // staging_wildcards_label
            // 
            this.staging_wildcards_label.AutoSize = true;
            this.staging_wildcards_label.Enabled = false;
            this.staging_wildcards_label.Location = new System.Drawing.Point( 60, 30 );
            this.staging_wildcards_label.Name = "staging_wildcards_label";
            this.staging_wildcards_label.Size = new System.Drawing.Size( 190, 13 );
            this.staging_wildcards_label.TabIndex = 46;
            this.staging_wildcards_label.Text = "Wild cards to select files, example: *.txt";
            this.toolTip.SetToolTip(this.staging_wildcards_label, "Example: *.txt");
            // 
            // staging_src_dir_textBox
            // 
            this.staging_src_dir_textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.staging_src_dir_textBox.Enabled = false;
            this.staging_src_dir_textBox.Location = new System.Drawing.Point( 3, 66 );
            this.staging_src_dir_textBox.Name = "staging_src_dir_textBox";
            this.staging_src_dir_textBox.Size = new System.Drawing.Size( 615, 20 );
            this.staging_src_dir_textBox.TabIndex = 37;
            this.toolTip.SetToolTip(this.staging_src_dir_textBox, "Source directory");
            // 
            // staging_wildcards_textBox
            // 
            this.staging_wildcards_textBox.Enabled = false;
            this.staging_wildcards_textBox.Location = new System.Drawing.Point( 3, 27 );
            this.staging_wildcards_textBox.Name = "staging_wildcards_textBox";
            this.staging_wildcards_textBox.Size = new System.Drawing.Size( 51, 20 );
            this.staging_wildcards_textBox.TabIndex = 45;
            this.toolTip.SetToolTip(this.staging_wildcards_textBox, "wild cards to select files, example: *.txt");
            // 
            // staging_src_dir_browse_button
            // 
            this.staging_src_dir_browse_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.staging_src_dir_browse_button.Enabled = false;
            this.staging_src_dir_browse_button.Location = new System.Drawing.Point( 624, 64 );
            this.staging_src_dir_browse_button.Name = "staging_src_dir_browse_button";
            this.staging_src_dir_browse_button.Size = new System.Drawing.Size( 27, 23 );
            this.staging_src_dir_browse_button.TabIndex = 38;
            this.staging_src_dir_browse_button.Text = "...";
            this.toolTip.SetToolTip(this.staging_src_dir_browse_button, "Browse to select the source directory");
            this.staging_src_dir_browse_button.UseVisualStyleBackColor = true;
            this.staging_src_dir_browse_button.Click += new System.EventHandler(this.staging_dir_browse_button_Click);
            // 
            // staging_dest_dir_textBox
            // 
            this.staging_dest_dir_textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.staging_dest_dir_textBox.Enabled = false;
            this.staging_dest_dir_textBox.Location = new System.Drawing.Point( 3, 105 );
            this.staging_dest_dir_textBox.Name = "staging_dest_dir_textBox";
            this.staging_dest_dir_textBox.Size = new System.Drawing.Size( 645, 20 );
            this.staging_dest_dir_textBox.TabIndex = 39;
            this.toolTip.SetToolTip(this.staging_dest_dir_textBox, "Destination directory");
            // 
            // staging_pull_checkBox
            // 
            this.staging_pull_checkBox.AutoSize = true;
            this.staging_pull_checkBox.Checked = true;
            this.staging_pull_checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.staging_pull_checkBox.Enabled = false;
            this.staging_pull_checkBox.Location = new System.Drawing.Point( 3, 131 );
            this.staging_pull_checkBox.Name = "staging_pull_checkBox";
            this.staging_pull_checkBox.Size = new System.Drawing.Size( 246, 17 );
            this.staging_pull_checkBox.TabIndex = 43;
            this.staging_pull_checkBox.Text = "Copy modifed files back to the source directory";
            this.staging_pull_checkBox.UseVisualStyleBackColor = true;
            // 
            // staging_src_label
            // 
            this.staging_src_label.AutoSize = true;
            this.staging_src_label.Enabled = false;
            this.staging_src_label.Location = new System.Drawing.Point( 3, 50 );
            this.staging_src_label.Margin = new System.Windows.Forms.Padding( 0, 0, 3, 0 );
            this.staging_src_label.Name = "staging_src_label";
            this.staging_src_label.Size = new System.Drawing.Size( 84, 13 );
            this.staging_src_label.TabIndex = 40;
            this.staging_src_label.Text = "Source directory";
            // 
            // staging_recursive_checkBox
            // 
            this.staging_recursive_checkBox.AutoSize = true;
            this.staging_recursive_checkBox.Enabled = false;
            this.staging_recursive_checkBox.Location = new System.Drawing.Point( 93, 49 );
            this.staging_recursive_checkBox.Name = "staging_recursive_checkBox";
            this.staging_recursive_checkBox.Size = new System.Drawing.Size( 121, 17 );
            this.staging_recursive_checkBox.TabIndex = 42;
            this.staging_recursive_checkBox.Text = "Copy sub-directories";
            this.staging_recursive_checkBox.UseVisualStyleBackColor = true;
            // 
            // staging_dest_label
            // 
            this.staging_dest_label.AutoSize = true;
            this.staging_dest_label.Enabled = false;
            this.staging_dest_label.Location = new System.Drawing.Point( 3, 89 );
            this.staging_dest_label.Name = "staging_dest_label";
            this.staging_dest_label.Size = new System.Drawing.Size( 103, 13 );
            this.staging_dest_label.TabIndex = 41;
            this.staging_dest_label.Text = "Destination directory";
            // 
            // config_file_tabPage
            // 
            this.config_file_tabPage.Controls.Add(this.config_file_help_richTextBox);
            this.config_file_tabPage.Controls.Add(this.use_configfile_checkBox);
            this.config_file_tabPage.Controls.Add(this.configfile_label);
            this.config_file_tabPage.Controls.Add(this.configfile_textBox);
            this.config_file_tabPage.Controls.Add(this.configfile_browse_button);
            this.config_file_tabPage.Location = new System.Drawing.Point( 4, 22 );
            this.config_file_tabPage.Name = "config_file_tabPage";
            this.config_file_tabPage.Padding = new System.Windows.Forms.Padding( 3 );
            this.config_file_tabPage.Size = new System.Drawing.Size( 654, 367 );
            this.config_file_tabPage.TabIndex = 1;
            this.config_file_tabPage.Text = "Configuration File";
            this.config_file_tabPage.UseVisualStyleBackColor = true;
            // 
            // config_file_help_richTextBox
            // 
            this.config_file_help_richTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.config_file_help_richTextBox.Location = new System.Drawing.Point( 6, 65 );
            this.config_file_help_richTextBox.Name = "config_file_help_richTextBox";
            this.config_file_help_richTextBox.ReadOnly = true;
            this.config_file_help_richTextBox.Size = new System.Drawing.Size( 642, 296 );
            this.config_file_help_richTextBox.TabIndex = 35;
            this.config_file_help_richTextBox.Text = resources.GetString("config_file_help_richTextBox.Text");
            // 
            // use_configfile_checkBox
            // 
            this.use_configfile_checkBox.AutoSize = true;
            this.use_configfile_checkBox.Location = new System.Drawing.Point( 6, 6 );
            this.use_configfile_checkBox.Name = "use_configfile_checkBox";
            this.use_configfile_checkBox.Size = new System.Drawing.Size( 96, 17 );
            this.use_configfile_checkBox.TabIndex = 32;
            this.use_configfile_checkBox.Text = "Use config file:";
            this.toolTip.SetToolTip(this.use_configfile_checkBox, "Check this box to use the specified MPI configuration file to describe the job");
            this.use_configfile_checkBox.UseVisualStyleBackColor = true;
            this.use_configfile_checkBox.CheckedChanged += new System.EventHandler(this.use_configfile_checkBox_CheckedChanged);
            // 
            // configfile_label
            // 
            this.configfile_label.AutoSize = true;
            this.configfile_label.Enabled = false;
            this.configfile_label.Location = new System.Drawing.Point( 6, 26 );
            this.configfile_label.Name = "configfile_label";
            this.configfile_label.Size = new System.Drawing.Size( 106, 13 );
            this.configfile_label.TabIndex = 31;
            this.configfile_label.Text = "MPI configuration file";
            // 
            // configfile_textBox
            // 
            this.configfile_textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.configfile_textBox.Enabled = false;
            this.configfile_textBox.Location = new System.Drawing.Point( 6, 42 );
            this.configfile_textBox.Name = "configfile_textBox";
            this.configfile_textBox.Size = new System.Drawing.Size( 609, 20 );
            this.configfile_textBox.TabIndex = 29;
            this.toolTip.SetToolTip(this.configfile_textBox, "MPI configuration file name");
            // 
            // configfile_browse_button
            // 
            this.configfile_browse_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.configfile_browse_button.Enabled = false;
            this.configfile_browse_button.Location = new System.Drawing.Point( 621, 40 );
            this.configfile_browse_button.Name = "configfile_browse_button";
            this.configfile_browse_button.Size = new System.Drawing.Size( 27, 23 );
            this.configfile_browse_button.TabIndex = 30;
            this.configfile_browse_button.Text = "...";
            this.toolTip.SetToolTip(this.configfile_browse_button, "Browse to select the MPI configuration file");
            this.configfile_browse_button.UseVisualStyleBackColor = true;
            this.configfile_browse_button.Click += new System.EventHandler(this.configfile_browse_button_Click);
            // 
            // load_job_button
            // 
            this.load_job_button.Location = new System.Drawing.Point( 512, 65 );
            this.load_job_button.Name = "load_job_button";
            this.load_job_button.Size = new System.Drawing.Size( 75, 23 );
            this.load_job_button.TabIndex = 25;
            this.load_job_button.Text = "Load Job";
            this.toolTip.SetToolTip(this.load_job_button, "Load the job information from a file");
            this.load_job_button.UseVisualStyleBackColor = true;
            this.load_job_button.Click += new System.EventHandler(this.load_job_button_Click);
            // 
            // save_job_button
            // 
            this.save_job_button.Location = new System.Drawing.Point( 593, 65 );
            this.save_job_button.Name = "save_job_button";
            this.save_job_button.Size = new System.Drawing.Size( 75, 23 );
            this.save_job_button.TabIndex = 26;
            this.save_job_button.Text = "Save Job";
            this.toolTip.SetToolTip(this.save_job_button, "Save the job information to a file");
            this.save_job_button.UseVisualStyleBackColor = true;
            this.save_job_button.Click += new System.EventHandler(this.save_job_button_Click);
            // 
            // break_button
            // 
            this.break_button.Location = new System.Drawing.Point( 87, 35 );
            this.break_button.Name = "break_button";
            this.break_button.Size = new System.Drawing.Size( 75, 23 );
            this.break_button.TabIndex = 28;
            this.break_button.Text = "Break";
            this.toolTip.SetToolTip(this.break_button, "Kill the running job");
            this.break_button.UseVisualStyleBackColor = true;
            this.break_button.Click += new System.EventHandler(this.break_button_Click);
            // 
            // extra_options_checkBox
            // 
            this.extra_options_checkBox.AutoSize = true;
            this.extra_options_checkBox.Location = new System.Drawing.Point( 6, 64 );
            this.extra_options_checkBox.Name = "extra_options_checkBox";
            this.extra_options_checkBox.Size = new System.Drawing.Size( 86, 17 );
            this.extra_options_checkBox.TabIndex = 7;
            this.extra_options_checkBox.Text = "more options";
            this.extra_options_checkBox.UseVisualStyleBackColor = true;
            this.extra_options_checkBox.CheckedChanged += new System.EventHandler(this.extra_options_checkBox_CheckedChanged);
            // 
            // user_label
            // 
            this.user_label.AutoSize = true;
            this.user_label.Location = new System.Drawing.Point( 470, 40 );
            this.user_label.Name = "user_label";
            this.user_label.Size = new System.Drawing.Size( 125, 13 );
            this.user_label.TabIndex = 5;
            this.user_label.Text = "Credential Store Account";
            // 
            // credential_comboBox
            // 
            this.credential_comboBox.FormattingEnabled = true;
            this.credential_comboBox.Location = new System.Drawing.Point( 343, 37 );
            this.credential_comboBox.Name = "credential_comboBox";
            this.credential_comboBox.Size = new System.Drawing.Size( 121, 21 );
            this.credential_comboBox.TabIndex = 4;
            this.toolTip.SetToolTip(this.credential_comboBox, "account to run job under");
            this.credential_comboBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.credential_comboBox_MouseDown);
            // 
            // output_richTextBox
            // 
            this.output_richTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.output_richTextBox.DetectUrls = false;
            this.output_richTextBox.Font = new System.Drawing.Font( "Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)( 0 )) );
            this.output_richTextBox.Location = new System.Drawing.Point( 6, 482 );
            this.output_richTextBox.Name = "output_richTextBox";
            this.output_richTextBox.Size = new System.Drawing.Size( 662, 171 );
            this.output_richTextBox.TabIndex = 27;
            this.output_richTextBox.Text = "";
            this.toolTip.SetToolTip(this.output_richTextBox, "Output for the running job is displayed here.  Input can be entered here too.");
            this.output_richTextBox.WordWrap = false;
            this.output_richTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.output_richTextBox_KeyDown);
            this.output_richTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.output_richTextBox_KeyPress);
            // 
            // num_procs_label
            // 
            this.num_procs_label.AutoSize = true;
            this.num_procs_label.Location = new System.Drawing.Point( 230, 40 );
            this.num_procs_label.Name = "num_procs_label";
            this.num_procs_label.Size = new System.Drawing.Size( 107, 13 );
            this.num_procs_label.TabIndex = 3;
            this.num_procs_label.Text = "Number of processes";
            // 
            // execute_button
            // 
            this.execute_button.Location = new System.Drawing.Point( 6, 35 );
            this.execute_button.Name = "execute_button";
            this.execute_button.Size = new System.Drawing.Size( 75, 23 );
            this.execute_button.TabIndex = 6;
            this.execute_button.Text = "execute";
            this.toolTip.SetToolTip(this.execute_button, "Run the job");
            this.execute_button.UseVisualStyleBackColor = true;
            this.execute_button.Click += new System.EventHandler(this.execute_button_Click);
            // 
            // numericUpDown
            // 
            this.numericUpDown.Location = new System.Drawing.Point( 169, 38 );
            this.numericUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown.Name = "numericUpDown";
            this.numericUpDown.Size = new System.Drawing.Size( 55, 20 );
            this.numericUpDown.TabIndex = 2;
            this.toolTip.SetToolTip(this.numericUpDown, "Number of processes");
            this.numericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // app_comboBox
            // 
            this.app_comboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.app_comboBox.FormattingEnabled = true;
            this.app_comboBox.Location = new System.Drawing.Point( 87, 6 );
            this.app_comboBox.Name = "app_comboBox";
            this.app_comboBox.Size = new System.Drawing.Size( 581, 21 );
            this.app_comboBox.TabIndex = 0;
            // 
            // browse_application_button
            // 
            this.browse_application_button.Location = new System.Drawing.Point( 6, 6 );
            this.browse_application_button.Name = "browse_application_button";
            this.browse_application_button.Size = new System.Drawing.Size( 75, 23 );
            this.browse_application_button.TabIndex = 1;
            this.browse_application_button.Text = "application";
            this.toolTip.SetToolTip(this.browse_application_button, "Browse to select the MPI application");
            this.browse_application_button.UseVisualStyleBackColor = true;
            this.browse_application_button.Click += new System.EventHandler(this.browse_application_button_Click);
            // 
            // keys_tabPage
            // 
            this.keys_tabPage.Controls.Add(this.enable_create_checkBox);
            this.keys_tabPage.Controls.Add(this.location_groupBox);
            this.keys_tabPage.Controls.Add(this.create_store_groupBox);
            this.keys_tabPage.Controls.Add(this.keys_groupBox);
            this.keys_tabPage.Controls.Add(this.login_button);
            this.keys_tabPage.Controls.Add(this.credentials_groupBox);
            this.keys_tabPage.Controls.Add(this.add_cred_groupBox);
            this.keys_tabPage.Controls.Add(this.store_password_label);
            this.keys_tabPage.Controls.Add(this.store_password_textBox);
            this.keys_tabPage.Location = new System.Drawing.Point( 4, 22 );
            this.keys_tabPage.Name = "keys_tabPage";
            this.keys_tabPage.Padding = new System.Windows.Forms.Padding( 3 );
            this.keys_tabPage.Size = new System.Drawing.Size( 674, 659 );
            this.keys_tabPage.TabIndex = 1;
            this.keys_tabPage.Text = "Credential Store";
            this.keys_tabPage.UseVisualStyleBackColor = true;
            // 
            // enable_create_checkBox
            // 
            this.enable_create_checkBox.AutoSize = true;
            this.enable_create_checkBox.Location = new System.Drawing.Point( 17, 208 );
            this.enable_create_checkBox.Name = "enable_create_checkBox";
            this.enable_create_checkBox.Size = new System.Drawing.Size( 154, 17 );
            this.enable_create_checkBox.TabIndex = 7;
            this.enable_create_checkBox.Text = "enable create store options";
            this.enable_create_checkBox.UseVisualStyleBackColor = true;
            this.enable_create_checkBox.CheckedChanged += new System.EventHandler(this.enable_create_checkBox_CheckedChanged);
            // 
            // location_groupBox
            // 
            this.location_groupBox.Controls.Add(this.select_location_button);
            this.location_groupBox.Controls.Add(this.location_textBox);
            this.location_groupBox.Location = new System.Drawing.Point( 332, 6 );
            this.location_groupBox.Name = "location_groupBox";
            this.location_groupBox.Size = new System.Drawing.Size( 255, 45 );
            this.location_groupBox.TabIndex = 3;
            this.location_groupBox.TabStop = false;
            this.location_groupBox.Text = "Location";
            // 
            // select_location_button
            // 
            this.select_location_button.Location = new System.Drawing.Point( 8, 16 );
            this.select_location_button.Name = "select_location_button";
            this.select_location_button.Size = new System.Drawing.Size( 47, 23 );
            this.select_location_button.TabIndex = 0;
            this.select_location_button.Text = "Select";
            this.select_location_button.UseVisualStyleBackColor = true;
            this.select_location_button.Click += new System.EventHandler(this.select_location_button_Click);
            // 
            // location_textBox
            // 
            this.location_textBox.Location = new System.Drawing.Point( 61, 18 );
            this.location_textBox.Name = "location_textBox";
            this.location_textBox.ReadOnly = true;
            this.location_textBox.Size = new System.Drawing.Size( 192, 20 );
            this.location_textBox.TabIndex = 1;
            // 
            // create_store_groupBox
            // 
            this.create_store_groupBox.Controls.Add(this.convenient_security_label);
            this.create_store_groupBox.Controls.Add(this.high_security_label);
            this.create_store_groupBox.Controls.Add(this.create_credential_store_button);
            this.create_store_groupBox.Controls.Add(this.help_button);
            this.create_store_groupBox.Controls.Add(this.encryption_groupBox);
            this.create_store_groupBox.Controls.Add(this.location2_groupBox);
            this.create_store_groupBox.Controls.Add(this.password_groupBox);
            this.create_store_groupBox.Location = new System.Drawing.Point( 17, 231 );
            this.create_store_groupBox.Name = "create_store_groupBox";
            this.create_store_groupBox.Size = new System.Drawing.Size( 578, 171 );
            this.create_store_groupBox.TabIndex = 8;
            this.create_store_groupBox.TabStop = false;
            this.create_store_groupBox.Text = "Create a Credential Store";
            // 
            // convenient_security_label
            // 
            this.convenient_security_label.AutoSize = true;
            this.convenient_security_label.BackColor = System.Drawing.Color.Yellow;
            this.convenient_security_label.Location = new System.Drawing.Point( 189, 24 );
            this.convenient_security_label.Name = "convenient_security_label";
            this.convenient_security_label.Size = new System.Drawing.Size( 118, 13 );
            this.convenient_security_label.TabIndex = 2;
            this.convenient_security_label.Text = "Secure and convenient";
            this.convenient_security_label.Click += new System.EventHandler(this.convenient_security_label_Click);
            // 
            // high_security_label
            // 
            this.high_security_label.AutoSize = true;
            this.high_security_label.BackColor = System.Drawing.Color.LightGreen;
            this.high_security_label.Location = new System.Drawing.Point( 115, 24 );
            this.high_security_label.Name = "high_security_label";
            this.high_security_label.Size = new System.Drawing.Size( 68, 13 );
            this.high_security_label.TabIndex = 1;
            this.high_security_label.Text = "High security";
            this.high_security_label.Click += new System.EventHandler(this.high_security_label_Click);
            // 
            // create_credential_store_button
            // 
            this.create_credential_store_button.Location = new System.Drawing.Point( 430, 19 );
            this.create_credential_store_button.Name = "create_credential_store_button";
            this.create_credential_store_button.Size = new System.Drawing.Size( 133, 23 );
            this.create_credential_store_button.TabIndex = 6;
            this.create_credential_store_button.Text = "Create Credential Store";
            this.create_credential_store_button.UseVisualStyleBackColor = true;
            this.create_credential_store_button.Click += new System.EventHandler(this.create_credential_store_button_Click);
            // 
            // help_button
            // 
            this.help_button.Location = new System.Drawing.Point( 6, 19 );
            this.help_button.Name = "help_button";
            this.help_button.Size = new System.Drawing.Size( 75, 23 );
            this.help_button.TabIndex = 0;
            this.help_button.Text = "Help";
            this.help_button.UseVisualStyleBackColor = true;
            this.help_button.Click += new System.EventHandler(this.help_button_Click);
            // 
            // encryption_groupBox
            // 
            this.encryption_groupBox.Controls.Add(this.no_encryption_radioButton);
            this.encryption_groupBox.Controls.Add(this.symmetric_radioButton);
            this.encryption_groupBox.Controls.Add(this.protect_radioButton);
            this.encryption_groupBox.Controls.Add(this.pictureBox1);
            this.encryption_groupBox.Controls.Add(this.pictureBox2);
            this.encryption_groupBox.Location = new System.Drawing.Point( 189, 48 );
            this.encryption_groupBox.Name = "encryption_groupBox";
            this.encryption_groupBox.Size = new System.Drawing.Size( 156, 111 );
            this.encryption_groupBox.TabIndex = 4;
            this.encryption_groupBox.TabStop = false;
            this.encryption_groupBox.Text = "Encryption";
            // 
            // no_encryption_radioButton
            // 
            this.no_encryption_radioButton.AutoSize = true;
            this.no_encryption_radioButton.Location = new System.Drawing.Point( 6, 77 );
            this.no_encryption_radioButton.Name = "no_encryption_radioButton";
            this.no_encryption_radioButton.Size = new System.Drawing.Size( 89, 17 );
            this.no_encryption_radioButton.TabIndex = 2;
            this.no_encryption_radioButton.Text = "no encryption";
            this.no_encryption_radioButton.UseVisualStyleBackColor = true;
            this.no_encryption_radioButton.CheckedChanged += new System.EventHandler(this.no_encryption_radioButton_CheckedChanged);
            // 
            // symmetric_radioButton
            // 
            this.symmetric_radioButton.AutoSize = true;
            this.symmetric_radioButton.Location = new System.Drawing.Point( 6, 49 );
            this.symmetric_radioButton.Name = "symmetric_radioButton";
            this.symmetric_radioButton.Size = new System.Drawing.Size( 91, 17 );
            this.symmetric_radioButton.TabIndex = 1;
            this.symmetric_radioButton.Text = "symmetric key";
            this.symmetric_radioButton.UseVisualStyleBackColor = true;
            // 
            // protect_radioButton
            // 
            this.protect_radioButton.AutoSize = true;
            this.protect_radioButton.Checked = true;
            this.protect_radioButton.Location = new System.Drawing.Point( 6, 22 );
            this.protect_radioButton.Name = "protect_radioButton";
            this.protect_radioButton.Size = new System.Drawing.Size( 149, 17 );
            this.protect_radioButton.TabIndex = 0;
            this.protect_radioButton.TabStop = true;
            this.protect_radioButton.Text = "Windows ProtectData API";
            this.protect_radioButton.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.LightGreen;
            this.pictureBox1.Location = new System.Drawing.Point( 6, 17 );
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size( 140, 10 );
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.Color.Yellow;
            this.pictureBox2.Location = new System.Drawing.Point( 6, 33 );
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size( 140, 10 );
            this.pictureBox2.TabIndex = 4;
            this.pictureBox2.TabStop = false;
            // 
            // location2_groupBox
            // 
            this.location2_groupBox.Controls.Add(this.hd_browse_button);
            this.location2_groupBox.Controls.Add(this.hd_location_textBox);
            this.location2_groupBox.Controls.Add(this.removable_media_comboBox);
            this.location2_groupBox.Controls.Add(this.hard_drive_radioButton);
            this.location2_groupBox.Controls.Add(this.registry_radioButton);
            this.location2_groupBox.Controls.Add(this.removable_radioButton);
            this.location2_groupBox.Location = new System.Drawing.Point( 351, 48 );
            this.location2_groupBox.Name = "location2_groupBox";
            this.location2_groupBox.Size = new System.Drawing.Size( 212, 111 );
            this.location2_groupBox.TabIndex = 5;
            this.location2_groupBox.TabStop = false;
            this.location2_groupBox.Text = "Location";
            // 
            // hd_browse_button
            // 
            this.hd_browse_button.Location = new System.Drawing.Point( 188, 77 );
            this.hd_browse_button.Name = "hd_browse_button";
            this.hd_browse_button.Size = new System.Drawing.Size( 18, 23 );
            this.hd_browse_button.TabIndex = 5;
            this.hd_browse_button.Text = "...";
            this.hd_browse_button.UseVisualStyleBackColor = true;
            this.hd_browse_button.Click += new System.EventHandler(this.hd_browse_button_Click);
            // 
            // hd_location_textBox
            // 
            this.hd_location_textBox.Location = new System.Drawing.Point( 86, 79 );
            this.hd_location_textBox.Name = "hd_location_textBox";
            this.hd_location_textBox.Size = new System.Drawing.Size( 100, 20 );
            this.hd_location_textBox.TabIndex = 4;
            // 
            // removable_media_comboBox
            // 
            this.removable_media_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.removable_media_comboBox.FormattingEnabled = true;
            this.removable_media_comboBox.Location = new System.Drawing.Point( 122, 18 );
            this.removable_media_comboBox.Name = "removable_media_comboBox";
            this.removable_media_comboBox.Size = new System.Drawing.Size( 84, 21 );
            this.removable_media_comboBox.TabIndex = 1;
            // 
            // hard_drive_radioButton
            // 
            this.hard_drive_radioButton.AutoSize = true;
            this.hard_drive_radioButton.Location = new System.Drawing.Point( 6, 79 );
            this.hard_drive_radioButton.Name = "hard_drive_radioButton";
            this.hard_drive_radioButton.Size = new System.Drawing.Size( 74, 17 );
            this.hard_drive_radioButton.TabIndex = 3;
            this.hard_drive_radioButton.Text = "Hard drive";
            this.hard_drive_radioButton.UseVisualStyleBackColor = true;
            // 
            // registry_radioButton
            // 
            this.registry_radioButton.AutoSize = true;
            this.registry_radioButton.BackColor = System.Drawing.Color.Yellow;
            this.registry_radioButton.Checked = true;
            this.registry_radioButton.Location = new System.Drawing.Point( 6, 49 );
            this.registry_radioButton.Name = "registry_radioButton";
            this.registry_radioButton.Size = new System.Drawing.Size( 63, 17 );
            this.registry_radioButton.TabIndex = 2;
            this.registry_radioButton.TabStop = true;
            this.registry_radioButton.Text = "Registry";
            this.registry_radioButton.UseVisualStyleBackColor = false;
            // 
            // removable_radioButton
            // 
            this.removable_radioButton.AutoSize = true;
            this.removable_radioButton.BackColor = System.Drawing.Color.LightGreen;
            this.removable_radioButton.Location = new System.Drawing.Point( 6, 19 );
            this.removable_radioButton.Name = "removable_radioButton";
            this.removable_radioButton.Size = new System.Drawing.Size( 110, 17 );
            this.removable_radioButton.TabIndex = 0;
            this.removable_radioButton.Text = "Removable media";
            this.removable_radioButton.UseVisualStyleBackColor = false;
            // 
            // password_groupBox
            // 
            this.password_groupBox.Controls.Add(this.no_password_radioButton);
            this.password_groupBox.Controls.Add(this.new_password_textBox);
            this.password_groupBox.Controls.Add(this.use_password_radioButton);
            this.password_groupBox.Location = new System.Drawing.Point( 12, 48 );
            this.password_groupBox.Name = "password_groupBox";
            this.password_groupBox.Size = new System.Drawing.Size( 171, 111 );
            this.password_groupBox.TabIndex = 3;
            this.password_groupBox.TabStop = false;
            this.password_groupBox.Text = "Password";
            // 
            // no_password_radioButton
            // 
            this.no_password_radioButton.AutoSize = true;
            this.no_password_radioButton.BackColor = System.Drawing.Color.Yellow;
            this.no_password_radioButton.Checked = true;
            this.no_password_radioButton.Location = new System.Drawing.Point( 6, 77 );
            this.no_password_radioButton.Name = "no_password_radioButton";
            this.no_password_radioButton.Size = new System.Drawing.Size( 87, 17 );
            this.no_password_radioButton.TabIndex = 2;
            this.no_password_radioButton.TabStop = true;
            this.no_password_radioButton.Text = "No password";
            this.no_password_radioButton.UseVisualStyleBackColor = false;
            this.no_password_radioButton.CheckedChanged += new System.EventHandler(this.no_password_radioButton_CheckedChanged);
            // 
            // new_password_textBox
            // 
            this.new_password_textBox.Location = new System.Drawing.Point( 30, 42 );
            this.new_password_textBox.Name = "new_password_textBox";
            this.new_password_textBox.PasswordChar = '*';
            this.new_password_textBox.Size = new System.Drawing.Size( 100, 20 );
            this.new_password_textBox.TabIndex = 1;
            // 
            // use_password_radioButton
            // 
            this.use_password_radioButton.AutoSize = true;
            this.use_password_radioButton.BackColor = System.Drawing.Color.LightGreen;
            this.use_password_radioButton.Location = new System.Drawing.Point( 6, 19 );
            this.use_password_radioButton.Name = "use_password_radioButton";
            this.use_password_radioButton.Size = new System.Drawing.Size( 162, 17 );
            this.use_password_radioButton.TabIndex = 0;
            this.use_password_radioButton.Text = "Password protect private key";
            this.use_password_radioButton.UseVisualStyleBackColor = false;
            // 
            // keys_groupBox
            // 
            this.keys_groupBox.Controls.Add(this.enable_create_keys_checkBox);
            this.keys_groupBox.Controls.Add(this.export_keys_button);
            this.keys_groupBox.Controls.Add(this.new_keys_label);
            this.keys_groupBox.Controls.Add(this.new_keys_button);
            this.keys_groupBox.Controls.Add(this.pubkey_hash_textBox);
            this.keys_groupBox.Controls.Add(this.public_key_label);
            this.keys_groupBox.Location = new System.Drawing.Point( 343, 57 );
            this.keys_groupBox.Name = "keys_groupBox";
            this.keys_groupBox.Size = new System.Drawing.Size( 244, 145 );
            this.keys_groupBox.TabIndex = 6;
            this.keys_groupBox.TabStop = false;
            this.keys_groupBox.Text = "Keys";
            // 
            // enable_create_keys_checkBox
            // 
            this.enable_create_keys_checkBox.AutoSize = true;
            this.enable_create_keys_checkBox.Location = new System.Drawing.Point( 26, 118 );
            this.enable_create_keys_checkBox.Name = "enable_create_keys_checkBox";
            this.enable_create_keys_checkBox.Size = new System.Drawing.Size( 103, 17 );
            this.enable_create_keys_checkBox.TabIndex = 4;
            this.enable_create_keys_checkBox.Text = "enable create ->";
            this.enable_create_keys_checkBox.UseVisualStyleBackColor = true;
            this.enable_create_keys_checkBox.CheckedChanged += new System.EventHandler(this.enable_create_keys_checkBox_CheckedChanged);
            // 
            // export_keys_button
            // 
            this.export_keys_button.Location = new System.Drawing.Point( 194, 32 );
            this.export_keys_button.Name = "export_keys_button";
            this.export_keys_button.Size = new System.Drawing.Size( 44, 21 );
            this.export_keys_button.TabIndex = 2;
            this.export_keys_button.Text = "export";
            this.toolTip.SetToolTip(this.export_keys_button, "Export the public key to a file");
            this.export_keys_button.UseVisualStyleBackColor = true;
            this.export_keys_button.Click += new System.EventHandler(this.export_keys_button_Click);
            // 
            // new_keys_label
            // 
            this.new_keys_label.AutoSize = true;
            this.new_keys_label.Location = new System.Drawing.Point( 6, 55 );
            this.new_keys_label.Name = "new_keys_label";
            this.new_keys_label.Size = new System.Drawing.Size( 226, 52 );
            this.new_keys_label.TabIndex = 3;
            this.new_keys_label.Text = "If you believe your keys need to be replaced\r\n(compromised, policy, etc) you can " +
                "do so here.\r\nThe new public key will need to be distributed\r\nto the machines in" +
                " your cluster.";
            // 
            // new_keys_button
            // 
            this.new_keys_button.Location = new System.Drawing.Point( 135, 114 );
            this.new_keys_button.Name = "new_keys_button";
            this.new_keys_button.Size = new System.Drawing.Size( 103, 23 );
            this.new_keys_button.TabIndex = 5;
            this.new_keys_button.Text = "Create New Keys";
            this.new_keys_button.UseVisualStyleBackColor = true;
            this.new_keys_button.Click += new System.EventHandler(this.new_keys_button_Click);
            // 
            // pubkey_hash_textBox
            // 
            this.pubkey_hash_textBox.Location = new System.Drawing.Point( 6, 33 );
            this.pubkey_hash_textBox.Name = "pubkey_hash_textBox";
            this.pubkey_hash_textBox.ReadOnly = true;
            this.pubkey_hash_textBox.Size = new System.Drawing.Size( 182, 20 );
            this.pubkey_hash_textBox.TabIndex = 1;
            // 
            // public_key_label
            // 
            this.public_key_label.AutoSize = true;
            this.public_key_label.Location = new System.Drawing.Point( 7, 17 );
            this.public_key_label.Name = "public_key_label";
            this.public_key_label.Size = new System.Drawing.Size( 86, 13 );
            this.public_key_label.TabIndex = 0;
            this.public_key_label.Text = "Public Key hash:";
            // 
            // login_button
            // 
            this.login_button.Location = new System.Drawing.Point( 185, 17 );
            this.login_button.Name = "login_button";
            this.login_button.Size = new System.Drawing.Size( 75, 23 );
            this.login_button.TabIndex = 2;
            this.login_button.Text = "login";
            this.toolTip.SetToolTip(this.login_button, "Log in to the Credential store");
            this.login_button.UseVisualStyleBackColor = true;
            this.login_button.Click += new System.EventHandler(this.login_button_Click);
            // 
            // credentials_groupBox
            // 
            this.credentials_groupBox.Controls.Add(this.remove_cred_button);
            this.credentials_groupBox.Controls.Add(this.credentials_listBox);
            this.credentials_groupBox.Location = new System.Drawing.Point( 17, 57 );
            this.credentials_groupBox.Name = "credentials_groupBox";
            this.credentials_groupBox.Size = new System.Drawing.Size( 149, 145 );
            this.credentials_groupBox.TabIndex = 4;
            this.credentials_groupBox.TabStop = false;
            this.credentials_groupBox.Text = "Credentials";
            // 
            // remove_cred_button
            // 
            this.remove_cred_button.Location = new System.Drawing.Point( 42, 114 );
            this.remove_cred_button.Name = "remove_cred_button";
            this.remove_cred_button.Size = new System.Drawing.Size( 75, 23 );
            this.remove_cred_button.TabIndex = 1;
            this.remove_cred_button.Text = "Remove";
            this.toolTip.SetToolTip(this.remove_cred_button, "Remove the selected account from the Credential store");
            this.remove_cred_button.UseVisualStyleBackColor = true;
            this.remove_cred_button.Click += new System.EventHandler(this.remove_cred_button_Click);
            // 
            // credentials_listBox
            // 
            this.credentials_listBox.FormattingEnabled = true;
            this.credentials_listBox.Location = new System.Drawing.Point( 6, 19 );
            this.credentials_listBox.Name = "credentials_listBox";
            this.credentials_listBox.Size = new System.Drawing.Size( 136, 82 );
            this.credentials_listBox.TabIndex = 0;
            // 
            // add_cred_groupBox
            // 
            this.add_cred_groupBox.Controls.Add(this.add_cred_button);
            this.add_cred_groupBox.Controls.Add(this.password_textBox);
            this.add_cred_groupBox.Controls.Add(this.account_textBox);
            this.add_cred_groupBox.Controls.Add(this.password_label);
            this.add_cred_groupBox.Controls.Add(this.account_label);
            this.add_cred_groupBox.Location = new System.Drawing.Point( 172, 57 );
            this.add_cred_groupBox.Name = "add_cred_groupBox";
            this.add_cred_groupBox.Size = new System.Drawing.Size( 165, 145 );
            this.add_cred_groupBox.TabIndex = 5;
            this.add_cred_groupBox.TabStop = false;
            this.add_cred_groupBox.Text = "Add Credential";
            // 
            // add_cred_button
            // 
            this.add_cred_button.Location = new System.Drawing.Point( 43, 114 );
            this.add_cred_button.Name = "add_cred_button";
            this.add_cred_button.Size = new System.Drawing.Size( 75, 23 );
            this.add_cred_button.TabIndex = 4;
            this.add_cred_button.Text = "Add";
            this.toolTip.SetToolTip(this.add_cred_button, "Add the user account to the Credential store");
            this.add_cred_button.UseVisualStyleBackColor = true;
            this.add_cred_button.Click += new System.EventHandler(this.add_cred_button_Click);
            // 
            // password_textBox
            // 
            this.password_textBox.Location = new System.Drawing.Point( 6, 55 );
            this.password_textBox.Name = "password_textBox";
            this.password_textBox.PasswordChar = '*';
            this.password_textBox.Size = new System.Drawing.Size( 100, 20 );
            this.password_textBox.TabIndex = 2;
            // 
            // account_textBox
            // 
            this.account_textBox.Location = new System.Drawing.Point( 6, 19 );
            this.account_textBox.Name = "account_textBox";
            this.account_textBox.Size = new System.Drawing.Size( 100, 20 );
            this.account_textBox.TabIndex = 0;
            // 
            // password_label
            // 
            this.password_label.AutoSize = true;
            this.password_label.Location = new System.Drawing.Point( 106, 58 );
            this.password_label.Name = "password_label";
            this.password_label.Size = new System.Drawing.Size( 53, 13 );
            this.password_label.TabIndex = 3;
            this.password_label.Text = "Password";
            // 
            // account_label
            // 
            this.account_label.AutoSize = true;
            this.account_label.Location = new System.Drawing.Point( 112, 22 );
            this.account_label.Name = "account_label";
            this.account_label.Size = new System.Drawing.Size( 47, 13 );
            this.account_label.TabIndex = 1;
            this.account_label.Text = "Account";
            // 
            // store_password_label
            // 
            this.store_password_label.AutoSize = true;
            this.store_password_label.Location = new System.Drawing.Point( 126, 22 );
            this.store_password_label.Name = "store_password_label";
            this.store_password_label.Size = new System.Drawing.Size( 53, 13 );
            this.store_password_label.TabIndex = 1;
            this.store_password_label.Text = "Password";
            // 
            // store_password_textBox
            // 
            this.store_password_textBox.Location = new System.Drawing.Point( 20, 19 );
            this.store_password_textBox.Name = "store_password_textBox";
            this.store_password_textBox.PasswordChar = '*';
            this.store_password_textBox.Size = new System.Drawing.Size( 100, 20 );
            this.store_password_textBox.TabIndex = 0;
            // 
            // cluster_tabPage
            // 
            this.cluster_tabPage.Controls.Add(this.load_list_button);
            this.cluster_tabPage.Controls.Add(this.save_list_button);
            this.cluster_tabPage.Controls.Add(this.clear_hosts_button);
            this.cluster_tabPage.Controls.Add(this.reset_hosts_button);
            this.cluster_tabPage.Controls.Add(this.one_host_button);
            this.cluster_tabPage.Controls.Add(this.one_host_textBox);
            this.cluster_tabPage.Controls.Add(this.one_host_label);
            this.cluster_tabPage.Controls.Add(this.scan_hosts_button);
            this.cluster_tabPage.Controls.Add(this.view_comboBox);
            this.cluster_tabPage.Controls.Add(this.view_listbox_label);
            this.cluster_tabPage.Controls.Add(this.domain_comboBox);
            this.cluster_tabPage.Controls.Add(this.hosts_splitContainer);
            this.cluster_tabPage.Controls.Add(this.domain_label);
            this.cluster_tabPage.Controls.Add(this.get_hosts_button);
            this.cluster_tabPage.Location = new System.Drawing.Point( 4, 22 );
            this.cluster_tabPage.Name = "cluster_tabPage";
            this.cluster_tabPage.Size = new System.Drawing.Size( 674, 659 );
            this.cluster_tabPage.TabIndex = 2;
            this.cluster_tabPage.Text = "Cluster";
            this.cluster_tabPage.UseVisualStyleBackColor = true;
            // 
            // load_list_button
            // 
            this.load_list_button.Location = new System.Drawing.Point( 436, 32 );
            this.load_list_button.Name = "load_list_button";
            this.load_list_button.Size = new System.Drawing.Size( 75, 23 );
            this.load_list_button.TabIndex = 10;
            this.load_list_button.Text = "Load list";
            this.toolTip.SetToolTip(this.load_list_button, "Load a host list from a file");
            this.load_list_button.UseVisualStyleBackColor = true;
            this.load_list_button.Click += new System.EventHandler(this.load_list_button_Click);
            // 
            // save_list_button
            // 
            this.save_list_button.Location = new System.Drawing.Point( 355, 32 );
            this.save_list_button.Name = "save_list_button";
            this.save_list_button.Size = new System.Drawing.Size( 75, 23 );
            this.save_list_button.TabIndex = 9;
            this.save_list_button.Text = "Save list";
            this.toolTip.SetToolTip(this.save_list_button, "Save the host list to a file");
            this.save_list_button.UseVisualStyleBackColor = true;
            this.save_list_button.Click += new System.EventHandler(this.save_list_button_Click);
            // 
            // clear_hosts_button
            // 
            this.clear_hosts_button.Location = new System.Drawing.Point( 263, 32 );
            this.clear_hosts_button.Name = "clear_hosts_button";
            this.clear_hosts_button.Size = new System.Drawing.Size( 86, 23 );
            this.clear_hosts_button.TabIndex = 8;
            this.clear_hosts_button.Text = "Clear host list";
            this.toolTip.SetToolTip(this.clear_hosts_button, "Remove all the hosts from the list");
            this.clear_hosts_button.UseVisualStyleBackColor = true;
            this.clear_hosts_button.Click += new System.EventHandler(this.clear_hosts_button_Click);
            // 
            // reset_hosts_button
            // 
            this.reset_hosts_button.Location = new System.Drawing.Point( 365, 5 );
            this.reset_hosts_button.Name = "reset_hosts_button";
            this.reset_hosts_button.Size = new System.Drawing.Size( 75, 23 );
            this.reset_hosts_button.TabIndex = 4;
            this.reset_hosts_button.Text = "Reset hosts";
            this.toolTip.SetToolTip(this.reset_hosts_button, "Reset all the hosts in the list to an un-scanned state");
            this.reset_hosts_button.UseVisualStyleBackColor = true;
            this.reset_hosts_button.Click += new System.EventHandler(this.reset_hosts_button_Click);
            // 
            // one_host_button
            // 
            this.one_host_button.Location = new System.Drawing.Point( 182, 32 );
            this.one_host_button.Name = "one_host_button";
            this.one_host_button.Size = new System.Drawing.Size( 75, 23 );
            this.one_host_button.TabIndex = 7;
            this.one_host_button.Text = "Add host";
            this.toolTip.SetToolTip(this.one_host_button, "Add the host entered to the left to the list");
            this.one_host_button.UseVisualStyleBackColor = true;
            this.one_host_button.Click += new System.EventHandler(this.one_host_button_Click);
            // 
            // one_host_textBox
            // 
            this.one_host_textBox.Location = new System.Drawing.Point( 55, 34 );
            this.one_host_textBox.Name = "one_host_textBox";
            this.one_host_textBox.Size = new System.Drawing.Size( 121, 20 );
            this.one_host_textBox.TabIndex = 6;
            this.toolTip.SetToolTip(this.one_host_textBox, "Enter a host name here and then click Add host to add it to the list");
            // 
            // one_host_label
            // 
            this.one_host_label.AutoSize = true;
            this.one_host_label.Location = new System.Drawing.Point( 17, 39 );
            this.one_host_label.Name = "one_host_label";
            this.one_host_label.Size = new System.Drawing.Size( 32, 13 );
            this.one_host_label.TabIndex = 5;
            this.one_host_label.Text = "Host:";
            // 
            // scan_hosts_button
            // 
            this.scan_hosts_button.Location = new System.Drawing.Point( 284, 5 );
            this.scan_hosts_button.Name = "scan_hosts_button";
            this.scan_hosts_button.Size = new System.Drawing.Size( 75, 23 );
            this.scan_hosts_button.TabIndex = 3;
            this.scan_hosts_button.Text = "Scan hosts";
            this.toolTip.SetToolTip(this.scan_hosts_button, "Scan the hosts in the list that have not been previously scanned");
            this.scan_hosts_button.UseVisualStyleBackColor = true;
            this.scan_hosts_button.Click += new System.EventHandler(this.scan_hosts_button_Click);
            // 
            // view_comboBox
            // 
            this.view_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.view_comboBox.FormattingEnabled = true;
            this.view_comboBox.Items.AddRange(new object[] {
            "Large icons",
            "Details"});
            this.view_comboBox.Location = new System.Drawing.Point( 521, 7 );
            this.view_comboBox.Name = "view_comboBox";
            this.view_comboBox.Size = new System.Drawing.Size( 121, 21 );
            this.view_comboBox.TabIndex = 12;
            this.toolTip.SetToolTip(this.view_comboBox, "Select the view options for the host list here");
            this.view_comboBox.SelectionChangeCommitted += new System.EventHandler(this.view_comboBox_SelectionChangeCommitted);
            // 
            // view_listbox_label
            // 
            this.view_listbox_label.AutoSize = true;
            this.view_listbox_label.Location = new System.Drawing.Point( 488, 10 );
            this.view_listbox_label.Name = "view_listbox_label";
            this.view_listbox_label.Size = new System.Drawing.Size( 33, 13 );
            this.view_listbox_label.TabIndex = 11;
            this.view_listbox_label.Text = "View:";
            // 
            // domain_comboBox
            // 
            this.domain_comboBox.FormattingEnabled = true;
            this.domain_comboBox.Location = new System.Drawing.Point( 55, 7 );
            this.domain_comboBox.Name = "domain_comboBox";
            this.domain_comboBox.Size = new System.Drawing.Size( 121, 21 );
            this.domain_comboBox.TabIndex = 1;
            this.toolTip.SetToolTip(this.domain_comboBox, "Enter a network domain here");
            this.domain_comboBox.DropDown += new System.EventHandler(this.domain_comboBox_DropDown);
            // 
            // hosts_splitContainer
            // 
            this.hosts_splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.hosts_splitContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.hosts_splitContainer.Location = new System.Drawing.Point( 3, 60 );
            this.hosts_splitContainer.Name = "hosts_splitContainer";
            // 
            // hosts_splitContainer.Panel1
            // 
            this.hosts_splitContainer.Panel1.Controls.Add(this.tableLayoutPanel1);
            // 
            // hosts_splitContainer.Panel2
            // 
            this.hosts_splitContainer.Panel2.Controls.Add(this.hosts_listView);
            this.hosts_splitContainer.Size = new System.Drawing.Size( 648, 599 );
            this.hosts_splitContainer.SplitterDistance = 216;
            this.hosts_splitContainer.TabIndex = 13;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.hostname_label, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.hostinfo_richTextBox, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point( 0, 0 );
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 90F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size( 214, 597 );
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // hostname_label
            // 
            this.hostname_label.AutoSize = true;
            this.hostname_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hostname_label.Font = new System.Drawing.Font( "Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)( 0 )) );
            this.hostname_label.Location = new System.Drawing.Point( 3, 0 );
            this.hostname_label.Name = "hostname_label";
            this.hostname_label.Size = new System.Drawing.Size( 208, 59 );
            this.hostname_label.TabIndex = 1;
            this.hostname_label.Text = "Select hosts »";
            this.hostname_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // hostinfo_richTextBox
            // 
            this.hostinfo_richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hostinfo_richTextBox.Location = new System.Drawing.Point( 3, 62 );
            this.hostinfo_richTextBox.Name = "hostinfo_richTextBox";
            this.hostinfo_richTextBox.Size = new System.Drawing.Size( 208, 532 );
            this.hostinfo_richTextBox.TabIndex = 0;
            this.hostinfo_richTextBox.Text = "";
            // 
            // hosts_listView
            // 
            this.hosts_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.hostname_columnHeader,
            this.version_columnHeader,
            this.arch_columnHeader,
            this.arch2_columnHeader,
            this.numcpus_columnHeader,
            this.memory_columnHeader,
            this.gige_columnHeader,
            this.ip1_columnHeader,
            this.ip2_columnHeader,
            this.freedisk_columnHeader,
            this.cpu_columnHeader,
            this.cpu_name_columnHeader,
            this.os_columnHeader});
            this.hosts_listView.ContextMenuStrip = this.cluster_hosts_contextMenuStrip;
            this.hosts_listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hosts_listView.FullRowSelect = true;
            this.hosts_listView.LargeImageList = this.host_imageList;
            this.hosts_listView.Location = new System.Drawing.Point( 0, 0 );
            this.hosts_listView.Name = "hosts_listView";
            this.hosts_listView.Size = new System.Drawing.Size( 426, 597 );
            this.hosts_listView.SmallImageList = this.host_small_imageList;
            this.hosts_listView.TabIndex = 0;
            this.hosts_listView.UseCompatibleStateImageBehavior = false;
            this.hosts_listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.hosts_listView_ColumnClick);
            this.hosts_listView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.hosts_listView_ItemSelectionChanged);
            this.hosts_listView.Click += new System.EventHandler(this.hosts_listView_Click);
            // 
            // hostname_columnHeader
            // 
            this.hostname_columnHeader.Text = "Host name";
            this.hostname_columnHeader.Width = 160;
            // 
            // version_columnHeader
            // 
            this.version_columnHeader.Text = "Version";
            this.version_columnHeader.Width = 40;
            // 
            // arch_columnHeader
            // 
            this.arch_columnHeader.Text = "ARCH";
            // 
            // arch2_columnHeader
            // 
            this.arch2_columnHeader.Text = "ARCH2";
            // 
            // numcpus_columnHeader
            // 
            this.numcpus_columnHeader.Text = "# CPU";
            this.numcpus_columnHeader.Width = 40;
            // 
            // memory_columnHeader
            // 
            this.memory_columnHeader.Text = "Memory";
            this.memory_columnHeader.Width = 80;
            // 
            // gige_columnHeader
            // 
            this.gige_columnHeader.Text = "gig+ NIC";
            this.gige_columnHeader.Width = 40;
            // 
            // ip1_columnHeader
            // 
            this.ip1_columnHeader.Text = "IP";
            this.ip1_columnHeader.Width = 100;
            // 
            // ip2_columnHeader
            // 
            this.ip2_columnHeader.Text = "IP 2";
            this.ip2_columnHeader.Width = 100;
            // 
            // freedisk_columnHeader
            // 
            this.freedisk_columnHeader.Text = "Free disk";
            this.freedisk_columnHeader.Width = 80;
            // 
            // cpu_columnHeader
            // 
            this.cpu_columnHeader.Text = "CPU";
            this.cpu_columnHeader.Width = 80;
            // 
            // cpu_name_columnHeader
            // 
            this.cpu_name_columnHeader.Text = "CPU Name";
            this.cpu_name_columnHeader.Width = 80;
            // 
            // os_columnHeader
            // 
            this.os_columnHeader.Text = "OS";
            this.os_columnHeader.Width = 100;
            // 
            // cluster_hosts_contextMenuStrip
            // 
            this.cluster_hosts_contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sendTompiexecTabToolStripMenuItem,
            this.scanToolStripMenuItem,
            this.removeToolStripMenuItem,
            this.resetToolStripMenuItem});
            this.cluster_hosts_contextMenuStrip.Name = "cluster_hosts_contextMenuStrip";
            this.cluster_hosts_contextMenuStrip.Size = new System.Drawing.Size( 184, 92 );
            this.cluster_hosts_contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.cluster_hosts_contextMenuStrip_Opening);
            // 
            // sendTompiexecTabToolStripMenuItem
            // 
            this.sendTompiexecTabToolStripMenuItem.Name = "sendTompiexecTabToolStripMenuItem";
            this.sendTompiexecTabToolStripMenuItem.Size = new System.Drawing.Size( 183, 22 );
            this.sendTompiexecTabToolStripMenuItem.Text = "Send to &mpiexec tab";
            this.sendTompiexecTabToolStripMenuItem.ToolTipText = "Use the selected hosts in the mpiexec tab to specify the destination hosts for job" +
                "s";
            this.sendTompiexecTabToolStripMenuItem.Click += new System.EventHandler(this.sendTompiexecTabToolStripMenuItem_Click);
            // 
            // scanToolStripMenuItem
            // 
            this.scanToolStripMenuItem.Name = "scanToolStripMenuItem";
            this.scanToolStripMenuItem.Size = new System.Drawing.Size( 183, 22 );
            this.scanToolStripMenuItem.Text = "&Scan";
            this.scanToolStripMenuItem.ToolTipText = "Scan the selected hosts to see if PrilaBex is installed";
            this.scanToolStripMenuItem.Click += new System.EventHandler(this.scanToolStripMenuItem_Click);
            // 
            // removeToolStripMenuItem
            // 
            this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
            this.removeToolStripMenuItem.Size = new System.Drawing.Size( 183, 22 );
            this.removeToolStripMenuItem.Text = "&Remove";
            this.removeToolStripMenuItem.ToolTipText = "Remove the selected hosts from the list";
            this.removeToolStripMenuItem.Click += new System.EventHandler(this.removeToolStripMenuItem_Click);
            // 
            // resetToolStripMenuItem
            // 
            this.resetToolStripMenuItem.Name = "resetToolStripMenuItem";
            this.resetToolStripMenuItem.Size = new System.Drawing.Size( 183, 22 );
            this.resetToolStripMenuItem.Text = "Rese&t";
            this.resetToolStripMenuItem.ToolTipText = "Reset the information scanned from the selected hosts";
            this.resetToolStripMenuItem.Click += new System.EventHandler(this.resetToolStripMenuItem_Click);
            // 
            // host_imageList
            // 
            this.host_imageList.Images.Add((System.Drawing.Image)(resources.GetObject("computer.gif")));
            this.host_imageList.Images.Add((System.Drawing.Image)(resources.GetObject("computer_nodeino.gif")));
            this.host_imageList.Images.Add((System.Drawing.Image)(resources.GetObject("computer_pelritor.gif")));
            this.host_imageList.Images.Add((System.Drawing.Image)(resources.GetObject("computer_query.gif")));
            this.host_imageList.Images.Add((System.Drawing.Image)(resources.GetObject("computer_olddeino.gif")));
            this.host_imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.host_imageList.Images.SetKeyName(0, "computer.gif");
            this.host_imageList.Images.SetKeyName(1, "computer_nodeino.gif");
            this.host_imageList.Images.SetKeyName(2, "computer_pelritor.gif");
            this.host_imageList.Images.SetKeyName(3, "computer_query.gif");
            this.host_imageList.Images.SetKeyName(4, "computer_olddeino.gif");
            // 
            // host_small_imageList
            // 
            this.host_small_imageList.Images.Add((System.Drawing.Image)(resources.GetObject("computer.small.gif")));
            this.host_small_imageList.Images.Add((System.Drawing.Image)(resources.GetObject("computer_nodeino.small.gif")));
            this.host_small_imageList.Images.Add((System.Drawing.Image)(resources.GetObject("computer_pelritor.small.gif")));
            this.host_small_imageList.Images.Add((System.Drawing.Image)(resources.GetObject("computer_query.small.gif")));
            this.host_small_imageList.Images.Add((System.Drawing.Image)(resources.GetObject("computer_olddeino.small.gif")));
            this.host_small_imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.host_small_imageList.Images.SetKeyName(0, "computer.small.gif");
            this.host_small_imageList.Images.SetKeyName(1, "computer_nodeino.small.gif");
            this.host_small_imageList.Images.SetKeyName(2, "computer_pelritor.small.gif");
            this.host_small_imageList.Images.SetKeyName(3, "computer_query.small.gif");
            this.host_small_imageList.Images.SetKeyName(4, "computer_olddeino.small.gif");
            // 
            // domain_label
            // 
            this.domain_label.AutoSize = true;
            this.domain_label.Location = new System.Drawing.Point( 3, 10 );
            this.domain_label.Name = "domain_label";
            this.domain_label.Size = new System.Drawing.Size( 46, 13 );
            this.domain_label.TabIndex = 0;
            this.domain_label.Text = "Domain:";
            // 
            // get_hosts_button
            // 
            this.get_hosts_button.Location = new System.Drawing.Point( 182, 5 );
            this.get_hosts_button.Name = "get_hosts_button";
            this.get_hosts_button.Size = new System.Drawing.Size( 96, 23 );
            this.get_hosts_button.TabIndex = 2;
            this.get_hosts_button.Text = "Get host names";
            this.toolTip.SetToolTip(this.get_hosts_button, "Get the host names for the specified domain");
            this.get_hosts_button.UseVisualStyleBackColor = true;
            this.get_hosts_button.Click += new System.EventHandler(this.get_hosts_button_Click);
            // 
            // verify_tabPage
            // 
            this.verify_tabPage.Controls.Add(this.staging_warning_label);
            this.verify_tabPage.Controls.Add(this.verify_results_splitContainer);
            this.verify_tabPage.Controls.Add(this.verify_job_label);
            this.verify_tabPage.Controls.Add(this.verify_job_button);
            this.verify_tabPage.Location = new System.Drawing.Point( 4, 22 );
            this.verify_tabPage.Name = "verify_tabPage";
            this.verify_tabPage.Padding = new System.Windows.Forms.Padding( 3 );
            this.verify_tabPage.Size = new System.Drawing.Size( 674, 659 );
            this.verify_tabPage.TabIndex = 4;
            this.verify_tabPage.Text = "Verify job";
            this.verify_tabPage.UseVisualStyleBackColor = true;
            // 
            // staging_warning_label
            // 
            this.staging_warning_label.AutoSize = true;
            this.staging_warning_label.Location = new System.Drawing.Point( 6, 32 );
            this.staging_warning_label.Name = "staging_warning_label";
            this.staging_warning_label.Size = new System.Drawing.Size( 659, 13 );
            this.staging_warning_label.TabIndex = 3;
            this.staging_warning_label.Text = "WARNING: with Use Directory Staging checked output here may not be accurate becau" +
                "se directories are not copied when verifying a job.";
            this.staging_warning_label.Visible = false;
            // 
            // verify_results_splitContainer
            // 
            this.verify_results_splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.verify_results_splitContainer.Location = new System.Drawing.Point( 6, 51 );
            this.verify_results_splitContainer.Name = "verify_results_splitContainer";
            // 
            // verify_results_splitContainer.Panel1
            // 
            this.verify_results_splitContainer.Panel1.Controls.Add(this.verified_hosts_listBox);
            // 
            // verify_results_splitContainer.Panel2
            // 
            this.verify_results_splitContainer.Panel2.Controls.Add(this.verified_launch_info_richTextBox);
            this.verify_results_splitContainer.Size = new System.Drawing.Size( 662, 602 );
            this.verify_results_splitContainer.SplitterDistance = 170;
            this.verify_results_splitContainer.TabIndex = 2;
            // 
            // verified_hosts_listBox
            // 
            this.verified_hosts_listBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.verified_hosts_listBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.verified_hosts_listBox.FormattingEnabled = true;
            this.verified_hosts_listBox.Location = new System.Drawing.Point( 0, 0 );
            this.verified_hosts_listBox.Name = "verified_hosts_listBox";
            this.verified_hosts_listBox.Size = new System.Drawing.Size( 170, 602 );
            this.verified_hosts_listBox.TabIndex = 0;
            this.verified_hosts_listBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.verified_hosts_listBox_DrawItem);
            // 
            // verified_launch_info_richTextBox
            // 
            this.verified_launch_info_richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.verified_launch_info_richTextBox.Location = new System.Drawing.Point( 0, 0 );
            this.verified_launch_info_richTextBox.Name = "verified_launch_info_richTextBox";
            this.verified_launch_info_richTextBox.Size = new System.Drawing.Size( 488, 602 );
            this.verified_launch_info_richTextBox.TabIndex = 0;
            this.verified_launch_info_richTextBox.Text = "";
            // 
            // verify_job_label
            // 
            this.verify_job_label.AutoSize = true;
            this.verify_job_label.Location = new System.Drawing.Point( 87, 11 );
            this.verify_job_label.Name = "verify_job_label";
            this.verify_job_label.Size = new System.Drawing.Size( 206, 13 );
            this.verify_job_label.TabIndex = 1;
            this.verify_job_label.Text = "Verify the job described in the mpiexec tab";
            // 
            // verify_job_button
            // 
            this.verify_job_button.Location = new System.Drawing.Point( 6, 6 );
            this.verify_job_button.Name = "verify_job_button";
            this.verify_job_button.Size = new System.Drawing.Size( 75, 23 );
            this.verify_job_button.TabIndex = 0;
            this.verify_job_button.Text = "Verify";
            this.verify_job_button.UseVisualStyleBackColor = true;
            this.verify_job_button.Click += new System.EventHandler(this.verify_job_button_Click);
            // 
            // web_tabPage
            // 
            this.web_tabPage.Controls.Add(this.forward_button);
            this.web_tabPage.Controls.Add(this.back_button);
            this.web_tabPage.Controls.Add(this.url_textBox);
            this.web_tabPage.Controls.Add(this.webBrowser);
            this.web_tabPage.Location = new System.Drawing.Point( 4, 22 );
            this.web_tabPage.Name = "web_tabPage";
            this.web_tabPage.Size = new System.Drawing.Size( 674, 659 );
            this.web_tabPage.TabIndex = 3;
            this.web_tabPage.Text = "Web";
            this.web_tabPage.UseVisualStyleBackColor = true;
            // 
            // forward_button
            // 
            this.forward_button.Location = new System.Drawing.Point( 17, 0 );
            this.forward_button.Name = "forward_button";
            this.forward_button.Size = new System.Drawing.Size( 16, 23 );
            this.forward_button.TabIndex = 2;
            this.forward_button.Text = ">";
            this.toolTip.SetToolTip(this.forward_button, "Navigate forward");
            this.forward_button.UseVisualStyleBackColor = true;
            this.forward_button.Click += new System.EventHandler(this.forward_button_Click);
            // 
            // back_button
            // 
            this.back_button.Location = new System.Drawing.Point( 0, 0 );
            this.back_button.Name = "back_button";
            this.back_button.Size = new System.Drawing.Size( 16, 23 );
            this.back_button.TabIndex = 1;
            this.back_button.Text = "<";
            this.toolTip.SetToolTip(this.back_button, "Navigate back");
            this.back_button.UseVisualStyleBackColor = true;
            this.back_button.Click += new System.EventHandler(this.back_button_Click);
            // 
            // url_textBox
            // 
            this.url_textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.url_textBox.Location = new System.Drawing.Point( 35, 0 );
            this.url_textBox.Name = "url_textBox";
            this.url_textBox.Size = new System.Drawing.Size( 616, 20 );
            this.url_textBox.TabIndex = 3;
            this.url_textBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.url_textBox_KeyUp);
            // 
            // webBrowser
            // 
            this.webBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webBrowser.Location = new System.Drawing.Point( 0, 21 );
            this.webBrowser.MinimumSize = new System.Drawing.Size( 20, 20 );
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size( 651, 638 );
            this.webBrowser.TabIndex = 0;
            this.webBrowser.Url = new System.Uri( "", System.UriKind.Relative );
            this.webBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.webBrowser_Navigated);
            // 
            // scan_host_backgroundWorker
            // 
            this.scan_host_backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.scan_host_backgroundWorker_DoWork);
            this.scan_host_backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.scan_host_backgroundWorker_RunWorkerCompleted);
            // 
            // verify_backgroundWorker
            // 
            this.verify_backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.verify_backgroundWorker_DoWork);
            // 
            // TalteTo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 706, 709 );
            this.Controls.Add( this.tabControl );
            this.Icon = ((System.Drawing.Icon)(resources.GetObject( "$this.Icon" )));
            this.Name = "TalteTo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrilaBex";
            this.Load += new System.EventHandler(this.TalteTo_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TalteTo_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TalteTo_FormClosing);
            this.tabControl.ResumeLayout( false );
            this.mpiexec_tabPage.ResumeLayout( false );
            this.mpiexec_tabPage.PerformLayout();
            this.options_tabControl.ResumeLayout( false );
            this.general_tabPage.ResumeLayout( false );
            this.general_tabPage.PerformLayout();
            this.staging_tabPage.ResumeLayout( false );
            this.staging_tabPage.PerformLayout();
            this.config_file_tabPage.ResumeLayout( false );
            this.config_file_tabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).EndInit();
            this.keys_tabPage.ResumeLayout( false );
            this.keys_tabPage.PerformLayout();
            this.location_groupBox.ResumeLayout( false );
            this.location_groupBox.PerformLayout();
            this.create_store_groupBox.ResumeLayout( false );
            this.create_store_groupBox.PerformLayout();
            this.encryption_groupBox.ResumeLayout( false );
            this.encryption_groupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.location2_groupBox.ResumeLayout( false );
            this.location2_groupBox.PerformLayout();
            this.password_groupBox.ResumeLayout( false );
            this.password_groupBox.PerformLayout();
            this.keys_groupBox.ResumeLayout( false );
            this.keys_groupBox.PerformLayout();
            this.credentials_groupBox.ResumeLayout( false );
            this.add_cred_groupBox.ResumeLayout( false );
            this.add_cred_groupBox.PerformLayout();
            this.cluster_tabPage.ResumeLayout( false );
            this.cluster_tabPage.PerformLayout();
            this.hosts_splitContainer.Panel1.ResumeLayout( false );
            this.hosts_splitContainer.Panel2.ResumeLayout( false );
            this.hosts_splitContainer.ResumeLayout( false );
            this.tableLayoutPanel1.ResumeLayout( false );
            this.tableLayoutPanel1.PerformLayout();
            this.cluster_hosts_contextMenuStrip.ResumeLayout( false );
            this.verify_tabPage.ResumeLayout( false );
            this.verify_tabPage.PerformLayout();
            this.verify_results_splitContainer.Panel1.ResumeLayout( false );
            this.verify_results_splitContainer.Panel2.ResumeLayout( false );
            this.verify_results_splitContainer.ResumeLayout( false );
            this.web_tabPage.ResumeLayout( false );
            this.web_tabPage.PerformLayout();
            this.ResumeLayout( false );
        }

        #endregion
    }
}

#pragma warning restore 1591
