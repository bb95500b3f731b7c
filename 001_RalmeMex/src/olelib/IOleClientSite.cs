/*
 * Declares the container-side site interface that an embedded OLE object calls back into, mapped
 * slot by slot in declared order onto the native vtable. None of its methods keep PreserveSig, so
 * a failing HRESULT from the container surfaces as an exception at the call.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RalmeMex.olelib
{
	[ComImport]
	[Guid("00000118-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOleClientSite
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SaveObject();

		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		IMoniker GetMoniker([In] OLEGETMONIKER dwAssign, [In] OLEWHICHMK dwWhichMoniker);

		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		IOleContainer GetContainer();

		[MethodImpl(MethodImplOptions.InternalCall)]
		void ShowObject();

		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnShowWindow([In][ComAliasName("olelib.BOOL")] int fShow);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void RequestNewObjectLayout();
	}
}
