/*
 * Declares the interface a container uses to talk to the object that is active in place,
 * forwarding keystrokes, activation changes, border resizing and modality changes to it. The two
 * window members are redeclared with new first, because COM interop lays out only the members
 * listed here and they must fill the inherited vtable slots.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RalmeMex.olelib
{
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	[Guid("00000117-0000-0000-C000-000000000046")]
	public interface IOleInPlaceActiveObject : IOleWindow
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		new int GetWindow();

		[MethodImpl(MethodImplOptions.InternalCall)]
		new void ContextSensitiveHelp([In][ComAliasName("olelib.BOOL")] int fEnterMode);

		/// <summary>
		/// These members keep PreserveSig, so callers read the HRESULT as an int; for
		/// TranslateAccelerator, zero means the object handled the message.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int TranslateAccelerator([In] ref MSG lpmsg);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int OnFrameWindowActivate([In][ComAliasName("olelib.BOOL")] int fActivate);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int OnDocWindowActivate([In][ComAliasName("olelib.BOOL")] int fActivate);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int ResizeBorder([In] ref RECT prcBorder, [In][MarshalAs(UnmanagedType.Interface)] IOleInPlaceUIWindow pUIWindow, [In][ComAliasName("olelib.BOOL")] int fFrameWindow);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int EnableModeless([In][ComAliasName("olelib.BOOL")] int fEnable);
	}
}
