/*
 * Tests the message and session layer without any of the programs. Every message class must come
 * back from CreateXmlBuffer and Message.FromBuffer as the same class and message type, with
 * selected fields kept. Pair joins a ServerSession and a client over a loopback connection, so
 * framing, end of stream and the service's version exchange can be checked one side at a time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace PrilaBex.Tests
{
    public class SessionTests
    {
        static Message RoundTrip(Message msg)
        {
            // A message is serialized to its XML buffer and parsed back, with no session in
            // between.
            return Message.FromBuffer(msg.CreateXmlBuffer());
        }

        [Fact]
        public void EveryMessageTypeComesBackAsItsClass()
        {
            ResultMessage result = new ResultMessage();
            result.success = false;
            result.message = "no such file";
            LaunchMessage launch = new LaunchMessage();
            launch.exe = "hostname";
            launch.args.Add("a b");
            launch.env["X"] = "1";
            PMIMessage pmi = new PMIMessage();
            pmi.pmi_type = "client";
            pmi.name = "init";
            pmi.data["key"] = "k";
            pmi.data["active_host"] = "h";
            pmi.data["active_port"] = "7";
            InputOutputMessage io = new InputOutputMessage();
            io.io_type = InputOutputMessage.IO_Type.OUTPUT;
            io.SetBuffer("out\n".ToCharArray(), 0, 4);
            ChallengeMessage challenge = new ChallengeMessage();
            challenge.challenge = new byte[] { 1, 2 };
            ResponseMessage response = new ResponseMessage();
            response.response = new byte[] { 3 };
            // The list holds one instance of each message class. Several have fields set above so
            // the field checks after the loop have something to compare.
            Message[] all = {
                new VersionMessage(1, 2, 3, "x"), new ImpersonationMessage("me", "pw"),
                new ReconnectRequestMessage("h", 9), launch, new QuitMessage(), new AbortProcessMessage(),
                challenge, response, new ProcessExitMessage(), io, result,
                new ActiveMessage(), new BufferMessage(), new HostInfoMessage(new HostInfo()),
                new InfoRequestMessage("host_info"), new LaunchInfoMessage(), pmi };
            foreach (Message msg in all)
            {
                Message back = RoundTrip(msg);
                // the buffer is the document and nothing after it
                byte[] buffer = msg.CreateXmlBuffer();
                // A buffer ending in '>' is the closing of the XML document itself, so nothing
                // follows it.
                Assert.Equal((byte)'>', buffer[buffer.Length - 1]);
                Assert.Equal(msg.GetType(), back.GetType());
                Assert.Equal(msg.MessageType, back.MessageType);
            }
            Assert.Equal("no such file", ((ResultMessage)RoundTrip(result)).message);
            Assert.False(((ResultMessage)RoundTrip(result)).success);
            Assert.Equal("a b", ((LaunchMessage)RoundTrip(launch)).args[0]);
            Assert.Equal("h", ((PMIMessage)RoundTrip(pmi)).data["active_host"]);
            Assert.Equal("out\n", new string(((InputOutputMessage)RoundTrip(io)).Buffer));
            // The password is checked separately because ImpersonationMessage carries it inside
            // the buffer.
            Assert.Equal("pw", ((ImpersonationMessage)RoundTrip(new ImpersonationMessage("me", "pw"))).password);
        }

        /// <summary>
        /// Runs server on the accepted end of a loopback connection while the client connects.
        /// </summary>
        static T Pair<T>(Func<TcpClient, object> server, Func<int, T> client, out object served)
        {
            // Port 0 lets the system pick a free loopback port, which is read back before the
            // client connects.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            object s = null;
            Exception error = null;
            // The server runs on its own thread because accepting blocks until the client
            // connects. An exception there is kept and rethrown on the test thread after the join.
            Thread t = new Thread(() => { try { s = server(listener.AcceptTcpClient()); } catch (Exception e) { error = e; } });
            t.Start();
            T c = client(port);
            // Both sides get ten seconds; a server that never returns fails the test here.
            Assert.True(t.Join(10000));
            listener.Stop();
            if (error != null) throw error;
            served = s;
            return c;
        }

        [Fact]
        public void PlainFramesAndEndOfStream()
        {
            object served;
            TcpClient raw = Pair(tcp => new ServerSession(tcp, true), port => new TcpClient("localhost", port), out served);
            ServerSession server = (ServerSession)served;
            byte[] quit = new QuitMessage().CreateXmlBuffer();
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(raw.GetStream());
            // BinaryWriter writes the length as a four-byte little-endian integer followed by the
            // bytes. So a frame is its length followed by the XML document.
            writer.Write(quit.Length);
            writer.Write(quit);
            writer.Flush();
            Assert.IsType<QuitMessage>(server.NextMessage());
            raw.Close();
            // Once the client has closed the socket, the next read must throw rather than return a
            // message.
            Assert.ThrowsAny<Exception>(() => server.NextMessage());
        }

        [Fact]
        public void ServiceVersionIsReadAndAMismatchRefused()
        {
            Func<TcpClient, object> service = tcp =>
            {
                ServerSession s = new ServerSession(tcp, true);
                // The fake service sends version 0.9.1 as its first message, as a service would.
                s.SendMessage(new VersionMessage(0, 9, 1, ""));
                return s;
            };
            object served;
            string version = null;
            // The probe constructor only takes the version string from the service's first
            // message.
            Pair(service, port => new ClientSession("localhost", port, ref version), out served);
            Assert.Equal("0.9.1", version);
            // A full client session checks the service's version against its own and refuses
            // 0.9.1. The version appears as the third word of the "Version mismatch: " message.
            Exception e = Assert.ThrowsAny<Exception>(() => Pair<ClientSession>(service, port => new ClientSession("localhost", port, null, new SecurityKeys(), null), out served));
            Assert.Equal("0.9.1", e.Message.Split(' ')[2]);
            Assert.StartsWith("Version mismatch: ", e.Message);
        }
    }
}
