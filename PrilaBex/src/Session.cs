using System;
using System.IO;
using System.Net.Sockets;

namespace PrilaBex
{
    /// <summary>
    /// One end of a message connection. Frames are plain (an Int32 length written by a
    /// BinaryWriter, then the XML bytes) until a SecureMessageStream is set up, after which every
    /// message goes through it.
    /// </summary>
    public abstract class Session
    {
        public enum ImpersonationType { None, Delegate, Identify, Impersonate, Password }

        /// <summary>
        /// The port of the manager service, used for any port &lt;= 0 given to a client.
        /// </summary>
        public const int DefaultPort = 8677;

        private const int major = 1;
        private const int minor = 0;
        private const int sub_minor = 0;
        public static string Version = VersionString(LocalVersion());

        internal TcpClient client;
        internal NetworkStream stream;
        internal SecureMessageStream secure;
        private BinaryReader reader;
        private BinaryWriter writer;
        private object send_lock = new object();

        internal static VersionMessage LocalVersion()
        {
            return new VersionMessage(major, minor, sub_minor, "");
        }

        internal static string VersionString(VersionMessage version)
        {
            return string.Format("{0}.{1}.{2}{3}", version.major, version.minor, version.sub_minor, version.extra);
        }

        protected void Attach(TcpClient tcp)
        {
            client = tcp;
            client.NoDelay = true;
            stream = client.GetStream();
            reader = new BinaryReader(stream);
            writer = new BinaryWriter(stream);
        }

        /// <summary>
        /// Sends one message; a session may be written from several threads, so each message is
        /// written whole under the session's lock.
        /// </summary>
        public void SendMessage(Message msg)
        {
            byte[] buffer = msg.CreateXmlBuffer();
            lock (send_lock)
            {
                if (secure != null)
                {
                    secure.Write(buffer);
                }
                else
                {
                    writer.Write(buffer.Length);
                    writer.Write(buffer);
                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// Blocks for the next message; throws at the end of the stream.
        /// </summary>
        public Message NextMessage()
        {
            byte[] buffer;
            if (secure != null)
            {
                buffer = secure.Read();
            }
            else
            {
                int length = reader.ReadInt32();
                if (length < 0)
                    throw new IOException(string.Format("Invalid message length {0}", length));
                buffer = reader.ReadBytes(length);
                if (buffer.Length != length)
                    throw new EndOfStreamException();
            }
            return Message.FromBuffer(buffer);
        }

        public void Close()
        {
            try
            {
                client.Close();
            }
            catch { }
        }
    }

    public class ClientSession : Session
    {
        /// <summary>
        /// A session with the manager service on host. The service first sends its version
        /// in a plain frame; the client then proves its key (FromPrivateKey), sends the account it
        /// runs as, and is told the port of the manager started for that account, on the same
        /// host, where it reconnects as in ClientSession(int, SecurityKeys). The service checks no
        /// passphrase, so phrase is not sent.
        /// </summary>
        public ClientSession(string host, int port, string phrase, SecurityKeys keys, SecureCredential credential)
        {
            Attach(new TcpClient(host, port > 0 ? port : DefaultPort));
            string remote = VersionString((VersionMessage)NextMessage());
            if (remote != Version)
            {
                Close();
                throw new Exception(string.Format("Version mismatch: {0} (local {1})", remote, Version));
            }
            secure = SecureMessageStream.FromPrivateKey(keys, stream);
            if (secure == null)
            {
                Close();
                throw new Exception(string.Format("The public key was rejected by {0}", host));
            }
            SendMessage(credential == null ? new ImpersonationMessage() : new ImpersonationMessage(credential.Account, credential.Password));
            Message reply = NextMessage();
            Close();
            if (reply is ResultMessage)
                throw new Exception(((ResultMessage)reply).message);
            Attach(new TcpClient(host, ((ReconnectRequestMessage)reply).port));
            secure = SecureMessageStream.FromPrivateKeyNoSendPublicKey(keys, stream);
        }

        /// <summary>
        /// A session with the manager started on this host by StartLocalPM, which was
        /// handed the public key of keys.
        /// </summary>
        public ClientSession(int port, SecurityKeys keys)
        {
            Attach(new TcpClient("localhost", port));
            secure = SecureMessageStream.FromPrivateKeyNoSendPublicKey(keys, stream);
        }

        /// <summary>
        /// Reads only the version the service on host sends, then closes.
        /// </summary>
        public ClientSession(string host, int port, ref string version)
        {
            Attach(new TcpClient(host, port > 0 ? port : DefaultPort));
            try
            {
                version = VersionString((VersionMessage)NextMessage());
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Plain frames, no keys (a process's PMI link to its manager).
        /// </summary>
        public ClientSession(string host, int port)
        {
            Attach(new TcpClient(host, port));
        }

        /// <summary>
        /// Plain frames, no keys (the manager's link to a process's active listener).
        /// </summary>
        public ClientSession(string host, int port, bool secured) : this(host, port)
        {
        }
    }

    public class ServerSession : Session
    {
        /// <summary>
        /// Plain frames, no keys.
        /// </summary>
        public ServerSession(TcpClient client, bool unsecured) : this(client, null)
        {
        }

        /// <summary>
        /// With keys, the manager's side of ClientSession(int, SecurityKeys): the key exchange
        /// uses keys.PublicKey. Without keys, plain frames.
        /// </summary>
        public ServerSession(TcpClient client, SecurityKeys keys)
        {
            Attach(client);
            if (keys != null)
                secure = SecureMessageStream.FromPublicKeyString(stream, keys.PublicKey);
        }
    }
}
