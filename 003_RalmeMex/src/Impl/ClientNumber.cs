/*
 * Wraps a double read from or written to an XML "v" attribute, converted through ChangeToType and
 * emitted as a JavaScript number.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;

namespace RalmeMex.Impl
{
	internal class ClientNumber : ClientType
	{
		private double v;

		internal ClientNumber( XmlElement e )
		{
			// Parsed with the invariant culture, so a dot is always the decimal separator.
			this.v = double.Parse( e.GetAttribute( "v" ), CultureInfo.InvariantCulture );
		}

		internal ClientNumber( double d )
		{
			this.v = d;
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
				// Returns the boxed double itself, so a caller asking for object gets a double
				// even for whole numbers.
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
			e.SetAttribute( "t", "number" );
			e.SetAttribute( "v", this.v.ToString() );
		}

		public override void WriteToJavaScript( StringBuilder sb )
		{
			// The "R" round-trip format keeps enough digits for the text to parse back to the same
			// double.
			sb.Append( this.v.ToString( "R" ) );
		}
	}
}
