/*
 * Builds the sign-in window entirely in code: a centred card with ID, agent name, password and
 * presence inputs, remember/auto-login options and a status line, all inside a scroll viewer. The
 * constructor takes a clone of the supplied context, or loads a saved one, primes the theme
 * palette, composes the layout and copies the context into the inputs. A sign-in starts from the
 * Login button, from Enter in any text input or the presence box, or once on first activation when
 * remember-password and auto-login are both saved. Each of these paths goes through AttemptLogin,
 * which builds a candidate context from the inputs, validates it, calls LiveLoginService with an
 * optional proxy, saves the result and raises LoginSucceeded. _loginContext is the shared state:
 * the options dialog can replace it and each successful sign-in overwrites it.
 */
using System;
using System.Diagnostics;
using System.Net;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Text;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;
using Windows.System;

namespace RalmeMex.WinUI3;

public sealed class LoginWindow : Window
{
    /// <summary>
    /// Initial window size, passed to WindowHelpers.ConfigureWindow at the end of the constructor.
    /// </summary>
    private const int LoginWindowWidth = 460;
    private const int LoginWindowHeight = 640;

    /// <summary>
    /// Loads the context when the caller passes none, and saves the context after each successful
    /// sign-in.
    /// </summary>
    private readonly LoginContextStore _loginContextStore = new();
    /// <summary>
    /// Supplies the fields that have no input here, such as the proxy settings, to every attempt;
    /// the options dialog and each successful sign-in replace it.
    /// </summary>
    private LoginContext _loginContext;
    /// <summary>
    /// Activated can fire many times, so this makes the auto-login-or-focus step run only on the
    /// first activation.
    /// </summary>
    private bool _autoLoginAttempted;
    private readonly Grid _rootGrid;
    private readonly TextBox _ralmeMexIdTextBox;
    private readonly TextBox _agentNameTextBox;
    private readonly PasswordBox _passwordBox;
    private readonly ComboBox _presenceComboBox;
    private readonly CheckBox _rememberPasswordCheckBox;
    private readonly CheckBox _autoLoginCheckBox;
    private readonly TextBlock _validationTextBlock;
    /// <summary>
    /// True only while LiveLoginService.LoginAsync is being awaited; AttemptLogin returns at once
    /// while it is set, so a second click or Enter during the wait starts no second sign-in.
    /// </summary>
    private bool _loginInProgress;

    /// <summary>
    /// Raised with a clone of the saved context and the live session; AttemptLogin catches
    /// exceptions from handlers and shows them in the status line.
    /// </summary>
    public event Action<LoginContext, LiveSession> LoginSucceeded;

    public LoginWindow(LoginContext initialContext = null)
    {
        // Cloning keeps edits here from reaching the caller's object.
        _loginContext = initialContext?.Clone() ?? _loginContextStore.Load();
        _loginContext.Normalize();
        // Apply the saved theme to the palette before composing the UI so
        // the first paint uses the right brushes.
        ThemeHelper.PrimePalette(ThemeHelper.Parse(AgentPreferences.Load().AppTheme));

        var labelBrush = ThemePalette.Brush(34, 34, 34);
        var subtleTextBrush = ThemePalette.Brush(110, 110, 110);
        var fieldBorderBrush = ThemePalette.Brush(200, 212, 228);

        _ralmeMexIdTextBox = new TextBox
        {
            PlaceholderText = "e.g. 68268000 or your email",
            MinHeight = 38,
            CornerRadius = new CornerRadius(8)
        };

        _agentNameTextBox = new TextBox
        {
            MinHeight = 38,
            CornerRadius = new CornerRadius(8)
        };

        _passwordBox = new PasswordBox
        {
            MinHeight = 38,
            CornerRadius = new CornerRadius(8)
        };

        var loginButton = new Button
        {
            Content = UiDecor.CreateButtonContent(Symbol.Forward, "Login", 8),
            Width = 124,
            MinHeight = 38,
        };
        UiDecor.ApplyAccentButton(loginButton, "Login", emphasized: true);
        loginButton.Click += LoginButton_Click;

        var optionsButton = new Button
        {
            Content = UiDecor.CreateButtonContent(Symbol.Setting, "Options>>", 8),
            Width = 124,
            MinHeight = 38,
        };
        UiDecor.ApplyAccentButton(optionsButton, "Options", emphasized: false);
        optionsButton.Click += OptionsButton_Click;

        // Items are plain strings: AttemptLogin reads SelectedItem as a string, and
        // ApplyContextToInputs selects by the normalized presence string, so saved values must
        // match these texts exactly.
        _presenceComboBox = new ComboBox
        {
            ItemsSource = new[] { "Online", "Away", "Busy", "Appear offline" },
            MinWidth = 132,
            MinHeight = 38,
            CornerRadius = new CornerRadius(8),
        };

        _rememberPasswordCheckBox = new CheckBox
        {
            Content = UiDecor.CreateButtonContent(Symbol.Save, "Remember Password", 6),
        };
        // Both events go to one handler, which keeps Auto Login enabled only while Remember
        // Password is checked.
        _rememberPasswordCheckBox.Checked += RememberPasswordCheckBox_Changed;
        _rememberPasswordCheckBox.Unchecked += RememberPasswordCheckBox_Changed;

        _autoLoginCheckBox = new CheckBox
        {
            Content = UiDecor.CreateButtonContent(Symbol.Clock, "Auto Login", 6),
        };
        _rememberPasswordCheckBox.FontSize = 14;
        _autoLoginCheckBox.FontSize = 14;

        var registerLink = new HyperlinkButton
        {
            Content = UiDecor.CreateButtonContent(Symbol.Add, "Register now", 6),
            Padding = new Thickness(0),
            MinWidth = 0,
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Left,
            Foreground = UiDecor.CreateAccentBrush("Register now")
        };
        registerLink.Click += RegisterLink_Click;

        var forgottenPasswordLink = new HyperlinkButton
        {
            Content = UiDecor.CreateButtonContent(Symbol.Help, "Forgotten your password?", 6),
            Padding = new Thickness(0),
            MinWidth = 236,
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Right,
            Foreground = UiDecor.CreateAccentBrush("Forgotten your password?")
        };
        forgottenPasswordLink.Click += ForgottenPasswordLink_Click;

        _validationTextBlock = new TextBlock
        {
            Foreground = ThemePalette.Brush(178, 34, 34),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13,
            Visibility = Visibility.Collapsed,
        };

        // Enter in any of these four controls starts a sign-in; the checkboxes and buttons are not
        // wired to this handler.
        _ralmeMexIdTextBox.KeyDown += LoginInput_KeyDown;
        _agentNameTextBox.KeyDown += LoginInput_KeyDown;
        _passwordBox.KeyDown += LoginInput_KeyDown;
        _presenceComboBox.KeyDown += LoginInput_KeyDown;

        // Five columns: the password box stretches in column 0 (it gets no SetColumn, so it stays
        // in the default column), a 12px gap, the "As:" label in column 2, an 8px gap, and the
        // presence box in column 4.
        var passwordPresenceGrid = new Grid { Margin = new Thickness(0, 0, 0, 14) };
        passwordPresenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        passwordPresenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
        passwordPresenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        passwordPresenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
        passwordPresenceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        passwordPresenceGrid.Children.Add(_passwordBox);

        var presenceLabel = new TextBlock
        {
            Text = "As:",
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 14,
            Foreground = labelBrush
        };
        Grid.SetColumn(presenceLabel, 2);
        passwordPresenceGrid.Children.Add(presenceLabel);

        Grid.SetColumn(_presenceComboBox, 4);
        passwordPresenceGrid.Children.Add(_presenceComboBox);

        // Rows: buttons in row 0, Remember Password in row 1, Auto Login in row 2, status text in
        // row 3, and the forgotten-password link in row 4.
        var actionsGrid = new Grid();
        for (var index = 0; index < 5; index++)
        {
            actionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
        // The star middle column pushes Login (column 0) and Options (column 2) to opposite edges.
        actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        actionsGrid.Children.Add(loginButton);
        Grid.SetColumn(optionsButton, 2);
        actionsGrid.Children.Add(optionsButton);

        Grid.SetRow(_rememberPasswordCheckBox, 1);
        Grid.SetColumnSpan(_rememberPasswordCheckBox, 3);
        _rememberPasswordCheckBox.Margin = new Thickness(0, 14, 0, 0);
        actionsGrid.Children.Add(_rememberPasswordCheckBox);

        Grid.SetRow(_autoLoginCheckBox, 2);
        Grid.SetColumnSpan(_autoLoginCheckBox, 3);
        _autoLoginCheckBox.Margin = new Thickness(0, 8, 0, 0);
        actionsGrid.Children.Add(_autoLoginCheckBox);

        Grid.SetRow(_validationTextBlock, 3);
        Grid.SetColumnSpan(_validationTextBlock, 3);
        _validationTextBlock.Margin = new Thickness(0, 12, 0, 0);
        actionsGrid.Children.Add(_validationTextBlock);

        Grid.SetRow(forgottenPasswordLink, 4);
        Grid.SetColumnSpan(forgottenPasswordLink, 3);
        forgottenPasswordLink.Margin = new Thickness(0, 12, 0, 0);
        actionsGrid.Children.Add(forgottenPasswordLink);

        var registerRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 0, 0, 14)
        };
        registerRow.Children.Add(new TextBlock
        {
            Text = "Don't have an account?",
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 14,
            Foreground = subtleTextBrush
        });
        registerRow.Children.Add(registerLink);

        var formGrid = new Grid
        {
            MaxWidth = 400,
            Padding = new Thickness(30, 8, 30, 22)
        };
        // Rows: logo 0, register row 1, ID label and box 2-3, agent label and box 4-5, password
        // label 6, password/presence grid 7, actions 8; row 8 is made star so it takes the
        // remaining height.
        for (var index = 0; index < 9; index++)
        {
            formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }
        formGrid.RowDefinitions[8].Height = new GridLength(1, GridUnitType.Star);

        formGrid.Children.Add(new TextBlock
        {
            Text = "ralmemex",
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 16, 0, 12),
            FontSize = 30,
            FontWeight = FontWeights.SemiBold,
            CharacterSpacing = -25,
            Foreground = ThemePalette.Brush(22, 43, 70)
        });

        // "Don't have an account?" + Register link, directly below the logo.
        Grid.SetRow(registerRow, 1);
        formGrid.Children.Add(registerRow);

        // AddLabeledField puts the label in the given row and the control in the next, so these
        // calls fill rows 2-3 and 4-5.
        AddLabeledField(formGrid, 2, "RalmeMex ID:", _ralmeMexIdTextBox, new Thickness(0, 0, 0, 16));
        AddLabeledField(formGrid, 4, "Agent Name:", _agentNameTextBox, new Thickness(0, 0, 0, 16));

        var passwordLabel = new TextBlock
        {
            Text = "Password:",
            Margin = new Thickness(0, 0, 0, 6),
            FontSize = 14,
            Foreground = labelBrush
        };
        Grid.SetRow(passwordLabel, 6);
        formGrid.Children.Add(passwordLabel);

        Grid.SetRow(passwordPresenceGrid, 7);
        formGrid.Children.Add(passwordPresenceGrid);

        Grid.SetRow(actionsGrid, 8);
        formGrid.Children.Add(actionsGrid);

        var formCard = new Border
        {
            Background = ThemePalette.Brush(255, 255, 255),
            BorderBrush = fieldBorderBrush,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Margin = new Thickness(20, 22, 20, 14),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = formGrid
        };

        _rootGrid = new Grid { Background = ThemePalette.Brush(244, 244, 244) };

        // Falls back to the subtle grey when CreateAccentBrush returns null.
        var footerBrush = UiDecor.CreateAccentBrush("Home") ?? subtleTextBrush;
        // A plain TextBlock with no click handler, so this footer is shown as text and not as a
        // link.
        var homepageLink = new TextBlock
        {
            Text = "helpdesk.example",
            Margin = new Thickness(24, 0, 24, 20),
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Right,
            Foreground = footerBrush
        };

        var pageStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        pageStack.Children.Add(formCard);
        pageStack.Children.Add(homepageLink);

        // Window content must scroll on small screens: vertical bar hidden until content overflows.
        _rootGrid.Children.Add(new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = pageStack
        });

        Content = _rootGrid;
        // Setting IsChecked here may raise Checked, but an unchanged false raises nothing, so the
        // explicit UpdateRememberPasswordState call is still needed to disable and clear Auto
        // Login when Remember Password is off.
        ApplyContextToInputs(_loginContext);
        UpdateRememberPasswordState();
        ThemeHelper.ApplyRequestedTheme(_rootGrid, ThemeHelper.Current);
        WindowHelpers.ConfigureWindow(this, "Login to RalmeMex", LoginWindowWidth, LoginWindowHeight,
            resizable: true, minimizable: true, maximizable: true);
        // Subscribed last, after the inputs hold the context that the first activation inspects.
        Activated += LoginWindow_Activated;
    }

    private void LoginButton_Click(object sender, RoutedEventArgs e)
    {
        AttemptLogin();
    }

    private async void OptionsButton_Click(object sender, RoutedEventArgs e)
    {
        // A WinUI 3 ContentDialog needs a XamlRoot to show, so it takes the one from the window's
        // root grid.
        var dialog = new ConnectionOptionsDialog(_loginContext)
        {
            XamlRoot = _rootGrid.XamlRoot
        };

        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            // Only the Primary button replaces the context. The inputs are not refilled from it,
            // because the next attempt reads the ID, name, password and options from the inputs
            // anyway.
            _loginContext = dialog.ResultContext;
        }
    }

    private void RememberPasswordCheckBox_Changed(object sender, RoutedEventArgs e)
    {
        UpdateRememberPasswordState();
    }

    private void RegisterLink_Click(object sender, RoutedEventArgs e)
    {
        OpenLink("https://helpdesk.example/register.aspx");
    }

    private void ForgottenPasswordLink_Click(object sender, RoutedEventArgs e)
    {
        OpenLink("https://helpdesk.example/recoveragent.aspx");
    }

    private void LoginWindow_Activated(object sender, WindowActivatedEventArgs args)
    {
        if (_autoLoginAttempted)
        {
            return;
        }

        _autoLoginAttempted = true;
        // Auto-login needs both saved flags; otherwise the first empty field gets focus. Either
        // action is queued on the dispatcher instead of running inside the Activated handler.
        if (!_loginContext.RememberPassword || !_loginContext.AutoLogin)
        {
            DispatcherQueue.TryEnqueue(() => FocusPreferredInput());
            return;
        }

        DispatcherQueue.TryEnqueue(() => AttemptLogin());
    }

    private async void AttemptLogin()
    {
        if (_loginInProgress)
        {
            return;
        }

        // Working on a clone leaves _loginContext untouched when validation or sign-in fails;
        // fields without inputs come from the clone.
        var candidate = _loginContext.Clone();
        candidate.RalmeMexId = _ralmeMexIdTextBox.Text;
        candidate.AgentName = _agentNameTextBox.Text;
        candidate.Password = _passwordBox.Password;
        // No selection falls back to "Online".
        candidate.Presence = _presenceComboBox.SelectedItem as string ?? "Online";
        candidate.RememberPassword = _rememberPasswordCheckBox.IsChecked == true;
        // Auto-login is stored only together with a remembered password, matching the UI rule in
        // UpdateRememberPasswordState.
        candidate.AutoLogin = candidate.RememberPassword && _autoLoginCheckBox.IsChecked == true;
        candidate.Normalize();

        // Returns before _loginInProgress is set, so a validation failure never blocks the next
        // attempt.
        if (!candidate.TryValidateForLogin(out var validationMessage))
        {
            _validationTextBlock.Text = validationMessage;
            _validationTextBlock.Visibility = Visibility.Visible;
            return;
        }

        // Use a neutral brush for the progress text, replacing any earlier error colour.
        _validationTextBlock.Foreground = ThemePalette.Brush(46, 94, 158);
        _validationTextBlock.Text = "Signing in to RalmeMex ...";
        _validationTextBlock.Visibility = Visibility.Visible;
        _loginInProgress = true;
        // Logs the ID and agent name only; the password is not included.
        Diagnostics.Log("Login attempt: id=" + candidate.RalmeMexId + " agent=" + candidate.AgentName);

        LiveSession session;
        try
        {
            // BuildProxy is inside the try, so anything it throws also reaches the generic handler
            // below.
            var proxy = BuildProxy(candidate);
            session = await LiveLoginService.LoginAsync(
                candidate.RalmeMexId,
                candidate.AgentName,
                candidate.Password,
                proxy);
        }
        catch (LiveLoginException loginException)
        {
            // A LiveLoginException carries a message meant for display, so it is shown as is. This
            // catch must come before the general Exception catch.
            Diagnostics.Log("Login refused: " + loginException.Message);
            ShowLoginError(loginException.Message);
            return;
        }
        catch (Exception exception)
        {
            Diagnostics.Log("Login network failure: " + exception);
            // Any other exception gets a generic connection message, followed by the exception's
            // own message on a new line.
            ShowLoginError(
                "Failed to connect to the RalmeMex service. Please check your network connection and try again."
                + "\r\n" + exception.Message);
            return;
        }
        finally
        {
            // Cleared on success and on both failure paths, so a failed attempt never locks out
            // retries.
            _loginInProgress = false;
        }

        // Reached only on success, because both catch blocks return.
        Diagnostics.Log("Login OK: subsite=" + session.SubsiteUrl);

        _validationTextBlock.Visibility = Visibility.Collapsed;
        // The ID is replaced by session.Hccid before saving, so the stored context and the next
        // prefill use the value returned by the service.
        candidate.RalmeMexId = session.Hccid;
        _loginContext = candidate;
        // Saved before LoginSucceeded is raised, so a failure while opening the workspace still
        // keeps the saved context.
        _loginContextStore.Save(_loginContext);

        try
        {
            // Handlers get a clone, so changes they make don't reach the stored context; if a
            // handler throws, the window stays open with the error shown.
            LoginSucceeded?.Invoke(_loginContext.Clone(), session);
        }
        catch (Exception openEx)
        {
            Diagnostics.Log("Opening main window FAILED: " + openEx);
            // Stay on the login window and surface the failure so it isn't silent.
            ShowLoginError("Signed in, but the workspace failed to open:\r\n" + openEx.Message);
        }
    }

    private void ShowLoginError(string message)
    {
        // Resets the colour to red because a successful validation left the progress colour in
        // place.
        _validationTextBlock.Foreground = ThemePalette.Brush(178, 34, 34);
        _validationTextBlock.Text = message;
        _validationTextBlock.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Returns null (no custom proxy) when the option is off, the host is blank or the port is not
    /// an integer; for example port "8080" builds a proxy on 8080, while "80a" yields null.
    /// Credentials are attached only when a user name is given; the password and domain are passed
    /// exactly as stored.
    /// </summary>
    private static IWebProxy BuildProxy(LoginContext context)
    {
        if (!context.UseCustomProxy || string.IsNullOrWhiteSpace(context.ProxyHost) ||
            !int.TryParse(context.ProxyPort, out var proxyPort))
        {
            return null;
        }

        var proxy = new WebProxy(context.ProxyHost, proxyPort);
        if (!string.IsNullOrWhiteSpace(context.ProxyUserName))
        {
            proxy.Credentials = new NetworkCredential(context.ProxyUserName, context.ProxyPassword, context.ProxyDomain);
        }

        return proxy;
    }

    /// <summary>
    /// Presence goes through NormalizePresence so it matches one of the combo box strings; other
    /// values are copied unchanged.
    /// </summary>
    private void ApplyContextToInputs(LoginContext loginContext)
    {
        _ralmeMexIdTextBox.Text = loginContext.RalmeMexId;
        _agentNameTextBox.Text = loginContext.AgentName;
        _passwordBox.Password = loginContext.Password;
        _rememberPasswordCheckBox.IsChecked = loginContext.RememberPassword;
        _autoLoginCheckBox.IsChecked = loginContext.AutoLogin;
        _presenceComboBox.SelectedItem = LoginContext.NormalizePresence(loginContext.Presence);
    }

    /// <summary>
    /// Auto Login can only be enabled while Remember Password is checked; unchecking Remember
    /// Password also unchecks Auto Login, so the two saved flags stay consistent.
    /// </summary>
    private void UpdateRememberPasswordState()
    {
        var rememberPassword = _rememberPasswordCheckBox.IsChecked == true;
        _autoLoginCheckBox.IsEnabled = rememberPassword;
        if (!rememberPassword)
        {
            _autoLoginCheckBox.IsChecked = false;
        }
    }

    /// <summary>
    /// Focuses the first blank field among ID and agent name; when both are filled, the password
    /// box gets focus.
    /// </summary>
    private void FocusPreferredInput()
    {
        if (string.IsNullOrWhiteSpace(_ralmeMexIdTextBox.Text))
        {
            _ralmeMexIdTextBox.Focus(FocusState.Programmatic);
            return;
        }

        if (string.IsNullOrWhiteSpace(_agentNameTextBox.Text))
        {
            _agentNameTextBox.Focus(FocusState.Programmatic);
            return;
        }

        _passwordBox.Focus(FocusState.Programmatic);
    }

    private void LoginInput_KeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Enter)
        {
            return;
        }

        // Marked handled so Enter goes no further once it has started a sign-in.
        e.Handled = true;
        AttemptLogin();
    }

    /// <summary>
    /// Places a label at labelRow and the control at labelRow + 1, applying the given margin to the
    /// control only.
    /// </summary>
    private static void AddLabeledField(Grid formGrid, int labelRow, string labelText, Control control, Thickness margin)
    {
        var label = new TextBlock
        {
            Text = labelText,
            Margin = new Thickness(0, 0, 0, 6),
            FontSize = 14,
            Foreground = ThemePalette.Brush(34, 34, 34)
        };
        Grid.SetRow(label, labelRow);
        formGrid.Children.Add(label);

        control.Margin = margin;
        Grid.SetRow(control, labelRow + 1);
        formGrid.Children.Add(control);
    }

    private static void OpenLink(string url)
    {
        // UseShellExecute must be true for a URL to open in the default browser; without it,
        // Process.Start treats the string as an executable path.
        Process.Start(new ProcessStartInfo(url)
        {
            UseShellExecute = true
        });
    }
}
