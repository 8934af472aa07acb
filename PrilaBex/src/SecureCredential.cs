/*
 * Holds an account name and a password and converts them to XML with the password encrypted under
 * a SecurityKeys RSA key, or converts such XML back. SecureXml serializes through keys.Encrypt.
 * The XML constructor and FromSecureXml parse through keys.Decrypt, so reading needs keys that
 * hold the private key.
 */
using System.Security;
using System.Security.Cryptography;
using System.IO;
using System.Xml;
using System.Text;

namespace PrilaBex
{
    public class SecureCredential
    {
        public string Account { get { return account; } set { account = value; } }
        public string Password { get { return password; } set { password = value; } }

        /// <summary>
        /// The password is held in memory as plain text; only its XML form is encrypted.
        /// </summary>
        string password = null;
        string account = null;
        SecurityKeys keys = null;

        public SecureCredential(SecurityKeys keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Any failure while parsing or decrypting is caught here, and account and password are set
        /// to null instead of an exception being thrown.
        /// </summary>
        public SecureCredential(SecurityKeys keys, string xml)
        {
            try
            {
                this.keys = keys;
                FromXml(xml);
            }
            catch
            {
                keys = null;
                account = null;
                password = null;
            }
        }

        /// <summary>
        /// Returns null when keys was not given or Account was not read. Because a failure leaves
        /// account null, a malformed string or the wrong key also yields null.
        /// </summary>
        public static SecureCredential FromSecureXml(SecurityKeys keys, string xml)
        {
            SecureCredential sc = new SecureCredential(keys, xml);
            if (sc.keys != null && sc.account != null)
            {
                return sc;
            }
            return null;
        }

        public string SecureXml
        {
            get
            {
                return ToXml();
            }
        }

        /// <summary>
        /// The password goes through RSA and is written as Base64 text. Any exception, such as a
        /// null password or keys with no loaded key, makes this return null instead of XML.
        /// </summary>
        private string ToXml()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                using (System.Xml.XmlWriter writer = XmlWriter.Create(sb))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("SecureCredential");
                    writer.WriteElementString("Account", account);
                    writer.WriteElementString("Password", keys.Encrypt(password));
                    writer.WriteEndElement();
                    writer.WriteEndDocument(); writer.Close();
                }
                return sb.ToString();
            }
            catch
            { return null; }
        }

        /// <summary>
        /// The elements must come in the order Account then Password inside SecureCredential.
        /// ReadStartElement first skips past the XML declaration. The string is encoded as UTF-16
        /// and read back with the same encoding.
        /// </summary>
        private void FromXml(string str)
        {
            MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(str));
            StreamReader sr = new StreamReader(ms, new UnicodeEncoding());
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            using (System.Xml.XmlReader reader = XmlReader.Create(sr, settings))
            {
                reader.ReadStartElement("SecureCredential");
                account = reader.ReadElementString("Account");
                password = keys.Decrypt(reader.ReadElementString("Password"));
                reader.ReadEndElement();
                reader.Close();
            }
        }
    }
}
