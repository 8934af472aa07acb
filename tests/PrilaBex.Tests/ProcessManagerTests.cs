/*
 * Runs jobs with mpiexec -localonly, which uses the per-user manager PelritorPM.exe, and checks
 * what the ranks print and the exit codes mpiexec returns. Most tests write a small shell program
 * into the home with UserHome.WithStore and run it. Each rank prints back its rank, arguments,
 * environment or working directory, so every option shows up in the output. The last test talks to
 * the manager directly over inherited pipe handles with ClientSession. It follows the message
 * order the manager expects: host_info, then launch_info before a launch, then quit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PrilaBex.Tests
{
    /// <summary>
    /// mpiexec -localonly with the per-user manager PelritorPM.exe /public_key, run as a user does.
    /// </summary>
    public class ProcessManagerTests
    {
        // A program that prints its rank, arguments, FOO and working directory, and exits with EXITCODE.
        const string ArgsScript = "#!/bin/sh\necho \"rank=$PMI_RANK args=$* foo=$FOO pwd=$(pwd)\"\nexit ${EXITCODE:-0}\n";

        [Fact]
        public void LocalonlyHostname()
        {
            using (UserHome home = UserHome.WithStore())
            {
                // Each of the two ranks runs hostname, so the machine name must appear exactly
                // twice. For example, output "h\nh\n" split on "h" gives three pieces, so the
                // count is 2.
                string output = home.Run("mpiexec.exe", "-localonly 2 hostname", seconds: 30);
                Assert.Equal(0, home.ExitCode);
                Assert.Equal(2, output.Split(new[] { Environment.MachineName }, StringSplitOptions.None).Length - 1);
            }
        }

        [Fact]
        public void RanksPrintArgumentsAndRank()
        {
            using (UserHome home = UserHome.WithStore(ArgsScript))
            {
                // The script echoes $*, which joins all arguments with single spaces. The check
                // therefore shows the words "a b c" arrive, not how they were split into
                // arguments.
                string output = home.Run("mpiexec.exe", "-n 3 -localonly " + Path.Combine(home.Dir, "prog.sh") + " a \"b c\"", seconds: 30);
                Assert.Equal(0, home.ExitCode);
                for (int rank = 0; rank < 3; rank++)
                    Assert.Contains("rank=" + rank + " args=a b c", output);
            }
        }

        [Fact]
        public void EnvWdirAndExitCodes()
        {
            using (UserHome home = UserHome.WithStore(ArgsScript))
            {
                // EXITCODE makes every rank exit with 3, and mpiexec must pass that on as its own
                // exit code. -exitcodes adds one "rank: host: code" line per rank. No program
                // arguments are given, so "args=" is empty.
                string output = home.Run("mpiexec.exe", "-localonly 2 -env FOO bar -env EXITCODE 3 -wdir /tmp -exitcodes " + Path.Combine(home.Dir, "prog.sh"), seconds: 30);
                Assert.Equal(3, home.ExitCode);
                Assert.Contains("rank=1 args= foo=bar pwd=/tmp", output);
                Assert.Contains("0: " + Environment.MachineName + ": 3", output);
                Assert.Contains("1: " + Environment.MachineName + ": 3", output);
            }
        }

        [Fact]
        public void EnvReplacesAnInheritedVariable()
        {
            using (UserHome home = UserHome.WithStore("#!/bin/sh\necho \"home=$HOME\"\n"))
            {
                // The inherited HOME is overridden by -env, so the rank sees /tmp.
                Assert.Contains("home=/tmp", home.Run("mpiexec.exe", "-localonly 1 -env HOME /tmp " + Path.Combine(home.Dir, "prog.sh"), seconds: 30));
                Assert.Equal(0, home.ExitCode);
                // the manager's own PMI_WHOST, as in a job started from a rank of another job
                Assert.Contains("home=", home.Run("/usr/bin/env", "PMI_WHOST=elsewhere mono " + Path.Combine(UserHome.Bin, "mpiexec.exe") + " -localonly 1 " + Path.Combine(home.Dir, "prog.sh"), seconds: 30, exe_path: true));
                Assert.Equal(0, home.ExitCode);
            }
        }

        [Fact]
        public void GenvlistPassesTheCurrentValues()
        {
            using (UserHome home = UserHome.WithStore(ArgsScript))
            {
                // FOO and EXITCODE exist only in mpiexec's environment here. -genvlist must copy
                // their current values to the rank, which the printed foo=bar and exit code 3
                // show.
                string output = home.Run("/usr/bin/env", "FOO=bar EXITCODE=3 mono " + Path.Combine(UserHome.Bin, "mpiexec.exe") + " -genvlist FOO,EXITCODE -localonly 1 " + Path.Combine(home.Dir, "prog.sh"), seconds: 30, exe_path: true);
                Assert.Contains("rank=0 args= foo=bar", output);
                Assert.Equal(3, home.ExitCode);
            }
        }

        [Fact]
        public void TimeoutKillsASleepingProgram()
        {
            using (UserHome home = UserHome.WithStore())
            {
                Stopwatch watch = Stopwatch.StartNew();
                // The run limit of 20 seconds is below the 30-second sleep. So only mpiexec's
                // 2-second timeout can let this finish normally.
                string output = home.Run("mpiexec.exe", "-localonly 1 -timeout 2 /bin/sleep 30", seconds: 20);
                // Under 15 seconds means the program was killed well before its sleep would have
                // ended. The output is shown if the check fails.
                Assert.True(watch.Elapsed.TotalSeconds < 15, output);
                Assert.Contains("Timeout of 2 seconds expired", output);
                Assert.NotEqual(0, home.ExitCode);
            }
        }

        [Fact]
        public void StdinReachesRankZero()
        {
            using (UserHome home = UserHome.WithStore("#!/bin/sh\nread line\necho \"got: $line\"\n"))
            {
                // The input text is given to mpiexec's standard input and must be forwarded to
                // rank 0, whose script reads one line.
                string output = home.Run("mpiexec.exe", "-localonly 1 " + Path.Combine(home.Dir, "prog.sh"), "hello there\n", seconds: 30);
                Assert.Contains("got: hello there", output);
                Assert.Equal(0, home.ExitCode);
            }
        }

        [Fact]
        public void InputTypedAtATerminalReachesRankZero()
        {
            using (UserHome home = UserHome.WithStore("#!/bin/sh\nread line\necho \"got: $line\"\n"))
            {
                // The same forwarding, with the line typed at a terminal rather than piped in.
                Assert.Contains("got: typed one", home.RunInTerminal("mpiexec.exe", "-localonly 1 " + Path.Combine(home.Dir, "prog.sh"), "typed one\n", 30));
            }
        }

        [Fact]
        public void ConfigfileWithTwoLines()
        {
            using (UserHome home = UserHome.WithStore(ArgsScript))
            {
                string prog = Path.Combine(home.Dir, "prog.sh");
                // Each line of the config file adds one rank with its own argument. Ranks are
                // numbered in file order, so "first" is rank 0 and "second" is rank 1.
                File.WriteAllText(Path.Combine(home.Dir, "job.txt"), "-localonly -n 1 " + prog + " first\n-n 1 " + prog + " second\n");
                string output = home.Run("mpiexec.exe", "-configfile job.txt", seconds: 30);
                Assert.Contains("rank=0 args=first", output);
                Assert.Contains("rank=1 args=second", output);
                Assert.Equal(0, home.ExitCode);
            }
        }

        [Fact]
        public void MissingProgramReportsTheLaunchFailure()
        {
            using (UserHome home = UserHome.WithStore())
            {
                string output = home.Run("mpiexec.exe", "-localonly 1 no_such_program_here", seconds: 20);
                Assert.Contains("launch failed:", output);
                Assert.NotEqual(0, home.ExitCode);
                // not the hostname on PATH
                Assert.Contains("launch failed: ApplicationName='/no/such/dir/hostname'", home.Run("mpiexec.exe", "-localonly 1 /no/such/dir/hostname", seconds: 20));
                // A relative path containing a slash is also not looked up on PATH. It is reported
                // as a missing file instead.
                Assert.Contains("The specified file does not exist: no/such/hostname", home.Run("mpiexec.exe", "-localonly 1 no/such/hostname", seconds: 20));
            }
        }

        /// <summary>
        /// The manager over pipe handles (3 and 4, here the shell's stdin and stdout): the port
        /// comes back on the pipe, host_info is answered although WMI is missing here, launch_info
        /// checks the launch that follows it, and quit is answered and ends the manager.
        /// </summary>
        [Fact]
        public void ManagerOverPipeHandlesAnswersInfoAndQuit()
        {
            using (UserHome home = new UserHome())
            {
                SecurityKeys keys = new SecurityKeys();
                keys.CreateKeys();
                // The shell duplicates its stdin to handle 3 and its stdout to handle 4, then
                // execs mono in its place. pm is then the manager itself, and it talks over the
                // test's own pipes.
                Process pm = home.Start("/bin/sh", "-c \"exec mono '" + Path.Combine(UserHome.Bin, "PelritorPM.exe") + "' /public_key 3 4 3<&0 4>&1\"", exe_path: true);
                try
                {
                    // The public key goes in as Base64 of its UTF-16 bytes on one line. Stdin is
                    // then closed, so the manager sees the end of that input.
                    pm.StandardInput.WriteLine(Convert.ToBase64String(Encoding.Unicode.GetBytes(keys.PublicKey)));
                    pm.StandardInput.Close();
                    // The conversation runs on a task so that a manager that never answers fails
                    // the 20-second wait instead of hanging the test.
                    Task<LaunchInfoMessage> talk = Task.Run(() =>
                    {
                        // The manager's first line on the pipe is the port for ClientSession to
                        // connect to.
                        ClientSession session = new ClientSession(Convert.ToInt32(pm.StandardOutput.ReadLine()), keys);
                        session.SendMessage(new InfoRequestMessage("host_info"));
                        Assert.Equal(Session.Version, ((HostInfoMessage)session.NextMessage()).Info.Version);
                        // launch_info is requested before the launch it reports on. The
                        // LaunchInfoMessage that comes back names the executable and folder that
                        // could not be used.
                        session.SendMessage(new InfoRequestMessage("launch_info"));
                        LaunchMessage launch = new LaunchMessage();
                        launch.exe = "no_such_program_here";
                        launch.dir = "/no/such/dir";
                        session.SendMessage(launch);
                        LaunchInfoMessage info = (LaunchInfoMessage)session.NextMessage();
                        session.SendMessage(new QuitMessage());
                        // The answer to quit is read before waiting for exit, so the manager can
                        // finish sending before it ends.
                        session.NextMessage();
                        return info;
                    });
                    Assert.True(talk.Wait(20000));
                    Assert.Equal("no_such_program_here", talk.Result.bad_exe_path);
                    Assert.Equal("/no/such/dir", talk.Result.bad_wdir);
                    Assert.True(pm.WaitForExit(10000));
                }
                finally
                {
                    // A manager that is still running after a failed assertion is killed, so it
                    // does not outlive the test.
                    if (!pm.HasExited)
                        pm.Kill();
                }
            }
        }
    }
}
