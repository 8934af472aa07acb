using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace PrilaBex
{
    /// <summary>
    /// The smpd PMI text protocol spoken with processes that find the launcher through
    /// PMI_HOST/PMI_PORT. Each command is a 13-byte ASCII header holding the decimal length of the
    /// body (NUL padded), then the body: key=value pairs separated by blanks, a value with blanks or
    /// quotes written in double quotes with \" and \\ escapes, ending in one NUL that the length
    /// counts.
    /// </summary>
    public class SmpdPmi
    {
        private const int HeaderLength = 13;
        private Mpiexec mpiexec;
        public Hashtable data = new Hashtable();

        public SmpdPmi(Mpiexec mpiexec)
        {
            this.mpiexec = mpiexec;
        }

        /// <summary>
        /// Reads the next command into data; false at the end of the stream.
        /// </summary>
        public bool NextMessage(TcpClient client)
        {
            Stream stream = client.GetStream();
            byte[] header = new byte[HeaderLength];
            if (!ReadFully(stream, header))
                return false;
            int length = Convert.ToInt32(Encoding.ASCII.GetString(header).TrimEnd('\0', ' '));
            byte[] body = new byte[length];
            if (!ReadFully(stream, body))
                return false;
            data = ParseLineTrue(Encoding.ASCII.GetString(body).TrimEnd('\0'));
            return true;
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int n = stream.Read(buffer, total, buffer.Length - total);
                if (n <= 0)
                    return false;
                total += n;
            }
            return true;
        }

        private static void Send(TcpClient client, string body)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(body + "\0");
            byte[] header = new byte[HeaderLength];
            Encoding.ASCII.GetBytes(bytes.Length.ToString()).CopyTo(header, 0);
            Stream stream = client.GetStream();
            stream.Write(header, 0, header.Length);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        public void SendResultMessage(TcpClient client, string id, bool success)
        {
            Send(client, "cmd=result " + id + (success ? "result=SUCCESS" : "result=FAIL"));
        }

        public void SendDBResultMessage(TcpClient client, string id, bool success)
        {
            SendDBResultMessage(client, id, success, null, null, null);
        }

        public void SendDBResultMessage(TcpClient client, string id, bool success, string name, string key, string value)
        {
            StringBuilder body = new StringBuilder("cmd=result ");
            body.Append(id);
            body.Append(success ? "result=DBS_SUCCESS" : "result=DBS_FAIL");
            if (name != null) body.Append(" name=").Append(Quote(name));
            if (key != null) body.Append(" key=").Append(Quote(key));
            if (value != null) body.Append(" value=").Append(Quote(value));
            Send(client, body.ToString());
        }

        /// <summary>
        /// Quotes a value that is empty or holds blanks, quotes, '=' or backslashes.
        /// </summary>
        public static string Quote(string str)
        {
            if (str.Length > 0 && str.IndexOfAny(new char[] { ' ', '\t', '"', '=', '\\' }) < 0)
                return str;
            return "\"" + str.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public void Print()
        {
            foreach (DictionaryEntry entry in data)
            {
                mpiexec.WriteLine("{0}={1}", entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// Parses "a=1 b=\"x y\"" into {a:1, b:x y}.
        /// </summary>
        public static Hashtable ParseLineTrue(string line)
        {
            Hashtable table = new Hashtable();
            int pos = 0;
            while (true)
            {
                string key = ReadString(line, ref pos);
                if (key == null)
                    break;
                if (ReadString(line, ref pos) != "=")
                    break;
                string value = ReadString(line, ref pos);
                table[key] = value == null ? "" : value;
            }
            return table;
        }

        /// <summary>
        /// Reads the blank-separated (possibly quoted) strings of str.
        /// </summary>
        public static string[] ReadStrings(string str)
        {
            ArrayList list = new ArrayList();
            int pos = 0;
            string s;
            while ((s = ReadString(str, ref pos)) != null)
            {
                list.Add(s);
            }
            return (string[])list.ToArray(typeof(string));
        }

        /// <summary>
        /// Splits str into its "key=value" items, each as written.
        /// </summary>
        public static string[] ReadKeyvals(string str)
        {
            ArrayList list = new ArrayList();
            int pos = 0;
            while (true)
            {
                int start = pos;
                if (ReadString(str, ref pos) == null)
                    break;
                ReadString(str, ref pos);
                ReadString(str, ref pos);
                list.Add(str.Substring(start, pos - start).Trim());
            }
            return (string[])list.ToArray(typeof(string));
        }

        /// <summary>
        /// Reads one token from pos: "=", a quoted string (unescaped) or a run of characters up to
        /// a blank or '='; null at the end of the string.
        /// </summary>
        public static string ReadString(string str, ref int pos)
        {
            if (str == null)
                return null;
            while (pos < str.Length && char.IsWhiteSpace(str[pos]))
                pos++;
            if (pos >= str.Length)
                return null;
            if (str[pos] == '=')
            {
                pos++;
                return "=";
            }
            StringBuilder sb = new StringBuilder();
            if (str[pos] == '"')
            {
                pos++;
                while (pos < str.Length && str[pos] != '"')
                {
                    if (str[pos] == '\\' && pos + 1 < str.Length)
                        pos++;
                    sb.Append(str[pos++]);
                }
                pos++;
                return sb.ToString();
            }
            while (pos < str.Length && !char.IsWhiteSpace(str[pos]) && str[pos] != '=')
                sb.Append(str[pos++]);
            return sb.ToString();
        }
    }
}
