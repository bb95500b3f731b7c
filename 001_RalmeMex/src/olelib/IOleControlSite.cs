/*
 * Declares the site interface an OLE control calls on its container, mapped in declared order onto
 * the native vtable. Every member throws on a failing HRESULT rather than returning it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RalmeMex.olelib
{
	[Guid("B196B289-BAB4-101A-B69C-00AA00341D07")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	public interface IOleControlSite
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnControlInfoChanged();

		[MethodImpl(MethodImplOptions.InternalCall)]
		void LockInPlaceActive([In][ComAliasName("olelib.BOOL")] int fLock);

		/// <summary>
		/// The result is marshaled as an IDispatch, so the caller receives a late-bound object.
		/// </summary>
		[return: MarshalAs(UnmanagedType.IDispatch)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		object GetExtendedControl();

		/// <summary>
		/// Both points are updated in place, and dwFlags chooses the direction between HIMETRIC and
		/// container units.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void TransformCoords([In][Out] ref POINT pPtlHimetric, [In][Out] ref POINTF pPtfContainer, [In] XFORMCOORDS dwFlags);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void TranslateAccelerator([In][Out] ref MSG pMsg, [In] KEYMODIFIERS grfModifiers);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnFocus([In][ComAliasName("olelib.BOOL")] int fGotFocus);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void ShowPropertyFrame();
	}
}
