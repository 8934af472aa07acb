/*
 * Runs jobs through the manager service listening on Session.DefaultPort of this host. The manager
 * is started either as PelritorPM /start or under mono-service. WithManager starts it, waits until
 * the port accepts a connection, runs the test body and stops the manager again. Home builds the
 * shared setup for every test: a store, a rank-printing script and a pwd.txt account file, with
 * the account optionally added to the store. The tests then cover prompts, password files, the
 * GUI's cluster tab, versions, key rejection and the ways the service is stopped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace PrilaBex.Tests
{
    /// <summary>
    /// Jobs through the manager service on Session.DefaultPort (PelritorPM /start or mono-service)
    /// on this host. The port is fixed, so these tests share one class and never run at once.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// Each rank prints only its PMI_RANK, so the tests can count ranks in the output.
        /// </summary>
        const string RankScript = "#!/bin/sh\necho \"rank=$PMI_RANK\"\n";

        /// <summary>
        /// A home with a registry store, prog.sh and, with account, the account acct in the store.
        /// </summary>
        static UserHome Home(bool account = false)
        {
            UserHome home = UserHome.WithStore(RankScript);
            // pwd.txt holds the account on the first line and the password on the second. The
            // -pwdfile tests read it from there.
            File.WriteAllText(Path.Combine(home.Dir, "pwd.txt"), "acct\npw\n");
            if (account)
                home.AddAccount();
            return home;
        }

        /// <summary>
        /// Runs job with the manager started by start (PelritorPM /start unless given), ready on
        /// the port, and stops it whatever happens.
        /// </summary>
        static void WithManager(UserHome home, Action job, Func<Process> start = null)
        {
            // A caller that must keep the Process, for example to signal or wait on it, passes its
            // own start function.
            Process pm = start != null ? start() : home.Start("PelritorPM.exe", "/start");
            try
            {
                // Connection attempts are 100 ms apart, about ten seconds in all. The loop fails
                // at once if the manager process has already exited.
                for (int i = 0; ; i++)
                {
                    try
                    {
                        // A connection that opens is closed straight away; it only shows the
                        // manager is listening.
                        new TcpClient("localhost", Session.DefaultPort).Close();
                        break;
                    }
                    catch (SocketException)
                    {
                        Assert.False(pm.HasExited || i > 100, "the manager did not start");
                        Thread.Sleep(100);
                    }
                }
                job();
            }
            finally
            {
                if (!pm.HasExited)
                    pm.Kill();
                // The kill is followed by a wait so the old manager is gone before the next test
                // starts its own on the same port. An instance that a test has already stopped is
                // not killed again.
                pm.WaitForExit();
            }
        }

        [Fact]
        public void HostWithTheAccountTypedAtThePrompt()
        {
            using (UserHome home = Home())
                WithManager(home, () =>
                {
                    // Without an account in the store, mpiexec prompts "Account:" and the typed
                    // account and password are used for both ranks.
                    string output = home.RunInTerminal("mpiexec.exe", "-n 2 -host localhost " + Path.Combine(home.Dir, "prog.sh"), "acct\npw\n", 30);
                    Assert.Contains("Account:", output);
                    Assert.Contains("rank=0", output);
                    Assert.Contains("rank=1", output);
                    Assert.Equal(0, home.ExitCode);
                });
        }

        [Fact]
        public void HostsListWithPwdfile()
        {
            using (UserHome home = Home())
                WithManager(home, () =>
                {
                    // -hosts takes the host count and then a name and process count for each host.
                    // Here that is one rank on localhost and one on the machine's own name.
                    string output = home.Run("mpiexec.exe", "-hosts 2 localhost 1 " + Environment.MachineName + " 1 -pwdfile pwd.txt " + Path.Combine(home.Dir, "prog.sh"), seconds: 30);
                    Assert.Contains("rank=0", output);
                    Assert.Contains("rank=1", output);
                    Assert.Equal(0, home.ExitCode);
                });
        }

        [Fact]
        public void ClusterTabScansTheManagerAndAHostWithNone()
        {
            using (UserHome home = Home(account: true))
                WithManager(home, () =>
                {
                    using (Gui gui = Gui.Start(home))
                    {
                        // The GUI is driven by control and handler names. Tab index 2 is selected
                        // and the host list is cleared before the three hosts are added.
                        gui.Set("tabControl", "SelectedIndex", 2);
                        gui.Call("clear_hosts_button_Click");
                        gui.Set("credential_comboBox", "Text", "acct");
                        // one scan of all three: its threads open the store at the same time
                        foreach (string host in new string[] { "localhost", "nosuchhost.invalid", Environment.MachineName })
                        {
                            gui.Set("one_host_textBox", "Text", host);
                            gui.Call("one_host_button_Click");
                        }
                        gui.Call("scan_hosts_button_Click");
                        gui.WaitFor("scan_hosts_button", "Enabled", "True", 30);
                        // Hosts with a manager are listed upper-cased, and the unresolvable one
                        // keeps its name as typed.
                        Assert.Equal("LOCALHOST:2 nosuchhost.invalid:1 " + Environment.MachineName.ToUpper() + ":2", gui.Hosts());
                        // Columns 1 and 4 of the first row hold the manager's version and the
                        // host's processor count.
                        Assert.Equal(Session.Version, gui.HostColumn(0, 1));
                        Assert.Equal(Environment.ProcessorCount.ToString(), gui.HostColumn(0, 4));
                        gui.SelectHosts(0);
                        gui.Call("hosts_listView_Click");
                        Assert.Contains("PrilaBex: " + Session.Version, (string)gui.Get("hostinfo_richTextBox", "Text"));
                        Assert.Equal("LOCALHOST", gui.Get("hostname_label", "Text"));
                        gui.SelectHosts(1);
                        gui.Call("hosts_listView_Click");
                        // Selecting the host without a manager shows this text instead of host
                        // details.
                        Assert.Equal("PrilaBex not installed", gui.Get("hostinfo_richTextBox", "Text"));
                    }
                });
        }

        [Fact]
        public void ValidateThroughTheService()
        {
            using (UserHome home = Home())
                WithManager(home, () =>
                {
                    string output = home.Run("mpiexec.exe", "-validate -n 2 -host localhost -pwdfile pwd.txt /bin/hostname", seconds: 30);
                    // -validate prints the command line once per rank instead of running it, so
                    // two ranks give two occurrences.
                    Assert.Equal(2, output.Split(new string[] { "Command line: /bin/hostname" }, StringSplitOptions.None).Length - 1);
                    Assert.Equal(0, home.ExitCode);
                });
        }

        [Fact]
        public void UserAccountOfTheStore()
        {
            using (UserHome home = Home(true))
                WithManager(home, () =>
                {
                    // The store holds "acct", and -user ACCT still finds it, so the lookup shown
                    // here does not depend on case.
                    Assert.Contains("rank=0", home.Run("mpiexec.exe", "-n 1 -host localhost -user ACCT " + Path.Combine(home.Dir, "prog.sh"), seconds: 30));
                    Assert.Equal(0, home.ExitCode);
                    // An account missing from the store fails before launch and names the account
                    // in the message.
                    Assert.Contains("account not found in the Credential Store: other", home.Run("mpiexec.exe", "-n 1 -host localhost -user other hostname", seconds: 30));
                    Assert.NotEqual(0, home.ExitCode);
                });
        }

        [Fact]
        public void NopromptWithoutAnAccount()
        {
            // No manager is started: with -noprompt and no account given, mpiexec must stop with
            // an error before it gets to run anything.
            using (UserHome home = Home())
            {
                string output = home.Run("mpiexec.exe", "-n 1 -host localhost -noprompt hostname", seconds: 30);
                Assert.Contains("a user account and password must be provided", output);
                Assert.NotEqual(0, home.ExitCode);
            }
        }

        /// <summary>
        /// -localroot runs rank 0 through the local manager; -map is made and unmapped by the
        /// managers without error.
        /// </summary>
        [Fact]
        public void LocalrootAndMap()
        {
            using (UserHome home = Home())
                WithManager(home, () =>
                {
                    string output = home.Run("mpiexec.exe", "-n 2 -host localhost -localroot -pwdfile pwd.txt -map z:/tmp " + Path.Combine(home.Dir, "prog.sh"), seconds: 30);
                    Assert.Contains("rank=0", output);
                    Assert.Contains("rank=1", output);
                    Assert.Equal(0, home.ExitCode);
                    // Manager logs are read from the home's .local/share/PrilaBex folder. None may
                    // report an error mapping the drive.
                    foreach (string log in Directory.GetFiles(Path.Combine(home.Dir, ".local", "share", "PrilaBex"), "*.log"))
                        Assert.DoesNotContain("Exception mapping drive", File.ReadAllText(log));
                });
        }

        [Fact]
        public void VersionOfTheManagerOrNone()
        {
            using (UserHome home = Home(true))
            {
                // With no manager listening, the version query reports an error and exits with
                // 255.
                Assert.StartsWith("ERROR: ", home.Run("mpiexec.exe", "-version localhost", seconds: 30));
                Assert.Equal(255, home.ExitCode);
                WithManager(home, () => Assert.Equal(Session.Version, home.Run("mpiexec.exe", "-version localhost", seconds: 30).Trim()));
            }
        }

        /// <summary>
        /// The GUI's version probe gets the version, and the service goes on serving.
        /// </summary>
        [Fact]
        public void VersionProbeLeavesTheServiceRunning()
        {
            using (UserHome home = Home(true))
                WithManager(home, () =>
                {
                    string version = null;
                    // Port -1 and a version variable make ClientSession only fetch the service's
                    // version. The mpiexec call afterwards shows the service still answers.
                    new ClientSession("localhost", -1, ref version);
                    Assert.Equal(Session.Version, version);
                    Assert.Equal(Session.Version, home.Run("mpiexec.exe", "-version localhost", seconds: 30).Trim());
                });
        }

        [Fact]
        public void RejectedKey()
        {
            using (UserHome home = Home())
                WithManager(home, () =>
                {
                    // With automatic key acceptance turned off, the manager refuses the client's
                    // unknown public key.
                    home.Run("manage_public_keys.exe", "/auto_keys false");
                    string output = home.Run("mpiexec.exe", "-n 1 -host localhost -pwdfile pwd.txt hostname", seconds: 30);
                    Assert.Contains("The public key was rejected by localhost", output);
                    Assert.NotEqual(0, home.ExitCode);
                });
        }

        [Fact]
        public void StopEndsTheStartInstance()
        {
            using (UserHome home = Home())
            {
                Process pm = null;
                WithManager(home, () =>
                {
                    home.Run("PelritorPM.exe", "/stop", seconds: 20);
                    Assert.True(pm.WaitForExit(10000));
                }, () => pm = home.Start("PelritorPM.exe", "/start"));
                // Once the /start instance has ended, a second /stop fails because the file it
                // looks for is gone.
                Assert.Contains("Could not find file", home.Run("PelritorPM.exe", "/stop", seconds: 20));
            }
        }

        [Fact]
        public void MonoServiceStartAndStop()
        {
            using (UserHome home = Home(true))
            {
                Process pm = null;
                WithManager(home, () =>
                {
                    Assert.Equal(Session.Version, home.Run("mpiexec.exe", "-version localhost", seconds: 30).Trim());
                    // a client that says nothing does not keep the stopped service alive
                    using (TcpClient idle = new TcpClient("localhost", Session.DefaultPort))
                    {
                        // TERM is sent while an idle client is still connected. The service must
                        // exit within ten seconds anyway.
                        home.Run("/bin/kill", "-TERM " + pm.Id, exe_path: true);
                        Assert.True(pm.WaitForExit(10000));
                    }
                }, () => pm = home.Start("/usr/bin/mono-service", "--no-daemon -l:" + Path.Combine(home.Dir, "pm.lock") + " " + Path.Combine(UserHome.Bin, "PelritorPM.exe"), true));
            }
        }

        [Fact]
        public void InstallutilRunsTheInstaller()
        {
            using (UserHome home = new UserHome())
            {
                // Mono's installutil takes an argument starting with '/' for an option.
                string output = home.Run("/bin/sh", "-c \"cd '" + UserHome.Bin + "' && mono /usr/lib/mono/4.5/installutil.exe PelritorPM.exe\"", exe_path: true);
                Assert.Equal(0, home.ExitCode);
                // The installer run by installutil writes OnCommitted to its output, and
                // installutil must exit with 0.
                Assert.Contains("OnCommitted", output);
            }
        }
    }
}
