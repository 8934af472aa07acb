/*
 * Checks SmpdPmi's parsing of key=value text and one framed message round trip over a loopback TCP
 * pair: one instance reads a request framed by hand, answers it with SendDBResultMessage, and a
 * second instance reads that answer back.
 */
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace PrilaBex.Tests
{
    public class SmpdPmiTests
    {
        [Fact]
        public void ParsesQuotedValuesKeyvalsAndStrings()
        {
            // Quoted values keep their spaces, and a backslash before a quote keeps the quote in
            // the value, so c becomes q"uote.
            Hashtable table = SmpdPmi.ParseLineTrue("a=1 b=\"x y\" c=\"q\\\"uote\"");
            Assert.Equal("1", table["a"]);
            Assert.Equal("x y", table["b"]);
            Assert.Equal("q\"uote", table["c"]);
            Assert.Null(table["missing"]);
            Assert.Empty(SmpdPmi.ParseLineTrue(""));
            string[] keyvals = SmpdPmi.ReadKeyvals("path=/bin env=\"A=1 B=2\"");
            Assert.Equal(2, keyvals.Length);
            int pos = 0;
            // ReadString moves pos past each token, so it returns the key, the = sign and the
            // unquoted value in turn.
            Assert.Equal("env", SmpdPmi.ReadString(keyvals[1], ref pos));
            Assert.Equal("=", SmpdPmi.ReadString(keyvals[1], ref pos));
            Assert.Equal("A=1 B=2", SmpdPmi.ReadString(keyvals[1], ref pos));
            Assert.Equal(new string[] { "prog", "two words" }, SmpdPmi.ReadStrings("prog \"two words\""));
        }

        [Fact]
        public void CommandsAndResultsOnTheWire()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TcpClient process = new TcpClient("localhost", ((IPEndPoint)listener.LocalEndpoint).Port);
            TcpClient launcher = listener.AcceptTcpClient();
            listener.Stop();
            byte[] body = Encoding.ASCII.GetBytes("cmd=dbput kvs=k1 key=a value=\"1 2\"\0");
            // The header is 13 bytes holding the body length in ASCII digits, here 35 with the
            // closing NUL counted, followed by zero bytes.
            byte[] header = new byte[13];
            Encoding.ASCII.GetBytes(body.Length.ToString()).CopyTo(header, 0);
            process.GetStream().Write(header, 0, 13);
            process.GetStream().Write(body, 0, body.Length);

            SmpdPmi pmi = new SmpdPmi(null);
            Assert.True(pmi.NextMessage(launcher));
            Assert.Equal("dbput", pmi.data["cmd"]);
            Assert.Equal("1 2", pmi.data["value"]);
            pmi.SendDBResultMessage(launcher, "src=0 dest=1 ", true, null, null, "v w");

            SmpdPmi reply = new SmpdPmi(null);
            Assert.True(reply.NextMessage(process));
            Assert.Equal("result", reply.data["cmd"]);
            Assert.Equal("DBS_SUCCESS", reply.data["result"]);
            Assert.Equal("v w", reply.data["value"]);
            // The fields of the prefix string travel in the reply too.
            Assert.Equal("1", reply.data["dest"]);
            process.Close();
            // Once the peer closes its end, NextMessage reports false rather than a message.
            Assert.False(pmi.NextMessage(launcher));
        }
    }
}
