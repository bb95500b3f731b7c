using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using RalmeMex.Helpers;
using RalmeMex.ViewModels;
using Windows.System;

namespace RalmeMex.Views.Controls
{
    /// <summary>
    /// The list's state, its hook-up to the view model, and the windows and notices its actions
    /// open (page history, user info, map, the info bar).
    /// </summary>
    public sealed partial class CustomerListControl : UserControl
    {
        private const int DefaultPageSize = 20;

        private MainViewModel? _viewModel;
        private VisitorItem? _contextVisitor;
        private readonly RangeObservableCollection<VisitorItem> _displayItems = new();
        private int _currentPage = 1;
        private int _totalPages = 1;
        private bool _isCollapsed;
        private bool _isFrozen;
        private bool _hasPendingVisitorRefresh;
        private bool _isUpdatingTrackingToggle;
        private bool _isUpdatingShowVisitorsFilter;
        private bool _displayRefreshQueued;
        private bool _refreshCountryOnNextUpdate;

        private Window? _userInfoWindow;
        private TextBlock? _userInfoText;
        private string _userInfoUserId = "";
        private Window? _mapWindow;
        private WebView2? _mapView;

        public CustomerListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The list follows the view model's visitors: each change redraws it (country list
        /// included), or, while the list is frozen, is only marked pending.
        /// </summary>
        public void SetViewModel(MainViewModel viewModel)
        {
            _viewModel = viewModel;
            viewModel.Visitors.CollectionChanged += (_, _) =>
            {
                // While frozen the display is left as it is and only marked pending; the filter
                // status is redrawn with the badge's current count so the agent still sees that
                // something changed.
                if (_isFrozen)
                {
                    _hasPendingVisitorRefresh = true;
                    UpdateFilterStatus(VisitorCountBadge.Value);
                    return;
                }
                ScheduleDisplayRefresh(refreshCountry: true);
            };
            VisitorListView.ItemsSource = _displayItems;
            ScheduleDisplayRefresh(refreshCountry: true);
        }

        /// <summary>
        /// "All countries" and the tracked visitors' countries, sorted; the choice is kept while
        /// its country is still there. Filling the list is not a filter change.
        /// </summary>
        private void RefreshCountryFilter()
        {
            if (_viewModel == null) return;
            // "All countries" is always first, so it is always a valid fallback choice. Countries
            // differing only in case count as one, and Distinct keeps the first spelling met:
            // "Mexico" then "MEXICO" gives one "Mexico" entry.
            var countries = new List<string> { "All countries" };
            countries.AddRange(_viewModel.Visitors.Select(v => v.Country)
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(c => c, StringComparer.OrdinalIgnoreCase));
            var current = CountryFilter.Items.OfType<string>().ToList();
            // When the list is unchanged it is not rebuilt, so the current selection stays
            // untouched and no SelectionChanged is raised.
            if (current.SequenceEqual(countries)) return;

            // The choice is read before Clear, because clearing the items also drops the
            // selection.
            string selected = CountryFilter.SelectedItem as string ?? "All countries";
            // Filter_Changed is detached while the items are replaced and the choice restored,
            // then attached again below, so filling the list never counts as a filter change.
            CountryFilter.SelectionChanged -= Filter_Changed;
            CountryFilter.Items.Clear();
            foreach (var country in countries)
                CountryFilter.Items.Add(country);
            // The old choice is matched ignoring case; if its country is gone, the selection falls
            // back to "All countries".
            CountryFilter.SelectedItem = countries.FirstOrDefault(c => string.Equals(c, selected, StringComparison.OrdinalIgnoreCase)) ?? countries[0];
            CountryFilter.SelectionChanged += Filter_Changed;
        }

        /// <summary>
        /// The selected visitor as the client knows it now (the list may be older). Null, after a
        /// notice, when the visitor has left.
        /// </summary>
        private Task<VisitorItem?> EnsureCurrentPageDetailsAsync(string title)
        {
            var visitor = _contextVisitor;
            if (visitor == null)
                return Task.FromResult<VisitorItem?>(null);
            // The visitor is looked up again by UserId, because the row may predate the client's
            // latest data.
            var customer = _viewModel?.Client?.FindCustomer(visitor.UserId);
            if (customer == null)
            {
                ShowAgentInfoBar(title, "This visitor is no longer on the site.", InfoBarSeverity.Informational);
                return Task.FromResult<VisitorItem?>(null);
            }
            return Task.FromResult<VisitorItem?>(VisitorItem.FromCustomer(customer));
        }

        /// <summary>The visitor's tracked pages, current first; null, after a notice, when there are none.</summary>
        private Task<List<PageHistoryEntry>?> EnsurePageHistoryAsync(VisitorItem visitor)
        {
            // Blank addresses are dropped before Select numbers the entries, so the numbering has
            // no gaps. ["a", "", "b"] gives "Current: a" and "1. b".
            var entries = visitor.UrlHistory
                .Where(url => !string.IsNullOrWhiteSpace(url))
                .Select((url, index) => new PageHistoryEntry
                {
                    Url = url,
                    Display = index == 0 ? $"Current: {ShortenUrl(url)}" : $"{index}. {ShortenUrl(url)}"
                })
                .ToList();
            if (entries.Count == 0)
            {
                ShowAgentInfoBar("Page history", "No pages have been tracked for this visitor.", InfoBarSeverity.Informational);
                return Task.FromResult<List<PageHistoryEntry>?>(null);
            }
            return Task.FromResult<List<PageHistoryEntry>?>(entries);
        }

        /// <summary>A window listing the pages; clicking one opens it in the browser.</summary>
        private void ShowPageHistoryWindow(VisitorItem visitor, List<PageHistoryEntry> entries)
        {
            var list = new ListView
            {
                ItemsSource = entries,
                DisplayMemberPath = nameof(PageHistoryEntry.Display),
                IsItemClickEnabled = true,
                SelectionMode = ListViewSelectionMode.None,
                Padding = new Thickness(8),
            };
            // Clicks go through OpenExternalContextTarget, so only absolute http/https addresses
            // are launched.
            list.ItemClick += (_, e) =>
            {
                if (e.ClickedItem is PageHistoryEntry entry)
                    OpenExternalContextTarget(visitor, entry.Url, "page");
            };
            // Unlike the user-info and map windows, each call opens a separate page history
            // window.
            var window = new Window { Title = $"Page History - {visitor.Name}", Content = list };
            window.AppWindow.Resize(new global::Windows.Graphics.SizeInt32(520, 420));
            window.Activate();
        }

        /// <summary>Fills the user-info window; null shows it as loading.</summary>
        private void BindUserInfoData(ChatCustomer? customer, bool withCookie = false)
        {
            if (_userInfoText == null) return;
            if (customer == null)
            {
                _userInfoText.Text = "Loading...";
                return;
            }
            var lines = new List<string>
            {
                $"User ID: {ValueOrDash(customer.UserId)}",
                $"Username: {ValueOrDash(customer.UserName)}",
                $"E-mail: {ValueOrDash(customer.Email)}",
                $"OAuth Website: {ValueOrDash(customer.OAuthWebsite)}",
                $"OAuth Account ID: {ValueOrDash(customer.OAuthAccountID)}",
                $"OAuth User ID: {ValueOrDash(customer.OAuthUserID)}",
                $"OAuth Display Name: {ValueOrDash(customer.OAuthDisplayName)}",
                $"OAuth Email: {ValueOrDash(customer.OAuthEmail)}",
                $"OAuth Home Page: {ValueOrDash(customer.OAuthHomePage)}",
            };
            if (withCookie)
            {
                // What the visitor's browser reports about itself.
                lines.Add($"Browser: {ValueOrDash(customer.UserAgent)}");
                lines.Add($"Culture: {ValueOrDash(customer.Culture)}");
                lines.Add($"Screen: {ValueOrDash(customer.ScreenSize)}");
                lines.Add($"Sessions: {customer.SessionCount}");
            }
            _userInfoText.Text = string.Join(Environment.NewLine, lines);
        }

        /// <summary>One user-info window, reused for the next visitor.</summary>
        private void ShowUserInfoWindow(string userId)
        {
            // The id is stored first; RefreshSelectedUserInfoAsync reads it, not _contextVisitor.
            _userInfoUserId = userId;
            if (_userInfoWindow == null)
            {
                _userInfoText = new TextBlock { TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true, Margin = new Thickness(16) };
                _userInfoWindow = new Window { Content = new ScrollViewer { Content = _userInfoText } };
                _userInfoWindow.AppWindow.Resize(new global::Windows.Graphics.SizeInt32(480, 420));
                // Clearing both fields on close makes the next call build a new window instead of
                // activating a closed one.
                _userInfoWindow.Closed += (_, _) => { _userInfoWindow = null; _userInfoText = null; };
            }
            _userInfoWindow.Title = "User Info - " + userId;
            _userInfoWindow.Activate();
        }

        /// <summary>Binds the window's visitor as the client knows it now; fetchCookie adds the browser's data.</summary>
        private Task RefreshSelectedUserInfoAsync(bool fetchCookie)
        {
            // The lookup uses the window's own visitor, which can differ from the row last
            // right-clicked.
            var customer = _viewModel?.Client?.FindCustomer(_userInfoUserId);
            if (customer == null)
            {
                if (_userInfoText != null) _userInfoText.Text = "This visitor is no longer on the site.";
                return Task.CompletedTask;
            }
            BindUserInfoData(customer, fetchCookie);
            return Task.CompletedTask;
        }

        private void ShowAgentInfoBar(string title, string message, InfoBarSeverity severity = InfoBarSeverity.Warning)
        {
            AgentInfoBar.Title = title;
            AgentInfoBar.Message = message;
            AgentInfoBar.Severity = severity;
            AgentInfoBar.IsOpen = true;
        }

        /// <summary>Opens an http(s) address of the visitor in the browser, or says why not.</summary>
        private void OpenExternalContextTarget(VisitorItem visitor, string? url, string what)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                ShowAgentInfoBar(visitor.Name, $"This visitor has no {what} to open.", InfoBarSeverity.Informational);
                return;
            }
            // Relative addresses are rejected here, before anything reaches the launcher.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !IsWebUri(uri))
            {
                ShowAgentInfoBar(visitor.Name, $"The {what} address is not a valid http/https link.");
                return;
            }
            try
            {
                // The launch is not awaited, so the catch only sees exceptions thrown while the
                // launch starts.
                _ = Launcher.LaunchUriAsync(uri);
            }
            catch (Exception ex)
            {
                ShowAgentInfoBar(visitor.Name, $"Could not open the {what}: {ex.Message}");
            }
        }

        /// <summary>
        /// The map window shows the given address, else the coordinates on OpenStreetMap, else a
        /// map search for the selected visitor's location.
        /// </summary>
        private async void ShowMapWindow(string? latitude, string? longitude, string? url)
        {
            // The visitor is read once, so a selection change during the await below cannot mix
            // two visitors.
            var visitor = _contextVisitor;
            string? target = url;
            // Only null falls through to the coordinates and the search. An empty url stays the
            // target and ends in the "no location" notice.
            if (target == null && TryCoordinates(latitude, longitude, out var lat, out var lon))
                target = OpenStreetMapUrl(lat, lon);
            if (target == null && visitor != null)
                target = BuildMapUrl(_viewModel?.Client?.FindCustomer(visitor.UserId), visitor);
            if (string.IsNullOrWhiteSpace(target))
            {
                ShowAgentInfoBar("Map", "There is no location to show for this visitor.", InfoBarSeverity.Informational);
                return;
            }

            try
            {
                // The window and its WebView2 core must exist before Source is set.
                await EnsureMapWindowAsync(visitor?.Name ?? "");
                // new Uri throws on an address that is not absolute; the catch turns that into a
                // notice.
                _mapView!.Source = new Uri(target);
            }
            catch (Exception ex)
            {
                ShowAgentInfoBar("Map", "Could not open the map: " + ex.Message);
            }
        }

        /// <summary>Puts a marker at the coordinates in the map window.</summary>
        private async Task ApplyMapMarkerAsync(string latitude, string longitude, string label)
        {
            // Unparsable coordinates end the call with no notice.
            if (!TryCoordinates(latitude, longitude, out var lat, out var lon)) return;
            try
            {
                await EnsureMapWindowAsync(label);
                _mapView!.Source = new Uri(OpenStreetMapUrl(lat, lon));
            }
            catch (Exception ex)
            {
                ShowAgentInfoBar("Map", "Could not show the marker: " + ex.Message);
            }
        }

        private async Task EnsureMapWindowAsync(string title)
        {
            if (_mapWindow == null)
            {
                _mapView = new WebView2();
                _mapWindow = new Window { Content = _mapView };
                _mapWindow.AppWindow.Resize(new global::Windows.Graphics.SizeInt32(800, 600));
                // Both fields are cleared on close, so the next call builds a new window and view.
                _mapWindow.Closed += (_, _) => { _mapWindow = null; _mapView = null; };
            }
            _mapWindow.Title = "Map - " + title;
            _mapWindow.Activate();
            await _mapView!.EnsureCoreWebView2Async();
        }

        private static string OpenStreetMapUrl(double lat, double lon)
        {
            // Invariant "R" writes the decimal point as "." whatever the culture, so 19.4326 does
            // not become "19,4326" in the query. The map opens at zoom 10.
            string la = lat.ToString("R", CultureInfo.InvariantCulture), lo = lon.ToString("R", CultureInfo.InvariantCulture);
            return $"https://www.openstreetmap.org/?mlat={la}&mlon={lo}#map=10/{la}/{lo}";
        }

        private static bool TryCoordinates(string? latitude, string? longitude, out double lat, out double lon)
        {
            // lon is set first because the && below can skip its TryParse, and an out parameter
            // must be assigned on every path.
            lon = 0;
            return double.TryParse(latitude, NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                && double.TryParse(longitude, NumberStyles.Float, CultureInfo.InvariantCulture, out lon);
        }

        /// <summary>Loopback, private (10/8, 172.16/12, 192.168/16), link-local and IPv6 site-local/unique-local addresses.</summary>
        private static bool IsLocalAddress(string? ip)
        {
            // Surrounding spaces are ignored; null or unparsable input counts as not local.
            if (!IPAddress.TryParse(ip?.Trim(), out var address))
                return false;
            if (IPAddress.IsLoopback(address))
                return true;
            if (address.IsIPv4MappedToIPv6)
                address = address.MapToIPv4();
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                byte[] b = address.GetAddressBytes();
                // 172.16/12 spans second bytes 16 to 31; 169.254/16 is IPv4 link-local.
                return b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254);
            }
            // Masking the first byte with 0xFE matches both 0xFC and 0xFD, the unique-local
            // fc00::/7 range.
            return address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || (address.GetAddressBytes()[0] & 0xFE) == 0xFC;
        }
    }
}
