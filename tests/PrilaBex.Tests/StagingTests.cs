/*
 * Runs mpiexec with directory staging end to end in a private home, then checks the files on disk
 * and the printed output. Source builds a source folder holding in.txt and an empty sub folder.
 * Job makes the default credential store and writes a script that copies the staged in.txt to
 * out.txt and prints ran. It then starts two local processes of that script with the given staging
 * options.
 */
using System.IO;
using Xunit;

namespace PrilaBex.Tests
{
    /// <summary>
    /// mpiexec -stage: the stagers (pelritor_stager.exe) copy SRC to DEST before the job and
    /// bring the job's new files back after it. The job is a shell script that copies the staged
    /// in.txt to out.txt in DEST.
    /// </summary>
    public class StagingTests
    {
        static string Job(UserHome home, string src, string dest, string options)
        {
            home.Run("create_credential_store.exe", "-default");
            string job = Path.Combine(home.Dir, "job.sh");
            File.WriteAllText(job, "cd \"$1\" && cat in.txt > out.txt\necho ran\n");
            // Both local processes run the script with dest as its argument, so both write out.txt
            // inside dest; stdout and stderr come back together, and the exit code is left in
            // home.ExitCode.
            return home.Run("mpiexec.exe", string.Format("-stage \"{0}\" -stage_dest \"{1}\" {2} -localonly 2 /bin/sh \"{3}\" \"{1}\"", src, dest, options, job));
        }

        /// <summary>
        /// Directory creation and file writes here overwrite rather than fail, so a test can call
        /// this twice in one home.
        /// </summary>
        static string Source(UserHome home)
        {
            string src = Path.Combine(home.Dir, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "in.txt"), "staged");
            return src;
        }

        [Fact]
        public void StagedFileIsThereAndWrittenFileComesBack()
        {
            using (UserHome home = new UserHome())
            {
                string src = Source(home);
                string dest = Path.Combine(home.Dir, "dest");
                // A file that was in DEST before and that the job leaves alone stays there.
                Directory.CreateDirectory(dest);
                File.WriteAllText(Path.Combine(dest, "old.txt"), "old");
                string output = Job(home, src, dest, "");
                Assert.Equal(0, home.ExitCode);
                Assert.DoesNotContain("WARNING", output);
                Assert.Equal("staged", File.ReadAllText(Path.Combine(dest, "in.txt")));
                // out.txt is new in dest and comes back to src, while old.txt was in dest before
                // staging and is not copied back.
                Assert.Equal("staged", File.ReadAllText(Path.Combine(src, "out.txt")));
                Assert.False(File.Exists(Path.Combine(src, "old.txt")));
            }
        }

        [Fact]
        public void NopullKeepsWrittenFileAway()
        {
            using (UserHome home = new UserHome())
            {
                string src = Source(home);
                Job(home, src, Path.Combine(home.Dir, "dest"), "-stage_nopull");
                Assert.Equal(0, home.ExitCode);
                // The failure message carries home.Output, so a failed run shows what mpiexec
                // printed.
                Assert.True(File.Exists(Path.Combine(home.Dir, "dest", "out.txt")), home.Output);
                Assert.False(File.Exists(Path.Combine(src, "out.txt")));
            }
        }

        [Fact]
        public void WildcardsAndRecursiveSelectFiles()
        {
            using (UserHome home = new UserHome())
            {
                string src = Source(home);
                File.WriteAllText(Path.Combine(src, "skip.dat"), "no");
                File.WriteAllText(Path.Combine(src, "sub", "deep.txt"), "deep");
                string dest = Path.Combine(home.Dir, "dest");
                // *.txt with -stage_recursive stages sub/deep.txt from the subfolder and leaves
                // skip.dat behind.
                Job(home, src, dest, "-stage_wildcards *.txt -stage_recursive");
                Assert.Equal("deep", File.ReadAllText(Path.Combine(dest, "sub", "deep.txt")));
                Assert.False(File.Exists(Path.Combine(dest, "skip.dat")), home.Output);
                Assert.Equal("staged", File.ReadAllText(Path.Combine(src, "out.txt")));
            }
        }

        [Fact]
        public void MissingSourceOrRelativeDestinationStopsTheJob()
        {
            using (UserHome home = new UserHome())
            {
                string src = Path.Combine(home.Dir, "missing");
                string output = Job(home, src, Path.Combine(home.Dir, "dest"), "");
                Assert.Contains("The specified directory does not exist: " + src, output);
                // The script never printed ran, so these checks stop the job before any process
                // starts.
                Assert.DoesNotContain("ran", output);
                Assert.Equal(255, home.ExitCode); // -1
                // A fresh source is used, so only the relative destination is at fault.
                output = Job(home, Source(home), "./dest", "");
                Assert.Contains("The destination directory must be an absolute path, relative paths are not valid: ./dest", output);
                Assert.DoesNotContain("ran", output);
                Assert.Equal(255, home.ExitCode);
            }
        }

        [Fact]
        public void FailedStagingWarnsAndJobStillRuns()
        {
            using (UserHome home = new UserHome())
            {
                string src = Source(home);
                // The destination lies under a plain file, so no stager can create it.
                File.WriteAllText(Path.Combine(home.Dir, "file"), "");
                string output = Job(home, src, Path.Combine(home.Dir, "file", "dest"), "");
                Assert.Contains("WARNING: Directory staging failed", output);
                // A staging failure is only a warning: the script still runs and prints ran.
                Assert.Contains("ran", output);
            }
        }
    }
}
