/*
 * Declares the interface a container uses to drive an OLE control: reading its mnemonic info,
 * forwarding matching keystrokes, reporting ambient-property changes and freezing events, each
 * throwing on a failing HRESULT.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RalmeMex.olelib
{
	[Guid("B196B288-BAB4-101A-B69C-00AA00341D07")]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOleControl
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetControlInfo(out CONTROLINFO pCI);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnMnemonic([In] ref MSG pMsg);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnAmbientPropertyChange([In] int dispID);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void FreezeEvents([In][ComAliasName("olelib.BOOL")] int bFreeze);
	}
}
