/*
 * Represents a JavaScript null: it carries no value, writes only the "t" attribute and emits the
 * literal null.
 */
using System;
using System.Text;
using System.Xml;

namespace RalmeMex.Impl
{
	internal class ClientNull : ClientType
	{
		public ClientNull()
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

			// Every target type other than ClientType yields null.
			return null;
		}

		protected internal override void FormatElement( XmlElement e )
		{
			if ( e == null )
			{
				throw new ArgumentNullException( "e" );
			}
			e.SetAttribute( "t", "null" );
		}

		public override void WriteToJavaScript( StringBuilder sb )
		{
			sb.Append( "null" );
		}
	}
}
