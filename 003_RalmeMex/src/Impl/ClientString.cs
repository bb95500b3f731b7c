/*
 * Wraps a string passed between server and client; ChangeToType turns it into enums,
 * TypeConverter-supported types or other types in that order, and the static EncodeJScript helpers
 * escape text for use inside JavaScript string literals.
 */
using System;
using System.Text;
using System.Xml;
using System.ComponentModel;
using System.Collections;

namespace RalmeMex.Impl
{
	internal class ClientString : ClientType
	{
		private string v;

		private static string chars = "0123456789ABCDEF";

		internal ClientString( XmlElement e )
		{
			this.v = e.GetAttribute( "v" );
		}

		internal ClientString( string s )
		{
			this.v = s;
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

			// Enum names are matched ignoring case, and an unknown name makes Enum.Parse throw.
			if ( t.IsEnum )
			{
				return Enum.Parse( t, this.v, true );
			}

			TypeConverter tc = null;
			// Any exception from looking up the converter is swallowed, leaving tc null so the
			// code falls through to Convert_ChangeType.
			try
			{
				tc = TypeDescriptor.GetConverter( t );
			}
			catch
			{
			}
			if ( tc != null )
			{
				// Only converters that accept strings are used; any other converter also falls
				// through to Convert_ChangeType.
				if ( tc.CanConvertFrom( typeof( string ) ) )
				{
					return tc.ConvertFromString( this.v );
				}
			}

			return Convert_ChangeType( this.v, t );
		}

		protected internal override void FormatElement( XmlElement e )
		{
			if ( e == null )
			{
				throw new ArgumentNullException( "e" );
			}
			e.SetAttribute( "t", "string" );
			e.SetAttribute( "v", this.v );
		}

		public override void WriteToJavaScript( StringBuilder sb )
		{
			sb.Append( EncodeJScriptString( this.v ) );
		}

		public static string EncodeJScriptString( string str, char quote )
		{
			if ( str == null )
			{
				return "null";
			}

			// Because EncodeJScript escapes both quote characters, either quote gives a valid
			// literal; a null string becomes the bare JavaScript null, not a quoted one.
			return quote + EncodeJScript( str ) + quote;
		}

		public static string EncodeJScriptString( string str )
		{
			return EncodeJScriptString( str, '\"' );
		}

		public static string EncodeJScriptString( string str, bool usesinglequote )
		{
			return EncodeJScriptString( str, usesinglequote ? '\'' : '\"' );
		}

		public static string EncodeJScriptString( string[] strs )
		{
			if ( strs == null )
			{
				return "null";
			}
			// Each element is encoded on its own, so a null entry appears as null inside the
			// array: {"a", null} gives ["a",null] with "a" in double quotes.
			ArrayList alist = new ArrayList();
			foreach ( string s in strs )
			{
				alist.Add( EncodeJScriptString( s ) );
			}

			return "[" + string.Join( ",", (string[])alist.ToArray( typeof( string ) ) ) + "]";
		}

		/// <summary>
		/// str must not be null, since its Length is read directly; each listed character becomes a
		/// two-digit \xHH escape.
		/// </summary>
		public static string EncodeJScript( string str )
		{
			StringBuilder stringBuilder = null;
			for ( int i = 0;
				i < str.Length;
				i++ )
			{
				char c = str[ i ];
				switch ( c )
				{
					case '\\':
					case '"':
					case '\'':
					case '\r':
					case '\n':
					case '<':
					case '>':
					case '&':
						{
							// The builder is created only at the first character that needs
							// escaping, and the untouched prefix before it is copied in; for "a<b"
							// the prefix "a" is copied, then "\x3C", then "b", giving "a\x3Cb".
							if ( stringBuilder == null )
							{
								stringBuilder = new StringBuilder();
								if ( i > 0 )
								{
									stringBuilder.Append( str, 0, i );
								}
							}
							if ( c == '\\' )
							{
								stringBuilder.Append( "\\x5C" );
							}
							else if ( c == '"' )
							{
								stringBuilder.Append( "\\x22" );
							}
							else if ( c == '\'' )
							{
								stringBuilder.Append( "\\x27" );
							}
							else if ( c == '\r' )
							{
								stringBuilder.Append( "\\x0D" );
							}
							else if ( c == '\n' )
							{
								stringBuilder.Append( "\\x0A" );
							}
							else if ( c == '<' )
							{
								stringBuilder.Append( "\\x3C" );
							}
							else if ( c == '>' )
							{
								stringBuilder.Append( "\\x3E" );
							}
							else if ( c == '&' )
							{
								stringBuilder.Append( "\\x26" );
							}
							else
							{
								int t = c;
								int z = t & 0xF;
								int b = ( t & 0xF0 ) / 16;
								stringBuilder.Append( "\\x" );
								stringBuilder.Append( chars[ b ] );
								stringBuilder.Append( chars[ z ] );
							}
							break;
						}
					default:
						{
							if ( stringBuilder != null )
							{
								stringBuilder.Append( c );
							}
							break;
						}
				}
			}
			if ( stringBuilder != null )
			{
				return stringBuilder.ToString();
			}

			// When nothing needed escaping, the same string instance is returned and no builder is
			// allocated.
			return str;
		}
	}
}
