/*
 * Command-line tool that reads an option flag from the first argument and then works with
 * PrilaBex's CredentialStore, SecurityKeys and PublicKeyStore to export, import, list, remove or
 * clear public keys, or to set whether new keys are accepted automatically. Main checks arguments
 * in two stages: a switch that only checks argument counts and prints usage on bad input, then an
 * if/else chain that does the work, so a new option must be added to both. Passphrases for
 * protected credential stores are read from the console with masked echo. Outcomes are reported
 * only as console text, since Main returns void.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PrilaBex;

namespace manage_public_keys
{
    class Program
    {
        /// <summary>
        /// Printed when no argument is given, the flag is unknown, or an option that needs a value
        /// has none.
        /// </summary>
        private static void PrintUsage()
        {
            Console.WriteLine("Usage:");
            Console.WriteLine(" manage_public_keys /export <filename>");
            Console.WriteLine("    Export the public key from the current user's Credential Store.");
            Console.WriteLine();
            Console.WriteLine(" manage_public_keys /export <filename> <CredentialStore filename>");
            Console.WriteLine("    Export the public key from the specified Credential Store.");
            Console.WriteLine();
            Console.WriteLine(" manage_public_keys /import <filename>");
            Console.WriteLine("    Import the public key from the specified file and save it in the");
            Console.WriteLine("    PublicKey store for the local machine.");
            Console.WriteLine();
            Console.WriteLine(" manage_public_keys /list");
            Console.WriteLine("    List the public keys in the PublicKey store for the local machine.");
            Console.WriteLine();
            Console.WriteLine(" manage_public_keys /remove <public key hash>");
            Console.WriteLine("    Remove the public key in the PublicKey store for the local machine");
            Console.WriteLine("    that corresponds to the specified key hash.");
            Console.WriteLine();
            Console.WriteLine(" manage_public_keys /clear_all");
            Console.WriteLine("    Remove all public keys in the PublicKey store for the local machine.");
            Console.WriteLine();
            Console.WriteLine(" manage_public_keys /auto_keys <true or false>");
            Console.WriteLine("    true - Allow the local machine to accept new public keys automatically.");
            Console.WriteLine("    false - Do not accept new public keys.  Keys must be individually allowed");
            Console.WriteLine("            on each machine using the /import option.");
        }
        /// <summary>
        /// Reads keys one at a time until Enter and echoes an asterisk per character; if the
        /// console cannot supply keys, it falls back to reading a whole line.
        /// </summary>
        private static string GetPassword(string message)
        {
            StringBuilder password = new StringBuilder();

            Console.WriteLine(message);
            try
            {
                // Passing true suppresses the echo, so the typed character never appears on
                // screen.
                ConsoleKeyInfo key = Console.ReadKey(true);
                while (key.Key != ConsoleKey.Enter)
                {
                    if (key.Key == ConsoleKey.Backspace)
                    {
                        // Backspace on an empty buffer is ignored, so no asterisk that was never
                        // printed gets erased.
                        if (password.Length > 0)
                        {
                            password.Remove(password.Length - 1, 1);
                            // Writing the backspace character moves the cursor back, the space
                            // blanks the asterisk, and the second backspace leaves the cursor in
                            // that blank position.
                            Console.Write(key.KeyChar);
                            Console.Write(' ');
                            Console.Write(key.KeyChar);
                        }
                    }
                    else
                    {
                        // Every other key is stored by its KeyChar and shown as a single asterisk.
                        password.Append(key.KeyChar);
                        Console.Write('*');
                    }
                    key = Console.ReadKey(true);
                }
            }
            catch (InvalidOperationException)
            {
                // ReadKey throws InvalidOperationException when input is redirected, so the
                // passphrase is read as a line from standard input, and any characters collected
                // so far are discarded; a null line at end of input becomes an empty string.
                password = new StringBuilder(Console.In.ReadLine());
            }
            // Ends the masked input line so that later output starts on a new line.
            Console.WriteLine();

            return password.ToString();
        }

        /// <summary>
        /// Strips a leading "--", "-" or "/" so that "--export", "-export" and "/export" all give
        /// "export", while a bare "export" is returned unchanged; null is passed through.
        /// </summary>
        private static string GetFlag(string full_flag)
        {
            if (full_flag == null)
                return full_flag;

            // The length test means "--" alone skips this branch and loses only one dash, giving
            // "-"; a lone "/" or "-" is returned unchanged.
            if ((full_flag.Length > 2) &&
                (full_flag[0] == '-') &&
                (full_flag[1] == '-'))
            {
                return full_flag.Remove(0, 2);   // Remove two chars
            }
            else if (full_flag.Length > 1)
            {
                if ((full_flag[0] == '-') ||
                    (full_flag[0] == '/'))
                {
                    return full_flag.Remove(0, 1);   // Remove one char
                }
            }
            return full_flag;
        }

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                PrintUsage();
                return;
            }

            // The comparison is case-sensitive, so "/Export" becomes "Export" and falls through to
            // the usage text.
            string option = GetFlag(args[0]);
            switch(option)
            {
                case "export":
                    // export, import, remove and auto_keys read args[1], so a missing value is
                    // caught here before anything is done.
                    if (args.Length < 2)
                    {
                        PrintUsage();
                        return;
                    }
                    break;
                case "import":
                    if (args.Length < 2)
                    {
                        PrintUsage();
                        return;
                    }
                    break;
                // list and clear_all take no value; any extra arguments are ignored.
                case "list":
                    break;
                case "remove":
                    if (args.Length < 2)
                    {
                        PrintUsage();
                        return;
                    }
                    break;
                case "clear_all":
                    break;
                case "auto_keys":
                    if (args.Length < 2)
                    {
                        PrintUsage();
                        return;
                    }
                    break;
                default:
                    PrintUsage();
                    return;
            }

            // Each branch below assumes the switch above has already returned on any invalid
            // argument count.
            if (option == "export")
            {
                string password = null;
                CredentialStore store = null;
                // A third argument names a credential store file; without it, the current user's
                // store is opened.
                if (args.Length > 2)
                {
                    // A passphrase is requested only when the store reports that it needs one;
                    // otherwise null is passed to the constructor.
                    if (CredentialStore.RequiresPassword(args[2]))
                        password = GetPassword(
                            "Please enter the passphrase used to protect the keys in the Credential Store:");

                    try
                    {
                        // Any exception while opening the store ends the command after its message
                        // is printed, so store is never null when the export runs.
                        store = new CredentialStore(args[2], password);
                    }
                    catch (Exception credentialException)
                    {
                        Console.WriteLine("Unable to open the Credential Store: {0}",
                            credentialException.Message);
                        return;
                    }
                }
                else
                {
                    if (CredentialStore.RequiresPassword())
                        password = GetPassword(
                            "Please enter the passphrase used to protect the keys in the Credential Store:");

                    try
                    {
                        store = new CredentialStore(password);
                    }
                    catch (Exception credentialException)
                    {
                        Console.WriteLine("Unable to open the Credential Store: {0}",
                            credentialException.Message);
                        return;
                    }
                }

                // Success is judged only by the boolean result; the same message is printed
                // whatever the cause of a failure.
                if (store.Keys.ToKeyFile(args[1], false))
                {
                    Console.WriteLine("Public key written to file:");
                    Console.WriteLine(args[1]);
                }
                else
                {
                    Console.WriteLine("Unable to save the public key.");
                }
            }
            else if (option == "import")
            {
                // The file is parsed into a new SecurityKeys first, and only a successful parse
                // leads to a save in the machine's PublicKey store.
                SecurityKeys importKey = new SecurityKeys();
                if (importKey.FromKeyFile(args[1]))
                {
                    if (PublicKeyStore.SavePublicKey(importKey))
                    {
                        // The key's Hash is printed as confirmation.
                        Console.WriteLine("Public key imported: {0}", importKey.Hash);
                    }
                    else
                    {
                        Console.WriteLine("Unable to save the public key.");
                        Console.WriteLine("This is most likely due to restricted access to the Registry where the keys are stored.");
                        Console.WriteLine("You may need administrator privileges to save public keys.");
                    }
                }
                else
                {
                    Console.WriteLine("Unable to retrieve a public key from the specified file:");
                    Console.WriteLine(args[1]);
                }
            }
            else if (option == "list")
            {
                // A null result is reported as an empty store; a non-null empty array prints
                // nothing at all.
                string[] keyHashes = PublicKeyStore.GetPublicKeyHashes();
                if (keyHashes != null)
                {
                    foreach (string hash in keyHashes)
                        Console.WriteLine(hash);
                }
                else
                {
                    Console.WriteLine("No public keys in the PublicKey store.");
                }
            }
            else if (option == "remove")
            {
                // The hash argument is passed through as typed, and any failure gives one generic
                // message.
                if (PublicKeyStore.RemovePublicKey(args[1]))
                    Console.WriteLine("Public key removed.");
                else
                    Console.WriteLine("Unable to remove the public key.");
            }
            else if (option == "clear_all")
            {
                if (PublicKeyStore.ClearAllKeys())
                    Console.WriteLine("All public keys removed from the PublicKey store.");
                else
                    Console.WriteLine("Unable to clear the public keys from the PublicKey store.");
            }
            else if (option == "auto_keys")
            {
                // Trimming and lowercasing mean that " TRUE " or "On" are accepted; four spellings
                // are recognized for each setting.
                string value = args[1].Trim().ToLower();
                // Starts as true so that an unrecognized value prints only the invalid-option
                // message and not the save failure below.
                bool saved = true;
                if ((value == "true") ||
                    (value == "1") ||
                    (value == "on") ||
                    (value == "+"))
                {
                    // No confirmation is printed for either setting; a failure is.
                    saved = PublicKeyStore.SetAutoAcceptPublicKeys(true);
                }
                else if ((value == "false") ||
                         (value == "0") ||
                         (value == "off") ||
                         (value == "-"))
                {
                    saved = PublicKeyStore.SetAutoAcceptPublicKeys(false);
                }
                else
                {
                    Console.WriteLine("Invalid option after the auto_keys flag: {0}", args[1]);
                }
                // Reached after either setting, and fires only when SetAutoAcceptPublicKeys
                // returned false.
                if (!saved)
                {
                    Console.WriteLine("Unable to save the auto_keys setting.");
                    Console.WriteLine("You may need administrator privileges to change it.");
                }
            }
        }
    }
}
