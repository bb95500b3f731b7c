/*
 * Backs the action surfaces of a visitor list (context menu, quick bar, preview pane and per-row
 * buttons), all driven by one shared field, _contextVisitor. Row buttons first copy their bound
 * VisitorItem into that field through SetContextVisitorFromSender, then forward to the same
 * handlers the menu uses, so every surface runs one code path per action. UpdateContextActions
 * derives one set of flags from the context visitor and applies it to all three button groups,
 * then redraws the preview. Pinning, paging, collapsing and freezing change local state and call
 * ScheduleDisplayRefresh, which merges bursts of requests into one dispatcher-queued
 * UpdateVisitorDisplay.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using RalmeMex.Helpers;
using RalmeMex.ViewModels;
using RalmeMex.Views.Windows;
using RalmeMex.Views.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;

namespace RalmeMex.Views.Controls
{
    public sealed partial class CustomerListControl : UserControl
    {
        /// <summary>
        /// Each flag is computed once and reused across the menu, quick and preview groups, so the
        /// same action is enabled or disabled identically everywhere. With no context visitor every
        /// flag is false, and only the pin label still changes. UpdatePreviewPane runs last so the
        /// pane reflects the same visitor the flags were built from.
        /// </summary>
        private void UpdateContextActions()
        {
            bool visitorSelected = _contextVisitor != null;
            // Accept is offered for queue visitors or for a status code of "GOSERVICE"; invite
            // below is offered only for "VISIT".
            bool canAccept = visitorSelected && (_contextVisitor.IsQueueVisitor || _contextVisitor.StatusCode == "GOSERVICE");
            bool canInvite = visitorSelected && _contextVisitor.StatusCode == "VISIT";
            bool canMonitor = visitorSelected && _contextVisitor.CanOpenChatAction;
            // This flag, which gates MenuMonitorVisitor below, also requires the agent's
            // MyInfo.IsAdmin to be true. A null view model, client or MyInfo counts as not admin.
            bool canUserInfo = visitorSelected && _contextVisitor.CanOpenChatAction && _viewModel?.Client?.MyInfo?.IsAdmin == true;
            bool canOpenPage = visitorSelected && !string.IsNullOrWhiteSpace(_contextVisitor.CurrentPage);
            bool canOpenPageHistory = visitorSelected && _contextVisitor.HasPageHistoryAction;
            bool canOpenProduct = visitorSelected && _contextVisitor.HasProductPageAction;
            bool canOpenReferrer = visitorSelected && !string.IsNullOrWhiteSpace(_contextVisitor.Referrer);
            // The map action needs only one of Location or IP, because MenuShowMap_Click and
            // BuildMapUrl can fall back to either.
            bool canOpenMap = visitorSelected && (!string.IsNullOrWhiteSpace(_contextVisitor.Location) || !string.IsNullOrWhiteSpace(_contextVisitor.IP));
            bool canEmailVisitor = visitorSelected && !string.IsNullOrWhiteSpace(_contextVisitor.Email);
            bool canOpenUserInfo = visitorSelected && _contextVisitor.HasUserInfoAction;
            bool canOpenUserProfile = visitorSelected && _contextVisitor.HasUserProfileAction;

            MenuPinVisitor.IsEnabled = visitorSelected;
            // The label names what the next click will do, since MenuPinVisitor_Click simply
            // toggles the pinned state for this UserId.
            MenuPinVisitor.Text = visitorSelected && PinnedVisitorsHelper.IsPinned(_contextVisitor.UserId)
                ? "Unpin visitor"
                : "Pin visitor";
            MenuAcceptVisitor.IsEnabled = canAccept;
            MenuOpenChat.IsEnabled = canMonitor;
            MenuInviteVisitor.IsEnabled = canInvite;
            MenuOpenPage.IsEnabled = canOpenPage;
            MenuPageHistory.IsEnabled = canOpenPageHistory;
            MenuOpenReferrer.IsEnabled = canOpenReferrer;
            MenuMonitorVisitor.IsEnabled = canUserInfo;
            MenuShowMap.IsEnabled = canOpenMap;
            MenuEmailVisitor.IsEnabled = canEmailVisitor;
            MenuViewDetails.IsEnabled = visitorSelected;
            MenuCopyVisitorSummary.IsEnabled = visitorSelected;
            MenuUserInfo.IsEnabled = canOpenUserInfo;
            MenuOpenProfile.IsEnabled = canOpenUserProfile;
            MenuBanVisitor.IsEnabled = visitorSelected;
            QuickOpenChatButton.IsEnabled = canMonitor;
            QuickPageHistoryButton.IsEnabled = canOpenPageHistory;
            QuickInviteButton.IsEnabled = canInvite;
            QuickDetailsButton.IsEnabled = visitorSelected;
            QuickUserInfoButton.IsEnabled = canOpenUserInfo;
            QuickOpenProfileButton.IsEnabled = canOpenUserProfile;
            QuickCopyButton.IsEnabled = visitorSelected;
            PreviewAcceptButton.IsEnabled = canAccept;
            PreviewOpenChatButton.IsEnabled = canMonitor;
            PreviewInviteButton.IsEnabled = canInvite;
            PreviewDetailsButton.IsEnabled = visitorSelected;
            PreviewUserInfoButton.IsEnabled = canOpenUserInfo;
            PreviewOpenProfileButton.IsEnabled = canOpenUserProfile;
            PreviewOpenPageButton.IsEnabled = canOpenPage;
            PreviewPageHistoryButton.IsEnabled = canOpenPageHistory;
            PreviewOpenProductButton.IsEnabled = canOpenProduct;
            PreviewEmailButton.IsEnabled = canEmailVisitor;
            PreviewOpenReferrerButton.IsEnabled = canOpenReferrer;
            PreviewMapButton.IsEnabled = canOpenMap;
            PreviewCopyButton.IsEnabled = visitorSelected;
            UpdatePreviewPane();
        }

        private void MenuAcceptVisitor_Click(object sender, RoutedEventArgs e)
        {
            // A null view model makes the ?. call a no-op, so the click does nothing.
            if (_contextVisitor == null) return;
            _viewModel?.AcceptCustomer(_contextVisitor.UserId);
        }

        private void MenuInviteVisitor_Click(object sender, RoutedEventArgs e)
        {
            // The guard checks Client and not only the view model, because the invite goes
            // straight through the client.
            if (_contextVisitor == null || _viewModel?.Client == null) return;
            _viewModel.Client.InviteCustomer(_contextVisitor.UserId, string.Empty);
        }

        private async void MenuOpenPage_Click(object sender, RoutedEventArgs e)
        {
            // EnsureCurrentPageDetailsAsync yields null to abort. The action then uses the
            // returned visitor rather than re-reading _contextVisitor, which another click may
            // replace during the await.
            var visitor = await EnsureCurrentPageDetailsAsync("Open page");
            if (visitor == null) return;

            OpenExternalContextTarget(visitor, visitor.CurrentPage, "page");
        }

        /// <summary>
        /// An async void helper so that synchronous click handlers can start it and not wait. An
        /// empty product URL ends in an informational bar rather than a launch.
        /// </summary>
        private async void OpenProductForContextVisitor()
        {
            var visitor = await EnsureCurrentPageDetailsAsync("Products");
            if (visitor == null) return;

            var productUrl = ReplayTimelineHelper.GetProductUrl(visitor);
            if (string.IsNullOrWhiteSpace(productUrl))
            {
                ShowAgentInfoBar("Products", "This visitor does not have a product page to open.", InfoBarSeverity.Informational);
                return;
            }

            OpenExternalContextTarget(visitor, productUrl, "product page");
        }

        /// <summary>
        /// Two awaits run in sequence: page details first, then the page-history posting. A null
        /// from either stops the action here without any message.
        /// </summary>
        private async void ShowPageHistoryForContextVisitor()
        {
            var visitor = await EnsureCurrentPageDetailsAsync("Page history");
            if (visitor == null) return;

            var posting = await EnsurePageHistoryAsync(visitor);
            if (posting == null) return;

            ShowPageHistoryWindow(visitor, posting);
        }

        private void ShowUserInfoForContextVisitor()
        {
            if (_contextVisitor == null) return;

            // Binding null first clears any earlier visitor's data before the window appears. The
            // refresh task is discarded, so this method returns without waiting for it.
            BindUserInfoData(null);
            ShowUserInfoWindow(_contextVisitor.UserId);
            _ = RefreshSelectedUserInfoAsync(fetchCookie: true);
        }

        /// <summary>
        /// IDE0060 is suppressed because XAML requires this handler signature even though the
        /// parameters go unread.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Style",
            "IDE0060:Remove unused parameter",
            Justification = "XAML event handler signature.")]
        private void MenuEmailVisitor_Click(object sender, RoutedEventArgs e)
        {
            if (_contextVisitor == null || string.IsNullOrWhiteSpace(_contextVisitor.Email))
            {
                ShowAgentInfoBar("Email", "No email address is available for this visitor.", InfoBarSeverity.Informational);
                return;
            }

            try
            {
                // The Uri constructor can throw on a malformed address, and the catch shows that
                // throw as an error bar. The launch task itself is discarded, so a failure that
                // surfaces only in that task never reaches the catch.
                _ = Launcher.LaunchUriAsync(new Uri($"mailto:{_contextVisitor.Email}"));
            }
            catch (Exception ex)
            {
                ShowAgentInfoBar("Email", $"Could not open email client: {ex.Message}");
            }
        }

        private void MenuOpenReferrer_Click(object sender, RoutedEventArgs e)
        {
            if (_contextVisitor == null || string.IsNullOrWhiteSpace(_contextVisitor.Referrer))
            {
                ShowAgentInfoBar("Referrer", "This visitor does not have a referrer URL.", InfoBarSeverity.Informational);
                return;
            }

            // Only absolute http or https URLs pass. A relative path such as "/home" or another
            // scheme such as "ftp:" produces a warning bar and no launch.
            if (!Uri.TryCreate(_contextVisitor.Referrer, UriKind.Absolute, out var referrerUri)
                || (!referrerUri.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                    && !referrerUri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)))
            {
                ShowAgentInfoBar("Referrer", "The referrer URL is not a valid http/https link.");
                return;
            }

            try
            {
                _ = Launcher.LaunchUriAsync(referrerUri);
            }
            catch (Exception ex)
            {
                ShowAgentInfoBar("Referrer", $"Could not open referrer in browser: {ex.Message}");
            }
        }

        /// <summary>
        /// Coordinates come from the client's full customer record (IPData), not from the list
        /// item, while the IP falls back to the item when that record lacks one.
        /// </summary>
        private void MenuShowMap_Click(object sender, RoutedEventArgs e)
        {
            if (_contextVisitor == null) return;

            var customer = _viewModel?.Client?.FindCustomer(_contextVisitor.UserId);
            var latitude = customer?.IPData?.Latitude;
            var longitude = customer?.IPData?.Longitude;
            var isLocal = IsLocalAddress(customer?.IPData?.IP ?? _contextVisitor.IP);
            // A single & makes both TryParse calls run, which leaves both lat and lon definitely
            // assigned for the marker call below. With && the compiler would treat lon as possibly
            // unassigned. Parsing uses the invariant culture, so "19.43" is read the same under
            // any regional setting.
            var hasCoordinates = double.TryParse(latitude, NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                & double.TryParse(longitude, NumberStyles.Float, CultureInfo.InvariantCulture, out var lon);

            // Non-local visitors get the raw latitude and longitude strings and no URL. Local ones
            // get no coordinates and a URL from BuildMapUrl. For example, a private IP with
            // "19.43" and "-99.13" opens with the URL, and then gets the marker below.
            ShowMapWindow(
                isLocal ? null : latitude,
                isLocal ? null : longitude,
                isLocal ? BuildMapUrl(customer, _contextVisitor) : null);

            if (isLocal && hasCoordinates)
            {
                // The parsed values are formatted back with the invariant culture so the marker
                // receives dot-decimal text. The task is discarded, so the method returns at once.
                _ = ApplyMapMarkerAsync(lat.ToString(CultureInfo.InvariantCulture), lon.ToString(CultureInfo.InvariantCulture),
                    customer?.IPData?.IP ?? _contextVisitor.IP);
                return;
            }

            if (isLocal)
            {
                // This bar appears only for a local address whose record has no parseable
                // coordinates.
                ShowAgentInfoBar(
                    "Local address",
                    "LiveChat does not provide geographic data for this visitor's address (private/loopback network).",
                    InfoBarSeverity.Informational);
                return;
            }

            // Reached only for non-local visitors. The bar appears when either coordinate is
            // missing or does not parse, although the raw strings were still passed to
            // ShowMapWindow above.
            if (!hasCoordinates)
                ShowAgentInfoBar(
                    "No coordinates",
                    "LiveChat did not provide geographic coordinates for this visitor. Falling back to a search by city, region, or IP.",
                    InfoBarSeverity.Informational);
        }

        private void MenuViewDetails_Click(object sender, RoutedEventArgs e)
        {
            if (_contextVisitor != null)
                ShowDetails(_contextVisitor);
        }

        /// <summary>
        /// The list is redrawn through the queued refresh rather than updated in place, so several
        /// quick toggles end in one redraw.
        /// </summary>
        private void MenuPinVisitor_Click(object sender, RoutedEventArgs e)
        {
            if (_contextVisitor == null) return;

            PinnedVisitorsHelper.Toggle(_contextVisitor.UserId);
            ScheduleDisplayRefresh();
        }

        /// <summary>
        /// Both this handler and MenuMonitorVisitor_Click open the chat through the same path; they
        /// differ only in the flags that enable them.
        /// </summary>
        private void MenuOpenChat_Click(object sender, RoutedEventArgs e) => OpenChatForContextVisitor();

        private void MenuPageHistory_Click(object sender, RoutedEventArgs e) => ShowPageHistoryForContextVisitor();

        private void MenuMonitorVisitor_Click(object sender, RoutedEventArgs e) => OpenChatForContextVisitor();
        private void MenuUserInfo_Click(object sender, RoutedEventArgs e) => ShowUserInfoForContextVisitor();
        private void MenuOpenProfile_Click(object sender, RoutedEventArgs e) => OpenUserProfileForContextVisitor();

        private void OpenChatForContextVisitor()
        {
            if (_contextVisitor == null) return;

            _viewModel?.OpenCustomerChat(_contextVisitor.UserId);
        }

        /// <summary>
        /// Builds 17 labelled lines and places them on the clipboard as plain text joined with
        /// Environment.NewLine. Blank fields appear as "-" and are trimmed otherwise, while Name
        /// and Status are copied unchanged.
        /// </summary>
        private void MenuCopyVisitorSummary_Click(object sender, RoutedEventArgs e)
        {
            if (_contextVisitor == null) return;

            var lines = new[]
            {
                $"Visitor: {_contextVisitor.Name}",
                $"Status: {_contextVisitor.Status}",
                $"Email: {ValueOrDash(_contextVisitor.Email)}",
                $"IP: {ValueOrDash(_contextVisitor.IP)}",
                $"Hostname: {ValueOrDash(_contextVisitor.Hostname)}",
                $"Location: {ValueOrDash(_contextVisitor.Location)}",
                $"Page: {ValueOrDash(_contextVisitor.CurrentPage)}",
                $"Referrer: {ValueOrDash(_contextVisitor.Referrer)}",
                $"Keyword: {ValueOrDash(_contextVisitor.Keyword)}",
                $"Question: {ValueOrDash(_contextVisitor.Question)}",
                $"Agent: {ValueOrDash(_contextVisitor.Agent)}",
                $"Department: {ValueOrDash(_contextVisitor.Department)}",
                $"Product: {ValueOrDash(_contextVisitor.Product)}",
                $"Recent Pages: {ValueOrDash(_contextVisitor.RecentPagesSummary)}",
                $"Browser: {ValueOrDash(_contextVisitor.UserAgent)}",
                $"Context: {ValueOrDash(_contextVisitor.ContextData)}",
                $"Custom Data: {ValueOrDash(_contextVisitor.CustomData)}"
            };

            var package = new DataPackage();
            package.SetText(string.Join(Environment.NewLine, lines));
            Clipboard.SetContent(package);
        }

        /// <summary>
        /// The window needs the client's full customer record, not the list item, so a visitor the
        /// client no longer knows opens nothing. Each call creates a new window.
        /// </summary>
        private void ShowDetails(VisitorItem visitor)
        {
            var customer = _viewModel?.Client?.FindCustomer(visitor.UserId);
            if (customer == null) return;

            var window = new CustomerDataWindow();
            window.SetCustomer(customer);
            window.Activate();
        }

        /// <summary>
        /// Banning needs the full customer record, so a visitor the client cannot find is left
        /// alone. The list is redrawn at once through UpdateVisitorDisplay rather than through the
        /// queued refresh.
        /// </summary>
        private void MenuBanVisitor_Click(object sender, RoutedEventArgs e)
        {
            if (_contextVisitor == null) return;

            var customer = _viewModel?.Client?.FindCustomer(_contextVisitor.UserId);
            if (customer != null)
            {
                IgnoreWindow.BanCustomer(customer);
                UpdateVisitorDisplay();
            }
        }

        /// <summary>
        /// With both coordinates non-blank, their raw strings go into a centre-point URL at zoom
        /// level 10 with no parsing. Otherwise the non-blank values of Location, Country and IP are
        /// joined, so "Lyon", "FR" and a blank IP give "q=Lyon%2C%20FR". With all three blank it
        /// returns null, forced past the non-nullable return type by null!.
        /// </summary>
        private static string BuildMapUrl(ChatCustomer? customer, VisitorItem visitor)
        {
            var latitude = customer?.IPData?.Latitude;
            var longitude = customer?.IPData?.Longitude;
            if (!string.IsNullOrWhiteSpace(latitude) && !string.IsNullOrWhiteSpace(longitude))
                return $"https://www.bing.com/maps?cp={latitude}~{longitude}&lvl=10";

            var query = string.Join(", ", new[]
            {
                visitor.Location,
                visitor.Country,
                visitor.IP
            }.Where(value => !string.IsNullOrWhiteSpace(value)));

            return string.IsNullOrWhiteSpace(query)
                ? null!
                : "https://www.bing.com/maps?q=" + Uri.EscapeDataString(query);
        }

        /// <summary>
        /// Null, empty or whitespace-only values become "-", and any other value is trimmed, so "
        /// Paris " gives "Paris".
        /// </summary>
        private static string ValueOrDash(string? value)
            => string.IsNullOrWhiteSpace(value) ? "-" : value.Trim();

        private static string ShortenUrl(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return "-";

            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                var path = string.IsNullOrWhiteSpace(uri.PathAndQuery) ? "/" : uri.PathAndQuery;
                return uri.Host + path;
            }

            return url.Trim();
        }

        /// <summary>
        /// The refresh request goes to the view model either way. While the list is frozen, the
        /// pending flag is recorded and the status text is rebuilt from the current badge count.
        /// </summary>
        private void RefreshVisitorsButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel?.RefreshVisitors();
            if (_isFrozen)
            {
                _hasPendingVisitorRefresh = true;
                UpdateFilterStatus(VisitorCountBadge.Value);
            }
        }

        private void QuickInviteButton_Click(object sender, RoutedEventArgs e) => MenuInviteVisitor_Click(sender, e);
        private void QuickOpenChatButton_Click(object sender, RoutedEventArgs e) => OpenChatForContextVisitor();
        private void QuickPageHistoryButton_Click(object sender, RoutedEventArgs e) => ShowPageHistoryForContextVisitor();
        private void QuickDetailsButton_Click(object sender, RoutedEventArgs e) => MenuViewDetails_Click(sender, e);
        private void QuickUserInfoButton_Click(object sender, RoutedEventArgs e) => ShowUserInfoForContextVisitor();
        private void QuickOpenProfileButton_Click(object sender, RoutedEventArgs e) => OpenUserProfileForContextVisitor();
        private void QuickCopyButton_Click(object sender, RoutedEventArgs e) => MenuCopyVisitorSummary_Click(sender, e);

        private void TrackVisitorsToggle_Toggled(object sender, RoutedEventArgs e)
        {
            // SetTrackingEnabled sets IsOn itself, which raises this event again. The flag makes
            // that programmatic change return here instead of re-applying the setting.
            if (_isUpdatingTrackingToggle)
                return;

            var enabled = (sender as ToggleSwitch)?.IsOn == true;
            SetTrackingEnabled(enabled, syncFilter: true);
            UpdateFilterStatus(VisitorCountBadge.Value);
        }

        /// <summary>
        /// Collapsing hides every section. Expanding shows only the three bars directly and leaves
        /// the list, empty state and preview to the queued refresh; UpdatePreviewPane keeps the
        /// preview hidden while _isCollapsed is true.
        /// </summary>
        private void CollapseButton_Click(object sender, RoutedEventArgs e)
        {
            _isCollapsed = !_isCollapsed;
            if (_isCollapsed)
            {
                FilterBar.Visibility = Visibility.Collapsed;
                ColumnHeaderBar.Visibility = Visibility.Collapsed;
                VisitorListView.Visibility = Visibility.Collapsed;
                PaginationBar.Visibility = Visibility.Collapsed;
                SelectedVisitorPreview.Visibility = Visibility.Collapsed;
                EmptyState.Visibility = Visibility.Collapsed;
                CollapseIcon.Glyph = "\uE70D";
            }
            else
            {
                FilterBar.Visibility = Visibility.Visible;
                PaginationBar.Visibility = Visibility.Visible;
                ColumnHeaderBar.Visibility = Visibility.Visible;
                CollapseIcon.Glyph = "\uE70E";
                ScheduleDisplayRefresh();
            }
        }

        private void PrevPageButton_Click(object sender, RoutedEventArgs e)
        {
            // Pages are 1-based; a click on page 1 does nothing.
            if (_currentPage <= 1)
                return;

            _currentPage--;
            ScheduleDisplayRefresh();
        }

        private void NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            // _totalPages is set elsewhere; once the current page reaches it, this click does
            // nothing.
            if (_currentPage >= _totalPages)
                return;

            _currentPage++;
            ScheduleDisplayRefresh();
        }

        /// <summary>
        /// Unfreezing drops the pending-refresh marker and queues a redraw that also rebuilds the
        /// country filter. Freezing only updates the status text and leaves the displayed rows as
        /// they are.
        /// </summary>
        private void FreezeListCheck_Changed(object sender, RoutedEventArgs e)
        {
            _isFrozen = FreezeListCheck.IsChecked == true;

            if (!_isFrozen)
            {
                _hasPendingVisitorRefresh = false;
                ScheduleDisplayRefresh(refreshCountry: true);
                return;
            }

            UpdateFilterStatus(VisitorCountBadge.Value);
        }

        private void ShowRowDetailsCheck_Changed(object sender, RoutedEventArgs e)
        {
            ScheduleDisplayRefresh();
        }

        private void SetTrackingEnabled(bool enabled, bool syncFilter)
        {
            // The client call takes the inverse flag: enabled tracking means hide is false.
            _viewModel?.Client?.SetHideVisitor(!enabled);

            // The guard is raised around the assignment so TrackVisitorsToggle_Toggled ignores the
            // event that this change raises.
            _isUpdatingTrackingToggle = true;
            TrackVisitorsToggle.IsOn = enabled;
            _isUpdatingTrackingToggle = false;

            if (syncFilter)
            {
                var desiredFilter = enabled ? "Tracking all visitors" : "Stop tracking visitors";
                // The compare ignores case, and the selection is assigned only when it differs, so
                // an unchanged filter raises no selection change. The guard flag marks the
                // assignment as programmatic.
                if (!string.Equals(ShowVisitorsFilter.SelectedItem as string, desiredFilter, StringComparison.OrdinalIgnoreCase))
                {
                    _isUpdatingShowVisitorsFilter = true;
                    ShowVisitorsFilter.SelectedItem = desiredFilter;
                    _isUpdatingShowVisitorsFilter = false;
                }
            }
        }

        private void UpdatePreviewPane()
        {
            // The pane stays hidden with no context visitor, while the control is collapsed, or
            // while row details are unchecked. ShowRowDetailsCheck therefore controls both this
            // pane and the inline row details.
            if (_contextVisitor == null || _isCollapsed || ShowRowDetailsCheck.IsChecked != true)
            {
                SelectedVisitorPreview.Visibility = Visibility.Collapsed;
                return;
            }

            SelectedVisitorPreview.Visibility = Visibility.Visible;
            PreviewStatusIcon.Glyph = _contextVisitor.StatusGlyph;
            PreviewStatusIcon.Foreground = _contextVisitor.StatusBrush;
            PreviewNameText.Text = _contextVisitor.Name;
            PreviewStatusText.Text = _contextVisitor.Status;
            PreviewStatusText.Foreground = _contextVisitor.StatusBrush;
            // Placeholder dashes are filtered out, so only present values are joined. For example,
            // a blank email with "Paris", "FR" and "3 sessions" gives "Paris | FR | 3 sessions".
            PreviewMetaText.Text = string.Join(" | ", new[]
            {
                ValueOrDash(_contextVisitor.Email),
                ValueOrDash(_contextVisitor.Location),
                ValueOrDash(_contextVisitor.Country),
                ValueOrDash(_contextVisitor.SessionCountDisplay)
            }.Where(value => !string.Equals(value, "-", StringComparison.Ordinal)));
            // When IdentitySummary is blank, the line falls back to the raw UserId.
            PreviewIdentityText.Text = string.IsNullOrWhiteSpace(_contextVisitor.IdentitySummary)
                ? $"Identity: {ValueOrDash(_contextVisitor.UserId)}"
                : $"Identity: {_contextVisitor.IdentitySummary}";
            PreviewPageText.Text = $"Page: {ValueOrDash(_contextVisitor.CurrentPageHost)} | {ValueOrDash(_contextVisitor.CurrentPageTitle)}";
            PreviewReferrerText.Text = $"Referrer: {ValueOrDash(_contextVisitor.ReferrerHost)} | {ValueOrDash(_contextVisitor.Keyword)}";
            PreviewQuestionText.Text = string.IsNullOrWhiteSpace(_contextVisitor.Question)
                ? "Question: -"
                : $"Question: {_contextVisitor.Question}";
            PreviewRecentPagesText.Text = $"Recent pages: {ValueOrDash(_contextVisitor.RecentPagesSummary)}";
            PreviewAgentText.Text = $"Agent / Department: {ValueOrDash(_contextVisitor.Agent)} | {ValueOrDash(_contextVisitor.Department)} | {ValueOrDash(_contextVisitor.ProductDisplay)}";
            PreviewProfileText.Text = $"Profile: {ValueOrDash(_contextVisitor.ProfileSummary)}";
            PreviewNetworkText.Text = $"Network: {ValueOrDash(_contextVisitor.NetworkSummary)}";
            PreviewSessionText.Text = $"Started / Active: {ValueOrDash(_contextVisitor.StartTimeDisplay)} | {ValueOrDash(_contextVisitor.ActiveTimeDisplay)}";
        }

        /// <summary>
        /// Writes the checkbox state to every item in the view model's collection. It returns early
        /// when no view model is attached yet.
        /// </summary>
        private void ApplyRowDetailVisibility()
        {
            if (_viewModel == null)
                return;

            var showDetails = ShowRowDetailsCheck.IsChecked == true;
            foreach (var item in _viewModel.Visitors)
                item.ShowInlineDetails = showDetails;
        }

        /// <summary>
        /// Calls made before the queued callback runs add no more work, so a burst of clicks causes
        /// one UpdateVisitorDisplay. The country request is OR-ed in, so if any caller in the burst
        /// asks for it, the rebuild still happens.
        /// </summary>
        private void ScheduleDisplayRefresh(bool refreshCountry = false)
        {
            if (_viewModel == null)
                return;

            _refreshCountryOnNextUpdate |= refreshCountry;

            if (_displayRefreshQueued)
                return;

            _displayRefreshQueued = true;
            _ = DispatcherQueue.TryEnqueue(() =>
            {
                // The queued flag is cleared first, so a request made during this update schedules
                // a new pass instead of being lost. The view model is checked again because it may
                // have gone since queuing.
                _displayRefreshQueued = false;
                if (_viewModel == null)
                    return;

                if (_refreshCountryOnNextUpdate)
                {
                    _refreshCountryOnNextUpdate = false;
                    RefreshCountryFilter();
                }

                UpdateVisitorDisplay();
            });
        }

        /// <summary>
        /// Row buttons are bound to their VisitorItem through DataContext. Making it the context
        /// visitor, selecting its row and updating the actions has to happen before the forwarded
        /// handler, which reads only _contextVisitor. It returns false for an unbound sender, and
        /// the caller then does nothing.
        /// </summary>
        private bool SetContextVisitorFromSender(object sender)
        {
            if (sender is FrameworkElement element && element.DataContext is VisitorItem visitor)
            {
                _contextVisitor = visitor;
                VisitorListView.SelectedItem = visitor;
                UpdateContextActions();
                return true;
            }

            return false;
        }

        private void PreviewAcceptButton_Click(object sender, RoutedEventArgs e) => MenuAcceptVisitor_Click(sender, e);
        private void PreviewInviteButton_Click(object sender, RoutedEventArgs e) => MenuInviteVisitor_Click(sender, e);
        private void PreviewOpenChatButton_Click(object sender, RoutedEventArgs e) => OpenChatForContextVisitor();
        private void PreviewDetailsButton_Click(object sender, RoutedEventArgs e) => MenuViewDetails_Click(sender, e);
        private void PreviewUserInfoButton_Click(object sender, RoutedEventArgs e) => ShowUserInfoForContextVisitor();
        private void PreviewOpenProfileButton_Click(object sender, RoutedEventArgs e) => OpenUserProfileForContextVisitor();
        private void PreviewOpenPageButton_Click(object sender, RoutedEventArgs e) => MenuOpenPage_Click(sender, e);
        private void PreviewPageHistoryButton_Click(object sender, RoutedEventArgs e) => ShowPageHistoryForContextVisitor();
        private void PreviewOpenProductButton_Click(object sender, RoutedEventArgs e) => OpenProductForContextVisitor();
        private void PreviewEmailButton_Click(object sender, RoutedEventArgs e) => MenuEmailVisitor_Click(sender, e);
        private void PreviewOpenReferrerButton_Click(object sender, RoutedEventArgs e) => MenuOpenReferrer_Click(sender, e);
        private void PreviewMapButton_Click(object sender, RoutedEventArgs e) => MenuShowMap_Click(sender, e);
        private void PreviewCopyButton_Click(object sender, RoutedEventArgs e) => MenuCopyVisitorSummary_Click(sender, e);

        /// <summary>
        /// Every row handler below follows the same pattern: set the context visitor from the
        /// clicked row, then reuse the menu or shared action.
        /// </summary>
        private void RowDetailsButton_Click(object sender, RoutedEventArgs e)
        {
            if (SetContextVisitorFromSender(sender))
                MenuViewDetails_Click(sender, e);
        }

        private void RowAcceptButton_Click(object sender, RoutedEventArgs e)
        {
            if (SetContextVisitorFromSender(sender))
                MenuAcceptVisitor_Click(sender, e);
        }

        private void RowInviteButton_Click(object sender, RoutedEventArgs e)
        {
            if (SetContextVisitorFromSender(sender))
                MenuInviteVisitor_Click(sender, e);
        }

        private void RowOpenChatButton_Click(object sender, RoutedEventArgs e)
        {
            if (SetContextVisitorFromSender(sender))
                OpenChatForContextVisitor();
        }

        private void RowOpenCurrentPage_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not FrameworkElement element)
                return;

            var url = element.Tag?.ToString();
            if (string.IsNullOrWhiteSpace(url))
                return;
                
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && 
                !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return;

            try
            {
                _ = Launcher.LaunchUriAsync(new Uri(url));
            }
            catch { /* suppress formatting/protocol errors */ }
        }

        private void RowOpenPageButton_Click(object sender, RoutedEventArgs e)
        {
            if (SetContextVisitorFromSender(sender))
                MenuOpenPage_Click(sender, e);
        }

        private void RowPageHistoryButton_Click(object sender, RoutedEventArgs e)
        {
            if (SetContextVisitorFromSender(sender))
                ShowPageHistoryForContextVisitor();
        }

        private void RowOpenReferrerButton_Click(object sender, RoutedEventArgs e)
        {
            if (SetContextVisitorFromSender(sender))
                MenuOpenReferrer_Click(sender, e);
        }

        private void RowOpenProductButton_Click(object sender, RoutedEventArgs e)
        {
            if (SetContextVisitorFromSender(sender))
                OpenProductForContextVisitor();
        }

        private void RowEmailButton_Click(object sender, RoutedEventArgs e)
        {
            if (SetContextVisitorFromSender(sender))
                MenuEmailVisitor_Click(sender, e);
        }

        private void RowUserInfoButton_Click(object sender, RoutedEventArgs e)
        {
            if (SetContextVisitorFromSender(sender))
                ShowUserInfoForContextVisitor();
        }

        private void RowOpenProfileButton_Click(object sender, RoutedEventArgs e)
        {
            if (SetContextVisitorFromSender(sender))
                OpenUserProfileForContextVisitor();
        }

        private void RowShowMapButton_Click(object sender, RoutedEventArgs e)
        {
            if (SetContextVisitorFromSender(sender))
                MenuShowMap_Click(sender, e);
        }

        private void RowBanButton_Click(object sender, RoutedEventArgs e)
        {
            if (SetContextVisitorFromSender(sender))
                MenuBanVisitor_Click(sender, e);
        }
    }
}
