/*
 * Carries one request string as an "info" message. It writes the string as a single request
 * element between the base class's writer start and finish calls, and reads it back from the same
 * element.
 */
using System.IO;
using System.Text;
using System.Xml;


namespace PrilaBex
{
public class InfoRequestMessage : Message
{
	public const string TypeString = "info";

	private string _request;

	public InfoRequestMessage ()
	{
		type = InfoRequestMessage.TypeString;
	}

	public InfoRequestMessage (string request)
	{
		type = InfoRequestMessage.TypeString;
		_request = request;
	}

	public InfoRequestMessage (XmlTextReader xreader)
	{
		type = InfoRequestMessage.TypeString;
		// The reader must be positioned on the request element.
		ReadInfoRequestXml( xreader );
	}

	public string request
	{
		set { _request = value; }
		get { return _request; }
	}

	// Message Methods

	public override byte [] CreateXmlBuffer ()
	{
		MemoryStream stream = new MemoryStream();
		XmlTextWriter xwriter = new XmlTextWriter( stream, Encoding.UTF8 );

		CreateInfoRequestXml( xwriter );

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

		ReadInfoRequestXml( xreader );

		FinishXmlReader( xreader );
		xreader.Close();
	}

	private void CreateInfoRequestXml( XmlTextWriter xwriter )
	{
		StartXmlWriter( xwriter, InfoRequestMessage.TypeString);

		// A null request is written as an empty element and is read back as "".
		xwriter.WriteElementString( "request", _request );

		FinishXmlWriter( xwriter );
	}

	public void ReadInfoRequestXml( XmlTextReader xreader )
	{
		// Throws XmlException if the current element is not named request.
		_request = xreader.ReadElementString( "request" );
	}
}
}
