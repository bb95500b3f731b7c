// Stand-in for the rest of the olelib type library (an outside COM type library): the interfaces,
// structs and enums that 001's olelib/*.cs declarations name but that were not shipped with them.
// Nothing in 001 calls these interfaces, so each is declared with its IID and only the members that
// the shipped interfaces deriving from it redeclare (IOleWindow, IOleInPlaceUIWindow).
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RalmeMex.olelib
{
	[ComImport, Guid("00000114-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOleWindow
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		int GetWindow();

		[MethodImpl(MethodImplOptions.InternalCall)]
		void ContextSensitiveHelp([In][ComAliasName("olelib.BOOL")] int fEnterMode);
	}

	[ComImport, Guid("00000115-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOleInPlaceUIWindow : IOleWindow
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		new int GetWindow();

		[MethodImpl(MethodImplOptions.InternalCall)]
		new void ContextSensitiveHelp([In][ComAliasName("olelib.BOOL")] int fEnterMode);

		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int GetBorder([In][Out] ref RECT lprectBorder);

		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int RequestBorderSpace([In][Out] ref RECT pborderwidths);

		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int SetBorderSpace([In][Out] ref RECT pborderwidths);
	}

	/// <summary>
	/// These interfaces declare no members, unlike the COM interfaces with these IIDs (IStream's
	/// Read and Write, for instance). An object held as one of them offers no calls.
	/// </summary>
	[ComImport, Guid("00000119-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOleInPlaceSite
	{
	}

	[ComImport, Guid("0000000C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IStream
	{
	}

	[ComImport, Guid("0000000E-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IBindCtx
	{
	}

	[ComImport, Guid("00000102-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IEnumMoniker
	{
	}

	[ComImport, Guid("00000100-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IEnumUnknown
	{
	}

	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct UUID
	{
		public int Data1;
		public short Data2;
		public short Data3;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] Data4;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct POINT
	{
		public int x;
		public int y;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct POINTF
	{
		public float x;
		public float y;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct MSG
	{
		public int hwnd;
		public int message;
		public int wParam;
		public int lParam;
		public int time;
		public POINT pt;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct OLECMD
	{
		public int cmdID;
		public int cmdf;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct OLECMDTEXT
	{
		public int cmdtextf;
		public int cwActual;
		public int cwBuf;
		public short rgwz;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct OLEMENUGROUPWIDTHS
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public int[] width;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct CONTROLINFO
	{
		public int cb;
		public int hAccel;
		public short cAccel;
		public int dwFlags;
	}

	public enum OLECMDEXECOPT
	{
		OLECMDEXECOPT_DODEFAULT = 0,
		OLECMDEXECOPT_PROMPTUSER = 1,
		OLECMDEXECOPT_DONTPROMPTUSER = 2,
		OLECMDEXECOPT_SHOWHELP = 3
	}

	public enum OLEGETMONIKER
	{
		OLEGETMONIKER_ONLYIFTHERE = 1,
		OLEGETMONIKER_FORCEASSIGN = 2,
		OLEGETMONIKER_UNASSIGN = 3,
		OLEGETMONIKER_TEMPFORUSER = 4
	}

	public enum OLEWHICHMK
	{
		OLEWHICHMK_CONTAINER = 1,
		OLEWHICHMK_OBJREL = 2,
		OLEWHICHMK_OBJFULL = 3
	}

	public enum OLECONTF
	{
		OLECONTF_EMBEDDINGS = 1,
		OLECONTF_LINKS = 2,
		OLECONTF_OTHERS = 4,
		OLECONTF_ONLYUSER = 8,
		OLECONTF_ONLYIFRUNNING = 16
	}

	public enum ROTFLAGS
	{
		ROTFLAGS_REGISTRATIONKEEPSALIVE = 1,
		ROTFLAGS_ALLOWANYCLIENT = 2
	}

	public enum XFORMCOORDS
	{
		XFORMCOORDS_POSITION = 1,
		XFORMCOORDS_SIZE = 2,
		XFORMCOORDS_HIMETRICTOCONTAINER = 4,
		XFORMCOORDS_CONTAINERTOHIMETRIC = 8,
		XFORMCOORDS_EVENTCOMPAT = 16
	}

	public enum KEYMODIFIERS
	{
		KEYMOD_SHIFT = 1,
		KEYMOD_CONTROL = 2,
		KEYMOD_ALT = 4
	}
}
