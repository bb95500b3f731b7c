/*
 * Shows an icon in the notification area through Shell_NotifyIcon and receives its mouse events on
 * a hidden window whose class it registers itself. The constructor registers the class, creates
 * the window, loads two 16×16 icons from files and adds the tray entry. Later calls modify that
 * same entry, identified by the window handle and uID 1 from BuildData. A double-click raises
 * TrayActivated, and a right-button release builds a popup menu from MenuSource and raises
 * MenuInvoked with the chosen Id. StartFlash alternates the icons on a timer until StopFlash, and
 * Dispose removes the entry and frees the icons, window and class.
 */
using System.Runtime.InteropServices;

namespace RalmeMex.WinUI3.Services;

public sealed class TrayMenuItem
{
    /// <summary>
    /// A single shared instance; only IsSeparator is read for it, so its Text and Id are ignored.
    /// </summary>
    public static TrayMenuItem Separator { get; } = new() { IsSeparator = true };
    public string Text { get; init; } = string.Empty;
    /// <summary>
    /// TrackPopupMenu returns this value when the item is chosen. Zero also means the menu was
    /// dismissed, so an item with Id 0 never raises MenuInvoked.
    /// </summary>
    public int Id { get; init; }
    public bool IsSeparator { get; init; }
    /// <summary>Renders a checkmark next to this menu item (e.g. the current theme in the tray menu).</summary>
    public bool IsChecked { get; init; }
}

/// <summary>
/// A notification-area (system tray) icon backed by Shell_NotifyIcon directly, talking to
/// shell32/user32 itself, with a hidden window to receive the tray icon's click callbacks.
/// It adds the icon, swaps icons for flashing, and shows a right-click context menu on demand.
/// </summary>
public sealed class TrayIcon : IDisposable
{
    /// <summary>
    /// The shell posts this message to the hidden window, with the mouse message in lParam.
    /// </summary>
    private const int WM_TRAYCALLBACK = 0x8001; // WM_APP range message for the tray's own messages
    private const int WM_LBUTTONDBLCLK = 0x0203;
    private const int WM_RBUTTONUP = 0x0205;
    private const int WM_DESTROY = 0x0002;

    private const int NIM_ADD = 0;
    private const int NIM_MODIFY = 1;
    private const int NIM_DELETE = 2;

    private const int NIF_MESSAGE = 0x01;
    private const int NIF_ICON = 0x02;
    private const int NIF_TIP = 0x04;

    private const uint MF_STRING = 0x0000;
    private const uint MF_SEPARATOR = 0x0800;
    private const uint MF_CHECKED = 0x0008;

    private const uint TPM_RETURNCMD = 0x0100;
    private const uint TPM_RIGHTBUTTON = 0x0002;

    private const uint IMAGE_ICON = 1;
    private const uint LR_LOADFROMFILE = 0x0010;

    private delegate nint WndProcDelegate(nint hWnd, uint msg, nint wParam, nint lParam);

    /// <summary>
    /// The field order must match the native NOTIFYICONDATA layout. cbSize is taken from this
    /// struct, so adding, removing or reordering fields changes what the shell reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NOTIFYICONDATA
    {
        public int cbSize;
        public nint hWnd;
        public int uID;
        public int uFlags;
        public int uCallbackMessage;
        public nint hIcon;
        /// <summary>
        /// Holds 128 UTF-16 characters including the terminator, which is why SetTooltip keeps at
        /// most 127.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szTip;
        public int dwState;
        public int dwStateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szInfo;
        public int uTimeoutOrVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szInfoTitle;
        public int dwInfoFlags;
        public Guid guidItem;
        public nint hBalloonIcon;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT { public int X; public int Y; }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WNDCLASS
    {
        public uint style;
        /// <summary>
        /// The delegate is marshalled to a native function pointer, which stays valid only while
        /// _wndProc keeps the delegate alive.
        /// </summary>
        public WndProcDelegate lpfnWndProc;
        public int cbClsExtra;
        public int cbWndExtra;
        public nint hInstance;
        public nint hIcon;
        public nint hCursor;
        public nint hbrBackground;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string? lpszMenuName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpszClassName;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern bool Shell_NotifyIcon(int message, ref NOTIFYICONDATA data);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern ushort RegisterClass(ref WNDCLASS wndClass);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint CreateWindowEx(uint exStyle, string className, string windowName, uint style,
        int x, int y, int width, int height, nint parent, nint menu, nint instance, nint param);

    [DllImport("user32.dll")]
    private static extern bool DestroyWindow(nint hWnd);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool UnregisterClass(string className, nint instance);

    [DllImport("user32.dll")]
    private static extern nint DefWindowProc(nint hWnd, uint msg, nint wParam, nint lParam);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint LoadImage(nint instance, string name, uint type, int cx, int cy, uint load);

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(nint hIcon);

    [DllImport("user32.dll")]
    private static extern nint CreatePopupMenu();

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool AppendMenu(nint hMenu, uint flags, nint idNewItem, string? newItem);

    [DllImport("user32.dll")]
    private static extern bool DestroyMenu(nint hMenu);

    [DllImport("user32.dll")]
    private static extern int TrackPopupMenu(nint hMenu, uint flags, int x, int y, int reserved, nint hWnd, nint rect);

    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out POINT point);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(nint hWnd);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern nint GetModuleHandle(string? moduleName);

    /// <summary>
    /// The name includes the process id, so two running copies of the app do not clash. A second
    /// TrayIcon in the same process would find the name already registered, and its constructor
    /// would throw.
    /// </summary>
    private readonly string _className;
    private readonly WndProcDelegate _wndProc; // keep a reference so it isn't garbage-collected
    private readonly nint _messageWindow;
    private readonly nint _normalIcon;
    private readonly nint _alertIcon;
    private string _tooltip;
    /// <summary>
    /// False when NIM_ADD failed; tooltip and icon updates are then skipped.
    /// </summary>
    private bool _added;
    private bool _disposed;

    private Timer? _flashTimer;
    /// <summary>
    /// Flipped on a thread-pool timer thread and reset from the caller's thread by StopFlash.
    /// </summary>
    private volatile bool _flashOn;

    public event Action? TrayActivated;
    public event Action<int>? MenuInvoked;

    /// <summary>
    /// Called on every right-click, so the menu reflects current state, such as which theme is
    /// checked. A null result or an empty list shows no menu.
    /// </summary>
    public Func<IReadOnlyList<TrayMenuItem>>? MenuSource { get; set; }

    public TrayIcon(string tooltip, string iconPath, string alertIconPath)
    {
        _tooltip = tooltip;

        _className = "MLCTrayWindow_" + Environment.ProcessId;
        _wndProc = WndProc;

        var wc = new WNDCLASS
        {
            lpfnWndProc = _wndProc,
            hInstance = GetModuleHandle(null),
            lpszClassName = _className
        };
        if (RegisterClass(ref wc) == 0)
            throw new InvalidOperationException("TrayIcon: RegisterClass failed: " + Marshal.GetLastWin32Error());

        // A plain hidden top-level window without a parent that is never shown; it only
        // receives the tray icon's callbacks.
        _messageWindow = CreateWindowEx(0, _className, "RalmeMex tray", 0,
            0, 0, 0, 0, System.IntPtr.Zero, System.IntPtr.Zero, wc.hInstance, System.IntPtr.Zero);
        if (_messageWindow == System.IntPtr.Zero)
        {
            UnregisterClass(_className, wc.hInstance);
            throw new InvalidOperationException("TrayIcon: CreateWindowEx failed: " + Marshal.GetLastWin32Error());
        }

        // LoadImage returns zero on failure. A zero alert icon disables flashing, and SwapIcon
        // skips zero handles.
        _normalIcon = LoadImage(System.IntPtr.Zero, iconPath, IMAGE_ICON, 16, 16, LR_LOADFROMFILE);
        _alertIcon = LoadImage(System.IntPtr.Zero, alertIconPath, IMAGE_ICON, 16, 16, LR_LOADFROMFILE);

        var data = BuildData();
        data.uFlags = NIF_MESSAGE | NIF_ICON | NIF_TIP;
        data.uCallbackMessage = WM_TRAYCALLBACK;
        data.hIcon = _normalIcon;
        _added = Shell_NotifyIcon(NIM_ADD, ref data);
        Diagnostics.Log("TrayIcon: added=" + _added);
    }

    public void SetTooltip(string tooltip)
    {
        if (_disposed || !_added) return;
        // Longer text is cut to 127 characters, so a 200-character tooltip keeps its first 127.
        // Only NIF_TIP is set, so the icon is left as it is.
        _tooltip = tooltip.Length > 127 ? tooltip[..127] : tooltip;
        var data = BuildData();
        data.uFlags = NIF_TIP;
        Shell_NotifyIcon(NIM_MODIFY, ref data);
    }

    public void StartFlash()
    {
        // Does nothing while a flash is already running.
        if (_disposed || _flashTimer is not null || _alertIcon == System.IntPtr.Zero) return;
        // A due time of 0 runs the first tick at once: _flashOn goes false→true and the alert icon
        // shows. The icons then swap every 500 ms, so a full alert/normal cycle takes one second.
        _flashTimer = new Timer(_ =>
        {
            _flashOn = !_flashOn;
            SwapIcon(_flashOn ? _alertIcon : _normalIcon);
        }, null, 0, 500);
    }

    public void StopFlash()
    {
        var timer = _flashTimer;
        // The field is cleared before disposing so StartFlash can start a new timer. StopFlash
        // always restores the normal icon, even if no flash was running.
        _flashTimer = null;
        timer?.Dispose();
        _flashOn = false;
        SwapIcon(_normalIcon);
    }

    private void SwapIcon(nint icon)
    {
        if (_disposed || !_added || icon == System.IntPtr.Zero) return;
        var data = BuildData();
        data.uFlags = NIF_ICON;
        data.hIcon = icon;
        Shell_NotifyIcon(NIM_MODIFY, ref data);
    }

    /// <summary>
    /// The shell identifies the entry by hWnd plus uID. Every add, modify and delete must use this
    /// same pair, or it targets a different entry.
    /// </summary>
    private NOTIFYICONDATA BuildData() => new()
    {
        cbSize = Marshal.SizeOf<NOTIFYICONDATA>(),
        hWnd = _messageWindow,
        uID = 1,
        szTip = _tooltip,
        szInfo = string.Empty,
        szInfoTitle = string.Empty,
    };

    private System.IntPtr WndProc(System.IntPtr hWnd, uint msg, System.IntPtr wParam, System.IntPtr lParam)
    {
        if (msg == WM_TRAYCALLBACK)
        {
            // Without a version set on the icon, lParam carries the plain mouse message, which is
            // compared directly against WM_LBUTTONDBLCLK and WM_RBUTTONUP.
            int notify = (int)lParam;
            switch (notify)
            {
                case WM_LBUTTONDBLCLK:
                    TrayActivated?.Invoke();
                    break;
                case WM_RBUTTONUP:
                    ShowContextMenu();
                    break;
            }
            return System.IntPtr.Zero;
        }
        // All other messages, including WM_DESTROY, get default handling.
        return DefWindowProc(hWnd, msg, wParam, lParam);
    }

    private void ShowContextMenu()
    {
        var items = MenuSource?.Invoke();
        if (items is null || items.Count == 0) return;

        var menu = CreatePopupMenu();
        try
        {
            foreach (var item in items)
            {
                if (item.IsSeparator)
                    AppendMenu(menu, MF_SEPARATOR, System.IntPtr.Zero, null);
                else
                    AppendMenu(menu, MF_STRING | (item.IsChecked ? MF_CHECKED : 0), new System.IntPtr(item.Id), item.Text);
            }

            SetForegroundWindow(_messageWindow); // required or the menu won't dismiss when you click away
            GetCursorPos(out var pt);
            // TPM_RETURNCMD makes the call block until the menu closes and return the chosen Id
            // instead of posting WM_COMMAND. It returns 0 when the menu is dismissed.
            int cmd = TrackPopupMenu(menu, TPM_RETURNCMD | TPM_RIGHTBUTTON, pt.X, pt.Y, 0, _messageWindow, System.IntPtr.Zero);
            if (cmd != 0) MenuInvoked?.Invoke(cmd);
        }
        finally
        {
            // The menu is destroyed even if a MenuInvoked handler throws.
            DestroyMenu(menu);
        }
    }

    public void Dispose()
    {
        // Repeated calls do nothing.
        if (_disposed) return;
        _disposed = true;
        // _disposed is already true here, so StopFlash only disposes the timer; its SwapIcon call
        // returns early.
        StopFlash();
        if (_added)
        {
            var data = BuildData();
            Shell_NotifyIcon(NIM_DELETE, ref data);
            _added = false;
        }
        if (_normalIcon != System.IntPtr.Zero) DestroyIcon(_normalIcon);
        if (_alertIcon != System.IntPtr.Zero) DestroyIcon(_alertIcon);
        if (_messageWindow != System.IntPtr.Zero) DestroyWindow(_messageWindow);
        // The class is unregistered last because a class cannot be unregistered while a window of
        // it still exists.
        UnregisterClass(_className, GetModuleHandle(null));
    }
}
