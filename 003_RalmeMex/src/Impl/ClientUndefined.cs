/*
 * Represents a JavaScript undefined value: it carries nothing, writes only the "t" attribute and
 * emits the literal undefined.
 */
using System;
using System.Text;
using System.Xml;

namespace RalmeMex.Impl
{
	internal class ClientUndefined : ClientType
	{
		public ClientUndefined()
		{
		}

		protected internal override object ChangeToType( Type t )
		{
			if ( t == null )
			{
				throw new ArgumentNullException( "t" );
			}

			if ( t == typeof( ClientType ) )
			{
				return this;
			}

			// Every target type other than ClientType yields null, just as ClientNull does.
			return null;
		}

		protected internal override void FormatElement( XmlElement e )
		{
			if ( e == null )
			{
				throw new ArgumentNullException( "e" );
			}
			e.SetAttribute( "t", "undefined" );
		}

		public override void WriteToJavaScript( StringBuilder sb )
		{
			sb.Append( "undefined" );
		}
	}
}
