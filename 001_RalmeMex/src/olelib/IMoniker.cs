/*
 * Declares the COM moniker interface so managed code can call moniker objects through their native
 * vtable. The runtime maps each method onto the native slot at the same position, so reordering or
 * removing a member shifts every later call onto the wrong function. The persistence members come
 * from the base interfaces but are redeclared first with new, because COM interop lays out only
 * the methods listed in this interface itself. Methods without PreserveSig turn a failing HRESULT
 * into a thrown exception, while the PreserveSig ones hand the raw HRESULT back as an int.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RalmeMex.olelib
{
	/// <summary>
	/// The runtime uses this GUID in QueryInterface when a COM object is cast to this type, so it
	/// must match the native interface identifier exactly.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComConversionLoss]
	[Guid("0000000F-0000-0000-C000-000000000046")]
	public interface IMoniker : IPersistStream, IPersist
	{
		/// <summary>
		/// These five redeclared members must stay first and in this order, so that they fill the
		/// persistence slots ahead of the moniker methods.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		new void GetClassID([In][Out] ref UUID pClassID);

		/// <summary>
		/// IsDirty keeps its HRESULT so a caller can tell zero (dirty) from one (clean) instead of
		/// both returning normally.
		/// </summary>
		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		new int IsDirty();

		[MethodImpl(MethodImplOptions.InternalCall)]
		new void Load([In][MarshalAs(UnmanagedType.Interface)] IStream pStm);

		[MethodImpl(MethodImplOptions.InternalCall)]
		new void Save([In][MarshalAs(UnmanagedType.Interface)] IStream pStm, [In][ComAliasName("olelib.BOOL")] int fClearDirty);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Currency)]
		new decimal GetSizeMax();

		/// <summary>
		/// ppvResult is a raw address passed by value: the callee writes the bound interface
		/// pointer there, and the caller then owns that reference and must release it.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void BindToObject([In][MarshalAs(UnmanagedType.Interface)] IBindCtx pbc, [In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkToLeft, [In] ref UUID riidResult, [In][Out] nint ppvResult);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void BindToStorage([In][MarshalAs(UnmanagedType.Interface)] IBindCtx pbc, [In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkToLeft, [In] ref UUID riid, [In][Out] nint ppvObj);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IMoniker Reduce([In][MarshalAs(UnmanagedType.Interface)] IBindCtx pbc, [In] int dwReduceHowFar, [In][Out][MarshalAs(UnmanagedType.Interface)] ref IMoniker ppmkToLeft);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IMoniker ComposeWith([In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkRight, [In][ComAliasName("olelib.BOOL")] int fOnlyIfNotGeneric);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IEnumMoniker Enum([In][ComAliasName("olelib.BOOL")] int fForward);

		/// <summary>
		/// IsEqual returns the HRESULT directly, so a non-matching moniker comes back as a success
		/// code rather than an exception.
		/// </summary>
		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int IsEqual([In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkOtherMoniker);

		[MethodImpl(MethodImplOptions.InternalCall)]
		int Hash();

		/// <summary>
		/// IsRunning likewise returns its HRESULT, letting a "not running" answer be read from the
		/// int instead of caught.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int IsRunning([In][MarshalAs(UnmanagedType.Interface)] IBindCtx pbc, [In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkToLeft, [In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkNewlyRunning);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Currency)]
		decimal GetTimeOfLastChange([In][MarshalAs(UnmanagedType.Interface)] IBindCtx pbc, [In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkToLeft);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IMoniker Inverse();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IMoniker CommonPrefixWith([In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkOther);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IMoniker RelativePathTo([In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkOther);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.LPWStr)]
		string GetDisplayName([In][MarshalAs(UnmanagedType.Interface)] IBindCtx pbc, [In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkToLeft);

		/// <summary>
		/// pchEaten receives how many characters of pszDisplayName the parse consumed.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IMoniker ParseDisplayName([In][MarshalAs(UnmanagedType.Interface)] IBindCtx pbc, [In][MarshalAs(UnmanagedType.Interface)] IMoniker pmkToLeft, [In][MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, [Optional][Out] out int pchEaten);

		[MethodImpl(MethodImplOptions.InternalCall)]
		int IsSystemMoniker();
	}
}
