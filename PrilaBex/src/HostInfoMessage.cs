/*
 * Wraps a HostInfo as a "host_info" message. The body written between the base class's
 * StartXmlWriter and FinishXmlWriter calls is exactly what HostInfo.Write emits. Reading hands the
 * reader to HostInfo.Read, so the element layout is defined entirely by HostInfo.
 */
using System.IO;
using System.Text;
using System.Xml;


namespace PrilaBex
{
public class HostInfoMessage : Message
{
	public const string TypeString = "host_info";

	private HostInfo _info;

	public HostInfoMessage()
	{
		type = HostInfoMessage.TypeString;
		_info = new HostInfo();
	}

	public HostInfoMessage(HostInfo info)
	{
		type = HostInfoMessage.TypeString;
		// Copies the fields, so later changes to the caller's object do not alter this message.
		_info = new HostInfo(info);
	}

	public HostInfoMessage (XmlTextReader xreader)
	{
		type = HostInfoMessage.TypeString;
		_info = new HostInfo();
		// The reader must be positioned on the Host element.
		ReadHostInfoXml( xreader );
	}

	public HostInfo Info
	{
		set { _info = value; }
		get { return _info; }
	}

	// Message Methods

	public override byte [] CreateXmlBuffer ()
	{
		MemoryStream stream = new MemoryStream();
		XmlTextWriter xwriter = new XmlTextWriter( stream, Encoding.UTF8 );

		CreateHostInfoXml( xwriter );

		xwriter.Close();
		return ( stream.ToArray() );
	}

	public void FromXmlBuffer( byte [] buffer )
	{
		MemoryStream stream = new MemoryStream( buffer );
		XmlTextReader xreader = new XmlTextReader( stream );
		// With a null resolver no external DTDs or entities are fetched during parsing.
		xreader.XmlResolver = null;

		StartXmlReader( xreader );

		ReadHostInfoXml( xreader );

		FinishXmlReader( xreader );
		xreader.Close();
	}

	private void CreateHostInfoXml( XmlTextWriter xwriter )
	{
		StartXmlWriter( xwriter, HostInfoMessage.TypeString);

		_info.Write( xwriter );

		FinishXmlWriter( xwriter );
	}

	public void ReadHostInfoXml( XmlTextReader xreader )
	{
		_info.Read( xreader );
	}
}
}
