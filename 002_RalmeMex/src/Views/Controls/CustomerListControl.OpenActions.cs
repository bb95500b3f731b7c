/*
 * Context-menu actions for the visitor held in _contextVisitor: two of them show page history or
 * user details in a ContentDialog, and the others open the profile, product page or country map
 * link with the system launcher. Each action first checks the visitor and the data it needs, and
 * returns without any message if something is missing. The button the user picks in a dialog
 * decides whether a link is launched or text is copied to the clipboard. Web links must parse as
 * absolute URIs and pass IsWebUri before they are launched.
 */
using RalmeMex.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.System;

namespace RalmeMex.Views.Controls
{
    public sealed partial class CustomerListControl : UserControl
    {
        /// <summary>
        /// Uri.Scheme is always lower case, so comparing it to the lower-case scheme constants is
        /// enough; ftp, file and mailto URIs fail this check.
        /// </summary>
        private static bool IsWebUri(Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }
        public async void OpenPageHistoryForContextVisitor()
        {
            // A dialog needs XamlRoot to attach to, so nothing is shown while the control is not
            // in a visual tree.
            if (_contextVisitor == null || _contextVisitor.UrlHistory.Length == 0 || XamlRoot == null)
            {
                return;
            }

            // Blank URLs are removed before Select, so the index counts only the entries that are
            // kept. For example, ["a", "", "b"] gives "Current: a" and "1. b", and the first entry
            // kept is always the one labelled Current.
            var items = _contextVisitor.UrlHistory
                .Where(url => !string.IsNullOrWhiteSpace(url))
                .Select((url, index) => new PageHistoryEntry
                {
                    Url = url,
                    Display = index == 0
                        ? $"Current: {ShortenUrl(url)}"
                        : $"{index}. {ShortenUrl(url)}"
                })
                .ToList();

            // This catches a history that holds only blank strings, which passes the Length check
            // above.
            if (items.Count == 0)
            {
                return;
            }

            var historyListView = new ListView
            {
                SelectionMode = ListViewSelectionMode.Single,
                IsItemClickEnabled = false,
                Height = 280,
                ItemsSource = items,
                DisplayMemberPath = nameof(PageHistoryEntry.Display)
            };

            // The first entry is selected in advance, so Open or Copy works without the user
            // clicking a row.
            historyListView.SelectedIndex = 0;

            var dialog = new ContentDialog
            {
                Title = $"Page History - {_contextVisitor.Name}",
                Content = historyListView,
                PrimaryButtonText = "Open Selected",
                SecondaryButtonText = "Copy Selected",
                CloseButtonText = "Close",
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = XamlRoot
            };

            var result = await dialog.ShowAsync();
            // The selection is read after the dialog closes and is checked for every result,
            // including Close.
            if (historyListView.SelectedItem is not PageHistoryEntry selectedEntry)
            {
                return;
            }

            if (result == ContentDialogResult.Primary)
            {
                // A history URL that is not absolute http or https is dropped without any message.
                if (Uri.TryCreate(selectedEntry.Url, UriKind.Absolute, out var uri) && IsWebUri(uri))
                {
                    await Launcher.LaunchUriAsync(uri);
                }
            }
            else if (result == ContentDialogResult.Secondary)
            {
                var package = new global::Windows.ApplicationModel.DataTransfer.DataPackage();
                package.SetText(selectedEntry.Url);
                global::Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
            }
        }

        public async void OpenUserInfoForContextVisitor()
        {
            if (_contextVisitor == null || XamlRoot == null)
            {
                return;
            }

            var customer = _viewModel?.Client?.FindCustomer(_contextVisitor.UserId);
            if (customer == null)
            {
                return;
            }

            // The same list is used for the shown text and for the copied text, so the clipboard
            // matches the dialog word for word.
            var lines = new List<string>
            {
                $"User ID: {ValueOrDash(customer.UserId)}",
                $"Username: {ValueOrDash(customer.UserName)}",
                $"OAuth Website: {ValueOrDash(customer.OAuthWebsite)}",
                $"OAuth Account ID: {ValueOrDash(customer.OAuthAccountID)}",
                $"OAuth User ID: {ValueOrDash(customer.OAuthUserID)}",
                $"OAuth Display Name: {ValueOrDash(customer.OAuthDisplayName)}",
                $"OAuth Email: {ValueOrDash(customer.OAuthEmail)}",
                $"OAuth Home Page: {ValueOrDash(customer.OAuthHomePage)}"
            };

            // ContentDialog hides a button whose text is empty, so Open Profile appears only when
            // there is a profile URL.
            var hasProfileUrl = !string.IsNullOrWhiteSpace(_contextVisitor.UserProfileUrl);

            var dialog = new ContentDialog
            {
                Title = $"User Info - {_contextVisitor.Name}",
                Content = new TextBlock
                {
                    Text = string.Join(Environment.NewLine, lines),
                    TextWrapping = TextWrapping.WrapWholeWords
                },
                PrimaryButtonText = "Copy",
                SecondaryButtonText = hasProfileUrl ? "Open Profile" : "",
                CloseButtonText = "Close",
                DefaultButton = ContentDialogButton.Close,
                XamlRoot = XamlRoot
            };

            var result = await dialog.ShowAsync();
            if (result == ContentDialogResult.Primary)
            {
                var package = new global::Windows.ApplicationModel.DataTransfer.DataPackage();
                package.SetText(string.Join(Environment.NewLine, lines));
                global::Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
            }
            else if (result == ContentDialogResult.Secondary)
            {
                // This method is async void, so it is not awaited. It checks the URL again on its
                // own.
                OpenUserProfileForContextVisitor();
            }
        }

        public async void OpenUserProfileForContextVisitor()
        {
            if (_contextVisitor == null || string.IsNullOrWhiteSpace(_contextVisitor.UserProfileUrl))
            {
                return;
            }

            if (Uri.TryCreate(_contextVisitor.UserProfileUrl, UriKind.Absolute, out var uri) && IsWebUri(uri))
            {
                await Launcher.LaunchUriAsync(uri);
            }
        }

        public async void OpenProductPageForContextVisitor()
        {
            if (_contextVisitor == null || string.IsNullOrWhiteSpace(_contextVisitor.ProductPageUrl))
            {
                return;
            }

            if (Uri.TryCreate(_contextVisitor.ProductPageUrl, UriKind.Absolute, out var uri) && IsWebUri(uri))
            {
                await Launcher.LaunchUriAsync(uri);
            }
        }

        /// <summary>
        /// XamlRoot is not checked here because this action opens no dialog.
        /// </summary>
        public async void OpenCountryMapForContextVisitor()
        {
            if (_contextVisitor == null)
            {
                return;
            }

            // The customer may be null here. It is passed on to BuildMapUrl, which also gets the
            // visitor.
            var customer = _viewModel?.Client?.FindCustomer(_contextVisitor.UserId);
            var mapUrl = BuildMapUrl(customer, _contextVisitor);
            if (string.IsNullOrWhiteSpace(mapUrl))
            {
                return;
            }

            // The map URL only has to be absolute. Unlike the other links, it is not limited to
            // http or https before it is launched.
            if (Uri.TryCreate(mapUrl, UriKind.Absolute, out var uri))
            {
                await Launcher.LaunchUriAsync(uri);
            }
        }
    }
}
