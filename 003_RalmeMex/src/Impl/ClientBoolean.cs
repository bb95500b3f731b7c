/*
 * Wraps a boolean passed between server and client: it is read from an XML "v" attribute, written
 * back as "t" and "v" attributes, converted through ChangeToType and emitted as a JavaScript
 * literal.
 */
using System;
using System.Text;
using System.Xml;

namespace RalmeMex.Impl
{
	internal class ClientBoolean : ClientType
	{
		private bool v;

		internal ClientBoolean( XmlElement e )
		{
			// Matching ignores case: "true", "1" and "-1" give true, "false" and "0" give false,
			// and any other text, including a missing attribute, throws ArgumentException.
			switch ( e.GetAttribute( "v" ).ToLower() )
			{
				case "true":
					this.v = true;
					break;

				case "1":
					this.v = true;
					break;

				case "-1":
					this.v = true;
					break;

				case "false":
					this.v = false;
					break;

				case "0":
					this.v = false;
					break;

				default:
					throw new ArgumentException( "invalid boolean expression:" + e.GetAttribute( "v" ) );
			}
		}

		internal ClientBoolean( bool b )
		{
			this.v = b;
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

			if ( t == typeof( object ) )
			{
				return this.v;
			}

			return Convert_ChangeType( this.v, t );
		}

		protected internal override void FormatElement( XmlElement e )
		{
			if ( e == null )
			{
				throw new ArgumentNullException( "e" );
			}
			e.SetAttribute( "t", "boolean" );
			// bool.ToString writes "True" or "False", which the XML constructor accepts because it
			// lowercases the text first.
			e.SetAttribute( "v", this.v.ToString() );
		}

		public override void WriteToJavaScript( StringBuilder sb )
		{
			sb.Append( this.v ? "true" : "false" );
		}
	}
}
