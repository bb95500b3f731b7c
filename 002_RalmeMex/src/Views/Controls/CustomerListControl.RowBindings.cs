/*
 * Attaches data bindings in code to the controls of a visitor row, whose data context supplies
 * brushes and boolean flags. One converter, looked up once per row, turns each flag into a
 * Visibility. Only the inline details panel and frame use OneWay bindings, so they open and close
 * as the flag changes. Brushes and action buttons are bound OneTime and keep the value read when
 * the binding is applied.
 */
using System;
using RalmeMex.ViewModels;
using Microsoft.Win32;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System.IO;
using System.Net.Http;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;
using Windows.Graphics;
using Windows.System;

namespace RalmeMex.Views.Controls;

public sealed partial class CustomerListControl : UserControl
{
    /// <summary>
    /// Pairs an address with the text shown for it.
    /// </summary>
    private sealed class PageHistoryEntry
    {
        public string Url { get; init; } = "";
        public string Display { get; init; } = "";
    }

    private IValueConverter LookupBooleanToVisibilityConverter()
    {
        const string key = "BooleanToVisibilityConverter";
        // The control's own dictionary wins when both define the key; a stored object that is not
        // an IValueConverter makes the cast throw.
        return (IValueConverter)(Resources.ContainsKey(key) ? Resources[key] : Application.Current.Resources[key]);
    }

    // Bindings of the visitor row template (data context: VisitorItem).
    private void ApplyVisitorRowBindings(
        Border rowBorder,
        Border inlineDetailsPanel,
        Border inlineDetailsFrame,
        Button openChatButton,
        Button acceptButton,
        Button inviteButton,
        Button detailsOpenChatButton,
        Button detailsAcceptButton,
        Button detailsInviteButton)
    {
        // Resolved once and shared by all nine visibility bindings below.
        var booleanToVisibility = LookupBooleanToVisibilityConverter();

        rowBorder.SetBinding(Border.BackgroundProperty, new Binding
        {
            Path = new PropertyPath(nameof(VisitorItem.RowBackgroundBrush)),
            Mode = BindingMode.OneTime
        });

        // Panel and frame bind the same flag, so they appear and disappear together.
        inlineDetailsPanel.SetBinding(UIElement.VisibilityProperty, new Binding
        {
            Path = new PropertyPath(nameof(VisitorItem.ShowInlineDetails)),
            Mode = BindingMode.OneWay,
            Converter = booleanToVisibility
        });
        inlineDetailsFrame.SetBinding(UIElement.VisibilityProperty, new Binding
        {
            Path = new PropertyPath(nameof(VisitorItem.ShowInlineDetails)),
            Mode = BindingMode.OneWay,
            Converter = booleanToVisibility
        });
        inlineDetailsFrame.SetBinding(Border.BorderBrushProperty, new Binding
        {
            Path = new PropertyPath(nameof(VisitorItem.RowBorderBrush)),
            Mode = BindingMode.OneTime
        });

        // Each action flag drives both the row button and its counterpart in the details area,
        // keeping the pair in step.
        BindVisibility(openChatButton, nameof(VisitorItem.CanOpenChatAction), booleanToVisibility);
        BindVisibility(detailsOpenChatButton, nameof(VisitorItem.CanOpenChatAction), booleanToVisibility);
        BindVisibility(acceptButton, nameof(VisitorItem.CanAcceptAction), booleanToVisibility);
        BindVisibility(detailsAcceptButton, nameof(VisitorItem.CanAcceptAction), booleanToVisibility);
        BindVisibility(inviteButton, nameof(VisitorItem.CanInviteAction), booleanToVisibility);
        BindVisibility(detailsInviteButton, nameof(VisitorItem.CanInviteAction), booleanToVisibility);
    }

    /// <summary>
    /// Because the binding is OneTime, later changes to the flag do not show until the binding is
    /// set again.
    /// </summary>
    private static void BindVisibility(FrameworkElement element, string path, IValueConverter converter)
    {
        element.SetBinding(UIElement.VisibilityProperty, new Binding
        {
            Path = new PropertyPath(path),
            Mode = BindingMode.OneTime,
            Converter = converter
        });
    }
}
