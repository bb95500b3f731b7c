/*
 * Runs the app's single-window flow, switching between a login window and a main window. On launch
 * it initializes the UI text and desk alerts, then shows the login window. A successful login
 * stores the session in the static CurrentSession and replaces the login window with the main
 * window. A relogin request disposes that session's Http and swaps back. Each swap opens the new
 * window before closing the old one. The app shuts down only when a window closes while no other
 * window is tracked.
 */
using System;
using System.Threading.Tasks;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using Microsoft.UI.Xaml;

namespace RalmeMex.WinUI3;

public partial class App : Application
{
    private LoginWindow? _loginWindow;
    private ClassicMainWindow? _mainWindow;

    /// <summary>
    /// Set only when a login succeeds and cleared on relogin, so it is null whenever the login
    /// window is the active one.
    /// </summary>
    public static LiveSession? CurrentSession { get; private set; }

    public App()
    {
        InitializeComponent();

        UnhandledException += (_, e) =>
        {
            Diagnostics.Log($"UNHANDLED: {e.Exception}");
            // Mark as handled so the app keeps running.
            e.Handled = true;
        };
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Diagnostics.Log($"UNOBSERVED TASK: {e.Exception}");
            // Marking the task exception as observed keeps the runtime from escalating it.
            e.SetObserved();
        };
        // This event has no Handled flag, so the failure is only logged and the process may still
        // end.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            Diagnostics.Log($"APPDOMAIN: {e.ExceptionObject}");
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        Diagnostics.Log("App launched");
        UiText.Initialize();
        DeskAlerts.Initialize();
        ShowLoginWindow();
    }

    /// <summary>
    /// The context is null on first launch; a relogin passes the main window's context back in.
    /// </summary>
    private void ShowLoginWindow(LoginContext? loginContext = null)
    {
        var loginWindow = new LoginWindow(loginContext);
        loginWindow.LoginSucceeded += LoginWindow_LoginSucceeded;
        loginWindow.Closed += LoginWindow_Closed;
        _loginWindow = loginWindow;
        loginWindow.Activate();
    }

    private void ShowMainWindow(LoginContext loginContext)
    {
        Diagnostics.Log("ShowMainWindow: creating ClassicMainWindow");
        var mainWindow = new ClassicMainWindow(loginContext);
        Diagnostics.Log("ShowMainWindow: constructed, activating");
        mainWindow.ReloginRequested += MainWindow_ReloginRequested;
        mainWindow.Closed += MainWindow_Closed;
        _mainWindow = mainWindow;
        mainWindow.Activate();
        Diagnostics.Log("ShowMainWindow: activated");
    }

    private void LoginWindow_LoginSucceeded(LoginContext loginContext, LiveSession session)
    {
        CurrentSession = session;
        ShowMainWindow(loginContext);

        if (_loginWindow is null)
        {
            return;
        }

        // Handlers are detached before Close so that LoginWindow_Closed does not run for this
        // swap.
        _loginWindow.LoginSucceeded -= LoginWindow_LoginSucceeded;
        _loginWindow.Closed -= LoginWindow_Closed;
        _loginWindow.Close();
        _loginWindow = null;
    }

    private void MainWindow_ReloginRequested(LoginContext loginContext)
    {
        // The old session's Http is disposed before the reference is dropped.
        CurrentSession?.Http.Dispose();
        CurrentSession = null;
        ShowLoginWindow(loginContext);

        if (_mainWindow is null)
        {
            return;
        }

        _mainWindow.ReloginRequested -= MainWindow_ReloginRequested;
        _mainWindow.Closed -= MainWindow_Closed;
        _mainWindow.Close();
        _mainWindow = null;
    }

    /// <summary>
    /// Runs when the user closes the login window; closing it at first launch, with no main window
    /// yet, exits the app.
    /// </summary>
    private void LoginWindow_Closed(object sender, WindowEventArgs args)
    {
        if (_loginWindow is not null)
        {
            _loginWindow.LoginSucceeded -= LoginWindow_LoginSucceeded;
            _loginWindow.Closed -= LoginWindow_Closed;
            _loginWindow = null;
        }

        if (_mainWindow is null)
        {
            DeskAlerts.Shutdown();
            Exit();
        }
    }

    private void MainWindow_Closed(object sender, WindowEventArgs args)
    {
        if (_mainWindow is not null)
        {
            _mainWindow.ReloginRequested -= MainWindow_ReloginRequested;
            _mainWindow.Closed -= MainWindow_Closed;
            _mainWindow = null;
        }

        // Closing the main window normally leaves _loginWindow null, so the app exits after
        // DeskAlerts shuts down.
        if (_loginWindow is null)
        {
            DeskAlerts.Shutdown();
            Exit();
        }
    }
}
