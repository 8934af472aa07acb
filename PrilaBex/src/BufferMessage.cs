/*
 * Carries a raw byte payload as a message that serializes to UTF-8 XML, with the bytes as Base64
 * text in a "data" element. CreateXmlBuffer wraps CreateBufferXml between the base class's writer
 * start and finish calls, and FromXmlBuffer reverses this through ReadBufferXml. ReadBufferXml
 * expects the reader to be positioned at the data element. A null buffer writes an empty element,
 * which reads back as null.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;

namespace PrilaBex
{
    public class BufferMessage : Message
    {
        public const string TypeString = "buffer";

        public byte[] buffer;

        public BufferMessage()
        {
            type = TypeString;
            buffer = null;
        }

        public BufferMessage(XmlTextReader xreader)
        {
            type = TypeString;
            buffer = null;
            ReadBufferXml(xreader);
        }

        public override byte[] CreateXmlBuffer()
        {
            MemoryStream bufferStream = new MemoryStream();
            XmlTextWriter xwriter = new XmlTextWriter(bufferStream, Encoding.UTF8);

            CreateBufferXml(xwriter);

            // Closing the writer flushes pending output into the stream, so ToArray sees the
            // complete document.
            xwriter.Close();
            return bufferStream.ToArray();
        }

        public void FromXmlBuffer(byte[] buffer)
        {
            MemoryStream bufferStream = new MemoryStream(buffer);
            XmlTextReader xreader = new XmlTextReader(bufferStream);
            // A null resolver keeps the reader from fetching external resources that the document
            // names.
            xreader.XmlResolver = null;

            StartXmlReader(xreader);

            ReadBufferXml(xreader);

            FinishXmlReader(xreader);

            xreader.Close();
        }

        private void CreateBufferXml(XmlTextWriter xwriter)
        {
            StartXmlWriter(xwriter, TypeString);

            xwriter.WriteElementString("data", Base64String);

            FinishXmlWriter(xwriter);
        }

        public void ReadBufferXml(XmlTextReader xreader)
        {
            String data = xreader.ReadElementString("data");

            // Empty text maps back to null, so Length reports 0 and a null buffer survives a write
            // and read round trip.
            if (data == null || data == "")
                buffer = null;
            else
                buffer = Convert.FromBase64String(data);
        }

        public int Length
        {
            get
            {
                if (buffer != null)
                    return buffer.Length;
                else
                    return 0;
            }
        }

        public String Base64String
        {
            get
            {
                if (buffer != null)
                    return System.Convert.ToBase64String(buffer);
                else
                    return "";
            }
        }
    }
}
