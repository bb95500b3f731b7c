// Stand-in for H.NotifyIcon.WinUI's TaskbarIcon, the WinUI tray icon of the H.NotifyIcon.WinUI
// package, which the package registry does not serve. It holds the members 002's TrayIconHelper
// uses and is built on the served H.NotifyIcon package's Win32 tray icon (TrayIconWithContextMenu):
// the icon with its tooltip, the double-click command, and the context flyout opened on a right
// click from a small borderless window at the pointer (the package's SecondWindow mode).
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using H.NotifyIcon.Core;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace H.NotifyIcon;

public enum ContextMenuMode
{
    PopupMenu,
    ActiveWindow,
    SecondWindow,
}

public sealed class TaskbarIcon : IDisposable
{
    private readonly TrayIconWithContextMenu _trayIcon = new();
    private string _toolTipText = "";
    private ImageSource? _iconSource;
    private IntPtr _iconHandle;
    private Window? _menuWindow;

    public TaskbarIcon()
    {
        _trayIcon.MessageWindow.MouseEventReceived += OnMouseEvent;
        _trayIcon.Create();
    }

    public string ToolTipText
    {
        get => _toolTipText;
        set
        {
            _toolTipText = value ?? "";
            _trayIcon.UpdateToolTip(_toolTipText);
        }
    }

    public ContextMenuMode ContextMenuMode { get; set; } = ContextMenuMode.SecondWindow;

    public ICommand? DoubleClickCommand { get; set; }

    public FlyoutBase? ContextFlyout { get; set; }

    /// <summary>An .ico file: a BitmapImage whose UriSource is a file or ms-appx:/// path beside the program.</summary>
    public ImageSource? IconSource
    {
        get => _iconSource;
        set
        {
            _iconSource = value;
            if (value is not BitmapImage { UriSource: { } uri }) return;
            string path = uri.Scheme == "ms-appx"
                ? System.IO.Path.Combine(AppContext.BaseDirectory, uri.AbsolutePath.TrimStart('/').Replace('/', System.IO.Path.DirectorySeparatorChar))
                : uri.LocalPath;
            IntPtr handle = LoadImage(IntPtr.Zero, path, 1 /* IMAGE_ICON */, 0, 0, 0x10 | 0x40 /* LR_LOADFROMFILE | LR_DEFAULTSIZE */);
            if (handle == IntPtr.Zero)
                throw new System.IO.FileNotFoundException("The tray icon could not be loaded.", path);
            _trayIcon.UpdateIcon(handle);
            if (_iconHandle != IntPtr.Zero) DestroyIcon(_iconHandle);
            _iconHandle = handle;
        }
    }

    private void OnMouseEvent(object? sender, MessageWindow.MouseEventReceivedEventArgs e)
    {
        switch (e.MouseEvent)
        {
            case MouseEvent.IconDoubleClick:
            case MouseEvent.IconLeftDoubleClick:
                if (DoubleClickCommand?.CanExecute(null) == true)
                    DoubleClickCommand.Execute(null);
                break;
            case MouseEvent.IconRightMouseUp:
                ShowContextFlyout(e.Point.X, e.Point.Y);
                break;
        }
    }

    /// <summary>The flyout opens from a one-pixel window at the pointer, hidden again when it closes.</summary>
    private void ShowContextFlyout(int x, int y)
    {
        if (ContextFlyout == null) return;
        if (_menuWindow == null)
        {
            _menuWindow = new Window { Content = new Grid() };
            if (_menuWindow.AppWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.SetBorderAndTitleBar(false, false);
                presenter.IsResizable = false;
                presenter.IsAlwaysOnTop = true;
            }
            _menuWindow.AppWindow.IsShownInSwitchers = false;
            ContextFlyout.Closed += (_, _) => _menuWindow?.AppWindow.Hide();
        }
        _menuWindow.AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(x, y, 1, 1));
        _menuWindow.Activate();
        ContextFlyout.ShowAt(_menuWindow.Content, new FlyoutShowOptions { Position = new Windows.Foundation.Point(0, 0) });
    }

    public void Dispose()
    {
        _trayIcon.Dispose();
        _menuWindow?.Close();
        _menuWindow = null;
        if (_iconHandle != IntPtr.Zero) DestroyIcon(_iconHandle);
        _iconHandle = IntPtr.Zero;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr LoadImage(IntPtr hInst, string name, uint type, int cx, int cy, uint load);

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(IntPtr handle);
}
