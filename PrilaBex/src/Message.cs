using System;
using System.IO;
using System.Xml;

namespace PrilaBex
{
    /// <summary>
    /// Base of every message sent over a Session. Each message is one XML document: an envelope
    /// element "message" whose first child "type" holds the type string, then the body that the
    /// subclass writes. Six types (version, impersonation, reconnect, launch, active, pmi) wrap
    /// their body in an element named by their type string; the others write it flat.
    /// </summary>
    public abstract class Message
    {
        public string type;

        public string MessageType
        {
            get { return type; }
        }

        public abstract byte[] CreateXmlBuffer();

        public static void StartXmlWriter(XmlTextWriter xwriter, string type)
        {
            xwriter.WriteStartDocument();
            xwriter.WriteStartElement("message");
            xwriter.WriteElementString("type", type);
        }

        public static void FinishXmlWriter(XmlTextWriter xwriter)
        {
            xwriter.WriteEndElement();
            xwriter.WriteEndDocument();
            xwriter.Flush();
        }

        /// <summary>
        /// Reads the envelope and the type element and leaves the reader on the first body node.
        /// </summary>
        public static void StartXmlReader(XmlTextReader xreader)
        {
            ReadType(xreader);
        }

        /// <summary>
        /// Checks the envelope's end tag without reading past it.
        /// </summary>
        public static void FinishXmlReader(XmlTextReader xreader)
        {
            if (xreader.MoveToContent() != XmlNodeType.EndElement || xreader.Name != "message")
                throw new XmlException("Expected the end of the message element");
        }

        private static string ReadType(XmlTextReader xreader)
        {
            xreader.MoveToContent();
            xreader.ReadStartElement("message");
            string type = xreader.ReadElementString("type");
            xreader.MoveToContent();
            return type;
        }

        /// <summary>
        /// Builds the message that a buffer holds, picking the class by its type string.
        /// </summary>
        public static Message FromBuffer(byte[] buffer)
        {
            XmlTextReader xreader = new XmlTextReader(new MemoryStream(buffer));
            xreader.XmlResolver = null;
            string type = ReadType(xreader);
            Message msg;
            switch (type)
            {
                case VersionMessage.TypeString: msg = new VersionMessage(xreader); break;
                case ImpersonationMessage.TypeString: msg = new ImpersonationMessage(xreader); break;
                case ReconnectRequestMessage.TypeString: msg = new ReconnectRequestMessage(xreader); break;
                case LaunchMessage.TypeString: msg = new LaunchMessage(xreader); break;
                case QuitMessage.TypeString: msg = new QuitMessage(xreader); break;
                case AbortProcessMessage.TypeString: msg = new AbortProcessMessage(xreader); break;
                case ChallengeMessage.TypeString: msg = new ChallengeMessage(xreader); break;
                case ResponseMessage.TypeString: msg = new ResponseMessage(xreader); break;
                case ProcessExitMessage.TypeString: msg = new ProcessExitMessage(xreader); break;
                case InputOutputMessage.TypeString: msg = new InputOutputMessage(xreader); break;
                case ResultMessage.TypeString: msg = new ResultMessage(xreader); break;
                case ActiveMessage.TypeString: msg = new ActiveMessage(xreader); break;
                case BufferMessage.TypeString: msg = new BufferMessage(xreader); break;
                case HostInfoMessage.TypeString: msg = new HostInfoMessage(xreader); break;
                case InfoRequestMessage.TypeString: msg = new InfoRequestMessage(xreader); break;
                case LaunchInfoMessage.TypeString: msg = new LaunchInfoMessage(xreader); break;
                case PMIMessage.TypeString: msg = new PMIMessage(xreader); break;
                default: throw new XmlException("Unknown message type: " + type);
            }
            FinishXmlReader(xreader);
            xreader.Close();
            return msg;
        }
    }
}
