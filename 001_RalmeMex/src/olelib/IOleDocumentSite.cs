/*
 * Declares the document-site interface a document object calls to ask its container to activate a
 * given view.
 */
using System.Runtime.CompilerServices;

using System.Runtime.InteropServices;

namespace RalmeMex.olelib
{
	[ComImport]
	[Guid("B722BCC7-4E68-101B-A2BC-00AA00404770")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOleDocumentSite
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ActivateMe([In][MarshalAs(UnmanagedType.Interface)] IOleDocumentView pViewToActivate);
	}
}
