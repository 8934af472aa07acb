/*
 * Runs TalteTo's main window through Gui, which starts the program in its own GuiHost process and
 * reaches the form's fields and handlers by reflection over remoting. Each test makes a UserHome,
 * starts a window in it with Gui.Start, sets controls with Set, fires handlers with Call or
 * ClickAsync, and reads results with Get, WaitFor, Hosts, MessageBoxText or Verified. Disposing
 * the Gui at the end of each using block presses Break, waits for Execute to be enabled again and
 * closes the window the user's way, so its settings are written. Handlers that show a modal dialog
 * go through ClickAsync, so the test can go on to fill in or read that dialog.
 */
using System;
using System.IO;
using Xunit;

namespace PrilaBex.Tests
{
    /// <summary>
    /// The jobs of TalteTo's tabs, through the form's own code (under Xvfb).
    /// </summary>
    // One window at a time, so that a job's timing doesn't depend on how many others run.
    [Collection("GUI")]
    public class GuiTests
    {
        /// <summary>
        /// Polls up to 100 times, 100 ms apart (about ten seconds), then sleeps 200 ms more so the
        /// writer can finish after the file appears. It never fails: if the file never shows up,
        /// the read that follows is what throws.
        /// </summary>
        static void WaitForFile(string file)
        {
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                System.Threading.Thread.Sleep(100);
            System.Threading.Thread.Sleep(200);
        }

        /// <summary>
        /// The same bin folder that Gui.Start hands to GuiHost as the place TalteTo.exe runs from.
        /// </summary>
        static string Mpiexec { get { return Path.Combine(UserHome.Bin, "mpiexec.exe"); } }

        /// <summary>
        /// The shared setup of the tests that run a command. The caller owns the returned Gui and
        /// must dispose it.
        /// </summary>
        static Gui Job(UserHome home, string app, int n)
        {
            Gui gui = Gui.Start(home);
            gui.Set("app_comboBox", "Text", app);
            // Cast to decimal because NumericUpDown.Value is a decimal, and reflection's SetValue
            // does not convert a boxed int to one.
            gui.Set("numericUpDown", "Value", (decimal)n);
            gui.Set("localonly_checkBox", "Checked", true);
            return gui;
        }

        [Fact]
        public void WindowOpensOnItsTabs()
        {
            using (UserHome home = new UserHome())
            using (Gui gui = Gui.Start(home))
            {
                // "this" makes Get read the form itself rather than one of its fields.
                Assert.Equal("PrilaBex " + Session.Version, gui.Get("this", "Text"));
                // Later tests select tabs 2, 3 and 4 by index, so they depend on this tab count
                // and order.
                Assert.Equal(5, gui.Get("tabControl", "TabCount"));
                Assert.Equal("Mpiexec", gui.Get("mpiexec_tabPage", "Text"));
                Assert.Equal("Web", gui.Get("web_tabPage", "Text"));
            }
        }

        [Fact]
        public void SettingsAreSavedOnCloseAndRestoredAtTheNextStart()
        {
            using (UserHome home = new UserHome())
            {
                // Disposing this first Gui closes the window through Gui.Close, which saves the
                // settings before the file check and the second start.
                using (Gui gui = Gui.Start(home))
                {
                    gui.Set("app_comboBox", "Text", "cpi.exe");
                    gui.Set("numericUpDown", "Value", 3m);
                    gui.Set("exitcodes_checkBox", "Checked", true);
                }
                // Under Mono the current user's registry is kept as files under the home, here the
                // private one, with the key path in lower case.
                Assert.True(File.Exists(Path.Combine(home.Dir, ".mono/registry/CurrentUser/software/pelritor/prilabex/values.xml")));
                using (Gui gui = Gui.Start(home))
                {
                    Assert.Equal("cpi.exe", gui.Get("app_comboBox", "Text"));
                    // 3m rather than 3, because a boxed int would not equal the decimal that Get
                    // returns.
                    Assert.Equal(3m, gui.Get("numericUpDown", "Value"));
                    Assert.Equal(true, gui.Get("exitcodes_checkBox", "Checked"));
                }
            }
        }

        [Fact]
        public void ExecuteShowsTheRanksOutput()
        {
            using (UserHome home = UserHome.WithStore())
            using (Gui gui = Job(home, Mpiexec + " -version", 2))
            {
                // Call returns once the handler returns, but the job keeps running, so the test
                // waits for Execute to be enabled again.
                gui.Call("execute_button_Click");
                gui.WaitFor("execute_button", "Enabled", "True", 60);
                string output = (string)gui.Get("output_richTextBox", "Text");
                // Splitting on the version and subtracting one counts its occurrences. With two
                // ranks each printing it once, "a V b V c" splits into 3 parts, and 3 - 1 = 2.
                Assert.Equal(2, output.Split(new string[] { Session.Version }, StringSplitOptions.None).Length - 1);
            }
        }

        [Fact]
        public void TypedInputReachesRankZero()
        {
            using (UserHome home = UserHome.WithStore())
            using (Gui gui = Job(home, "/bin/sh -c \"echo ready; read line; echo got $line\"", 1))
            {
                // Each character goes through the box's KeyPress handler, with '\r' as Enter. This
                // line is typed before any job runs; sh reads one line, so "got hello" can only
                // appear if this earlier text never reached the job.
                gui.Type("before the job\r");
                gui.Call("execute_button_Click");
                // Waiting for "ready" ensures the shell is running before "hello" is typed.
                gui.WaitFor("output_richTextBox", "Text", "ready", 60);
                gui.Type("hello\r");
                gui.WaitFor("output_richTextBox", "Text", "got hello", 30);
            }
        }

        [Fact]
        public void BreakEndsARunningJob()
        {
            using (UserHome home = UserHome.WithStore())
            using (Gui gui = Job(home, "/bin/sh -c \"echo started; exec sleep 60\"", 1))
            {
                gui.Call("execute_button_Click");
                gui.WaitFor("output_richTextBox", "Text", "started", 60);
                gui.Call("break_button_Click");
                gui.WaitFor("execute_button", "Enabled", "True", 20);
            }
        }

        [Fact]
        public void ExitCodesArePrintedWhenTicked()
        {
            using (UserHome home = UserHome.WithStore())
            using (Gui gui = Job(home, "/bin/sh -c \"exit 3\"", 1))
            {
                gui.Set("exitcodes_checkBox", "Checked", true);
                gui.Call("execute_button_Click");
                gui.WaitFor("execute_button", "Enabled", "True", 60);
                // Rank 0, a non-blank word, then the exit code 3.
                Assert.Matches(@"0: \S+: 3", (string)gui.Get("output_richTextBox", "Text"));
            }
        }

        [Fact]
        public void SaveJobAndLoadJob()
        {
            using (UserHome home = new UserHome())
            using (Gui gui = Gui.Start(home))
            {
                gui.Set("app_comboBox", "Text", "cpi.exe 100");
                gui.Set("numericUpDown", "Value", 4m);
                gui.Set("localonly_checkBox", "Checked", true);
                string file = Path.Combine(home.Dir, "job.txt");
                // ClickAsync returns while the save dialog is open. FileDialog then types the path
                // into Mono's file dialog and accepts it.
                gui.ClickAsync("save_job_button_Click");
                gui.FileDialog(file);
                WaitForFile(file);
                Assert.Contains("exe cpi.exe 100", File.ReadAllText(file));
                gui.Set("app_comboBox", "Text", "other.exe");
                gui.Set("localonly_checkBox", "Checked", false);
                gui.ClickAsync("load_job_button_Click");
                gui.FileDialog(file);
                // FileDialog returns before the load handler runs, so the tick coming back is the
                // sign that loading is done before the other fields are read.
                gui.WaitFor("localonly_checkBox", "Checked", "True", 10);
                Assert.Equal("cpi.exe 100", gui.Get("app_comboBox", "Text"));
                Assert.Equal(4m, gui.Get("numericUpDown", "Value"));
            }
        }

        [Fact]
        public void AJobFileGivenWithExecuteRunsAtStart()
        {
            using (UserHome home = UserHome.WithStore())
            {
                string file = Path.Combine(home.Dir, "job.txt");
                    // The same exe, n and localonly keys that a saved job file holds.
                    File.WriteAllText(file, "exe " + Mpiexec + " -version\nn 1\nlocalonly yes\n");
                // The file and "/execute" reach TalteTo's Main as its command-line arguments
                // through Gui.Start's params.
                using (Gui gui = Gui.Start(home, file, "/execute"))
                    gui.WaitFor("output_richTextBox", "Text", Session.Version, 60);
            }
        }

        [Fact]
        public void AnEmptyApplicationFieldGetsTheCodesMessage()
        {
            using (UserHome home = new UserHome())
            using (Gui gui = Gui.Start(home))
            {
                // The handler shows a modal message box, so it runs asynchronously. MessageBoxText
                // waits up to 10 seconds for it, reads its text and closes it.
                gui.ClickAsync("execute_button_Click");
                Assert.Equal("Please enter the path to an executable before executing a job.", gui.MessageBoxText(10));
                Assert.Equal(true, gui.Get("execute_button", "Enabled"));
            }
        }

        [Fact]
        public void DomainListAndGetHostNames()
        {
            using (UserHome home = new UserHome())
            using (Gui gui = Gui.Start(home))
            {
                gui.Call("domain_comboBox_DropDown");
                Assert.Equal(Environment.UserDomainName, gui.Get("domain_comboBox", "Text"));
                gui.Call("get_hosts_button_Click");
                // Hosts lists rows as NAME:image; the form shows names in upper case and the new
                // row has image 0.
                Assert.Contains(Environment.MachineName.ToUpper() + ":0", gui.Hosts());
            }
        }

        [Fact]
        public void ResetAndClearHosts()
        {
            using (UserHome home = new UserHome())
            using (Gui gui = Gui.Start(home))
            {
                gui.Set("one_host_textBox", "Text", "hosta");
                gui.Call("one_host_button_Click");
                // Setting row 0's image to 1 gives Reset something to undo: it is expected back at
                // 0.
                gui.SetHostImage(0, 1);
                gui.Call("reset_hosts_button_Click");
                Assert.Equal("HOSTA:0", gui.Hosts());
                gui.Call("clear_hosts_button_Click");
                Assert.Equal("", gui.Hosts());
            }
        }

        [Fact]
        public void ContextMenuSendsHostsToTheMpiexecTabAndRemovesThem()
        {
            using (UserHome home = new UserHome())
            using (Gui gui = Gui.Start(home))
            {
                gui.Set("tabControl", "SelectedIndex", 2);
                gui.Call("clear_hosts_button_Click");
                foreach (string host in new string[] { "hosta", "hostb", "hostc" })
                {
                    gui.Set("one_host_textBox", "Text", host);
                    gui.Call("one_host_button_Click");
                }
                // Selects rows 0 and 2. The Opening handler decides from the selection whether
                // Remove is enabled.
                gui.SelectHosts(0, 2);
                gui.ContextMenuOpening();
                Assert.Equal(true, gui.Get("removeToolStripMenuItem", "Enabled"));
                gui.Call("sendTompiexecTabToolStripMenuItem_Click");
                // The two selected names, joined with a space, in list order.
                Assert.Equal("HOSTA HOSTC", gui.Get("hosts_textBox", "Text"));
                // Get follows the dotted path, so this reads the Text of the tab now selected.
                Assert.Equal("Mpiexec", gui.Get("tabControl", "SelectedTab.Text"));
                gui.Call("removeToolStripMenuItem_Click");
                // Remove drops the selected rows and leaves the middle one.
                Assert.Equal("HOSTB:0", gui.Hosts());
            }
        }

        [Fact]
        public void SaveListAndLoadList()
        {
            using (UserHome home = new UserHome())
            using (Gui gui = Gui.Start(home))
            {
                string file = Path.Combine(home.Dir, "hosts.xml");
                gui.Set("one_host_textBox", "Text", "hosta");
                gui.Call("one_host_button_Click");
                gui.Set("one_host_textBox", "Text", "hostb");
                gui.Call("one_host_button_Click");
                // The changed image on row 1 goes into the saved list along with both names.
                gui.SetHostImage(1, 1);
                gui.ClickAsync("save_list_button_Click");
                gui.FileDialog(file);
                WaitForFile(file);
                Assert.Contains("<No>", File.ReadAllText(file));
                gui.Call("clear_hosts_button_Click");
                gui.ClickAsync("load_list_button_Click");
                gui.FileDialog(file);
                // Count is compared as text, and it is waited for because the load handler runs
                // after FileDialog returns.
                gui.WaitFor("hosts_listView", "Items.Count", "2", 10);
            }
        }

        [Fact]
        public void SortingByAColumn()
        {
            using (UserHome home = new UserHome())
            using (Gui gui = Gui.Start(home))
            {
                gui.Set("tabControl", "SelectedIndex", 2);
                gui.Call("clear_hosts_button_Click");
                // Added out of order, so both sort directions differ from the insertion order.
                foreach (string host in new string[] { "hostb", "hostc", "hosta" })
                {
                    gui.Set("one_host_textBox", "Text", host);
                    gui.Call("one_host_button_Click");
                }
                // The first click on column 0 sorts ascending; a second click on the same column
                // reverses it.
                gui.ColumnClick(0);
                Assert.Equal("HOSTA:0 HOSTB:0 HOSTC:0", gui.Hosts());
                gui.ColumnClick(0);
                Assert.Equal("HOSTC:0 HOSTB:0 HOSTA:0", gui.Hosts());
            }
        }

        [Fact]
        public void VerifyColoursTheRowsOfATwoRankJob()
        {
            using (UserHome home = UserHome.WithStore())
            using (Gui gui = Job(home, Mpiexec, 2))
            {
                gui.Set("tabControl", "SelectedIndex", 3);
                gui.Call("verify_job_button_Click");
                // Verified waits until there is more than one row and none is INDETERMINATE or
                // VERIFICATION_PENDING. States leaves out the last row, so two ranks give two
                // states, followed by row 0's details.
                string verified = gui.Verified(60);
                Assert.StartsWith("GOOD GOOD\n", verified);
                Assert.Contains("Command line:", verified);
            }
        }

        [Fact]
        public void VerifyShowsAMissingProgramAsFailed()
        {
            using (UserHome home = UserHome.WithStore())
            using (Gui gui = Job(home, "/no/such/program.exe", 1))
            {
                gui.Set("tabControl", "SelectedIndex", 3);
                gui.Call("verify_job_button_Click");
                string verified = gui.Verified(60);
                // One rank gives one state; the details of row 0 carry the form's reason.
                Assert.StartsWith("BAD\n", verified);
                Assert.Contains("Path not found", verified);
            }
        }

        [Fact]
        public void WebTabUrlBoxBackAndForward()
        {
            using (UserHome home = new UserHome())
            using (Gui gui = Gui.Start(home))
            {
                gui.Set("tabControl", "SelectedIndex", 4);
                gui.Set("url_textBox", "Text", "about:blank");
                // The Return key-up in the URL box navigates there; back and forward then have to
                // land on the same page.
                gui.KeyUp("url_textBox_KeyUp", System.Windows.Forms.Keys.Return);
                gui.Call("back_button_Click");
                gui.Call("forward_button_Click");
                Assert.Equal("about:blank", gui.Get("url_textBox", "Text"));
            }
        }

        [Fact]
        public void JumpshotStartsTheViewerOnTheLogOfTheApplication()
        {
            using (UserHome home = new UserHome())
            using (Gui gui = Gui.Start(home))
            {
                string app = Path.Combine(home.Dir, "cpi.exe");
                // An empty log file named after the application, so that ticking the log box
                // enables the Jumpshot button.
                File.WriteAllText(app + ".clog2", "");
                gui.Set("app_comboBox", "Text", app);
                gui.Set("log_checkBox", "Checked", true);
                Assert.Equal(true, gui.Get("jumpshot_button", "Enabled"));
                gui.Call("jumpshot_button_Click");
                // MessageBoxShown looks once and does not wait, so it only sees a box already open
                // when the handler returns.
                Assert.False(gui.MessageBoxShown());
            }
        }
    }
}
