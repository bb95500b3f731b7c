/*
 * Wraps a DateTime whose wire form is milliseconds since 1970-01-01 UTC; the XML constructor turns
 * that count into local time, and FormatElement and WriteToJavaScript turn the value back into the
 * same count.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;

namespace RalmeMex.Impl
{
	internal class ClientDateTime : ClientType
	{
		private DateTime v;

		internal ClientDateTime( XmlElement e )
		{
			// The epoch DateTime has unspecified kind, so ToLocalTime below treats the sum as UTC;
			// "86400000" becomes one day after the epoch in UTC, then shifted to the local zone.
			this.v = new DateTime( 1970, 1, 1 ) + TimeSpan.FromMilliseconds( double.Parse( e.GetAttribute( "v" ), CultureInfo.InvariantCulture ) );
			this.v = this.v.ToLocalTime();
		}

		internal ClientDateTime( DateTime dt )
		{
			this.v = dt;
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
			e.SetAttribute( "t", "datetime" );
			e.SetAttribute( "ticks", this.v.Ticks.ToString() );
			e.SetAttribute( "v", ( v.ToUniversalTime() - ( new DateTime( 1970, 1, 1 ) ) ).TotalMilliseconds.ToString() );
		}

		public override void WriteToJavaScript( StringBuilder sb )
		{
			// The millisecond count is truncated to a whole number, so 1500.7 ms yields "new
			// Date(parseInt(1500))".
			long utcOffsetMs = ( long )( v.ToUniversalTime() - ( new DateTime( 1970, 1, 1 ) ) ).TotalMilliseconds;
			sb.Append( "new Date(parseInt(" + utcOffsetMs.ToString() + "))" );
		}
	}
}
