/*
 * Holds the shared state of the main window form and its cleanup. Its fields hold the
 * designer-built controls for the launch, credential, cluster, verify and web tabs. They also hold
 * three Mpiexec references, a ProcessGroup, a CredentialStore with a lock object, untyped
 * ArrayList collections, two Thread references, and delegate fields that other threads call to
 * update the form. The Dispose override frees the component container on an explicit dispose and
 * then always hands off to the base Form.
 */
#region Using Directives

using PrilaBex;
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using StdHandle = System.Int32;
using Microsoft.Win32;

using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;
using System.Xml.XPath;

#endregion

namespace TalteTo {
	/// <summary>
	/// Summary description for TalteTo.
	/// </summary>
	public partial class TalteTo : System.Windows.Forms.Form {

		#region Private Fields

		/// <summary>
		/// A relative registry subkey path with no hive named in it; the verbatim @ string keeps
		/// each backslash literal, so none needs escaping.
		/// </summary>
		const string SettingsRegistryKey  = @"Software\Pelritor\PrilaBex";
		const string PrilaBexwebPage      = "http://mpi.example";
		/// <summary>
		/// The two literals are joined at compile time; the trailing space in the first keeps
		/// "information" apart from the word after it.
		/// </summary>
		const string CredentialRequiredMessage = "In order to retrieve host information " +
		                                         "an account must be selected from the Credential store first.";

		/// <summary>
		/// The container that Dispose releases; it can be null, which is why Dispose tests it
		/// before use.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage mpiexec_tabPage;
		private System.Windows.Forms.Button show_msg_queues_button;
		private System.Windows.Forms.Button load_job_button;
		private System.Windows.Forms.Button save_job_button;
		private System.Windows.Forms.Button wdir_browse_button;
		private System.Windows.Forms.ComboBox channel_comboBox;
		private System.Windows.Forms.TextBox wdir_textBox;
		private System.Windows.Forms.TextBox env_vars_textBox;
		private System.Windows.Forms.TextBox hosts_textBox;
		private System.Windows.Forms.Label channel_label;
		private System.Windows.Forms.Label wdir_label;
		private System.Windows.Forms.Label env_label;
		private System.Windows.Forms.Label hosts_label;
		private System.Windows.Forms.CheckBox extra_options_checkBox;
		private System.Windows.Forms.Label user_label;
		private System.Windows.Forms.ComboBox credential_comboBox;
		private System.Windows.Forms.Label num_procs_label;
		private System.Windows.Forms.NumericUpDown numericUpDown;
		private System.Windows.Forms.ComboBox app_comboBox;
		private System.Windows.Forms.Button browse_application_button;
		private System.Windows.Forms.TabPage keys_tabPage;
		private System.Windows.Forms.GroupBox credentials_groupBox;
		private System.Windows.Forms.Button remove_cred_button;
		private System.Windows.Forms.ListBox credentials_listBox;
		private System.Windows.Forms.GroupBox add_cred_groupBox;
		private System.Windows.Forms.Button add_cred_button;
		private System.Windows.Forms.TextBox password_textBox;
		private System.Windows.Forms.TextBox account_textBox;
		private System.Windows.Forms.Label password_label;
		private System.Windows.Forms.Label account_label;
		private System.Windows.Forms.Label store_password_label;
		private System.Windows.Forms.TextBox store_password_textBox;
		private System.Windows.Forms.TabPage cluster_tabPage;

		private System.Windows.Forms.TabPage web_tabPage;

		private System.Windows.Forms.ToolTip toolTip;
		private CheckBox enable_create_checkBox;
		private Button login_button;
		private GroupBox keys_groupBox;
		private TextBox pubkey_hash_textBox;
		private Label public_key_label;
		private TextBox location_textBox;
		private GroupBox create_store_groupBox;
		private GroupBox location_groupBox;
		private Button select_location_button;
		private Label new_keys_label;
		private Button new_keys_button;
		private Button export_keys_button;
		private GroupBox password_groupBox;
		private RadioButton no_password_radioButton;
		private TextBox new_password_textBox;
		private RadioButton use_password_radioButton;
		private GroupBox location2_groupBox;
		private TextBox hd_location_textBox;
		private ComboBox removable_media_comboBox;
		private RadioButton hard_drive_radioButton;
		private RadioButton registry_radioButton;
		private RadioButton removable_radioButton;
		private Button hd_browse_button;
		private Button help_button;
		private GroupBox encryption_groupBox;
		private RadioButton no_encryption_radioButton;
		private RadioButton symmetric_radioButton;
		private RadioButton protect_radioButton;
		private Button create_credential_store_button;
		private CheckBox enable_create_keys_checkBox;
		private WebBrowser webBrowser;
		/// <summary>
		/// These three controls are public, unlike the rest of the controls, so code outside this
		/// class can reach the output box and the two buttons directly.
		/// </summary>
		public RichTextBox output_richTextBox;
		public Button break_button;
		public Button execute_button;
		private PictureBox pictureBox2;
		private PictureBox pictureBox1;
		private Label convenient_security_label;
		private Label high_security_label;
		private TextBox url_textBox;
		private Button forward_button;
		private Button back_button;
		private Label domain_label;
		private Button get_hosts_button;
		private SplitContainer hosts_splitContainer;
		private TableLayoutPanel tableLayoutPanel1;
		private Label hostname_label;
		private ListView hosts_listView;
		private ImageList host_imageList;
		private ColumnHeader hostname_columnHeader;
		private ComboBox domain_comboBox;
		private Label view_listbox_label;
		private ComboBox view_comboBox;
		private ImageList host_small_imageList;
		private Button scan_hosts_button;
		private ColumnHeader version_columnHeader;
		/// <summary>
		/// A BackgroundWorker runs its DoWork handler on a thread-pool thread, so that handler may
		/// not touch the controls above directly. ProgressChanged and RunWorkerCompleted are raised
		/// back on the UI thread when the worker is started from it.
		/// </summary>
		private BackgroundWorker scan_host_backgroundWorker;
		private Label one_host_label;
		private TextBox one_host_textBox;
		private Button reset_hosts_button;
		private Button one_host_button;
		private Button clear_hosts_button;
		private RichTextBox hostinfo_richTextBox;
		private ContextMenuStrip cluster_hosts_contextMenuStrip;
		private ToolStripMenuItem removeToolStripMenuItem;
		private ToolStripMenuItem scanToolStripMenuItem;
		private ToolStripMenuItem sendTompiexecTabToolStripMenuItem;
		private ToolStripMenuItem resetToolStripMenuItem;
		private Button load_list_button;
		private Button save_list_button;
		private CheckBox log_checkBox;
		private CheckBox exitcodes_checkBox;
		private Button jumpshot_button;
		private ColumnHeader arch_columnHeader;
		private ColumnHeader numcpus_columnHeader;
		private ColumnHeader memory_columnHeader;
		private ColumnHeader gige_columnHeader;
		private ColumnHeader arch2_columnHeader;
		private ColumnHeader ip1_columnHeader;
		private ColumnHeader ip2_columnHeader;
		private ColumnHeader freedisk_columnHeader;
		private ColumnHeader os_columnHeader;
		private ColumnHeader cpu_columnHeader;
		private ColumnHeader cpu_name_columnHeader;
		private CheckBox localonly_checkBox;
		private CheckBox localroot_checkBox;
		private TextBox map_textBox;
		private Label map_label;
		private CheckBox use_configfile_checkBox;
		private Button configfile_browse_button;
		private TextBox configfile_textBox;
		private Label configfile_label;
		private CheckBox use_smp_optimizations_checkBox;
		private CheckBox use_history_checkBox;
		private TabPage verify_tabPage;
		private SplitContainer verify_results_splitContainer;
		private Label verify_job_label;
		private Button verify_job_button;
		private RichTextBox verified_launch_info_richTextBox;
		private ListBox verified_hosts_listBox;
		private BackgroundWorker verify_backgroundWorker;
		private Button staging_src_dir_browse_button;
		private TextBox staging_src_dir_textBox;
		private CheckBox use_staging_checkBox;
		private Label staging_dest_label;
		private Label staging_src_label;
		private TextBox staging_dest_dir_textBox;
		private CheckBox staging_pull_checkBox;
		private CheckBox staging_recursive_checkBox;
		private Label staging_wildcards_label;
		private TextBox staging_wildcards_textBox;
		private Label staging_warning_label;
		private TabControl options_tabControl;
		private TabPage general_tabPage;
		private TabPage config_file_tabPage;
		private TabPage staging_tabPage;
		private RichTextBox staging_help_richTextBox;
		private RichTextBox config_file_help_richTextBox;

		/// <summary>
		/// Mpiexec is written fully qualified here and unqualified on the next two lines; all three
		/// refer to the same type through the imported namespace.
		/// </summary>
		PrilaBex.Mpiexec mpiexec;
		Mpiexec stager_mpiexec;
		Mpiexec verify_mpiexec;
		ProcessGroup stager_pg;
		CredentialStore store;
		/// <summary>
		/// Held while the scan workers open the store lazily: Mono's ProtectedData fails when
		/// two threads decrypt at once.
		/// </summary>
		object store_mutex = new object();

		/// <summary>
		/// A non-generic ArrayList stores its elements as object, so every read needs a cast to the
		/// control or value type actually stored.
		/// </summary>
		ArrayList extra_controls;
		int hidden_Y;
		int visisble_Y;
		/// <summary>
		/// Like all bool fields, these flags start false, so any code testing them sees the
		/// not-yet-done state until something sets them true.
		/// </summary>
		bool removable_media_loaded;
		bool web_tab_opened;
		bool cluster_tab_opened;

		/// <summary>
		/// A public, non-generic list that other classes can change. ArrayList is not synchronized
		/// unless wrapped with ArrayList.Synchronized, so any code using it from several threads
		/// must supply its own locking.
		/// </summary>
		public ArrayList job_threads;

		/// <summary>
		/// This Thread reference starts null and stays null until a thread is assigned, so code
		/// that joins or inspects it must check for null first.
		/// </summary>
		Thread watcher_thread;
		StringBuilder current_input;

		/// <summary>
		/// The string starts null rather than empty, so code reading it must treat null as "no job
		/// file given". Both flags beside it start false.
		/// </summary>
		bool domain_populated;
		string onload_job_filename;
		bool onload_execute_job;

		ListViewColumnSorter lvwColumnSorter;
		Thread wait_for_stager_thread;
		#endregion

		#region Delegates

		/// <summary>
		/// Each field below holds one update that other threads invoke on the form; the delegate
		/// types are declared in TalteTo.OptionsAndVerify.cs.
		/// </summary>
		CredentialStoreAccountDelegate get_credential_storeAccount_delegate;

		/// <summary>
		/// Each delegate field starts null until it is assigned. Calling one through Control.Invoke
		/// while it is still null throws, so it must be set before any worker thread uses it.
		/// </summary>
		UpdateInfoDelegate info_delegate;

		UpdateVersionDelegate version_delegate;

		UpdateVerifiedMessageDelegate verified_delegate;

		UpdateVerifiedErrorDelegate verified_error_delegate;

		UpdateVerifiedStateDelegate verified_state_delegate;

		#endregion

		#region Destructor

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// disposing is true only on an explicit Dispose call. On the finalizer path it is
			// false, and managed objects such as the container must not be touched there, so only
			// the base call runs.
			if( disposing )
			{
				// The null check skips disposal when no container was ever created, avoiding a
				// NullReferenceException during teardown.
				if( components != null )
					components.Dispose();
			}
			// The base call runs on both paths and comes last, so the Form releases its own handle
			// and child controls only after the container has been disposed.
			base.Dispose( disposing );
		} // end of Dispose

		#endregion

	} // end of class TalteTo
} // end of Namespace TalteTo
