/*
 * Holds one RSA key pair and saves or loads it as a small XML document. Its SecurityKeys root
 * wraps either a public_key or a private_key element. Keys come from CreateKeys or from Read,
 * which is reached through the constructors, Create, key files, streams or the current user's
 * registry. Encrypt, Decrypt and the key-exchange methods all use the rsa field, so one of these
 * must run first. When a private key is written, the method and password fields decide through
 * UseEncryption whether it is stored plain, protected with ProtectedData for the current user, or
 * passed to PasswordEncryption. On reading, the element's attributes set the method back and may
 * prompt on the console for the passphrase.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace PrilaBex
{
    public class SecurityKeys
    {
        /// <summary>
        /// This is the size in bits for keys made by CreateKeys; keys read from XML keep whatever
        /// size they carry.
        /// </summary>
        private const int rsa_key_size = 2048;

        /// <summary>
        /// The passphrase serves as ProtectedData entropy or as the PasswordEncryption password;
        /// null or empty means there is none.
        /// </summary>
        private string password = null;
        /// <summary>
        /// Stores the public key alone, as produced by ToXmlString(false); Hash is computed from
        /// this string.
        /// </summary>
        private string public_key = null;
        /// <summary>
        /// Stores the full key XML, including the private parameters. It stays null when only a
        /// public key has been read.
        /// </summary>
        private string private_key = null;
        /// <summary>
        /// Set by CreateKeys, by Read for encrypted keys, and by WritePrivateKey. CreateKeys leaves
        /// it null when encryption is off.
        /// </summary>
        private string encrypted_private_key = null;
        private RSACryptoServiceProvider rsa = null;

        public enum EncryptionMethod
        {
            PROTECT_DATA,
            SYMMETRIC_KEY,
            NONE,
        }

        EncryptionMethod method = EncryptionMethod.NONE;
        public EncryptionMethod Method { get { return method; } set { method = value; } }

        /// <summary>
        /// Each read builds a whole XML document, so the string includes the declaration and the
        /// SecurityKeys root, not just the key.
        /// </summary>
        public string PublicKey
        {
            get
            {
                StringBuilder temp = new StringBuilder();
                WritePublicKey(temp);
                return temp.ToString();
            }
        }

        /// <summary>
        /// Reading this property can run EncryptPrivateKey. Under PROTECT_DATA that calls
        /// ProtectedData and also overwrites encrypted_private_key.
        /// </summary>
        public string PrivateKey
        {
            get
            {
                StringBuilder temp = new StringBuilder();
                WritePrivateKey(temp);
                return temp.ToString();
            }
        }

        public string Password { get { return password; } set { password = value; } }

        /// <summary>
        /// Takes the MD5 of the UTF-16 bytes of public_key and writes each byte as uppercase hex
        /// without zero padding. For example, bytes 0x0A and 0xFF give "AFF", so the result has 16
        /// to 32 characters. It throws while no key is loaded, because public_key is null.
        /// </summary>
        public string Hash
        {
            get
            {
                MD5 md5 = MD5.Create();
                byte[] hash = md5.ComputeHash(Encoding.Unicode.GetBytes(public_key));
                var sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.AppendFormat("{0:X}", b);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// NONE never encrypts, and any other method encrypts when a password is set. PROTECT_DATA
        /// encrypts even without a password. SYMMETRIC_KEY with a null or empty password is written
        /// as plain text.
        /// </summary>
        bool UseEncryption
        {
            get
            {
                if (method == EncryptionMethod.NONE)
                {
                    return false;
                }
                if (password != null && password.Length > 0)
                {
                    return true;
                }
                if (method == EncryptionMethod.PROTECT_DATA)
                {
                    return true;
                }
                return false;
            }
        }

        public SecurityKeys()
        {
        }

        /// <summary>
        /// If the private key in the stream is encrypted, this may prompt on the console for the
        /// passphrase. Parse errors are printed to the console, not thrown.
        /// </summary>
        public SecurityKeys(Stream s)
        {
            ReadStream(s, true);
        }

        public SecurityKeys(Stream s, bool get_password)
        {
            ReadStream(s, get_password);
        }

        /// <summary>
        /// The given password is used as is, and the console is never asked.
        /// </summary>
        public SecurityKeys(Stream s, string password)
        {
            this.password = password;
            ReadStream(s, false);
        }

        /// <summary>
        /// Works like Create(private_key, password), but prints a parse error instead of returning
        /// null. The string is read as UTF-16 text.
        /// </summary>
        public SecurityKeys(string private_key, string password)
        {
            this.password = password;
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(private_key)))
                {
                    using (StreamReader sr = new StreamReader(ms, new UnicodeEncoding()))
                    {
                        Read(sr);
                        sr.Close();
                    }
                    ms.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to parse the private key, error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Read runs with get_password false, so an encrypted key is decrypted with the given
        /// password and the console is never asked. Any failure returns null.
        /// </summary>
        public static SecurityKeys Create(string private_key, string password)
        {
            SecurityKeys sk = new SecurityKeys();
            sk.Password = password;
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(private_key)))
                {
                    using (StreamReader sr = new StreamReader(ms, new UnicodeEncoding()))
                    {
                        sk.Read(sr);
                        sr.Close();
                    }
                    ms.Close();
                }
            }
            catch
            {
                sk = null;
            }
            return sk;
        }

        /// <summary>
        /// Tries to load the key with no password and no prompt; true means that load threw. A
        /// plain key, or a protect key marked password="no", loads and gives false. A malformed
        /// string also gives true.
        /// </summary>
        public static bool RequiresPassword(string private_key)
        {
            SecurityKeys sk = new SecurityKeys();
            sk.Password = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(private_key)))
                {
                    using (StreamReader sr = new StreamReader(ms, new UnicodeEncoding()))
                    {
                        sk.Read(sr);
                        sr.Close();
                    }
                    ms.Close();
                }
            }
            catch
            {
                sk = null;
            }
            if (sk != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Read accepts either element, so a private key string is loaded here too.
        /// </summary>
        public static SecurityKeys Create(string public_key)
        {
            SecurityKeys sk = new SecurityKeys();
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(public_key)))
                {
                    using (StreamReader sr = new StreamReader(ms, new UnicodeEncoding()))
                    {
                        sk.Read(sr);
                        sr.Close();
                    }
                    ms.Close();
                }
            }
            catch
            {
                sk = null;
            }
            return sk;
        }

        /// <summary>
        /// This is the constructor form of Create(public_key): errors are printed, and the object
        /// is still returned.
        /// </summary>
        public SecurityKeys(string public_key)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(public_key)))
                {
                    using (StreamReader sr = new StreamReader(ms, new UnicodeEncoding()))
                    {
                        Read(sr);
                        sr.Close();
                    }
                    ms.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to parse the public key, error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Generates a new pair on each call and replaces any loaded key. encrypted_private_key is
        /// filled from whatever Method and Password hold at this moment.
        /// </summary>
        public void CreateKeys()
        {
            this.rsa = new RSACryptoServiceProvider(rsa_key_size);
            this.public_key = rsa.ToXmlString(false);
            this.private_key = rsa.ToXmlString(true);
            if (UseEncryption)
            {
                this.encrypted_private_key = EncryptPrivateKey(this.private_key);
            }
            else
            {
                this.encrypted_private_key = null;
            }
        }

        /// <summary>
        /// The text becomes UTF-16, two bytes per character. OAEP padding is tried first, then
        /// PKCS#1 v1.5 if OAEP throws. For a 2048-bit key, OAEP takes at most 214 bytes (107
        /// characters) and v1.5 takes 245 bytes (122 characters). So a 110-character string, at 220
        /// bytes, is encrypted with v1.5, and past 122 characters the second exception propagates.
        /// Only the public key is needed.
        /// </summary>
        public string Encrypt(string text)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            byte[] cipher_bytes;
            try
            {
                cipher_bytes = this.rsa.Encrypt(bytes, true);
            }
            catch
            {
                cipher_bytes = this.rsa.Encrypt(bytes, false);
            }
            return Convert.ToBase64String(cipher_bytes);
        }

        /// <summary>
        /// Mirrors Encrypt by trying OAEP first and then v1.5, so it reads either form. It needs
        /// the private key, and invalid Base64 throws before either attempt.
        /// </summary>
        public string Decrypt(string cipher_text)
        {
            byte[] cipher_bytes = Convert.FromBase64String(cipher_text);
            byte[] bytes;
            try
            {
                bytes = this.rsa.Decrypt(cipher_bytes, true);
            }
            catch
            {
                bytes = this.rsa.Decrypt(cipher_bytes, false);
            }
            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>
        /// Uses the key-creation wording and, after an empty entry, asks for confirmation before
        /// keeping no password. Nothing happens when from_console is false.
        /// </summary>
        public void GetPassword(bool from_console)
        {
            GetPassword(from_console, true);
        }

        /// <summary>
        /// Changes password only when from_console is true. An empty entry sets it to null when a
        /// key is being read, or after a "yes" confirmation when one is being created; otherwise
        /// the prompt repeats.
        /// </summary>
        private void GetPassword(bool from_console, bool creating_keys)
        {
            if (from_console)
            {
                StringBuilder temp = new StringBuilder();
                    do
                    {
                        if (creating_keys)
                        {
                            Console.Out.WriteLine("Please enter a passphrase to protect the private key:");
                        }
                        else
                        {
                            Console.Out.WriteLine("Please enter the passphrase used to protect the private key:");
                        }
                        try
                        {
                            ConsoleKeyInfo cki;
                            for (; ; )
                            {
                                // Keys are read without echo, and each accepted character is shown
                                // as a star.
                                cki = Console.ReadKey(true);
                                if (cki.Key == ConsoleKey.Enter) break;
                                if (cki.Key == ConsoleKey.Backspace)
                                {
                                    if (temp.Length > 0)
                                    {
                                        temp.Remove(temp.Length - 1, 1);
                                        // Writing the key's character ('\b'), a space and '\b'
                                        // again erases the last star on screen.
                                        Console.Write(cki.KeyChar);
                                        Console.Write(" ");
                                        Console.Write(cki.KeyChar);
                                    }
                                }
                                else
                                {
                                    temp.Append(cki.KeyChar);
                                    Console.Write("*");
                                }
                            }
                        }
                        catch (InvalidOperationException)
                        {
                            // ReadKey throws InvalidOperationException when console input is
                            // redirected. The whole line is then read instead, and a null line at
                            // end of input gives an empty builder.
                            temp = new StringBuilder(Console.In.ReadLine());
                        }
                        Console.WriteLine();
                        if (temp.Length == 0)
                        {
                            if (creating_keys)
                            {
                                Console.Out.WriteLine("Are you sure you want no password for the private key (yes,no)? [no]");
                                string response = Console.In.ReadLine();
                                response = response.Trim().ToLower();
                                if (response == "yes")
                                {
                                    password = null;
                                    return;
                                }
                            }
                            else
                            {
                                password = null;
                                return;
                            }
                        }
                    }
                    while (temp.Length == 0);
                password = temp.ToString();
            }
        }

        /// <summary>
        /// The symmetric option is offered only when a password is already set, so GetPassword has
        /// to run first for that choice to exist. Empty input or end of input picks PROTECT_DATA,
        /// an unknown word asks again, and after five tries PROTECT_DATA is set anyway. Nothing
        /// changes when from_console is false.
        /// </summary>
        public void GetEncryptionMethod(bool from_console)
        {
            if (from_console)
            {
                    for (int i = 0; i < 5; i++)
                    {
                        Console.Out.WriteLine("Options for encrypting the private key:");
                        Console.Out.WriteLine(" protect   - Use the ProtectedData.Protect/Unprotect methods to encrypt.");
                        if (password != null && password.Length > 0)
                        {
                            Console.Out.WriteLine(" symmetric - Use a symmetric key to encrypt.");
                        }
                        Console.Out.WriteLine(" none      - Do not encrypt.");
                        Console.Out.WriteLine("Please enter a method to encrypt the private key: [protect]");
                        string str = Console.In.ReadLine();
                        if (str == null)
                        {
                            str = "";
                        }
                        else
                        {
                            str = str.Trim().ToLower();
                        }
                        if (str.Length == 0)
                        {
                            this.method = EncryptionMethod.PROTECT_DATA;
                            return;
                        }
                        else if (str == "protect" || str == "protected")
                        {
                            this.method = EncryptionMethod.PROTECT_DATA;
                            return;
                        }
                        else if (password != null && password.Length > 0 && str == "symmetric")
                        {
                            this.method = EncryptionMethod.SYMMETRIC_KEY;
                            return;
                        }
                        else if (str == "none")
                        {
                            this.method = EncryptionMethod.NONE;
                            return;
                        }
                    }
                    Console.Out.WriteLine("Exceeded maximum number of attempts, defaulting to Protect");
                    this.method = EncryptionMethod.PROTECT_DATA;
                    return;
            }
        }

        /// <summary>
        /// Wraps a symmetric key with RSA PKCS#1 v1.5 padding, which needs only the public key. The
        /// receiver unwraps it with DecryptKeyExchange, which needs the private key.
        /// </summary>
        public byte[] GetKeyExchange(byte[] key)
        {
            RSAPKCS1KeyExchangeFormatter key_exchange = new RSAPKCS1KeyExchangeFormatter(rsa);
            return key_exchange.CreateKeyExchange(key);
        }

        public byte[] DecryptKeyExchange(byte[] exchange_blob)
        {
            RSAPKCS1KeyExchangeDeformatter key_exchange = new RSAPKCS1KeyExchangeDeformatter(rsa);
            return key_exchange.DecryptKeyExchange(exchange_blob);
        }

        /// <summary>
        /// With no password set, an encrypted private key in the file triggers a console prompt
        /// unless it is marked password="no". With a password set, that password is used without
        /// asking. Any error returns false.
        /// </summary>
        public bool FromKeyFile(string filename)
        {
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                {
                    if (password == null)
                    {
                        Read(sr, true);
                    }
                    else
                    {
                        Read(sr);
                    }
                    sr.Close();
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// A file written here is left read-only, so an existing one has the attribute cleared
        /// before it is deleted. Only the public key is written when include_private_key is false.
        /// Errors are printed and return false.
        /// </summary>
        public bool ToKeyFile(string filename, bool include_private_key)
        {
            try
            {
                if (File.Exists(filename))
                {
                    FileAttributes a = File.GetAttributes(filename);
                    File.SetAttributes(filename, a & ~FileAttributes.ReadOnly);
                    File.Delete(filename);
                }
                using (StreamWriter sw = new StreamWriter(filename))
                {
                    if (include_private_key)
                    {
                        WritePrivateKey(sw);
                    }
                    else
                    {
                        WritePublicKey(sw);
                    }
                    sw.Close();
                    // The attribute is set after Close, so the writer has already flushed and
                    // released the file.
                    FileAttributes a = File.GetAttributes(filename); File.SetAttributes(filename, a | FileAttributes.ReadOnly);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to save the keys to the file, {0}, error: {1}", filename, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Loads the private_key string value from the current user's key and may prompt for the
        /// passphrase. A missing key or value, or a parse failure, gives false.
        /// </summary>
        bool ReadRegistryPrivateKey()
        {
            try
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Pelritor\\SecurityKeys", false);
                if (rk != null)
                {
                    object o = rk.GetValue("private_key", null);
                    if (o != null)
                    {
                        try
                        {
                            MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes((string)o));
                            StreamReader sr = new StreamReader(ms, new UnicodeEncoding());
                            // A parse failure here is swallowed by the inner catch and falls
                            // through to the Close below, which returns false.
                            Read(sr, true);
                            rk.Close();
                            return true;
                        }
                        catch
                        {
                        }
                    }
                    rk.Close();
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Same pattern as ReadRegistryPrivateKey, but for the public_key value. Read picks the
        /// branch by element name, not by which value was read.
        /// </summary>
        bool ReadRegistryPublicKey()
        {
            try
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Pelritor\\SecurityKeys", false);
                if (rk != null)
                {
                    object o = rk.GetValue("public_key", null);
                    if (o != null)
                    {
                        try
                        {
                            MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes((string)o));
                            StreamReader sr = new StreamReader(ms, new UnicodeEncoding());
                            Read(sr, true);
                            rk.Close();
                            return true;
                        }
                        catch
                        {
                        }
                    }
                    rk.Close();
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Prefers the private key, which also sets the public one, and falls back to the public
        /// key alone.
        /// </summary>
        public bool FromRegistryCurrentUser()
        {
            if (ReadRegistryPrivateKey())
            {
                return true;
            }
            if (ReadRegistryPublicKey())
            {
                return true;
            }
            return false;
        }

        public bool FromRegistryCurrentUserPublicKey()
        {
            return ReadRegistryPublicKey();
        }

        public bool FromRegistryCurrentUserPrivateKey()
        {
            return ReadRegistryPrivateKey();
        }

        /// <summary>
        /// Both XML strings are built before the registry is touched, so a failure while encrypting
        /// throws before any old value is deleted. Without include_private_key, an existing
        /// private_key value is removed and not replaced.
        /// </summary>
        public bool ToRegistryCurrentUser(bool include_private_key)
        {
            try
            {
                StringBuilder temp = new StringBuilder();
                StringBuilder temp_pri = new StringBuilder();
                if (include_private_key)
                {
                    WritePrivateKey(temp_pri);
                }
                WritePublicKey(temp);
                RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Pelritor\\SecurityKeys");
                if (rk != null)
                {
                    bool pubkey = false;
                    bool prikey = false;
                    // Only names found here are deleted, since DeleteValue throws for a value that
                    // does not exist.
                    string[] names = rk.GetValueNames();
                    if (names != null)
                        foreach (string s in names)
                        {
                            if (s == "public_key") pubkey = true;
                            if (s == "private_key") prikey = true;
                        }
                    if (pubkey)
                    {
                        rk.DeleteValue("public_key");
                    }
                    if (prikey)
                    {
                        rk.DeleteValue("private_key");
                    }
                    if (include_private_key)
                    {
                        rk.SetValue("private_key", temp_pri.ToString());
                    }
                    rk.SetValue("public_key", temp.ToString());
                    rk.Close();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// PROTECT_DATA uses ProtectedData with current-user scope, and the password's UTF-16 bytes
        /// serve as entropy when one is set. So unprotecting needs the same Windows user and the
        /// same password. Every other method is passed to PasswordEncryption with the password.
        /// </summary>
        string DecryptPrivateKey(string key)
        {
            if (method == EncryptionMethod.PROTECT_DATA)
            {
                byte[] encrypted_key = Convert.FromBase64String(key);
                byte[] pw_entropy = null;
                if (password != null && password.Length > 0)
                {
                    pw_entropy = Encoding.Unicode.GetBytes(password);
                }
                byte[] bytes = ProtectedData.Unprotect(encrypted_key, pw_entropy, DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(bytes);
            }
            return PasswordEncryption.Decrypt(key, password);
        }

        /// <summary>
        /// This is the inverse of DecryptPrivateKey, and the ProtectedData output is stored as
        /// Base64.
        /// </summary>
        string EncryptPrivateKey(string key)
        {
            if (method == EncryptionMethod.PROTECT_DATA)
            {
                byte[] key_bytes = Encoding.Unicode.GetBytes(key);
                byte[] pw_entropy = null;
                if (password != null && password.Length > 0)
                {
                    pw_entropy = Encoding.Unicode.GetBytes(password);
                }
                byte[] encrypted_key = ProtectedData.Protect(key_bytes, pw_entropy, DataProtectionScope.CurrentUser);
                return Convert.ToBase64String(encrypted_key);
            }
            return PasswordEncryption.Encrypt(key, password);
        }

        /// <summary>
        /// Disposing the StreamReader also closes s, and errors are printed rather than thrown.
        /// </summary>
        void ReadStream(Stream s, bool get_password)
        {
            try
            {
                using (StreamReader sr = new StreamReader(s))
                {
                    Read(sr, get_password);
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to parse the keys, error: {0}", ex.Message);
            }
        }

        void Read(StreamReader sr)
        {
            Read(sr, false);
        }

        /// <summary>
        /// Expects a SecurityKeys root holding one child, whose name chooses the branch. A second
        /// child, or a child with any other name, makes ReadEndElement throw.
        /// </summary>
        void Read(StreamReader sr, bool get_password)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            using (System.Xml.XmlReader reader = XmlReader.Create(sr, settings))
            {
                reader.ReadStartElement("SecurityKeys");
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "public_key":
                            { 
                                // A public key replaces rsa but leaves private_key as it was.
                                // public_key is stored as the provider's own re-export.
                                string public_key_text = reader.ReadElementString("public_key");
                                this.rsa = new RSACryptoServiceProvider();
                                this.rsa.FromXmlString(public_key_text);
                                this.public_key = this.rsa.ToXmlString(false);
                            }
                            break;
                        case "private_key":
                            {
                                // The attributes are examined only when encrypted is present.
                                // encrypted="yes" in any letter case marks the key encrypted, and
                                // method="protect" or "symmetric" sets the method. Under protect,
                                // password="no" skips the prompt. For example, encrypted="yes"
                                // method="protect" password="no" gives PROTECT_DATA with no
                                // prompt, and ProtectedData runs without entropy unless a password
                                // is already set.
                                bool encrypted = false;
                                if (reader.HasAttributes)
                                {
                                    string a = reader.GetAttribute("encrypted");
                                    if (a != null)
                                    {
                                        a = a.ToLower();
                                        if (a == "yes")
                                        {
                                            encrypted = true;
                                        }
                                        a = reader.GetAttribute("method");
                                        if (a == "protect")
                                        {
                                            this.method = EncryptionMethod.PROTECT_DATA;
                                            string p = reader.GetAttribute("password");
                                            if (p == "no")
                                            {
                                                get_password = false;
                                            }
                                        }
                                        if (a == "symmetric")
                                        {
                                            this.method = EncryptionMethod.SYMMETRIC_KEY;
                                        }
                                    }
                                }
                                else
                                {
                                    // An element with no attributes is a plain key, while one with
                                    // attributes but no encrypted keeps the current method.
                                    this.method = EncryptionMethod.NONE;
                                }
                                string private_key_text = reader.ReadElementString("private_key");
                                if (encrypted)
                                {
                                    if (get_password)
                                    {
                                        // The prompt uses the wording for reading a key, and an
                                        // empty answer sets password to null.
                                        GetPassword(true, false);
                                    }
                                    // If decryption throws, rsa and both key strings keep their
                                    // earlier values.
                                    private_key_text = DecryptPrivateKey(private_key_text);
                                }
                                this.rsa = new RSACryptoServiceProvider();
                                this.rsa.FromXmlString(private_key_text);
                                this.public_key = this.rsa.ToXmlString(false);
                                this.private_key = this.rsa.ToXmlString(true);
                                if (encrypted)
                                {
                                    // Re-encrypted after loading, as CreateKeys does; a save
                                    // encrypts again with the settings it finds.
                                    this.encrypted_private_key = EncryptPrivateKey(this.private_key);
                                }
                            }
                            break;
                    }
                }
                reader.ReadEndElement();
                reader.Close();
            }
        }

        /// <summary>
        /// Disposing the writer also closes s.
        /// </summary>
        void WritePublicKeyStream(Stream s)
        {
            using (StreamWriter sw = new StreamWriter(s))
            {
                WritePublicKey(sw);
                sw.Close();
            }
        }

        /// <summary>
        /// The document is built in memory first, so the stream receives the same text as the
        /// PublicKey property.
        /// </summary>
        void WritePublicKey(StreamWriter sw)
        {
            StringBuilder sb = new StringBuilder();
            WritePublicKey(sb);
            sw.Write(sb.ToString());
        }

        void WritePublicKey(StringBuilder sb)
        {
            using (System.Xml.XmlWriter writer = XmlWriter.Create(sb))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("SecurityKeys");
                writer.WriteElementString("public_key", this.public_key);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
            }
        }

        void WritePrivateKeyStream(Stream s)
        {
            using (StreamWriter sw = new StreamWriter(s))
            {
                WritePrivateKey(sw);
                sw.Close();
            }
        }

        void WritePrivateKey(StreamWriter sw)
        {
            StringBuilder sb = new StringBuilder();
            WritePrivateKey(sb);
            sw.Write(sb.ToString());
        }

        /// <summary>
        /// A plain key is written with no attributes, which Read turns back into NONE. An encrypted
        /// key carries encrypted="yes" and its method. For protect, it also carries password="yes"
        /// or "no", so a later Read knows whether to prompt.
        /// </summary>
        void WritePrivateKey(StringBuilder sb)
        {
            using (System.Xml.XmlWriter writer = XmlWriter.Create(sb))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("SecurityKeys");
                if (UseEncryption)
                {
                    writer.WriteStartElement("private_key");
                    writer.WriteAttributeString("encrypted", "yes");
                    if (method == EncryptionMethod.PROTECT_DATA)
                    {
                        writer.WriteAttributeString("method", "protect");
                        if (password != null && password.Length > 0)
                        {
                            writer.WriteAttributeString("password", "yes");
                        }
                        else
                        {
                            writer.WriteAttributeString("password", "no");
                        }
                    }
                    else
                    {
                        writer.WriteAttributeString("method", "symmetric");
                    }
                    // Encrypted again with the method and password set now, which may have
                    // changed since the key was loaded or created.
                    this.encrypted_private_key = EncryptPrivateKey(this.private_key);
                    writer.WriteString(this.encrypted_private_key);
                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteElementString("private_key", this.private_key);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
            }
        }

    }
}
