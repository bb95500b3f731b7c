/*
 * Declares managed views of COM interfaces for parsing display names into monikers, saving and
 * loading objects through streams, registering objects in the running object table, raw stream
 * reads and writes, and service lookup. Each interface is bound to its COM identifier by its Guid
 * attribute and derives from IUnknown. Unless a method is marked PreserveSig, a failing HRESULT is
 * raised as an exception and the final out value becomes the return value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RalmeMex.olelib
{
	[ComImport, Guid("0000011A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IParseDisplayName
	{
		/// <summary>
		/// pchEaten receives how many characters of pszDisplayName the parse consumed.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IMoniker ParseDisplayName([In][MarshalAs(UnmanagedType.Interface)] IBindCtx pIBindCtx, [In][MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, [Optional] out int pchEaten);
	}

	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("0000010C-0000-0000-C000-000000000046")]
	public interface IPersist
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetClassID([In][Out] ref UUID pClassID);
	}

	[ComImport, Guid("00000109-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPersistStream : IPersist
	{
		/// <summary>
		/// Redeclared with new because COM interop lays out only the methods declared on this
		/// interface, so inherited methods must be repeated first to keep the vtable order.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		new void GetClassID([In][Out] ref UUID pClassID);

		/// <summary>
		/// PreserveSig returns the raw HRESULT: 0 means changed since the last save, 1 means
		/// unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int IsDirty();

		[MethodImpl(MethodImplOptions.InternalCall)]
		void Load([In][MarshalAs(UnmanagedType.Interface)] IStream pStm);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void Save([In][MarshalAs(UnmanagedType.Interface)] IStream pStm, [In][ComAliasName("olelib.BOOL")] int fClearDirty);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Currency)]
		decimal GetSizeMax();
	}

	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000010-0000-0000-C000-000000000046")]
	public interface IRunningObjectTable
	{
		/// <summary>
		/// The returned int is the registration cookie that Revoke and NoteChangeTime later take as
		/// dwRegister.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int Register([In] ROTFLAGS grfFlags, [In][MarshalAs(UnmanagedType.IUnknown)] object pUnkObject, [In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkObjectName);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void Revoke([In] int dwRegister);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int IsRunning([In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkObjectName);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IUnknown)]
		object GetObject([In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkObjectName);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void NoteChangeTime([In] int dwRegister, [In][MarshalAs(UnmanagedType.Currency)] ref decimal pFileTime);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Currency)]
		decimal GetTimeOfLastChange([In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkObjectName);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IEnumMoniker EnumRunning();
	}

	[ComImport, Guid("0C733A30-2A1C-11CE-ADE5-00AA0044773D"), ComConversionLoss, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISequentialStream
	{
		/// <summary>
		/// pv points to a caller-owned buffer of at least cb bytes; the returned int is the number
		/// of bytes actually transferred.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		int Read([Out] IntPtr pv, [In] int cb);

		[MethodImpl(MethodImplOptions.InternalCall)]
		int Write([In] IntPtr pv, [In] int cb);
	}

	/// <summary>
	/// Inside this namespace, this name hides System.IServiceProvider despite the using directive.
	/// </summary>
	[ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComConversionLoss]
	public interface IServiceProvider
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		object QueryService([In][Out] ref UUID guidService, [In][Out] ref UUID riid);
	}
}
