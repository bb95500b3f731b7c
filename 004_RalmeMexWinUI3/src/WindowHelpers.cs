using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;

namespace RalmeMex.WinUI3;

/// <summary>
/// Title, size and frame of the code-built windows, set through their AppWindow.
/// </summary>
internal static class WindowHelpers
{
    public static AppWindow ConfigureWindow(
        Window window,
        string title,
        int width,
        int height,
        bool resizable = true,
        bool minimizable = true,
        bool maximizable = true,
        bool alwaysOnTop = false)
    {
        window.Title = title;
        var appWindow = window.AppWindow;
        appWindow.Resize(new SizeInt32(width, height));
        if (appWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.IsResizable = resizable;
            presenter.IsMinimizable = minimizable;
            presenter.IsMaximizable = maximizable;
            presenter.IsAlwaysOnTop = alwaysOnTop;
        }

        return appWindow;
    }

    /// <summary>A tool window: optionally on a Mica backdrop, and optionally kept out of the taskbar.</summary>
    public static AppWindow ConfigureWindow(Window window, string title, int width, int height, bool isResizable, bool enableBackdrop, bool showInTaskbar)
    {
        var appWindow = ConfigureWindow(window, title, width, height, resizable: isResizable);
        if (enableBackdrop)
        {
            window.SystemBackdrop = new MicaBackdrop();
        }

        appWindow.IsShownInSwitchers = showInTaskbar;
        return appWindow;
    }
}
