/*
 * Declares the COM command-routing interface: QueryStatus reports which commands are available and
 * Exec runs one, and both throw on a failing HRESULT.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RalmeMex.olelib
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComConversionLoss]
	[Guid("B722BCCB-4E68-101B-A2BC-00AA00404770")]
	public interface IOleCommandTarget
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void QueryStatus([In] nint pguidCmdGroup, [In] int cCmds, [In][Out] ref OLECMD prgCmds, [In][Out] ref OLECMDTEXT pCmdText);

		/// <summary>
		/// pvaIn and pvaOut are marshaled as VARIANTs.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Exec([In] nint pguidCmdGroup, [In] int nCmdID, [In][Optional] OLECMDEXECOPT nCmdexecopt, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object pvaIn, [In][Out][Optional][MarshalAs(UnmanagedType.Struct)] ref object pvaOut);
	}
}
