/*
 * Drives TalteTo's main form through Gui, which sets and reads controls and fields by name, calls
 * handlers, answers dialogs and message boxes, and waits for a property to reach a value. Each
 * test gets a fresh UserHome: an empty one, or one from UserHome.WithStore that already holds a
 * store. Several tests open a second Gui on the same home to check that what one session saved is
 * what the next session loads. Handlers that open a modal dialog are started with ClickAsync and
 * then answered through the Dialog calls or MessageBoxText, while handlers that finish on their
 * own are run with Call. The GUI collection keeps xUnit from running these tests in parallel with
 * others of that collection.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PrilaBex.Tests
{
    /// <summary>
    /// The jobs of TalteTo's Credential Store tab and its dialogs, through the form's own code
    /// (under Xvfb).
    /// </summary>
    [Collection("GUI")]
    public class CredentialStoreTabTests
    {
        /// <summary>
        /// Selects tab index 1, the Credential Store tab that most tests work on;
        /// FirstStartWarnsAndHighlightsTheStoreOptions expects the form to land on this tab by
        /// itself when there is no store.
        /// </summary>
        static Gui OnKeysTab(UserHome home)
        {
            Gui gui = Gui.Start(home);
            gui.Set("tabControl", "SelectedIndex", 1);
            return gui;
        }

        /// <summary>Creates a store with the tab's options; returns what CredentialStoreInfo showed.</summary>
        static string Create(Gui gui, string location, string method, string password, string path = "")
        {
            // Location and password are chosen before the method, because choosing no password
            // switches symmetric to ProtectData. A method set first could be reset by that switch.
            // An empty path clears a folder left by an earlier call.
            gui.Set("enable_create_checkBox", "Checked", true);
            gui.Set(location, "Checked", true);
            gui.Set("hd_location_textBox", "Text", path);
            gui.Set(password.Length > 0 ? "use_password_radioButton" : "no_password_radioButton", "Checked", true);
            gui.Set(method, "Checked", true);
            gui.Set("new_password_textBox", "Text", password);
            // The create handler shows CredentialStoreInfo modally, so it is started
            // asynchronously. Its three fields are read while the dialog is open and joined with "
            // | " so that one assert can compare them.
            gui.ClickAsync("create_credential_store_button_Click");
            string shown = gui.DialogGet("CredentialStoreInfo", "location_textBox", "Text") + " | " +
                gui.DialogGet("CredentialStoreInfo", "encryption_textBox", "Text") + " | " +
                gui.DialogGet("CredentialStoreInfo", "password_label", "Text");
            gui.DialogClose("CredentialStoreInfo", DialogResult.OK);
            // The handler is still running after the dialog closes. Waiting for the create box to
            // clear keeps the next step from racing it.
            gui.WaitFor("enable_create_checkBox", "Checked", "False", 60);
            return shown;
        }

        [Fact]
        public void FirstStartWarnsAndHighlightsTheStoreOptions()
        {
            using (UserHome home = new UserHome())
            using (Gui gui = Gui.Start(home, true))
            {
                // A home with no store makes the form show the warning and mark the location and
                // create groups in Aquamarine. Closing the warning returns the location group to
                // the Control color and leaves the create group visible.
                Assert.Equal("Create a Credential Store", gui.DialogGet("CreateCredentailStoreWarning", "this", "Text"));
                Assert.Equal("Aquamarine", gui.Get("location_groupBox", "BackColor.Name"));
                Assert.Equal("Aquamarine", gui.Get("create_store_groupBox", "BackColor.Name"));
                Assert.Equal(1, gui.Get("tabControl", "SelectedIndex"));
                gui.DialogClose("CreateCredentailStoreWarning", DialogResult.OK);
                gui.WaitFor("location_groupBox", "BackColor.Name", "Control", 10);
                Assert.Equal(true, gui.Get("create_store_groupBox", "Visible"));
            }
        }

        [Fact]
        public void CreateStoresInTheRegistryAndAFolderWithEachEncryption()
        {
            using (UserHome home = new UserHome())
            using (Gui gui = OnKeysTab(home))
            {
                Directory.CreateDirectory(Path.Combine(home.Dir, "stores"));
                Assert.Equal("Windows Registry | Windows ProtectData API | Password protected",
                    Create(gui, "registry_radioButton", "protect_radioButton", "pw1"));
                Assert.Equal("Registry", gui.Get("location_textBox", "Text"));
                // The hash shown on the tab must follow the store just created, read from the
                // store object itself.
                Assert.Equal(gui.Get("store", "Keys.Hash"), gui.Get("pubkey_hash_textBox", "Text"));

                string folder = Path.Combine(home.Dir, "stores");
                // The expected location uses a backslash before CredentialStore.xml, while the
                // existence check builds the path with Path.Combine.
                Assert.Equal(folder + "\\CredentialStore.xml | symmetric key derived from the password | Password protected",
                    Create(gui, "hard_drive_radioButton", "symmetric_radioButton", "pw2", folder));
                Assert.True(File.Exists(Path.Combine(folder, "CredentialStore.xml")));
                Assert.Equal(gui.Get("store", "Keys.Hash"), gui.Get("pubkey_hash_textBox", "Text"));

                // A second Registry store is shown with the override warning because the first one
                // is still there. The empty password selects no_password_radioButton in Create,
                // hence "No password".
                Assert.Equal("Registry - this will override an existing store | No encryption | No password",
                    Create(gui, "registry_radioButton", "no_encryption_radioButton", ""));
                Assert.Equal(true, gui.Get("store", "UseRegistry"));
            }
        }

        [Fact]
        public void StoreOptionsKeepSymmetricKeysAndPasswordsTogether()
        {
            using (UserHome home = new UserHome())
            using (Gui gui = OnKeysTab(home))
            {
                gui.Set("enable_create_checkBox", "Checked", true);
                // a symmetric key is derived from the password: no password means ProtectData
                gui.Set("use_password_radioButton", "Checked", true);
                gui.Set("symmetric_radioButton", "Checked", true);
                gui.Set("no_password_radioButton", "Checked", true);
                Assert.Equal(true, gui.Get("protect_radioButton", "Checked"));
                Assert.Equal(false, gui.Get("symmetric_radioButton", "Enabled"));
                // no encryption takes no password
                gui.Set("no_encryption_radioButton", "Checked", true);
                Assert.Equal(false, gui.Get("use_password_radioButton", "Enabled"));
                Assert.Equal(false, gui.Get("new_password_textBox", "Enabled"));
            }
        }

        [Fact]
        public void LoginToAPasswordStoreAndSelectAStoreFromFileOrRegistry()
        {
            using (UserHome home = new UserHome())
            {
                string file = Path.Combine(home.Dir, "store.xml");
                string file_hash, registry_hash;
                using (Gui gui = OnKeysTab(home))
                {
                    // The file store is created last and stays open. The account added next goes
                    // into it, and the next session reopens it.
                    Create(gui, "registry_radioButton", "no_encryption_radioButton", "");
                    registry_hash = (string)gui.Get("store", "Keys.Hash");
                    Create(gui, "hard_drive_radioButton", "symmetric_radioButton", "pw", file);
                    file_hash = (string)gui.Get("store", "Keys.Hash");
                    gui.Set("account_textBox", "Text", "alice");
                    gui.Set("password_textBox", "Text", "secret");
                    gui.Call("add_cred_button_Click");
                }
                using (Gui gui = Gui.Start(home))
                {
                    // the account box opens the store of the last session, asking for its password
                    gui.ClickAsync("credential_comboBox_MouseDown", null, null);
                    gui.DialogSet("CredentialsPassword", "password_textBox", "Text", "pw");
                    gui.DialogClose("CredentialsPassword", DialogResult.OK);
                    gui.WaitFor("credential_comboBox", "Items.Count", "1", 30);
                    Assert.Equal(file, gui.Get("store", "FileName"));

                    // No choice is changed, so closing with OK switches to the Registry store. It
                    // is unencrypted, and no password dialog is answered before the wait.
                    gui.ClickAsync("select_location_button_Click");
                    gui.DialogClose("SelectLocation", DialogResult.OK);
                    gui.WaitFor("location_textBox", "Text", "Registry", 30);
                    Assert.Equal(registry_hash, gui.Get("pubkey_hash_textBox", "Text"));

                    gui.ClickAsync("select_location_button_Click");
                    gui.DialogSet("SelectLocation", "file_radioButton", "Checked", true);
                    gui.DialogSet("SelectLocation", "file_textBox", "Text", file + ".missing");
                    // Pressing ok_button runs ok_button_Click, whose existence check refuses the
                    // missing file and keeps the dialog open.
                    gui.DialogClick("SelectLocation", "ok_button");
                    Assert.Equal("Please select an existing Credential store file.", gui.MessageBoxText(10));
                    // the dialog stays open until the choice is complete
                    gui.DialogSet("SelectLocation", "file_textBox", "Text", file);
                    gui.DialogClick("SelectLocation", "ok_button");
                    // The file store uses a symmetric key, so selecting it asks for its password.
                    gui.DialogSet("CredentialsPassword", "password_textBox", "Text", "pw");
                    gui.DialogClose("CredentialsPassword", DialogResult.OK);
                    gui.WaitFor("location_textBox", "Text", file, 30);
                    Assert.Equal(file_hash, gui.Get("pubkey_hash_textBox", "Text"));
                }
            }
        }

        [Fact]
        public void LoginWithAWrongPasswordToARegistryStoreThenTheRightOne()
        {
            using (UserHome home = new UserHome())
            {
                // The console creator gets a password, ProtectData and the Registry. The form then
                // finds a protected Registry store that needs a login.
                File.WriteAllText(Path.Combine(home.Dir, "answers.txt"), "pw\nprotect\nregistry\n");
                home.Run("create_credential_store.exe", "answers.txt");
                using (Gui gui = OnKeysTab(home))
                {
                    gui.Set("store_password_textBox", "Text", "wrong");
                    gui.ClickAsync("login_button_Click");
                    Assert.StartsWith("Unable to open the Credential store with the provided password", gui.MessageBoxText(10));
                    // A wrong password must leave the form's store field null.
                    Assert.Null(gui.Get("this", "store"));
                    gui.Set("store_password_textBox", "Text", "pw");
                    gui.Call("login_button_Click");
                    // After a good login the button is disabled, and a local hostname run must
                    // print this machine's name within 60 seconds.
                    Assert.Equal(false, gui.Get("login_button", "Enabled"));
                    gui.Set("tabControl", "SelectedIndex", 0);
                    gui.Set("app_comboBox", "Text", "hostname");
                    gui.Set("localonly_checkBox", "Checked", true);
                    gui.Call("execute_button_Click");
                    gui.WaitFor("output_richTextBox", "Text", Environment.MachineName, 60);
                }
            }
        }

        [Fact]
        public void AddAnAccountAndRemoveIt()
        {
            using (UserHome home = UserHome.WithStore())
            {
                using (Gui gui = OnKeysTab(home))
                {
                    gui.Set("account_textBox", "Text", "alice");
                    gui.Set("password_textBox", "Text", "secret");
                    gui.Call("add_cred_button_Click");
                    Assert.Equal("alice", gui.Get("credential_comboBox", "Text"));
                }
                // A new session on the same home proves the account was saved to the store, not
                // only listed in the form.
                using (Gui gui = OnKeysTab(home))
                {
                    Assert.Equal(1, gui.Get("credentials_listBox", "Items.Count"));
                    gui.Set("credentials_listBox", "SelectedIndex", 0);
                    Assert.Equal("alice", gui.Get("credentials_listBox", "Text"));
                    Assert.Equal("secret", gui.Get("store", "DefaultCredential.Password"));
                    gui.Call("remove_cred_button_Click");
                    Assert.Equal(0, gui.Get("credentials_listBox", "Items.Count"));
                    Assert.Equal(0, gui.Get("store", "Count"));
                }
            }
        }

        [Fact]
        public void CreateNewKeysKeepsTheAccounts()
        {
            using (UserHome home = UserHome.WithStore())
            {
                string hash;
                using (Gui gui = OnKeysTab(home))
                {
                    string old_hash = (string)gui.Get("pubkey_hash_textBox", "Text");
                    gui.Set("account_textBox", "Text", "alice");
                    gui.Set("password_textBox", "Text", "secret");
                    gui.Call("add_cred_button_Click");
                    gui.Set("enable_create_keys_checkBox", "Checked", true);
                    // New keys must change the public key hash. The reopened session must show
                    // that new hash and still read the account and its password, so the accounts
                    // move to the new keys.
                    gui.Call("new_keys_button_Click");
                    hash = (string)gui.Get("pubkey_hash_textBox", "Text");
                    Assert.NotEqual(old_hash, hash);
                }
                using (Gui gui = OnKeysTab(home))
                {
                    Assert.Equal(hash, gui.Get("pubkey_hash_textBox", "Text"));
                    Assert.Equal("alice", gui.Get("store", "DefaultCredential.Account"));
                    Assert.Equal("secret", gui.Get("store", "DefaultCredential.Password"));
                }
            }
        }

        [Fact]
        public void ExportThePublicKeyForManagePublicKeysImport()
        {
            using (UserHome home = UserHome.WithStore())
            {
                string file = Path.Combine(home.Dir, "my.secure_key");
                string hash;
                using (Gui gui = OnKeysTab(home))
                {
                    hash = (string)gui.Get("pubkey_hash_textBox", "Text");
                    // Export opens a file dialog, so it runs asynchronously and FileDialog answers
                    // with the target path.
                    gui.ClickAsync("export_keys_button_Click");
                    gui.FileDialog(file);
                    Assert.Equal("Public key successfully exported to file:\r\n" + file, gui.MessageBoxText(10));
                }
                // The exported file must import in manage_public_keys.exe under the same hash that
                // the tab showed.
                Assert.Contains("Public key imported: " + hash, home.Run("manage_public_keys.exe", "/import \"" + file + "\""));
            }
        }

        [Fact]
        public void ExecuteWithNoAccountAsksForOneAndCancelStopsTheLaunch()
        {
            using (UserHome home = UserHome.WithStore())
            using (Gui gui = Gui.Start(home))
            {
                // The store holds no account and localonly is cleared, so Execute asks for one
                // with an empty account box. Cancelling must leave no mpiexec, no output and the
                // button enabled again.
                gui.Set("app_comboBox", "Text", "hostname");
                gui.Set("localonly_checkBox", "Checked", false);
                gui.ClickAsync("execute_button_Click");
                Assert.Equal("", gui.DialogGet("UsernameAndPassword", "this", "UserName"));
                gui.DialogClose("UsernameAndPassword", DialogResult.Cancel);
                gui.WaitFor("execute_button", "Enabled", "True", 30);
                Assert.Null(gui.Get("this", "mpiexec"));
                Assert.Equal("", gui.Get("output_richTextBox", "Text"));
            }
        }

        [Fact]
        public void AddRefusesABlankPassword()
        {
            using (UserHome home = UserHome.WithStore())
            using (Gui gui = OnKeysTab(home))
            {
                // The password box is left empty. Add must refuse, store nothing and keep the
                // account text for another try.
                gui.Set("account_textBox", "Text", "bob");
                gui.ClickAsync("add_cred_button_Click");
                Assert.Equal("PrilaBex is unable to use accounts with blank passwords, please enter another account.", gui.MessageBoxText(10));
                Assert.Equal(0, gui.Get("store", "Count"));
                Assert.Equal("bob", gui.Get("account_textBox", "Text"));
            }
        }
    }
}
