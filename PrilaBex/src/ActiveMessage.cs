/*
 * Carries a named request or result as an "active" message whose fields sit in a string-keyed
 * table, and converts it to and from XML. The active_type "client" marks a request; any other
 * value is handled as a result. CreateXmlBuffer writes the XML into a UTF-8 memory buffer.
 * FromXmlBuffer and the reader constructor parse it back through ReadActiveXml, which expects
 * exactly the element order that CreateActiveXml writes. The table keys that are written, read or
 * printed depend on the name: exit_code for client abort_callback and exit, success for every
 * result, and also data for queues and history.
 */
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;


namespace PrilaBex
{
public class ActiveMessage : Message
{
	/// <summary>
	/// Used as the outer element name, passed to StartXmlWriter, and stored in the inherited type
	/// field.
	/// </summary>
	public const string TypeString = "active";

	private string _active_type;
	private string _name;
	/// <summary>
	/// Keys are field names such as exit_code, success or data, and values are cast to string
	/// wherever they are written or printed.
	/// </summary>
	private Hashtable _data;

	public ActiveMessage()
	{
		type = ActiveMessage.TypeString;
		_data = new Hashtable();
	}

	public ActiveMessage (XmlTextReader xreader)
	{
		type = ActiveMessage.TypeString;
		_data = new Hashtable();
		// The reader must already be positioned on the "active" start element.
		ReadActiveXml( xreader );
	}

	public string active_type
	{
		set { _active_type = value; }
		get { return _active_type; }
	}

	public string name
	{
		set { _name = value; }
		get { return _name; }
	}

	public Hashtable data
	{
		set { _data = value; }
		get { return _data; }
	}

	public void Print( Mpiexec mpiexec )
	{
		// Locking on the type object serializes printing across all ActiveMessage instances, so
		// the lines of two messages printed at the same time do not interleave.
		lock ( typeof(ActiveMessage) )
		{
            mpiexec.WriteLine("Active:");
            mpiexec.WriteLine(" active_type: {0}", this.active_type);
            mpiexec.WriteLine(" name: {0}", this.name);
			if ( _active_type == "client" )
			{
				switch ( _name )
				{
				case "abort_callback":
					// A missing key yields null, which WriteLine prints as an empty value.
					mpiexec.WriteLine(" exit_code: {0}", (string)_data["exit_code"]);
					break;
				case "exit":
					mpiexec.WriteLine(" exit_code: {0}", (string)_data["exit_code"]);
					break;
				}
			}
			else
			{
				switch ( _name )
				{
				case "abort_callback":
					break;
				case "exit":
					break;
				case "queues":
                    mpiexec.WriteLine(" data: {0}", (string)_data["data"]);
					break;
				case "history":
                    mpiexec.WriteLine(" data: {0}", (string)_data["data"]);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Unlike Print, this ignores the name and lists every table entry, including success.
	/// </summary>
	public void PrintRaw( Mpiexec mpiexec )
	{
		lock ( typeof(ActiveMessage) )
		{
            mpiexec.WriteLine("Active:");
            mpiexec.WriteLine(" active_type: {0}", this.active_type);
            mpiexec.WriteLine(" name: {0}", this.name);
            // Hashtable enumeration order is unspecified, so the key lines can come out in any
            // order.
            foreach (string key in this.data.Keys)
            {
                mpiexec.WriteLine(" {0}: {1}", key, this.data[key]);
            }
		}
	}

	// Message Methods

	public override byte [] CreateXmlBuffer ()
	{
		MemoryStream stream = new MemoryStream();
		XmlTextWriter xwriter = new XmlTextWriter( stream, Encoding.UTF8 );

		CreateActiveXml( xwriter );

		// Closing the writer flushes its buffered output into the stream before ToArray copies the
		// bytes; ToArray still works on a closed MemoryStream.
		xwriter.Close();
		return ( stream.ToArray() );
	}

	public void FromXmlBuffer( byte [] buffer )
	{
		MemoryStream stream = new MemoryStream( buffer );
		XmlTextReader xreader = new XmlTextReader( stream );
		// With a null resolver the reader does not fetch external DTDs or entities while it parses
		// the buffer.
		xreader.XmlResolver = null;

		StartXmlReader( xreader );

		ReadActiveXml( xreader );

		FinishXmlReader( xreader );
		xreader.Close();
	}

	private void CreateActiveXml( XmlTextWriter xwriter )
	{
		StartXmlWriter( xwriter, ActiveMessage.TypeString);

		xwriter.WriteStartElement( ActiveMessage.TypeString );
		xwriter.WriteElementString( "type", _active_type );

		// A client exit message becomes
		// <active><type>client</type><request><name>exit</name><exit_code>…</exit_code></request></active>.
		if ( _active_type == "client" )
		{
			xwriter.WriteStartElement( "request" );
			xwriter.WriteElementString( "name", _name );
			switch ( _name )
			{
			case "abort_callback":
				xwriter.WriteElementString( "exit_code", (string)_data["exit_code"] );
				break;
			case "exit":
				xwriter.WriteElementString( "exit_code", (string)_data["exit_code"] );
				break;
			}
			xwriter.WriteEndElement();
		}
		else
		{
			// A result always carries success, even for names that the switch below does not list.
			xwriter.WriteStartElement( "result" );
			xwriter.WriteElementString( "name", _name );
			xwriter.WriteElementString( "success", (string)data["success"] );
			switch ( _name )
			{
			case "abort_callback":
				break;
			case "exit":
				break;
			case "queues":
				xwriter.WriteElementString( "data", (string)_data["data"] );
				break;
			case "history":
				xwriter.WriteElementString( "data", (string)_data["data"] );
				break;
			}
			xwriter.WriteEndElement();
		}

		xwriter.WriteEndElement();

		FinishXmlWriter( xwriter );
	}

	public void ReadActiveXml( XmlTextReader xreader )
	{
		// Clearing first keeps keys from a previously read message out of this one.
		_data.Clear();
		// Each Read call requires the named element at the current position, so a missing or
		// reordered element throws XmlException.
		xreader.ReadStartElement( ActiveMessage.TypeString );
		_active_type = xreader.ReadElementString( "type" );
		if ( _active_type == "client" )
		{
			xreader.ReadStartElement( "request" );
			_name = xreader.ReadElementString( "name" );
			// A name outside these cases reads no extra field; if another element follows,
			// ReadEndElement then throws.
			switch ( _name )
			{
			case "abort_callback":
				_data["exit_code"] = xreader.ReadElementString( "exit_code" );
				break;
			case "exit":
				_data["exit_code"] = xreader.ReadElementString( "exit_code" );
				break;
			}
			xreader.ReadEndElement();
		}
		else
		{
			xreader.ReadStartElement( "result" );
			_name = xreader.ReadElementString( "name" );
			_data["success"] = xreader.ReadElementString( "success" );
			switch ( _name )
			{
			case "abort_callback":
				break;
			case "exit":
				break;
			case "queues":
				_data["data"] = xreader.ReadElementString( "data" );
				break;
			case "history":
				_data["data"] = xreader.ReadElementString( "data" );
				break;
			}
			xreader.ReadEndElement();
		}
		xreader.ReadEndElement();
	}
}
}
