/*
 * Tests that start PMI jobs the way a user does. Home builds a private home: it copies the output
 * folder into app/ and compiles a C# source (by default the embedded program) with mcs into
 * app/prog.exe. Each test then starts that program through mpiexec.exe -localonly, or directly
 * under mono, and checks the combined output and the exit code. The embedded program picks its
 * behaviour from its first argument, so one compiled program serves every test. Home has to run
 * before Mpiexec, which expects app/prog.exe. Every test holds its home in a using block.
 */
using System;
using System.IO;
using Xunit;

namespace PrilaBex.Tests
{
    /// <summary>
    /// PMI jobs run as a user runs them: programs compiled with mcs against PrilaBex.dll into the
    /// test's private dir (beside a copy of the output folder), started by mpiexec -localonly.
    /// </summary>
    public class PmiTests
    {
        // What a rank does is chosen by its first argument:
        //  smpd [prog]: the smpd PMI wire on PMI_HOST/PMI_PORT (init, dbput, barrier, dbget,
        //    finalize, done); rank 0 of the first job also spawns 2 ranks of prog (default itself).
        //  spawn [prog [path]]: PMI_Client; rank 0 spawns 2 ranks of prog (default itself), with
        //    path as the spawn's path key; spawnees print.
        //  singleton: started without mpiexec, spawns a sleep on this host, then aborts.
        //  abort: rank 1 aborts the job.  nofinalize: rank 1 exits without PMI_Finalize.
        //  queues: answers the launcher's queues and history requests on its active session.
        //  gui ARGS: the launcher as the GUI runs it, its Show Messages button pressed until the end.
        const string Program = @"
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PrilaBex;

class PmiModes
{
    static int Main(string[] args)
    {
        string prog = args.Length > 1 ? args[1] : Environment.GetCommandLineArgs()[0];
        if (args[0] == ""smpd"")
            return Smpd(prog);
        if (args[0] == ""gui"")
        {
            Mpiexec mpiexec = new Mpiexec();
            mpiexec.global_options.dir = Environment.CurrentDirectory;
            System.Collections.ArrayList nodes = mpiexec.ParseArgs(args[1].Split(' '));
            mpiexec.GetStore(nodes);
            ProcessGroup group = new ProcessGroup(mpiexec);
            group.StartGroup(nodes);
            Thread wait = new Thread(mpiexec.WaitForAllExit);
            wait.Start();
            while (!wait.Join(300))
                group.print_queues_event.Set();
            return 0;
        }
        PMI_Client pmi = new PMI_Client();
        ActivePMI_Client active = new ActivePMI_Client();
        active.Listen();
        bool spawned = pmi.Init(active);
        int rank = pmi.rank;
        if (spawned)
            Console.WriteLine(""spawnee {0} of {1}"", rank, pmi.size);
        else if (args[0] == ""spawn"" && rank == 0)
        {
            string[] errors = new string[2];
            PMI_Keyval[][] keyvals = null;
            if (args.Length > 2)
            {
                PMI_Keyval path = new PMI_Keyval();
                path.key = ""path"";
                path.val = args[2];
                keyvals = new PMI_Keyval[][] { new PMI_Keyval[] { path } };
            }
            pmi.Spawn_multiple(new string[] { prog }, new string[][] { new string[] { ""spawn"" } }, new int[] { 2 }, keyvals, null, errors, false);
            for (int i = 0; i < 2; i++)
                Console.WriteLine(""spawn error {0}: {1}"", i, errors[i] ?? ""none"");
        }
        if (args[0] == ""abort"" && rank == 1)
        {
            pmi.Abort(7, ""rank 1 gave up"");
            return 7;
        }
        if (args[0] == ""nofinalize"" && rank == 1)
            return 0;
        if (args[0] == ""singleton"")
        {
            PMI_Keyval local = new PMI_Keyval();
            local.key = ""localonly"";
            local.val = ""yes"";
            pmi.Spawn_multiple(new string[] { ""/bin/sleep"" }, new string[][] { new string[] { ""47.25"" } }, new int[] { 1 }, new PMI_Keyval[][] { new PMI_Keyval[] { local } }, null, new string[1], false);
            pmi.Abort(5, ""gave up"");
        }
        if (args[0] == ""abort"" || args[0] == ""nofinalize"")
            Thread.Sleep(30000);
        if (args[0] == ""queues"")
        {
            active.Accept();
            for (int i = 0; i < 2; i++)
            {
                ActiveMessage answer = new ActiveMessage();
                answer.active_type = ""result"";
                answer.name = ((ActiveMessage)active.session.NextMessage()).name;
                answer.data[""success""] = ""true"";
                answer.data[""data""] = answer.name + "" of rank "" + rank;
                pmi.SendMessage(answer);
            }
        }
        pmi.pmiFinalize();
        return 0;
    }

    static string Command(NetworkStream stream, string body)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(body + ""\0"");
        byte[] header = new byte[13];
        Encoding.ASCII.GetBytes(bytes.Length.ToString()).CopyTo(header, 0);
        stream.Write(header, 0, 13);
        stream.Write(bytes, 0, bytes.Length);
        if (body.StartsWith(""cmd=done""))
            return null;
        for (int n = 0; n < 13; n += stream.Read(header, n, 13 - n)) ;
        byte[] reply = new byte[int.Parse(Encoding.ASCII.GetString(header).TrimEnd('\0'))];
        for (int n = 0; n < reply.Length; n += stream.Read(reply, n, reply.Length - n)) ;
        return Encoding.ASCII.GetString(reply);
    }

    static int Smpd(string prog)
    {
        string kvs = Environment.GetEnvironmentVariable(""PMI_KVS"");
        string rank = Environment.GetEnvironmentVariable(""PMI_RANK"");
        string size = Environment.GetEnvironmentVariable(""PMI_SIZE"");
        NetworkStream s = new TcpClient(Environment.GetEnvironmentVariable(""PMI_HOST""), int.Parse(Environment.GetEnvironmentVariable(""PMI_PORT""))).GetStream();
        string id = "" src="" + rank + "" ctx_key=0 tag="";
        string job = Environment.GetEnvironmentVariable(""PMI_SPAWN"") == null ? ""job"" : ""spawnee"";
        Console.WriteLine(job + "" "" + Command(s, ""cmd=init name="" + kvs + "" key="" + rank + "" value="" + size + id + ""1""));
        Console.WriteLine(job + "" "" + Command(s, ""cmd=dbput name="" + kvs + "" key=k"" + rank + "" value=\""value of "" + rank + ""\"""" + id + ""2""));
        Console.WriteLine(job + "" "" + Command(s, ""cmd=barrier name="" + kvs + "" value="" + size + id + ""3""));
        Console.WriteLine(job + "" "" + Command(s, ""cmd=dbget name="" + kvs + "" key=k"" + (1 - int.Parse(rank)) + id + ""4""));
        if (job == ""job"" && rank == ""0"")
            Console.WriteLine(job + "" "" + Command(s, ""cmd=spawn ncmds=1 maxprocs=2 nkeyvals=0 npreput=0 cmd0="" + prog + "" argv0=smpd"" + id + ""5""));
        Console.WriteLine(job + "" "" + Command(s, ""cmd=finalize name="" + kvs + "" key="" + rank + id + ""6""));
        Command(s, ""cmd=done"" + id + ""7"");
        return 0;
    }
}
";

        /// <summary>
        /// mpiexec names this machine in each rank's exit line ("rank: host: code"); the singleton
        /// test expects localhost there instead.
        /// </summary>
        static readonly string Host = Environment.MachineName;

        /// <summary>
        /// A home with a key store and the output folder copied to Dir/app, where source (the
        /// program above when null) is compiled to app/prog.exe.
        /// </summary>
        static UserHome Home(string source = null)
        {
            // The home's key store holds the account that AddAccount adds, which the singleton
            // test spawns with.
            UserHome home = UserHome.WithStore();
            Directory.CreateDirectory(Path.Combine(home.Dir, "app"));
            // Only the top-level files of bin/ are copied; app/ then holds the PrilaBex.dll that
            // mcs references and prog.exe loads.
            foreach (string file in Directory.GetFiles(UserHome.Bin))
                File.Copy(file, Path.Combine(home.Dir, "app", Path.GetFileName(file)));
            // The assignment inside the call points source at the written file, so the mcs line
            // below compiles the embedded program.
            if (source == null)
                File.WriteAllText(source = Path.Combine(home.Dir, "pmi_modes.cs"), Program);
            // The app/ paths are relative, so they resolve against the directory home.Run starts
            // mcs in.
            home.Run("mcs", "-r:app/PrilaBex.dll -out:app/prog.exe \"" + source + "\"", exe_path: true);
            // The compiler output is the failure message, so a compile error shows in the test
            // result.
            Assert.True(home.ExitCode == 0, home.Output);
            return home;
        }

        /// <summary>
        /// Builds "-localonly N -exitcodes &lt;full path of prog.exe&gt; args". The exit-code lines
        /// the tests match come from -exitcodes; nproc defaults to 2 ranks and the run is limited
        /// to 40 seconds.
        /// </summary>
        static string Mpiexec(UserHome home, string args, int nproc = 2)
        {
            // args is appended after the program path and reaches every rank as its own arguments,
            // for example "smpd" or "spawn prog path".
            return home.Run("mpiexec.exe", "-localonly " + nproc + " -exitcodes " + Path.Combine(home.Dir, "app", "prog.exe") + " " + args, seconds: 40);
        }

        [Fact]
        public void ExampleRanksGetEachOthersValue()
        {
            // The shipped example in examples/ beside bin/ is compiled in place of the embedded
            // program.
            using (UserHome home = Home(Path.Combine(UserHome.Bin, "..", "examples", "pmi_hello.cs")))
            {
                string output = Mpiexec(home, "");
                Assert.Contains("rank 0 of 2 got: hello from rank 1", output);
                Assert.Contains("rank 1 of 2 got: hello from rank 0", output);
                // One exit line per rank, "rank: host: code", here 0 for both ranks.
                Assert.Contains("0: " + Host + ": 0", output);
                Assert.Contains("1: " + Host + ": 0", output);
                Assert.Equal(0, home.ExitCode);
            }
        }

        [Fact]
        public void SmpdClientPutsBarriersGetsAndSpawns()
        {
            using (UserHome home = Home())
            {
                // In smpd mode each rank dbputs "value of <rank>" under k<rank>, waits at the
                // barrier, then dbgets k(1-rank); cmd_tag 4 is that dbget.
                string output = Mpiexec(home, "smpd");
                // dest is the asking rank: rank 0 asks for k1 and gets "value of 1".
                Assert.Contains("job cmd=result src=0 dest=0 ctx_id=0 tag=0 cmd_tag=4 result=DBS_SUCCESS value=\"value of 1\"", output);
                Assert.Contains("job cmd=result src=0 dest=1 ctx_id=0 tag=0 cmd_tag=4 result=DBS_SUCCESS value=\"value of 0\"", output);
                // cmd_tag 5 is the spawn only rank 0 of the first job sends, asking for 2 ranks of
                // prog.exe in smpd mode.
                Assert.Contains("job cmd=result src=0 dest=0 ctx_id=0 tag=0 cmd_tag=5 result=SUCCESS", output);
                // Spawnees see PMI_SPAWN and print "spawnee"; spawnee rank 1 reads k0, the value
                // of spawnee rank 0.
                Assert.Contains("spawnee cmd=result src=0 dest=1 ctx_id=0 tag=0 cmd_tag=4 result=DBS_SUCCESS value=\"value of 0\"", output);
                // cmd_tag 6 is finalize, which must succeed for spawnees too.
                Assert.Contains("spawnee cmd=result src=0 dest=0 ctx_id=0 tag=0 cmd_tag=6 result=SUCCESS", output);
                Assert.Equal(0, home.ExitCode);
            }
        }

        [Fact]
        public void RankSpawnsTwoMoreRanks()
        {
            using (UserHome home = Home())
            {
                // Rank 0 spawns 2 ranks of itself with no path key; an error slot left null prints
                // "none".
                string output = Mpiexec(home, "spawn");
                Assert.Contains("spawn error 1: none", output);
                Assert.Contains("spawnee 0 of 2", output);
                Assert.Contains("spawnee 1 of 2", output);
                Assert.Equal(0, home.ExitCode);
            }
        }

        [Fact]
        public void AbortEndsTheJobWithItsMessage()
        {
            using (UserHome home = Home())
            {
                // Rank 1 calls Abort(7, "rank 1 gave up") while rank 0 is still in its 30-second
                // sleep.
                string output = Mpiexec(home, "abort");
                Assert.Contains("job aborted:", output);
                Assert.Matches("1: " + Host + ": [0-9]+: rank 1 gave up", output);
                // The job's exit code is the one rank 1 passed to Abort.
                Assert.Equal(7, home.ExitCode);
            }
        }

        [Fact]
        public void RankWithoutFinalizeAbortsTheJob()
        {
            using (UserHome home = Home())
            {
                // Rank 1 returns 0 without PMI_Finalize while rank 0 sleeps.
                string output = Mpiexec(home, "nofinalize");
                // The rank's own exit code is 0, yet the launcher reports the missing finalize.
                Assert.Contains("1: " + Host + ": 0: Process exited without calling PMI_Finalize()", output);
                // The missing finalize alone makes the job fail.
                Assert.NotEqual(0, home.ExitCode);
            }
        }

        [Fact]
        public void ShowMessagesPrintsTheAnswerOfRankZero()
        {
            using (UserHome home = Home())
            {
                // Gui mode splits its one quoted argument on spaces as mpiexec options and starts
                // one rank of prog.exe in queues mode. It sets print_queues_event every 300 ms
                // until all ranks exit.
                string output = home.Run("mono", "app/prog.exe gui \"-localonly 1 " + Path.Combine(home.Dir, "app", "prog.exe") + " queues\"", seconds: 40, exe_path: true);
                // The rank answers its first two requests, echoing each request's name as "<name>
                // of rank 0".
                Assert.Contains("queues of rank 0", output);
                Assert.Contains("history of rank 0", output);
            }
        }

        /// <summary>
        /// A program started on its own spawns with the account of the store (none is asked for).
        /// </summary>
        [Fact]
        public void SingletonAbortEndsTheRanksItSpawned()
        {
            using (UserHome home = Home())
            {
                // The account lets the program spawn without mpiexec, and no account is asked for.
                home.AddAccount();
                // Singleton mode spawns /bin/sleep 47.25 with localonly, then aborts with 5; the
                // exit line names localhost.
                Assert.Contains("0: localhost: 5: gave up", home.Run("mono", "app/prog.exe singleton", seconds: 40, exe_path: true));
                Assert.Equal(5, home.ExitCode);
                // pgrep -f matches full command lines, and the unusual 47.25 argument picks out
                // only the spawned sleep.
                home.Run("/usr/bin/pgrep", "-f \"sleep 47.25\"", exe_path: true);
                // pgrep exits 1 when nothing matches, so the abort also ended the sleep rank.
                Assert.Equal(1, home.ExitCode); // none left
            }
        }

        /// <summary>
        /// Each spawnee rank's start error comes back: in the errors of Spawn_multiple (PMI_Client),
        /// and on the smpd wire as a failed result with the launcher printing each rank's error.
        /// </summary>
        [Fact]
        public void SpawnOfAMissingProgramReportsEachRank()
        {
            using (UserHome home = Home())
            {
                // A single rank runs, and its rank 0 spawns 2 ranks of a name that does not exist;
                // each errors slot gets its own message.
                string output = Mpiexec(home, "spawn no_such_program_here", 1);
                Assert.Contains("spawn error 0: launch failed:", output);
                Assert.Contains("spawn error 1: launch failed:", output);
                // with a path key for the spawn
                output = Mpiexec(home, "spawn no_such_program_here /tmp", 1);
                // The same failure shows when the spawn carries /tmp as its path key.
                Assert.Contains("spawn error 1: launch failed:", output);
                // Two ranks are needed here because the smpd mode's dbget reads key k(1-rank).
                output = Mpiexec(home, "smpd no_such_program_here", 2);
                // cmd_tag 5 is rank 0's spawn, here answered with FAIL.
                Assert.Contains("cmd_tag=5 result=FAIL", output);
                Assert.Contains("spawnee rank 1 failed, error: launch failed:", output);
            }
        }
    }
}
