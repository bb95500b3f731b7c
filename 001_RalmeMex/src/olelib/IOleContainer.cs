/*
 * Declares a COM interface that managed code uses to call a native object's methods through its
 * vtable, with slots in the order declared.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RalmeMex.olelib {
	[ComImport,
	Guid( "0000011B-0000-0000-C000-000000000046" ),
	InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
	public interface IOleContainer : IParseDisplayName {

		/// <summary>
		/// Redeclared with new so this slot comes before EnumObjects, since COM interop does not
		/// inherit the base interface's slots.
		/// </summary>
		[MethodImpl( MethodImplOptions.InternalCall )]
		[return: MarshalAs( UnmanagedType.Interface )]
		new IMoniker ParseDisplayName(
			[In, MarshalAs( UnmanagedType.Interface )] IBindCtx pIBindCtx,
			[In, MarshalAs( UnmanagedType.LPWStr )] string pszDisplayName,
			[Optional, Out] out int pchEaten );

		/// <summary>
		/// PreserveSig returns the HRESULT as an int instead of throwing, so callers must check it
		/// before using ppenum.
		/// </summary>
		[MethodImpl( MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall )]
		int EnumObjects(
			[In] OLECONTF grfFlags,
			[In, Out, MarshalAs( UnmanagedType.Interface )] ref IEnumUnknown ppenum );

		[MethodImpl( MethodImplOptions.InternalCall )]
		void LockContainer( [In, ComAliasName( "olelib.BOOL" )] int fLock );
	}
}
