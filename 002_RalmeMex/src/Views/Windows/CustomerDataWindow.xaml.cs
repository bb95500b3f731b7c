/*
 * Shows one visitor's details in a WinUI window, using text blocks for contact, device, session
 * and page data and three bound lists for extra fields, visit history and notes. SetCustomerInfo
 * fills the window from plain strings and clears the field and history lists. SetCustomer fills it
 * from a ChatCustomer and rebuilds those two lists. Both then call RefreshEmptyStates, which shows
 * either each list or its placeholder text. Notes are entered through the add, save and cancel
 * button handlers and are kept in the window's own collection, newest first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace RalmeMex.Views.Windows;

public sealed partial class CustomerDataWindow : Window
{
    /// <summary>
    /// One row of the extra-fields list; AddField only creates it with a non-blank, trimmed value.
    /// </summary>
    private sealed class DetailFieldItem
    {
        public string Label { get; set; } = "";
        public string Value { get; set; } = "";
    }

    /// <summary>
    /// One row of the visit-history list; Timestamp is already formatted and stays empty when no
    /// usable time was given.
    /// </summary>
    private sealed class HistoryEntryItem
    {
        public string Label { get; set; } = "";
        public string Timestamp { get; set; } = "";
        public string Value { get; set; } = "";
        public string Detail { get; set; } = "";
    }

    /// <summary>
    /// One saved note, with its creation time preformatted as a string.
    /// </summary>
    private sealed class NoteItem
    {
        public string Timestamp { get; set; } = "";
        public string Text { get; set; } = "";
    }

    /// <summary>
    /// These collections are bound as ItemsSource in the constructor, so Clear and Add update the
    /// lists on screen in place rather than replacing the source.
    /// </summary>
    private readonly ObservableCollection<DetailFieldItem> _customFields = new();
    private readonly ObservableCollection<HistoryEntryItem> _visitHistory = new();
    /// <summary>
    /// Neither setter clears _notes, so notes survive later SetCustomer or SetCustomerInfo calls on
    /// the same window.
    /// </summary>
    private readonly ObservableCollection<NoteItem> _notes = new();

    public CustomerDataWindow()
    {
        InitializeComponent();
        Title = "Visitor Details";
        ExtendsContentIntoTitleBar = false;
        SystemBackdrop = new MicaBackdrop();

        CustomFieldsListView.ItemsSource = _customFields;
        VisitHistoryListView.ItemsSource = _visitHistory;
        NotesListView.ItemsSource = _notes;
    }

    /// <summary>
    /// Fills only the fields passed in and resets every other text to "-", so details from an
    /// earlier customer don't linger; the summary is blanked and notes are left as they are.
    /// </summary>
    public void SetCustomerInfo(string name, string email,
        string ip, string location, string browser,
        string os, string currentPage, string referrer)
    {
        CustomerNameText.Text = Display(name);
        CustomerStatusText.Text = "Visitor";
        CustomerSummaryText.Text = "";
        // An absolute URL is reduced to its host, a string that is not a valid absolute URL is
        // shown trimmed, and a blank one becomes "-".
        CustomerPageHostText.Text = HostOrValue(currentPage);
        CustomerEmailText.Text = Display(email);
        CustomerUserIdText.Text = "-";
        CustomerIPText.Text = Display(ip);
        CustomerLocationText.Text = Display(location);
        CustomerBrowserText.Text = Display(browser);
        CustomerOSText.Text = Display(os);
        CustomerScreenText.Text = "-";
        CustomerQuestionText.Text = "-";
        CustomerDepartmentText.Text = "-";
        CustomerAgentText.Text = "-";
        CustomerCultureText.Text = "-";
        CustomerStartText.Text = "-";
        CustomerActiveText.Text = "-";
        CustomerSessionsText.Text = "-";
        CustomerSessionIdText.Text = "-";
        CustomerRoutingAgentText.Text = "-";
        CustomerPageTitleText.Text = "-";
        CustomerPageText.Text = Display(currentPage);
        CustomerReferrerText.Text = Display(referrer);
        CustomerKeywordText.Text = "-";
        CustomerProductText.Text = "-";
        CustomerProductKeyText.Text = "-";
        CustomerContextText.Text = "-";
        CustomerOAuthText.Text = "-";

        _customFields.Clear();
        _visitHistory.Clear();
        RefreshEmptyStates();
    }

    /// <summary>
    /// A null customer is ignored, which leaves whatever the window showed before.
    /// </summary>
    public void SetCustomer(ChatCustomer customer)
    {
        if (customer == null)
            return;

        Title = $"Visitor Details - {Display(customer.DisplayName)}";
        CustomerNameText.Text = Display(customer.DisplayName);
        CustomerStatusText.Text = ToStatusLabel(customer);
        CustomerSummaryText.Text = BuildSummary(customer);
        CustomerPageHostText.Text = HostOrValue(customer.Url);

        CustomerEmailText.Text = Display(customer.Email);
        CustomerUserIdText.Text = Display(customer.UserId);
        CustomerIPText.Text = Display(customer.IPAddress);
        CustomerLocationText.Text = Display(BuildLocation(customer));
        // JoinValues drops blank parts, so a missing Browser with a UserAgent set shows just the
        // agent, with no leading " / ".
        CustomerBrowserText.Text = Display(JoinValues(" / ", customer.Browser, customer.UserAgent));
        CustomerOSText.Text = Display(JoinValues(" / ", customer.Platform, customer.Culture));
        CustomerScreenText.Text = Display(customer.ScreenSize);

        CustomerQuestionText.Text = Display(customer.Question);
        CustomerDepartmentText.Text = Display(customer.Department);
        CustomerAgentText.Text = Display(customer.AgentUserName);
        CustomerCultureText.Text = Display(customer.Culture);
        CustomerStartText.Text = Display(FormatDateTime(customer.BeginTime));
        CustomerActiveText.Text = Display(FormatDateTime(customer.ActiveTime));
        // Shown as a number even when zero; unlike the other fields it never falls back to "-".
        CustomerSessionsText.Text = customer.SessionCount.ToString();
        CustomerSessionIdText.Text = Display(customer.SessionId);
        CustomerRoutingAgentText.Text = Display(customer.RoutingAgentId);

        CustomerPageTitleText.Text = Display(customer.PageTitle);
        CustomerPageText.Text = Display(customer.Url);
        CustomerReferrerText.Text = Display(customer.Referrer);
        CustomerKeywordText.Text = Display(customer.CalcQueryKeyword());
        CustomerProductText.Text = Display(customer.ProductName);
        CustomerProductKeyText.Text = Display(customer.ProductKey);
        CustomerContextText.Text = Display(customer.ContextData);
        CustomerOAuthText.Text = Display(BuildOAuthSummary(customer));

        PopulateCustomFields(customer);
        PopulateVisitHistory(customer);
        RefreshEmptyStates();
    }

    /// <summary>
    /// Builds the extra-fields list in a fixed order: the known fields first, with blanks skipped
    /// by AddField, then the parsed CustomData entries, then the parsed ContextData entries.
    /// </summary>
    private void PopulateCustomFields(ChatCustomer customer)
    {
        _customFields.Clear();

        AddField("Anonymous Visitor", customer.IsAnonymous ? "Yes" : "No");
        AddField("Country", customer.IPData?.CountryName);
        AddField("Region", customer.IPData?.RegionName);
        AddField("City", customer.IPData?.City);
        AddField("Session Count", customer.SessionCount.ToString());
        // A negative AwayDuration is treated as unknown and left out; 45 is shown as "45s".
        AddField("Away Duration", customer.AwayDuration >= 0 ? $"{customer.AwayDuration}s" : null);
        AddField("Routing Agent", customer.RoutingAgentId);
        AddField("Product", customer.ProductName);
        AddField("Product Key", customer.ProductKey);
        AddField("OAuth Website", customer.OAuthWebsite);
        AddField("OAuth Display Name", customer.OAuthDisplayName);
        AddField("OAuth Email", customer.OAuthEmail);
        AddField("OAuth User ID", customer.OAuthUserID);
        AddField("Context Data", customer.ContextData);

        // Custom entries are added as parsed, with no duplicate check against earlier rows.
        foreach (var field in ParseKeyValueText(customer.CustomData, "Custom"))
            AddField(field.Label, field.Value);

        foreach (var field in ParseKeyValueText(customer.ContextData, "Context"))
        {
            // Skips a context entry only when an earlier row has the same label and the same
            // value, ignoring case; for example "plan=pro" is dropped after a custom "Plan=Pro",
            // but "plan=basic" is kept.
            if (_customFields.Any(existing =>
                string.Equals(existing.Label, field.Label, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(existing.Value, field.Value, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            AddField(field.Label, field.Value);
        }
    }

    /// <summary>
    /// Lists the current page, stamped with ActiveTime, and the referrer, stamped with BeginTime,
    /// then each distinct URL from Urls without a timestamp.
    /// </summary>
    private void PopulateVisitHistory(ChatCustomer customer)
    {
        _visitHistory.Clear();

        AddHistory("Current Page", customer.Url, customer.PageTitle, customer.ActiveTime);
        AddHistory("Referrer", customer.Referrer, customer.CalcQueryKeyword(), customer.BeginTime);

        // URLs are deduplicated ignoring case and the first spelling is kept; the current URL can
        // still appear here a second time, with the detail "Current page".
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var url in customer.Urls ?? Array.Empty<string>())
        {
            if (string.IsNullOrWhiteSpace(url))
                continue;
            if (!seen.Add(url))
                continue;

            var detail = string.Equals(url, customer.Url, StringComparison.OrdinalIgnoreCase)
                ? "Current page"
                : HostOrValue(url);

            AddHistory("Visited URL", url, detail);
        }
    }

    /// <summary>
    /// Blank values produce no row, which is how optional fields disappear from the list.
    /// </summary>
    private void AddField(string label, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return;

        _customFields.Add(new DetailFieldItem
        {
            Label = label,
            Value = value.Trim()
        });
    }

    /// <summary>
    /// A time within the first year after DateTime.MinValue, which includes default(DateTime),
    /// counts as unset and leaves Timestamp empty.
    /// </summary>
    private void AddHistory(string label, string? value, string? detail, DateTime? when = null)
    {
        if (string.IsNullOrWhiteSpace(value))
            return;

        _visitHistory.Add(new HistoryEntryItem
        {
            Label = label,
            Value = value.Trim(),
            Detail = string.IsNullOrWhiteSpace(detail) ? "" : detail.Trim(),
            Timestamp = when.HasValue && when.Value > DateTime.MinValue.AddYears(1)
                ? when.Value.ToLocalTime().ToString("g")
                : ""
        });
    }

    /// <summary>
    /// Must run after any change to the three collections; for each list it makes exactly one of
    /// the list or its empty text visible.
    /// </summary>
    private void RefreshEmptyStates()
    {
        CustomFieldsEmptyText.Visibility = _customFields.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        CustomFieldsListView.Visibility = _customFields.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        VisitHistoryEmptyText.Visibility = _visitHistory.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        VisitHistoryListView.Visibility = _visitHistory.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        NotesEmptyText.Visibility = _notes.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        NotesListView.Visibility = _notes.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Opens the note editor with an empty box and moves focus into it.
    /// </summary>
    private void AddNoteButton_Click(object sender, RoutedEventArgs e)
    {
        NoteInputBox.Text = "";
        NoteInputBox.Visibility = Visibility.Visible;
        SaveNotePanel.Visibility = Visibility.Visible;
        NoteInputBox.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Whitespace-only input is discarded, but the editor is still closed; a saved note goes to
    /// index 0 so the newest appears at the top.
    /// </summary>
    private void SaveNoteButton_Click(object sender, RoutedEventArgs e)
    {
        var text = NoteInputBox.Text?.Trim() ?? "";
        if (!string.IsNullOrEmpty(text))
        {
            _notes.Insert(0, new NoteItem
            {
                Timestamp = DateTime.Now.ToString("g"),
                Text = text
            });
            RefreshEmptyStates();
        }
        NoteInputBox.Visibility = Visibility.Collapsed;
        SaveNotePanel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Only hides the editor; the typed text is cleared the next time the add button is pressed.
    /// </summary>
    private void CancelNoteButton_Click(object sender, RoutedEventArgs e)
    {
        NoteInputBox.Visibility = Visibility.Collapsed;
        SaveNotePanel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Lazily splits raw text into entries on CR, LF or '|'. Each entry is split at its first '='
    /// or, when there is no '=', at its first ':'. Entries without a usable label and value get a
    /// numbered label, so "a=b|note|x" yields (a, b), (Custom Field 1, note) and (Custom Field 2,
    /// x).
    /// </summary>
    private static IEnumerable<DetailFieldItem> ParseKeyValueText(string? raw, string prefix)
    {
        if (string.IsNullOrWhiteSpace(raw))
            yield break;

        var index = 1;
        foreach (var part in raw.Split(new[] { '\r', '\n', '|' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var item = part.Trim();
            if (string.IsNullOrWhiteSpace(item))
                continue;

            var splitIndex = item.IndexOf('=');
            // '=' wins when present, so "link=http:..." splits at the '='; "Time: 10:30" has no
            // '=' and splits at the first colon, giving Time and 10:30.
            if (splitIndex < 0)
                splitIndex = item.IndexOf(':');

            // Requiring an index above zero means an entry such as "=x", which starts with the
            // separator, falls through to the numbered label.
            if (splitIndex > 0)
            {
                var label = item[..splitIndex].Trim();
                var value = item[(splitIndex + 1)..].Trim();
                if (!string.IsNullOrWhiteSpace(label) && !string.IsNullOrWhiteSpace(value))
                {
                    yield return new DetailFieldItem
                    {
                        Label = label,
                        Value = value
                    };
                    // Skips the numbered fallback below, so the counter only advances for
                    // unlabeled entries.
                    continue;
                }
            }

            // Also used when either side of the separator is blank; "key=" is kept whole under a
            // generated label.
            yield return new DetailFieldItem
            {
                Label = $"{prefix} Field {index++}",
                Value = item
            };
        }
    }

    /// <summary>
    /// Ordered from smallest to largest place; missing parts are dropped along with their
    /// separators.
    /// </summary>
    private static string BuildLocation(ChatCustomer customer)
    {
        return JoinValues(", ",
            customer.IPData?.City,
            customer.IPData?.RegionName,
            customer.IPData?.CountryName);
    }

    private static string BuildSummary(ChatCustomer customer)
    {
        return JoinValues(" | ",
            customer.IsAnonymous ? "Anonymous" : null,
            customer.Email,
            customer.IPAddress);
    }

    private static string BuildOAuthSummary(ChatCustomer customer)
    {
        return JoinValues(" | ",
            customer.OAuthWebsite,
            customer.OAuthDisplayName,
            customer.OAuthEmail);
    }

    /// <summary>
    /// The status is trimmed and upper-cased before matching, and null is treated as VISIT. A VISIT
    /// with AwayDuration 120 shows Online, while 301 or any negative value shows Away. An
    /// unrecognized status is returned as received, without trimming.
    /// </summary>
    private static string ToStatusLabel(ChatCustomer customer)
    {
        return (customer.Status ?? "VISIT").Trim().ToUpperInvariant() switch
        {
            "SERVERINVITE" => "Trigger",
            "INVITE" => "Inviting",
            "SERVICE" or "GOSERVICE" => "Chatting",
            "WAIT" => "Waiting",
            "NOASK" => "No Ask",
            "VISIT" => customer.AwayDuration < 0 || customer.AwayDuration > 300 ? "Away" : "Online",
            _ => customer.Status ?? "Visitor"
        };
    }

    /// <summary>
    /// Dates within the first year after DateTime.MinValue return empty, which Display then shows
    /// as "-".
    /// </summary>
    private static string FormatDateTime(DateTime value)
    {
        if (value <= DateTime.MinValue.AddYears(1))
            return "";
        return value.ToLocalTime().ToString("g");
    }

    /// <summary>
    /// Trims each part and skips blank ones; when every part is blank the result is an empty
    /// string.
    /// </summary>
    private static string JoinValues(string separator, params string?[] values)
    {
        return string.Join(separator, values.Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => value!.Trim()));
    }

    private static string HostOrValue(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return "-";

        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return uri.Host;

        return url.Trim();
    }

    /// <summary>
    /// Shared fallback that turns any null or blank value into "-" so no field is left visually
    /// empty.
    /// </summary>
    private static string Display(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "-" : value.Trim();
    }
}
