/*
 * Declares the container frame-window interface an in-place object calls to negotiate toolbar
 * border space, merge menus, set status text and route accelerators. The inherited window and
 * border members are redeclared with new at the top so the vtable lines up with both base
 * interfaces. Every member from GetBorder on keeps PreserveSig and hands back the raw HRESULT.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RalmeMex.olelib
{
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	[Guid("00000116-0000-0000-C000-000000000046")]
	public interface IOleInPlaceFrame : IOleInPlaceUIWindow, IOleWindow
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		new int GetWindow();

		[MethodImpl(MethodImplOptions.InternalCall)]
		new void ContextSensitiveHelp([In][ComAliasName("olelib.BOOL")] int fEnterMode);

		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		new int GetBorder([In][Out] ref RECT lprectBorder);

		/// <summary>
		/// RequestBorderSpace lets the frame say whether the widths fit before SetBorderSpace
		/// commits them, so an object calls them in that order.
		/// </summary>
		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		new int RequestBorderSpace([In][Out] ref RECT pborderwidths);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[PreserveSig]
		new int SetBorderSpace([In][Out] ref RECT pborderwidths);

		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int SetActiveObject([In][MarshalAs(UnmanagedType.Interface)] IOleInPlaceActiveObject pActiveObject, [In] int pszObjName);

		/// <summary>
		/// Menu and window handles are passed as plain int values, and the marshaler does no
		/// conversion on them.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[PreserveSig]
		int InsertMenus([In] int hmenuShared, [In][Out] ref OLEMENUGROUPWIDTHS lpMenuWidths);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[PreserveSig]
		int SetMenu([In] int hmenuShared, [In] int holemenu, [In] int hwndActiveObject);

		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int RemoveMenus([In] int hmenuShared);

		/// <summary>
		/// The status text arrives as a raw int, so no string marshaling happens.
		/// </summary>
		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int SetStatusText([In] int pszStatusText);

		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int EnableModeless([In][ComAliasName("olelib.BOOL")] int fEnable);

		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int TranslateAccelerator([In][Out] ref MSG lpmsg, [In] short wID);
	}
}
