/*
 * Shows a web-based dashboard in a WebView2 control, with a loading panel covering it until the
 * page is ready. NavigateTo first waits for the WebView2 core to initialize, then subscribes to
 * NavigationCompleted and only after that sets Source. When navigation completes, the handler
 * hides the loading panel. If any step throws, the catch hides the panel instead and adds a
 * centered error message to the window's root Grid.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;

namespace RalmeMex.Views.Windows
{
    public sealed partial class DashboardWindow : Window
    {
        public DashboardWindow()
        {
            this.InitializeComponent();

            this.Title = "Management Dashboard";
            this.ExtendsContentIntoTitleBar = false;
            this.SystemBackdrop = new MicaBackdrop();
        }

        /// <summary>
        /// Being async void, callers cannot await this method, so every failure has to be handled
        /// by the catch below.
        /// </summary>
        public async void NavigateTo(string url)
        {
            try
            {
                // Ensure the WebView2 runtime is initialized before navigating
                await this.DashboardWebView.EnsureCoreWebView2Async();

                // Register NavigationCompleted only after initialization succeeds
                this.DashboardWebView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;

                // A relative or malformed url makes the Uri constructor throw, which lands in the
                // catch and shows that exception's message.
                this.DashboardWebView.Source = new Uri(url);
            }
            catch (Exception ex)
            {
                // The panel is hidden first so it does not cover the error text, which is added to
                // the root Content; that cast assumes the root element is a Grid.
                this.LoadingPanel.Visibility = Visibility.Collapsed;
                // Show whatever error shows up
                var errorText = new TextBlock
                {
                    Text = $"Failed to load dashboard: {ex.Message}",
                    Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    Padding = new Thickness(24)
                };
                ((Grid)this.Content).Children.Add(errorText);
            }
        }

        private void CoreWebView2_NavigationCompleted(CoreWebView2 sender, CoreWebView2NavigationCompletedEventArgs args)
        {
            // NavigationCompleted fires whether the page loaded or failed, and IsSuccess is not
            // checked here, so the panel is hidden in both cases.
            this.LoadingPanel.Visibility = Visibility.Collapsed;
        }
    }
}
