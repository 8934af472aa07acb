/*
 * Runs the credential-store and public-key command-line programs the way a user would, with each
 * test inside its own disposable UserHome. Answers to the programs' prompts go in either as
 * terminal input through RunInTerminal or as a response file named on the command line through
 * Run. Stores written by create_credential_store.exe are then read back by
 * CredentialStore.RequiresPassword, manage_public_keys.exe or mpiexec.exe. So each test first
 * creates a store and then checks what the other programs can do with it.
 */
using System.IO;
using Xunit;

namespace PrilaBex.Tests
{
    public class KeyStoreProgramTests
    {
        [Fact]
        public void InteractiveStoreInAFolderWithPassphrase()
        {
            using (UserHome home = new UserHome())
            {
                // The answers are read one line each, in the order the program asks its questions.
                // The last answer is the folder where CredentialStore.xml is expected.
                string answers = string.Format("yes\npw1\nsymmetric\n2\n{0}\n", home.Dir);
                home.RunInTerminal("create_credential_store.exe", "", answers);
                Assert.Contains("Credential store written to file", home.Output);
                string store = Path.Combine(home.Dir, "CredentialStore.xml");
                Assert.True(CredentialStore.RequiresPassword(store));
                // Exporting needs the store's passphrase, so "pw1" is typed again at the prompt.
                // Success shows the passphrase given at creation opens the store.
                home.RunInTerminal("manage_public_keys.exe", "/export key.xml " + store, "pw1\n");
                Assert.Contains("Public key written to file", home.Output);
                Assert.True(File.Exists(Path.Combine(home.Dir, "key.xml")));
            }
        }

        [Fact]
        public void WrongPassphraseOnARegistryStoreIsRefused()
        {
            using (UserHome home = new UserHome())
            {
                // The same prompts are answered from a file here, putting the store in the
                // registry with passphrase "pw".
                File.WriteAllText(Path.Combine(home.Dir, "answers.txt"), "pw\nsymmetric\nregistry\n");
                home.Run("create_credential_store.exe", "answers.txt");
                // A wrong passphrase must stop the export before anything is written. The next
                // assertion checks that key.xml was not created.
                Assert.Contains("Unable to open the Credential Store", home.RunInTerminal("manage_public_keys.exe", "/export key.xml", "wrong\n"));
                Assert.False(File.Exists(Path.Combine(home.Dir, "key.xml")));
                // mpiexec opens the same store and must refuse the wrong passphrase the same way.
                // It gets a 30-second limit because it would otherwise go on to start a job.
                Assert.Contains("Unable to open the Credential Store", home.RunInTerminal("mpiexec.exe", "-localonly 1 hostname", "wrong\n", 30));
            }
        }

        [Fact]
        public void ResponseFileAndDefaultStores()
        {
            using (UserHome home = new UserHome())
            {
                // An empty first answer followed by "none" gives a store in the folder that needs
                // no password, as the next assertion checks.
                File.WriteAllText(Path.Combine(home.Dir, "answers.txt"), "\nnone\n" + home.Dir + "\n");
                home.Run("create_credential_store.exe", "answers.txt");
                Assert.False(CredentialStore.RequiresPassword(Path.Combine(home.Dir, "CredentialStore.xml")));
                home.Run("create_credential_store.exe", "-default");
                Assert.Contains("Credential store written to the Windows Registry", home.Output);
                File.WriteAllText(Path.Combine(home.Dir, "bad.txt"), "\nrot13\nregistry\n");
                // An answer the program does not accept is echoed back in the error, so the output
                // names "rot13".
                Assert.Contains("Invalid line = rot13", home.Run("create_credential_store.exe", "bad.txt"));
                Assert.Contains("Usage:", home.Run("create_credential_store.exe", "/help"));
            }
        }

        [Fact]
        public void PublicKeyStoreCommands()
        {
            using (UserHome home = new UserHome())
            {
                home.Run("create_credential_store.exe", "-default");
                home.Run("manage_public_keys.exe", "/export key.xml");
                // The import message's fourth space-separated word is taken as the key's hash.
                // /list must then print exactly that hash and nothing else.
                string hash = home.Run("manage_public_keys.exe", "/import key.xml").Trim().Split(' ')[3];
                Assert.Equal(hash, home.Run("manage_public_keys.exe", "/list").Trim());
                home.Run("manage_public_keys.exe", "/remove " + hash);
                Assert.Contains("No public keys", home.Run("manage_public_keys.exe", "/list"));
                home.Run("manage_public_keys.exe", "/import key.xml");
                home.Run("manage_public_keys.exe", "/clear_all");
                Assert.Contains("No public keys", home.Run("manage_public_keys.exe", "/list"));
                home.Run("manage_public_keys.exe", "/auto_keys false");
                // The auto_keys setting is expected in a values.xml somewhere under the machine
                // folder. The check is case-insensitive, so "False" also passes.
                Assert.Contains("false", File.ReadAllText(Directory.GetFiles(Path.Combine(home.Dir, "machine"), "values.xml", SearchOption.AllDirectories)[0]).ToLower());
                // a machine registry that can't be written
                Directory.Move(Path.Combine(home.Dir, "machine"), Path.Combine(home.Dir, "machine.saved"));
                // A plain file now sits where the machine folder was, so saving the setting fails
                // and the program must report it.
                File.WriteAllText(Path.Combine(home.Dir, "machine"), "");
                Assert.Contains("Unable to save the auto_keys setting.", home.Run("manage_public_keys.exe", "/auto_keys true"));
                // /remove without a hash argument falls back to the usage text.
                Assert.Contains("Usage:", home.Run("manage_public_keys.exe", "/remove"));
            }
        }

        [Fact]
        public void MpiexecHelpVersionAndHostLists()
        {
            using (UserHome home = new UserHome())
            {
                Assert.Contains("Usage:", home.Run("mpiexec.exe", ""));
                Assert.Contains("-localonly", home.Run("mpiexec.exe", "-help"));
                Assert.Contains("-localonly", home.Run("mpiexec.exe", "-help2"));
                Assert.Equal(Session.Version, home.Run("mpiexec.exe", "-version").Trim());
                home.Run("mpiexec.exe", "-set_hosts x y:2");
                // Hosts set with -set_hosts come back one per line, with any ":count" kept.
                // Carriage returns are removed so the comparison holds with either line ending.
                Assert.Equal("x\ny:2", home.Run("mpiexec.exe", "-get_hosts").Trim().Replace("\r", ""));
                home.Run("mpiexec.exe", "-set_myhosts a");
                Assert.Equal("a", home.Run("mpiexec.exe", "-get_myhosts").Trim());
            }
        }
    }
}
