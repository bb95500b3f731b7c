/*
 * Declares the view interface a container uses to place, size, show, activate, save and close a
 * document object's view. Calls go slot by slot in declared order, and a failing HRESULT from any
 * member is thrown.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RalmeMex.olelib
{
	[ComImport]
	[Guid("B722BCC6-4E68-101B-A2BC-00AA00404770")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOleDocumentView
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetInPlaceSite([In][MarshalAs(UnmanagedType.Interface)] IOleInPlaceSite pIPSite);

		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		IOleInPlaceSite GetInPlaceSite();

		/// <summary>
		/// GetDocument returns a bare IUnknown object, so the caller must cast it to whichever
		/// document interface it needs.
		/// </summary>
		[return: MarshalAs(UnmanagedType.IUnknown)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetDocument();

		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetRect([In] ref RECT prcView);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetRect(out RECT prcView);

		/// <summary>
		/// SetRectComplex takes separate rectangles for the view, both scroll bars and the size
		/// box, each passed by reference.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetRectComplex([In] ref RECT prcView, [In] ref RECT prcHScroll, [In] ref RECT prcVScroll, [In] ref RECT prcSizeBox);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void Show([In][ComAliasName("olelib.BOOL")] int fShow);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void UIActivate([In][ComAliasName("olelib.BOOL")] int fUIActivate);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void Open();

		[MethodImpl(MethodImplOptions.InternalCall)]
		void CloseView([In][Optional] int dwReserved);

		/// <summary>
		/// SaveViewState and ApplyViewState pair up: the second reads back view state that the
		/// first wrote to a stream.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SaveViewState([In][MarshalAs(UnmanagedType.Interface)] IStream pStm);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void ApplyViewState([In][MarshalAs(UnmanagedType.Interface)] IStream pStm);

		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		IOleDocumentView Clone([In][MarshalAs(UnmanagedType.Interface)] IOleInPlaceSite pIPSiteNew);
	}
}
