/*
 * Edits a copy of the login connection settings in a modal dialog: secure chat, WebSocket, and a
 * custom proxy's host, port, credentials and domain. The constructor clones the given context,
 * fills the controls from that copy, lays them out in two bordered sections, and wires the proxy
 * checkbox and the OK button. On OK the field values go onto a fresh clone, which is validated; a
 * failure shows the message and keeps the dialog open, while a success normalizes it and replaces
 * ResultContext. Callers read ResultContext after the dialog closes; after Cancel it still holds
 * an unchanged clone of the input.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.Services;

namespace RalmeMex.WinUI3;

public sealed class ConnectionOptionsDialog : ContentDialog
{
    private readonly CheckBox _secureConnectionCheckBox;
    private readonly CheckBox _webSocketCheckBox;
    private readonly CheckBox _useProxyCheckBox;
    private readonly TextBox _proxyHostTextBox;
    private readonly TextBox _proxyPortTextBox;
    private readonly TextBox _proxyUserNameTextBox;
    private readonly PasswordBox _proxyPasswordBox;
    private readonly TextBox _proxyDomainTextBox;
    private readonly TextBlock _validationTextBlock;

    public ConnectionOptionsDialog(LoginContext loginContext)
    {
        // Cloning keeps the caller's context untouched, and a second clone in ResultContext means
        // Cancel returns the original values.
        _sourceContext = loginContext.Clone();
        ResultContext = _sourceContext.Clone();

        _secureConnectionCheckBox = new CheckBox
        {
            Content = UiDecor.CreateButtonContent(Symbol.World, "Use secure connection for chat (HTTPS)", 6),
            IsChecked = _sourceContext.SecureConnectionEnabled
        };

        _webSocketCheckBox = new CheckBox
        {
            Content = UiDecor.CreateButtonContent(Symbol.Sync, "Enable WebSocket protocol", 6),
            IsChecked = _sourceContext.WebSocketEnabled
        };

        _useProxyCheckBox = new CheckBox
        {
            Content = UiDecor.CreateButtonContent(Symbol.Setting, "Use custom proxy", 6),
            IsChecked = _sourceContext.UseCustomProxy
        };
        // Both events are handled so the proxy fields follow the checkbox whichever way it flips.
        _useProxyCheckBox.Checked += UseProxyCheckBox_Changed;
        _useProxyCheckBox.Unchecked += UseProxyCheckBox_Changed;

        _proxyHostTextBox = new TextBox
        {
            PlaceholderText = "proxy.example.com",
            Text = _sourceContext.ProxyHost,
            MinWidth = 190
        };

        _proxyPortTextBox = new TextBox
        {
            PlaceholderText = "8080",
            Text = _sourceContext.ProxyPort,
            Width = 96
        };

        _proxyUserNameTextBox = new TextBox
        {
            Text = _sourceContext.ProxyUserName
        };

        _proxyPasswordBox = new PasswordBox
        {
            Password = _sourceContext.ProxyPassword
        };

        _proxyDomainTextBox = new TextBox
        {
            PlaceholderText = "Optional",
            Text = _sourceContext.ProxyDomain
        };

        // Stays collapsed until a validation failure puts a message in it.
        _validationTextBlock = new TextBlock
        {
            Foreground = ThemePalette.Brush(178, 34, 34),
            TextWrapping = TextWrapping.Wrap,
            Visibility = Visibility.Collapsed
        };

        var connectionPanel = new StackPanel { Spacing = 8 };
        connectionPanel.Children.Add(_secureConnectionCheckBox);
        connectionPanel.Children.Add(_webSocketCheckBox);

        var proxyPanel = new StackPanel { Spacing = 8 };
        proxyPanel.Children.Add(_useProxyCheckBox);
        // Must run after the proxy text boxes are built, because the row places those existing
        // fields rather than new ones.
        proxyPanel.Children.Add(CreateAddressPortRow());
        proxyPanel.Children.Add(CreateFieldRow("Agent Name:", _proxyUserNameTextBox));
        proxyPanel.Children.Add(CreateFieldRow("Password:", _proxyPasswordBox));
        proxyPanel.Children.Add(CreateFieldRow("Domain:", _proxyDomainTextBox, optionalLabel: "(Optional)"));

        var contentRoot = new ScrollViewer
        {
            Width = 496,
            MaxHeight = 560,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        var stack = new StackPanel
        {
            Spacing = 12,
            Margin = new Thickness(0, 4, 0, 0)
        };
        stack.Children.Add(new TextBlock
        {
            Text = "These are the classic connection options for secure chat, WebSocket, and proxy connectivity.",
            TextWrapping = TextWrapping.WrapWholeWords
        });
        stack.Children.Add(CreateClassicSection("Connection", Symbol.World, connectionPanel));
        stack.Children.Add(CreateClassicSection("Proxy", Symbol.Setting, proxyPanel));
        stack.Children.Add(_validationTextBlock);

        Title = UiDecor.CreateDialogTitle(
            Symbol.Setting,
            "Connection Options",
            "Classic secure chat, WebSocket, and proxy connectivity.");
        contentRoot.Content = stack;
        PrimaryButtonText = "OK";
        CloseButtonText = "Cancel";
        DefaultButton = ContentDialogButton.Primary;
        Content = UiDecor.CreateDialogSurface(contentRoot, new Thickness(14, 12, 14, 14), null, 255, 255, 255, 215, 222, 232);

        // IsChecked was set before the handlers were attached, so no event fired for it; this call
        // brings the fields into line with the starting value.
        UpdateProxyState();
        PrimaryButtonClick += ContentDialog_PrimaryButtonClick;
    }

    public LoginContext ResultContext { get; private set; }

    /// <summary>
    /// Never changed after the constructor; each OK attempt starts from it, so settings this dialog
    /// does not show carry over as they were.
    /// </summary>
    private readonly LoginContext _sourceContext;

    private void UseProxyCheckBox_Changed(object sender, RoutedEventArgs e)
    {
        UpdateProxyState();
    }

    /// <summary>
    /// Builds the result only on OK; Cancel leaves ResultContext as set in the constructor.
    /// </summary>
    private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        var updatedContext = _sourceContext.Clone();
        // IsChecked is a nullable bool, so "== true" turns null into false.
        updatedContext.SecureConnectionEnabled = _secureConnectionCheckBox.IsChecked == true;
        updatedContext.WebSocketEnabled = _webSocketCheckBox.IsChecked == true;
        updatedContext.UseCustomProxy = _useProxyCheckBox.IsChecked == true;
        // The proxy values are copied even when the proxy is off, so they are kept for the next
        // time it is turned on.
        updatedContext.ProxyHost = _proxyHostTextBox.Text;
        updatedContext.ProxyPort = _proxyPortTextBox.Text;
        updatedContext.ProxyUserName = _proxyUserNameTextBox.Text;
        updatedContext.ProxyPassword = _proxyPasswordBox.Password;
        updatedContext.ProxyDomain = _proxyDomainTextBox.Text;

        // Setting Cancel keeps the dialog open so the user can correct the input; the next click
        // rebuilds from a fresh clone, so nothing from the failed attempt lingers.
        if (!updatedContext.TryValidateConnectionOptions(out var validationMessage))
        {
            _validationTextBlock.Text = validationMessage;
            _validationTextBlock.Visibility = Visibility.Visible;
            args.Cancel = true;
            return;
        }

        // Hides any message left from an earlier failed attempt.
        _validationTextBlock.Visibility = Visibility.Collapsed;
        // Normalize runs only on values that passed validation, just before they are published.
        updatedContext.Normalize();
        ResultContext = updatedContext;
    }

    /// <summary>
    /// Disabling keeps the typed values in place, so turning the proxy off and on again loses
    /// nothing.
    /// </summary>
    private void UpdateProxyState()
    {
        var proxyEnabled = _useProxyCheckBox.IsChecked == true;
        _proxyHostTextBox.IsEnabled = proxyEnabled;
        _proxyPortTextBox.IsEnabled = proxyEnabled;
        _proxyUserNameTextBox.IsEnabled = proxyEnabled;
        _proxyPasswordBox.IsEnabled = proxyEnabled;
        _proxyDomainTextBox.IsEnabled = proxyEnabled;
    }

    /// <summary>
    /// Stacks a header and the given content inside a padded box with a 1-pixel border.
    /// </summary>
    private static Border CreateClassicSection(string title, Symbol symbol, UIElement content)
    {
        var stack = new StackPanel
        {
            Spacing = 10
        };

        stack.Children.Add(UiDecor.CreateHeaderContent(symbol, title, 13, 51, 51, 51, 6));
        stack.Children.Add(content);

        return new Border
        {
            Padding = new Thickness(12, 10, 12, 12),
            Background = ThemePalette.Brush(251, 251, 251),
            BorderBrush = ThemePalette.Brush(217, 217, 217),
            BorderThickness = new Thickness(1),
            Child = stack
        };
    }

    /// <summary>
    /// Four columns: the fixed 82-wide "Address:" label, the host box stretched over the remaining
    /// width, then the port label and the port box, both sized to their content (the port box is
    /// fixed at 96).
    /// </summary>
    private Grid CreateAddressPortRow()
    {
        var grid = new Grid
        {
            ColumnSpacing = 8
        };

        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var hostLabel = new TextBlock
        {
            Text = "Address:",
            VerticalAlignment = VerticalAlignment.Center,
            Width = 82
        };
        grid.Children.Add(hostLabel);

        // The address label needs no column call because Grid puts children in column 0 by
        // default.
        Grid.SetColumn(_proxyHostTextBox, 1);
        grid.Children.Add(_proxyHostTextBox);

        var portLabel = new TextBlock
        {
            Text = "Port:",
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(portLabel, 2);
        grid.Children.Add(portLabel);

        Grid.SetColumn(_proxyPortTextBox, 3);
        grid.Children.Add(_proxyPortTextBox);

        return grid;
    }

    /// <summary>
    /// The 82-wide label matches the "Address:" label so all field rows line up. An optionalLabel
    /// that is empty or only whitespace counts as absent.
    /// </summary>
    private static Grid CreateFieldRow(
        string label,
        Control field,
        string? optionalLabel = null)
    {
        var grid = new Grid
        {
            ColumnSpacing = 8
        };

        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var labelBlock = new TextBlock
        {
            Text = label,
            VerticalAlignment = VerticalAlignment.Center,
            Width = 82
        };
        grid.Children.Add(labelBlock);

        FrameworkElement fieldHost = field;
        if (!string.IsNullOrWhiteSpace(optionalLabel))
        {
            // The field keeps the stretching column while the hint takes only the width it needs.
            var hostGrid = new Grid { ColumnSpacing = 8 };
            hostGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            hostGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            hostGrid.Children.Add(field);

            var optionalTextBlock = new TextBlock
            {
                Text = optionalLabel,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = ThemePalette.Brush(105, 105, 105)
            };
            Grid.SetColumn(optionalTextBlock, 1);
            hostGrid.Children.Add(optionalTextBlock);
            fieldHost = hostGrid;
        }

        // The column goes on whichever element holds the field, the nested grid or the field
        // itself, not always on the field.
        Grid.SetColumn(fieldHost, 1);
        grid.Children.Add(fieldHost);

        return grid;
    }
}
