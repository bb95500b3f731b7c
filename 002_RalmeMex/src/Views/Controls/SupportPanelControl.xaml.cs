/*
 * Shows the details of the selected chat customer in a side panel and passes agent actions back to
 * the host through three events: pushing a page, picking a canned message and opening a
 * transcript. The host fills the panel through the public Update, Set and Show methods, and the
 * handlers in this class turn clicks into those events, clipboard copies or browser launches. The
 * rich UpdateCustomerInfo overload also switches the per-customer notes file, flushing any pending
 * save first, and redraws the Leaflet map from the IP coordinates. Link buttons show shortened
 * URLs, while private fields keep the full URLs that the click handlers open.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Text.Encodings.Web;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using RalmeMex.ViewModels;

namespace RalmeMex.Views.Controls;

public sealed partial class SupportPanelControl : UserControl
{
    /// <summary>
    /// Raised with the full text of a canned message, either when a leaf node is invoked in the
    /// tree or when the Insert button is clicked.
    /// </summary>
    public event EventHandler<string>? CannedMessageSelected;
    /// <summary>
    /// Raised with the trimmed, non-empty URL from the push box. The control itself does not
    /// navigate the visitor; it only records the URL in its local history.
    /// </summary>
    public event EventHandler<string>? PushPageRequested;
    /// <summary>
    /// Raised when a transcript row is selected, after the old transcript lines are cleared and
    /// export is disabled. The host is expected to answer by calling ShowTranscriptMessages.
    /// </summary>
    public event EventHandler<TranscriptSummary>? TranscriptSelected;

    /// <summary>
    /// The list is observable, so inserting a new URL at index 0 shows up in the bound history list
    /// without rebinding.
    /// </summary>
    private readonly ObservableCollection<string> _pushHistory = new();
    /// <summary>
    /// A plain List with no change notifications, which is why SetCustomerSessions rebinds the
    /// ListView after refilling it.
    /// </summary>
    private readonly List<CustomerSessionItem> _customerSessions = new();
    /// <summary>
    /// Full URL behind the current-page link. The link itself shows only the shortened form from
    /// ShortenUrl, so clicks and the copy action read this field instead.
    /// </summary>
    private string _currentPageUrl = "";
    private string _productPageUrl = "";
    private string _oauthHomePageUrl = "";
    /// <summary>
    /// Latitude and longitude of the last map that was drawn, stored only after the null and blank
    /// checks in UpdateMap pass.
    /// </summary>
    private string _mapLatitude = "";
    private string _mapLongitude = "";
    /// <summary>
    /// Key for both the notes file path and the sessions request. An empty value turns off both
    /// notes saving and session loading.
    /// </summary>
    private string _currentCustomerUserId = "";
    /// <summary>
    /// Debounce timer for notes saves. It is created on the first edit and shared by every customer
    /// the panel shows afterwards.
    /// </summary>
    private DispatcherTimer? _notesSaveTimer;
    /// <summary>
    /// Set while LoadVisitorNotes assigns the text box, so that loading a file does not trigger
    /// TextChanged and write the same text straight back as an edit.
    /// </summary>
    private bool _suppressNotesChange;

    public SupportPanelControl()
    {
        InitializeComponent();
        // History binding is done once here. Afterwards the collection only grows, at the front,
        // through PushPageButton_Click.
        PushHistoryListView.ItemsSource = _pushHistory;
    }

    /// <summary>
    /// Fills every section from the customer record, with blank or whitespace values shown as "--".
    /// The visitor argument is optional and supplies the hostname, country flag, product page URL
    /// and profile button. The method ends by switching notes to this customer and redrawing the
    /// map, in that order.
    /// </summary>
    public void UpdateCustomerInfo(ChatCustomer customer, VisitorItem? visitor = null)
    {
        InfoName.Text = Nz(customer.DisplayName);
        InfoEmail.Text = Nz(customer.Email);
        InfoUserId.Text = Nz(customer.UserId);
        InfoUserName.Text = Nz(customer.UserName);
        // A count of 0 or 1 both read "1 session", so 5 reads "5 sessions" but 0 still reads "1
        // session".
        InfoSessionCount.Text = customer.SessionCount <= 1 ? "1 session" : $"{customer.SessionCount} sessions";
        InfoQuestion.Text = Nz(customer.Question);
        InfoQuestion.Visibility = string.IsNullOrWhiteSpace(customer.Question) ? Visibility.Collapsed : Visibility.Visible;
        InfoStatus.Text = Nz(customer.Status);
        InfoDepartment.Text = Nz(customer.Department);
        InfoAgent.Text = Nz(customer.AgentUserName);
        InfoSessionId.Text = Nz(customer.SessionId);
        // Any time within a year of DateTime.MinValue is treated as unset and shown as "--". Real
        // times are converted to local time, and ToLocalTime treats a Kind of Unspecified as UTC.
        InfoStartTime.Text = customer.BeginTime > DateTime.MinValue.AddYears(1) ? customer.BeginTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") : "--";
        InfoActiveTime.Text = customer.ActiveTime > DateTime.MinValue.AddYears(1) ? customer.ActiveTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") : "--";
        InfoIP.Text = Nz(customer.IPAddress);
        InfoHostname.Text = visitor != null ? Nz(visitor.Hostname) : "--";

        // City, region and country are joined while blanks are skipped, so "Austin", "", "United
        // States" gives "Austin, United States". If all three are blank the result is "" and Nz
        // shows "--".
        var loc = "";
        if (customer.IPData != null)
        {
            loc = string.Join(", ",
                new[] { customer.IPData.City, customer.IPData.RegionName, customer.IPData.CountryName }
                .Where(p => !string.IsNullOrWhiteSpace(p)));
        }
        InfoLocation.Text = Nz(loc);
        InfoCountry.Text = Nz(customer.IPData?.CountryName);
        InfoCountryFlag.Text = visitor?.CountryFlag ?? "";

        InfoBrowser.Text = Nz(customer.Browser);
        InfoOS.Text = Nz(customer.Platform);
        InfoUserAgent.Text = Nz(customer.UserAgent);
        InfoScreenSize.Text = Nz(customer.ScreenSize);
        InfoCulture.Text = Nz(customer.Culture);

        // The raw URL is stored even when it is null or blank, as "", so InfoCurrentPageLink_Click
        // does nothing for a customer without a page.
        _currentPageUrl = customer.Url ?? "";
        InfoCurrentPageLink.Content = string.IsNullOrWhiteSpace(customer.Url) ? "--" : ShortenUrl(customer.Url);
        InfoPageTitle.Text = Nz(customer.PageTitle);
        InfoReferrer.Text = Nz(customer.Referrer);
        InfoKeyword.Text = Nz(customer.CalcQueryKeyword());
        InfoVisitCount.Text = customer.SessionCount.ToString();

        if (customer.Urls != null && customer.Urls.Length > 0)
        {
            UrlHistoryHeader.Visibility = Visibility.Visible;
            // Blank entries are dropped, duplicates are removed ignoring case (the first spelling
            // wins), and at most the first 10 distinct URLs are shown.
            var unique = customer.Urls
                .Where(u => !string.IsNullOrWhiteSpace(u))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(10)
                .ToList();
            UrlHistoryRepeater.ItemsSource = unique;
        }
        else
        {
            UrlHistoryHeader.Visibility = Visibility.Collapsed;
            UrlHistoryRepeater.ItemsSource = null;
        }

        // Product
        var hasProduct = !string.IsNullOrWhiteSpace(customer.ProductName) || !string.IsNullOrWhiteSpace(customer.ProductKey);
        // The product section appears when either the name or the key is non-blank. Its fields,
        // including the page URL the key link opens, are written only in that case.
        ProductExpander.Visibility = hasProduct ? Visibility.Visible : Visibility.Collapsed;
        if (hasProduct)
        {
            InfoProduct.Text = Nz(customer.ProductName);
            InfoProductKeyLink.Content = Nz(customer.ProductKey);
            // Without a visitor, the product page URL becomes "", so clicking the key link does
            // nothing.
            _productPageUrl = visitor?.ProductPageUrl ?? "";
        }

        // OAuth
        var hasOAuth = !string.IsNullOrWhiteSpace(customer.OAuthWebsite) || !string.IsNullOrWhiteSpace(customer.OAuthDisplayName) || !string.IsNullOrWhiteSpace(customer.OAuthEmail);
        // The OAuth section appears if any of website, display name or email is non-blank. The
        // account id, gender, avatar and home page only fill in when one of those three is
        // present.
        OAuthExpander.Visibility = hasOAuth ? Visibility.Visible : Visibility.Collapsed;
        if (hasOAuth)
        {
            InfoOAuthWebsite.Text = Nz(customer.OAuthWebsite);
            InfoOAuthName.Text = Nz(customer.OAuthDisplayName);
            InfoOAuthEmail.Text = Nz(customer.OAuthEmail);
            InfoOAuthAccountId.Text = Nz(customer.OAuthAccountID);
            InfoOAuthGender.Text = Nz(customer.OAuthGender);
            InfoOAuthAvatar.Text = Nz(customer.OAuthAvatarUrl);
            InfoOAuthHomeLink.Content = string.IsNullOrWhiteSpace(customer.OAuthHomePage) ? "--" : ShortenUrl(customer.OAuthHomePage);
            _oauthHomePageUrl = customer.OAuthHomePage ?? "";
        }

        // Custom fields
        var fields = ParseCustomFields(customer.CustomData, customer.ContextData);
        // Both raw blobs go through ParseCustomFields. The section and the repeater source are
        // only set when at least one key/value pair survives parsing.
        CustomDataExpander.Visibility = fields.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        CustomFieldsRepeater.ItemsSource = fields.Count > 0 ? fields : null;

        // Profile
        BtnOpenProfile.Visibility = (visitor != null && !string.IsNullOrWhiteSpace(visitor.UserProfileUrl)) ? Visibility.Visible : Visibility.Collapsed;

        // A pending debounced save is flushed before the customer id changes. If this ran after
        // the change, the previous customer's unsaved text would be written under the new
        // customer's file, or be lost when the box is reloaded.
        if (_notesSaveTimer?.IsEnabled == true)
        {
            _notesSaveTimer.Stop();
            SaveVisitorNotes();
        }
        // The new id is set before LoadVisitorNotes, because the notes path is built from this
        // field.
        _currentCustomerUserId = customer.UserId ?? "";
        LoadVisitorNotes();
        UpdateMap(customer.IPData);
    }

    /// <summary>
    /// A lighter overload that takes preformatted strings. It updates only these ten fields, and it
    /// leaves the notes, map, section visibility and customer id untouched. Custom fields are
    /// replaced only when a sequence is passed; null keeps the current list.
    /// </summary>
    public void UpdateCustomerInfo(string name, string email, string ip, string browser, string os,
        string location, string currentPage, string referrer, string visitCount, string firstVisit,
        IEnumerable<KeyValuePair<string, string>>? customFields = null)
    {
        InfoName.Text = NzP(name);
        InfoEmail.Text = NzP(email);
        InfoIP.Text = NzP(ip);
        InfoBrowser.Text = NzP(browser);
        InfoOS.Text = NzP(os);
        InfoLocation.Text = NzP(location);
        _currentPageUrl = currentPage ?? "";
        InfoCurrentPageLink.Content = NzP(currentPage);
        InfoReferrer.Text = NzP(referrer);
        InfoVisitCount.Text = NzP(visitCount);

        if (customFields != null)
            CustomFieldsRepeater.ItemsSource = customFields.ToList();
    }

    /// <summary>
    /// Resets every displayed field to "--" and collapses the optional sections and the map. The
    /// stored URLs are emptied, so the link buttons do nothing until the next update.
    /// </summary>
    public void ClearCustomerInfo()
    {
        InfoName.Text = "--"; InfoEmail.Text = "--"; InfoUserId.Text = "--"; InfoUserName.Text = "--";
        InfoSessionCount.Text = "--"; InfoQuestion.Text = "--"; InfoQuestion.Visibility = Visibility.Collapsed;
        InfoStatus.Text = "--"; InfoDepartment.Text = "--"; InfoAgent.Text = "--"; InfoSessionId.Text = "--";
        InfoStartTime.Text = "--"; InfoActiveTime.Text = "--"; InfoIP.Text = "--"; InfoHostname.Text = "--";
        InfoLocation.Text = "--"; InfoCountry.Text = "--"; InfoCountryFlag.Text = "";
        InfoBrowser.Text = "--"; InfoOS.Text = "--"; InfoUserAgent.Text = "--";
        InfoScreenSize.Text = "--"; InfoCulture.Text = "--";
        InfoCurrentPageLink.Content = "--"; InfoPageTitle.Text = "--"; InfoReferrer.Text = "--";
        InfoKeyword.Text = "--"; InfoVisitCount.Text = "--";
        UrlHistoryHeader.Visibility = Visibility.Collapsed; UrlHistoryRepeater.ItemsSource = null;
        ProductExpander.Visibility = Visibility.Collapsed;
        OAuthExpander.Visibility = Visibility.Collapsed;
        CustomDataExpander.Visibility = Visibility.Collapsed;
        CustomFieldsRepeater.ItemsSource = null;
        BtnOpenProfile.Visibility = Visibility.Collapsed;
        _currentPageUrl = ""; _productPageUrl = ""; _oauthHomePageUrl = "";
        HideMap();
    }

    /// <summary>
    /// The sequence is read once into a list. The empty-state text shows for zero transcripts, and
    /// any message area from an earlier selection is hidden and cleared, with export disabled until
    /// messages arrive again.
    /// </summary>
    public void SetTranscripts(IEnumerable<TranscriptSummary> transcripts)
    {
        var list = transcripts.ToList();
        TranscriptsListView.ItemsSource = list;
        TranscriptsEmptyState.Visibility = list.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        TranscriptMessagesArea.Visibility = Visibility.Collapsed;
        TranscriptMessagesPanel.Children.Clear();
        BtnExportTranscript.IsEnabled = false;
    }

    /// <summary>
    /// Each message becomes one wrapped caption TextBlock formatted as "[time] sender: text".
    /// BtnExportTranscript_Click copies exactly these strings, so this format is also the export
    /// format.
    /// </summary>
    public void ShowTranscriptMessages(IEnumerable<TranscriptMessageItem> messages)
    {
        TranscriptMessagesPanel.Children.Clear();
        foreach (var msg in messages)
        {
            TranscriptMessagesPanel.Children.Add(new TextBlock
            {
                Text = $"[{msg.Time}] {msg.Sender}: {msg.Text}",
                TextWrapping = TextWrapping.Wrap,
                Style = (Style?)Application.Current.Resources["CaptionTextBlockStyle"],
                Margin = new Thickness(0, 2, 0, 2)
            });
        }
        // With an empty sequence the area stays hidden and export stays disabled.
        TranscriptMessagesArea.Visibility = messages.Any() ? Visibility.Visible : Visibility.Collapsed;
        BtnExportTranscript.IsEnabled = messages.Any();
    }

    /// <summary>
    /// The tree is rebuilt from scratch. Each category becomes a collapsed root, and each of its
    /// messages becomes a leaf whose Content is the message object that the tree's invoke handler
    /// and the Insert button read back.
    /// </summary>
    public void SetCannedMessages(IEnumerable<CannedMessageCategory> categories)
    {
        CannedMessagesTreeView.RootNodes.Clear();
        foreach (var cat in categories)
        {
            var node = new TreeViewNode { Content = cat.Name, IsExpanded = false };
            foreach (var msg in cat.Messages)
                node.Children.Add(new TreeViewNode { Content = msg });
            CannedMessagesTreeView.RootNodes.Add(node);
        }
    }

    /// <summary>
    /// Declared async void because it is started without being awaited from UpdateCustomerInfo.
    /// Every failure therefore has to end in the catch below, which falls back to the empty state.
    /// </summary>
    private async void UpdateMap(IPData? ipData)
    {
        // A null IPData, or a blank latitude or longitude, shows the empty state instead of a map.
        if (ipData == null || string.IsNullOrWhiteSpace(ipData.Latitude) || string.IsNullOrWhiteSpace(ipData.Longitude))
        {
            HideMap();
            return;
        }
        _mapLatitude = ipData.Latitude;
        _mapLongitude = ipData.Longitude;

        try
        {
            // WebView2 has to finish initializing before NavigateToString. Errors from
            // initialization, or from JsNumber rejecting a coordinate, land in the catch.
            await MapWebView.EnsureCoreWebView2Async();
            var html = BuildMapHtml(_mapLatitude, _mapLongitude, ipData.City ?? "", ipData.CountryName ?? "");
            MapWebView.NavigateToString(html);
            MapWebView.Visibility = Visibility.Visible;
            MapEmptyState.Visibility = Visibility.Collapsed;
        }
        catch
        {
            // Any failure, such as a coordinate like "12,5" that does not parse with the invariant
            // culture, hides the map instead of showing a broken page.
            HideMap();
        }
    }

    private void HideMap()
    {
        MapWebView.Visibility = Visibility.Collapsed;
        MapEmptyState.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Builds a self-contained page that loads Leaflet and OpenStreetMap tiles, centers the map on
    /// the point at zoom 10, and opens a marker popup labelled "city, country".
    /// </summary>
    private static string BuildMapHtml(string lat, string lng, string city, string country)
    {
        // Coordinates are put into script only after being parsed and reformatted as numbers, so
        // for example " 40.7128 " becomes 40.7128. Text that is not a number throws instead of
        // reaching the page.
        lat = JsNumber(lat);
        lng = JsNumber(lng);
        // The label is HTML-encoded for the popup and then JS-encoded, because it sits inside a
        // single-quoted JavaScript string. Blank parts are skipped, so a city alone gives no
        // trailing comma.
        var label = string.Join(", ", new[] { city, country }.Where(s => !string.IsNullOrWhiteSpace(s)));
        // Doubled braces in this interpolated verbatim string produce literal braces, which the
        // CSS, the option object and the {s}/{z}/{x}/{y} tile template need. Single braces are the
        // C# values.
        return $@"<!DOCTYPE html>
<html><head><meta charset=""utf-8""/>
<link rel=""stylesheet"" href=""https://unpkg.com/leaflet@1.9.4/dist/leaflet.css""/>
<script src=""https://unpkg.com/leaflet@1.9.4/dist/leaflet.js""></script>
<style>html,body,#map{{margin:0;padding:0;width:100%;height:100%;}}</style>
</head><body>
<div id=""map""></div>
<script>
var map=L.map('map').setView([{lat},{lng}],10);
L.tileLayer('https://{{s}}.tile.openstreetmap.org/{{z}}/{{x}}/{{y}}.png',{{
  attribution:'&copy; OpenStreetMap',maxZoom:18}}).addTo(map);
L.marker([{lat},{lng}]).addTo(map).bindPopup('{EscapeJs(WebUtility.HtmlEncode(label))}').openPopup();
</script></body></html>";
    }

    /// <summary>
    /// Escapes characters such as quotes and backslashes, so the text cannot end the single-quoted
    /// JavaScript string it is placed in.
    /// </summary>
    private static string EscapeJs(string s) => JavaScriptEncoder.Default.Encode(s);

    /// <summary>
    /// Uses the invariant culture both ways, so a decimal comma is never written into the script.
    /// The round-trip "R" format keeps every digit of the parsed value.
    /// </summary>
    private static string JsNumber(string s) =>
        double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);

    /// <summary>
    /// Pairs from CustomData come first, then those from ContextData. Duplicate keys are kept as
    /// separate rows.
    /// </summary>
    private static List<KeyValuePair<string, string>> ParseCustomFields(string? customData, string? contextData)
    {
        var fields = new List<KeyValuePair<string, string>>();
        ParseKeyValues(fields, customData);
        ParseKeyValues(fields, contextData);
        return fields;
    }

    /// <summary>
    /// Entries are split on CR, LF or '|'. Each entry is split at its first '=', or at its first
    /// ':' if it has no '='. For example, "Plan=Pro|Region: EU" gives (Plan, Pro) and (Region, EU).
    /// </summary>
    private static void ParseKeyValues(List<KeyValuePair<string, string>> fields, string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return;
        foreach (var part in raw.Split(new[] { '\r', '\n', '|' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var kv = part.Trim();
            if (string.IsNullOrWhiteSpace(kv)) continue;
            var eq = kv.IndexOf('=');
            if (eq < 0) eq = kv.IndexOf(':');
            if (eq > 0)
            {
                var key = kv[..eq].Trim();
                var val = kv[(eq + 1)..].Trim();
                if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(val))
                    fields.Add(new KeyValuePair<string, string>(key, val));
            }
        }
    }

    // ── Visitor notes (persisted per-customer to %AppData%) ──

    private void LoadVisitorNotes()
    {
        // If the path is "" (no site or customer), the file is missing, or the read fails, the box
        // is cleared rather than keeping the previous customer's text.
        _suppressNotesChange = true;
        try
        {
            var path = GetVisitorNotesPath();
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                VisitorNotesBox.Text = File.ReadAllText(path);
                VisitorNotesStatusText.Text = "Saved";
            }
            else
            {
                VisitorNotesBox.Text = "";
                VisitorNotesStatusText.Text = "";
            }
        }
        catch
        {
            VisitorNotesBox.Text = "";
            VisitorNotesStatusText.Text = "";
        }
        finally
        {
            _suppressNotesChange = false;
        }
    }

    /// <summary>
    /// Debounces saves: each keystroke restarts a 500 ms timer, so the file is written only after
    /// typing pauses. The status shows "Saving…" until the tick runs.
    /// </summary>
    private void VisitorNotesBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_suppressNotesChange) return;
        VisitorNotesStatusText.Text = "Saving…";
        // The timer is created lazily on the first user edit.
        _notesSaveTimer ??= new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        // Removing the handler before adding it keeps exactly one Tick subscription, however many
        // edits run through here.
        _notesSaveTimer.Tick -= NotesSaveTimer_Tick;
        _notesSaveTimer.Tick += NotesSaveTimer_Tick;
        // Stop followed by Start restarts the full interval, so every keystroke pushes the save
        // back by another 500 ms.
        _notesSaveTimer.Stop();
        _notesSaveTimer.Start();
    }

    /// <summary>
    /// The timer is stopped first, so each pause produces one save and not a repeating one.
    /// </summary>
    private void NotesSaveTimer_Tick(object? sender, object e)
    {
        _notesSaveTimer?.Stop();
        SaveVisitorNotes();
    }

    /// <summary>
    /// Also called directly by UpdateCustomerInfo to flush a pending edit. At that point the id
    /// still belongs to the customer being left.
    /// </summary>
    private void SaveVisitorNotes()
    {
        try
        {
            var path = GetVisitorNotesPath();
            if (string.IsNullOrEmpty(path)) return;
            var text = VisitorNotesBox.Text ?? "";
            // Whitespace-only text counts as empty. No file is written, and any existing one is
            // deleted.
            if (string.IsNullOrWhiteSpace(text))
            {
                // Empty note -> remove file to keep dir tidy.
                if (File.Exists(path))
                {
                    try { File.Delete(path); } catch { }
                }
                VisitorNotesStatusText.Text = "";
                return;
            }
            // The write replaces the whole file with the current box text.
            File.WriteAllText(path, text);
            VisitorNotesStatusText.Text = "Saved " + DateTime.Now.ToString("HH:mm:ss");
        }
        catch (Exception ex)
        {
            // A failed write is reported in the status text instead of being thrown.
            VisitorNotesStatusText.Text = "Save failed: " + ex.Message;
        }
    }

    /// <summary>
    /// Returns "" when there is no site or no customer user id, and callers treat "" as "notes
    /// disabled". Otherwise the path is %AppData%\RalmeMex\notes\&lt;site&gt;\&lt;user&gt;.txt. The
    /// directory is created as a side effect.
    /// </summary>
    private string GetVisitorNotesPath()
    {
        var siteId = AppState.SiteId?.ToString() ?? "";
        if (string.IsNullOrEmpty(siteId)) return "";
        if (string.IsNullOrEmpty(_currentCustomerUserId)) return "";
        try
        {
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "RalmeMex", "notes", SafeFilename(siteId));
            Directory.CreateDirectory(dir);
            // Characters that are invalid in file names are replaced, so a user id such as "a/b"
            // becomes the file "a_b.txt".
            return Path.Combine(dir, SafeFilename(_currentCustomerUserId) + ".txt");
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// Replaces each character returned by Path.GetInvalidFileNameChars with '_'. The length never
    /// changes, and an empty input gives "".
    /// </summary>
    private static string SafeFilename(string s)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var sb = new System.Text.StringBuilder(s.Length);
        foreach (var c in s)
            sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
        return sb.ToString();
    }

    private static string ShortenUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return "--";
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            var path = string.IsNullOrWhiteSpace(uri.PathAndQuery) ? "/" : uri.PathAndQuery;
            var display = uri.Host + path;
            return display.Length > 60 ? display[..57] + "..." : display;
        }
        return url.Length > 60 ? url[..57] + "..." : url;
    }

    /// <summary>
    /// A blank box does nothing. Otherwise the event is raised, the info bar confirms the push, and
    /// the URL is put at the top of the history unless an identical string is already in it.
    /// </summary>
    private void PushPageButton_Click(object sender, RoutedEventArgs e)
    {
        var url = PushUrlBox.Text?.Trim();
        if (string.IsNullOrEmpty(url)) return;
        PushPageRequested?.Invoke(this, url);
        PushStatusInfoBar.IsOpen = true;
        PushStatusInfoBar.Message = "Pushed: " + url;
        // Contains uses exact, case-sensitive string matching, so a URL that differs only in case
        // is listed again.
        if (!_pushHistory.Contains(url))
            _pushHistory.Insert(0, url);
    }

    /// <summary>
    /// Pressing Enter in the box goes through the same path as the button.
    /// </summary>
    private void PushUrlBox_QuerySubmitted(Microsoft.UI.Xaml.Controls.AutoSuggestBox sender, Microsoft.UI.Xaml.Controls.AutoSuggestBoxQuerySubmittedEventArgs args)
    {
        PushPageButton_Click(sender, new RoutedEventArgs());
    }

    /// <summary>
    /// Choosing a history entry only fills the box. Pushing still needs the button or Enter.
    /// </summary>
    private void PushHistoryListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (PushHistoryListView.SelectedItem is string url)
            PushUrlBox.Text = url;
    }

    private void TranscriptsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (TranscriptsListView.SelectedItem is TranscriptSummary ts)
        {
            // The previous transcript's lines go at once, so a copy never gives them for this one.
            TranscriptMessagesPanel.Children.Clear();
            BtnExportTranscript.IsEnabled = false;
            TranscriptSelected?.Invoke(this, ts);
        }
    }

    /// <summary>
    /// Only a leaf whose Content is a CannedMessage sends its text and enables Insert. Invoking a
    /// category, or any other node, disables Insert.
    /// </summary>
    private void CannedMessagesTreeView_ItemInvoked(TreeView sender, TreeViewItemInvokedEventArgs args)
    {
        if (args.InvokedItem is TreeViewNode node && !node.HasChildren && node.Content is CannedMessage cm)
        {
            InsertCannedButton.IsEnabled = true;
            CannedMessageSelected?.Invoke(this, cm.Text);
        }
        else
        {
            InsertCannedButton.IsEnabled = false;
        }
    }

    /// <summary>
    /// Sends the selected node's message again. Nothing happens when no node is selected or the
    /// selection is a category.
    /// </summary>
    private void InsertCannedButton_Click(object sender, RoutedEventArgs e)
    {
        if (CannedMessagesTreeView.SelectedNode?.Content is CannedMessage cm)
            CannedMessageSelected?.Invoke(this, cm.Text);
    }

    /// <summary>
    /// Changes that are not typed by the user are ignored. Every root is filtered, even after a
    /// match is found, so every category's expansion is updated.
    /// </summary>
    private void CannedSearchBox_TextChanged(Microsoft.UI.Xaml.Controls.AutoSuggestBox sender, Microsoft.UI.Xaml.Controls.AutoSuggestBoxTextChangedEventArgs args)
    {
        if (args.Reason != Microsoft.UI.Xaml.Controls.AutoSuggestionBoxTextChangeReason.UserInput) return;
        var query = sender.Text?.Trim().ToLowerInvariant();
        foreach (var root in CannedMessagesTreeView.RootNodes)
            FilterCannedNode(root, query);
    }

    /// <summary>
    /// Filtering only expands and collapses nodes and never hides one. The return value tells the
    /// parent whether this subtree contains a match.
    /// </summary>
    private static bool FilterCannedNode(TreeViewNode node, string? query)
    {
        // An empty query collapses this node and counts it as a match. Because the recursion stops
        // here, only the root nodes are collapsed.
        if (string.IsNullOrEmpty(query))
        {
            node.IsExpanded = false;
            return true;
        }
        // A leaf holding a CannedMessage matches on its title or its text, ignoring case. Any
        // other leaf matches on the string form of its content.
        if (!node.HasChildren)
        {
            // Leaf: CannedMessage -> search both title and text.
            if (node.Content is CannedMessage cm)
                return cm.Title.Contains(query, StringComparison.OrdinalIgnoreCase) || cm.Text.Contains(query, StringComparison.OrdinalIgnoreCase);
            return node.Content?.ToString()?.Contains(query, StringComparison.OrdinalIgnoreCase) ?? false;
        }
        // Folder: recurse into children first, then expand if any child matched.
        var childMatched = false;
        // Every child is visited without stopping at the first match, so nested categories get
        // their own expansion set. A category opens only when something under it matched.
        foreach (var child in node.Children)
        {
            if (FilterCannedNode(child, query)) childMatched = true;
        }
        node.IsExpanded = childMatched;
        return childMatched;
    }

    /// <summary>
    /// Opens the full stored URL rather than the shortened text shown on the link. The returned
    /// task is discarded.
    /// </summary>
    private void InfoCurrentPageLink_Click(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(_currentPageUrl))
            _ = LaunchUrl(_currentPageUrl);
    }

    private void InfoProductKeyLink_Click(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(_productPageUrl))
            _ = LaunchUrl(_productPageUrl);
    }

    private void InfoOAuthHomeLink_Click(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(_oauthHomePageUrl))
            _ = LaunchUrl(_oauthHomePageUrl);
    }

    /// <summary>
    /// Only absolute http and https URIs are launched. Anything else, and any launch failure, is silently ignored.
    /// Callers discard the task.
    /// </summary>
    private static async Task LaunchUrl(string url)
    {
        try
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                await global::Windows.System.Launcher.LaunchUriAsync(uri);
        }
        catch { }
    }

    /// <summary>
    /// The recipient is read back from the displayed email, so the "--" placeholder has to be
    /// rejected. A new mail window opens on each click.
    /// </summary>
    private void BtnSendEmail_Click(object sender, RoutedEventArgs e)
    {
        var email = InfoEmail.Text;
        if (!string.IsNullOrWhiteSpace(email) && email != "--")
        {
            var win = new Views.Windows.SendMailWindow();
            win.SetRecipient(email);
            win.Activate();
        }
    }

    /// <summary>
    /// Copies a short summary as "Label: value" lines joined by "\n". Fields that are blank or show
    /// "--" are left out.
    /// </summary>
    private void BtnCopyInfo_Click(object sender, RoutedEventArgs e)
    {
        var lines = new List<string>();
        void AddLine(string label, string val) { if (val != "--" && !string.IsNullOrWhiteSpace(val)) lines.Add($"{label}: {val}"); }
        AddLine("Name", InfoName.Text);
        AddLine("Email", InfoEmail.Text);
        AddLine("IP", InfoIP.Text);
        AddLine("Location", InfoLocation.Text);
        AddLine("Browser", InfoBrowser.Text);
        AddLine("OS", InfoOS.Text);
        // Page uses the stored full URL, not the shortened link text.
        AddLine("Page", _currentPageUrl);
        AddLine("Status", InfoStatus.Text);

        var dp = new global::Windows.ApplicationModel.DataTransfer.DataPackage();
        dp.SetText(string.Join("\n", lines));
        global::Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dp);
    }

    private void BtnOpenProfile_Click(object sender, RoutedEventArgs e) { }

    /// <summary>
    /// Copies the transcript lines currently shown in the panel, joined by "\n". Nothing is placed
    /// on the clipboard when the panel is empty.
    /// </summary>
    private void BtnExportTranscript_Click(object sender, RoutedEventArgs e)
    {
        var lines = new List<string>();
        foreach (var child in TranscriptMessagesPanel.Children)
        {
            if (child is TextBlock tb) lines.Add(tb.Text);
        }
        if (lines.Count > 0)
        {
            var dp = new global::Windows.ApplicationModel.DataTransfer.DataPackage();
            dp.SetText(string.Join("\n", lines));
            global::Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dp);
        }
    }

    /// <summary>
    /// Placeholder for display: null, empty or whitespace-only values become "--".
    /// </summary>
    internal static string Nz(string? val) => !string.IsNullOrWhiteSpace(val) ? val : "--";
    internal static string NzP(string? val) => !string.IsNullOrWhiteSpace(val) ? val : "--";

    /// <summary>
    /// The list is refilled and then rebound through null, because List&lt;T&gt; raises no change
    /// notifications and the ListView would not reread it otherwise. Any detail from a previous
    /// selection is cleared and hidden.
    /// </summary>
    public void SetCustomerSessions(IEnumerable<CustomerSessionItem> sessions)
    {
        _customerSessions.Clear();
        _customerSessions.AddRange(sessions);
        CustomerSessionsListView.ItemsSource = null;
        CustomerSessionsListView.ItemsSource = _customerSessions;
        SessionsEmptyState.Visibility = _customerSessions.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        SessionDetailArea.Visibility = Visibility.Collapsed;
        SessionDetailPanel.Children.Clear();
    }

    /// <summary>
    /// Requests the sessions only when a customer id is known and the app client exists.
    /// </summary>
    private void BtnLoadSessions_Click(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrEmpty(_currentCustomerUserId))
            AppState.AppClient?.LoadCustomerSessions(_currentCustomerUserId);
    }

    private void BtnSessionsEmail_Click(object sender, RoutedEventArgs e)
    {
        var email = InfoEmail.Text;
        if (!string.IsNullOrWhiteSpace(email) && email != "--")
        {
            var win = new Views.Windows.SendMailWindow();
            win.SetRecipient(email);
            win.Activate();
        }
    }

    /// <summary>
    /// Rebuilds the detail panel for the selected session. When the selection is cleared, the last
    /// detail stays on screen.
    /// </summary>
    private void CustomerSessionsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (CustomerSessionsListView.SelectedItem is CustomerSessionItem s)
        {
            SessionDetailPanel.Children.Clear();
            AddSessionDetailRow("Date", s.Date);
            AddSessionDetailRow("Duration", s.Duration);
            AddSessionDetailRow("Agent", s.Agent);
            AddSessionDetailRow("Location", s.Location);
            AddSessionDetailRow("Session ID", s.SessionId);
            SessionDetailArea.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Rows whose value is blank or "--" are skipped, so the panel only lists the fields that have
    /// values.
    /// </summary>
    private void AddSessionDetailRow(string label, string? val)
    {
        if (string.IsNullOrWhiteSpace(val) || val == "--") return;
        var tb = new TextBlock { Text = $"{label}: {val}", Style = (Style?)Application.Current.Resources["CaptionTextBlockStyle"], TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 1, 0, 1) };
        SessionDetailPanel.Children.Add(tb);
    }
}
