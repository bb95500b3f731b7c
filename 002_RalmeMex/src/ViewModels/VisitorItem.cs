/*
 * Turns one ChatCustomer record into a bindable row for a visitor list, via FromCustomer.
 * FromCustomer copies the record's fields, turns nulls into empty strings and trims and uppercases
 * the status. The row then exposes derived display text, status flags, action flags and theme
 * brushes. Several summaries and all three brushes are built on first read and cached. Only the
 * Hostname setter clears caches (network and search) and raises change notifications, so a
 * hostname resolved later can still reach bound views. The other inputs are plain auto-properties
 * that raise nothing and leave the caches as first computed.
 */
using RalmeMex.Helpers;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System;
using System.Linq;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace RalmeMex.ViewModels
{
    public class VisitorItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept non-null: the Hostname setter stores "" when given null.
        /// </summary>
        private string _hostname = "";
        /// <summary>
        /// Backing value for ShowInlineDetails, which raises PropertyChanged when it changes.
        /// </summary>
        private bool _showInlineDetails;
        /// <summary>
        /// Lazily built join of many text fields, used by SearchText; the Hostname setter resets it
        /// to null so it is rebuilt.
        /// </summary>
        private string? _cachedSearchText;
        /// <summary>
        /// Cache for NetworkSummary; reset only by the Hostname setter.
        /// </summary>
        private string? _cachedNetworkSummary;
        /// <summary>
        /// Caches for the platform, subtitle, domain and referrer summaries; nothing in this class
        /// resets them after their first read.
        /// </summary>
        private string? _cachedPlatformSummary;
        private string? _cachedVisitorSubtitle;
        private string? _cachedDomainSummary;
        private string? _cachedReferrerSummary;
        /// <summary>
        /// Brush caches filled on first read from the StatusCode and AwayDuration values at that
        /// moment; nothing in this class clears them.
        /// </summary>
        private Brush? _statusBrush;
        private Brush? _rowBackgroundBrush;
        private Brush? _rowBorderBrush;

        // Properties
        public bool IsAnonymous { get; set; }
        /// <summary>
        /// Set once in FromCustomer from IgnoreWindow.IsIgnored; it is not refreshed afterwards by
        /// this class.
        /// </summary>
        public bool IsIgnored { get; set; }
        /// <summary>
        /// Values of 0 and 1 both display as "1 session"; only values above 1 count as returning.
        /// </summary>
        public int SessionCount { get; set; }
        /// <summary>
        /// Dates within one year of DateTime.MinValue are treated as unset by DurationDisplay and
        /// FormatClock.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime ActiveTime { get; set; }
        
        public string DurationDisplay
        {
            get
            {
                // An unset start time yields an empty string rather than a huge elapsed time.
                if (StartTime <= DateTime.MinValue.AddYears(1)) return "";
                // Elapsed time since the start, converted to local time so it can be subtracted
                // from DateTime.Now.
                var elapsed = DateTime.Now - StartTime.ToLocalTime();
                // Clamps to zero when the start lies in the future, so a negative span is never
                // formatted.
                if (elapsed.TotalSeconds < 0) elapsed = TimeSpan.Zero;
                // This format shows only the hours component of the span, so 26 hours 5 minutes
                // renders as "02:05:00".
                return elapsed.ToString(@"hh\:mm\:ss");
            }
        }

        public string Hostname
        { 
            get => _hostname; 
            set 
            { 
                // SetProperty raises PropertyChanged for Hostname only when the value really
                // changes; the dependent caches are cleared just in that case.
                if (SetProperty(ref _hostname, value ?? ""))
                {
                    _cachedSearchText = null;
                    _cachedNetworkSummary = null;
                    // Both derived properties include Hostname, so bound views are told to re-read
                    // them.
                    OnPropertyChanged(nameof(NetworkSummary));
                    OnPropertyChanged(nameof(SearchText));
                }
            }
        }

        public string NetworkSummary =>
            _cachedNetworkSummary ??= string.Join(" | ", new[] { IP, Hostname }.Where(value => !string.IsNullOrWhiteSpace(value)));

        public string DisplayLabel
        {
            get
            {
                // Known visitors: the OAuth display name is preferred, then user name, email and
                // name.
                if (!(IsAnonymous || LooksLikeGuestPlaceholder(Name) || LooksLikeGuestPlaceholder(UserName)))
                {
                    if (!string.IsNullOrWhiteSpace(OAuthDisplayName)) return OAuthDisplayName;
                    if (!string.IsNullOrWhiteSpace(UserName)) return UserName;
                    if (!string.IsNullOrWhiteSpace(Email)) return Email;
                    if (!string.IsNullOrWhiteSpace(Name)) return Name;
                }

                // Fallback order when no named field qualified, or the visitor is anonymous or a
                // placeholder.
                if (!string.IsNullOrWhiteSpace(IP)) return IP;
                if (!string.IsNullOrWhiteSpace(OAuthDisplayName)) return OAuthDisplayName;
                if (!string.IsNullOrWhiteSpace(Email)) return Email;
                if (!string.IsNullOrWhiteSpace(Name)) return Name;
                return UserName ?? "";
            }
        }

        /// <summary>
        /// True for names beginning "Guest_", "Guest " or "Visitor_" in any case; blank values are
        /// never placeholders.
        /// </summary>
        private static bool LooksLikeGuestPlaceholder(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            return value.StartsWith("Guest_", StringComparison.OrdinalIgnoreCase)
                || value.StartsWith("Guest ", StringComparison.OrdinalIgnoreCase)
                || value.StartsWith("Visitor_", StringComparison.OrdinalIgnoreCase);
        }

        public string CountryFlag
        {
            get
            {
                // Only two-character codes can map to a pair of flag symbols; anything else gets
                // the white flag.
                if (string.IsNullOrWhiteSpace(CountryCode) || CountryCode.Length != 2)
                {
                    return "🏳️";
                }

                // Each letter is offset from the regional indicator symbol A. Example: "us"
                // becomes "US", and 'U' - 'A' = 20 gives U+1F1FA, 'S' gives U+1F1F8; the pair
                // renders as a flag.
                var code = CountryCode.ToUpperInvariant();
                const int regionalIndicatorA = 0x1F1E6;
                return char.ConvertFromUtf32(regionalIndicatorA + (code[0] - 'A')) +
                       char.ConvertFromUtf32(regionalIndicatorA + (code[1] - 'A'));
            }
        }

        public string CountryFlagImagePath
        {
            get
            {
                // Uses the same two-character rule as HasCountryFlag, so the path is empty
                // whenever no flag is reported.
                if (string.IsNullOrWhiteSpace(CountryCode) || CountryCode.Length != 2)
                {
                    return "";
                }

                return $"ms-appx:///Assets/Flags/{CountryCode.ToLowerInvariant()}.png";
            }
        }

        public bool HasCountryFlag => !string.IsNullOrWhiteSpace(CountryCode) && CountryCode.Length == 2;

        public string LocationDisplay
        {
            get
            {
                // A non-blank location is preferred; otherwise the country name is used, which may
                // also be "".
                if (!string.IsNullOrWhiteSpace(Location)) return Location;
                return Country ?? "";
            }
        }

        public string CountryBadge
        {
            get
            {
                // Unlike the flag properties, any non-blank code length is accepted here; it is
                // only uppercased.
                if (!string.IsNullOrWhiteSpace(CountryCode))
                {
                    return CountryCode.ToUpperInvariant();
                }

                return "--";
            }
        }

        public string SessionCountDisplay
        {
            get
            {
                if (SessionCount > 1) return $"{SessionCount} sessions";
                return "1 session";
            }
        }

        /// <summary>
        /// Non-blank browser, culture and platform joined with " / ", e.g. "Chrome / en-US /
        /// Windows"; cached on first read.
        /// </summary>
        public string PlatformSummary => 
            _cachedPlatformSummary ??= string.Join(" / ", new[] { Browser, Culture, Platform }.Where(value => !string.IsNullOrWhiteSpace(value)));
        public string VisitorSubtitle => 
            _cachedVisitorSubtitle ??= string.Join(" | ", new[] { Email, IP }.Where(value => !string.IsNullOrWhiteSpace(value)));
        public string DomainSummary => 
            _cachedDomainSummary ??= string.Join(" | ", new[] { CurrentPageHost, CurrentPageTitle }.Where(value => !string.IsNullOrWhiteSpace(value)));
        public string ReferrerSummary => 
            _cachedReferrerSummary ??= string.Join(" | ", new[] { ReferrerHost, Keyword }.Where(value => !string.IsNullOrWhiteSpace(value)));
        
        public string Name { get; set; } = "";
        public string Status { get; set; } = "Online";
        public string StatusCode { get; set; } = "VISIT";
        public string CurrentPage { get; set; } = "";
        public string CurrentPageHost { get; set; } = "";
        public string CurrentPageTitle { get; set; } = "";
        public string IP { get; set; } = "";
        public string Email { get; set; } = "";
        public string Department { get; set; } = "";
        public string Agent { get; set; } = "";
        public string Browser { get; set; } = "";
        public string Platform { get; set; } = "";
        public string Culture { get; set; } = "";
        public string Question { get; set; } = "";
        public bool HasQuestion => !string.IsNullOrWhiteSpace(Question);
        /// <summary>
        /// Prefixes the question with "Asked: " only when one exists; otherwise empty.
        /// </summary>
        public string QuestionPreview => string.IsNullOrWhiteSpace(Question) ? "" : $"Asked: {Question}";
        public string Product { get; set; } = "";
        public string ProductKey { get; set; } = "";
        public string UserId { get; set; } = "";
        public string UserName { get; set; } = "";
        public string Referrer { get; set; } = "";
        public string ReferrerHost { get; set; } = "";
        public string Keyword { get; set; } = "";
        public string Location { get; set; } = "";
        public string Country { get; set; } = "";
        public string CountryCode { get; set; } = "";
        public string SessionId { get; set; } = "";
        public string RoutingAgentId { get; set; } = "";
        public string ScreenSize { get; set; } = "";
        public string UserAgent { get; set; } = "";
        public string CustomData { get; set; } = "";
        public string ContextData { get; set; } = "";
        public string OAuthWebsite { get; set; } = "";
        public string OAuthDisplayName { get; set; } = "";
        public string OAuthEmail { get; set; } = "";
        public string OAuthHomePage { get; set; } = "";
        /// <summary>
        /// -1 is the default, and IsAwayVisitor treats a negative duration as away.
        /// </summary>
        public int AwayDuration { get; set; } = -1;
        public string StartTimeDisplay { get; set; } = "";
        public string ActiveTimeDisplay { get; set; } = "";
        public string[] UrlHistory { get; set; } = Array.Empty<string>();
        public int UrlHistoryCount { get; set; }
        public string RecentPagesSummary { get; set; } = "";
        /// <summary>
        /// Chat can be opened only for SERVICE or GOSERVICE statuses.
        /// </summary>
        public bool CanOpenChatAction => IsChattingVisitor;
        public bool HasCurrentPageAction => !string.IsNullOrWhiteSpace(CurrentPage);
        public bool HasReferrerLink => !string.IsNullOrWhiteSpace(Referrer) &&
            (Referrer.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
             Referrer.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
        /// <summary>
        /// History is worth showing with two or more entries, or with one entry that is not the
        /// current page. Because BuildUrlHistory puts the current URL first, a lone entry usually
        /// equals CurrentPage.
        /// </summary>
        public bool HasPageHistoryAction => UrlHistory.Length > 1 ||
            (UrlHistory.Length == 1 && !string.Equals(UrlHistory[0], CurrentPage, StringComparison.OrdinalIgnoreCase));
        public bool HasReferrerAction => !string.IsNullOrWhiteSpace(Referrer);
        public bool HasEmailAction => !string.IsNullOrWhiteSpace(Email);
        /// <summary>
        /// A "Guest:@" user id, a user name, or any OAuth name or email enables the user-info
        /// action.
        /// </summary>
        public bool HasUserInfoAction => UserId.StartsWith("Guest:@", StringComparison.OrdinalIgnoreCase) ||
            !string.IsNullOrWhiteSpace(UserName) ||
            !string.IsNullOrWhiteSpace(OAuthDisplayName) ||
            !string.IsNullOrWhiteSpace(OAuthEmail);
        public bool HasProductPageAction => !string.IsNullOrWhiteSpace(ProductPageUrl);
        public bool HasUserProfileAction => !string.IsNullOrWhiteSpace(UserProfileUrl);
        /// <summary>
        /// The summaries here are rebuilt on every read, not cached.
        /// </summary>
        public string ProductDisplay => BuildProductDisplay(Product, ProductKey);
        public string CustomSummary => BuildFieldSummary(CustomData, "Custom");
        public string ContextSummary => BuildFieldSummary(ContextData, "Context");
        public string IdentitySummary => string.Join(" | ", new[] { UserId, UserName, OAuthDisplayName }
            .Where(value => !string.IsNullOrWhiteSpace(value)));
        public string ProfileSummary => string.Join(" | ", new[] { OAuthWebsite, OAuthEmail, OAuthHomePage }
            .Where(value => !string.IsNullOrWhiteSpace(value)));
        /// <summary>
        /// Empty when no product key exists or the ProductKeyPageFormat setting is missing or
        /// blank.
        /// </summary>
        public string ProductPageUrl => BuildProductPageUrl(ProductKey);
        public string UserProfileUrl => BuildUserProfileUrl(UserId, OAuthHomePage);
        public string ExpandedUrlText => $"🌐 URL: {ValueOrDash(CurrentPage)} | Title: {ValueOrDash(CurrentPageTitle)}";
        public string ExpandedReferrerText => $"🔗 Referrer: {ValueOrDash(Referrer)} | Keyword: {ValueOrDash(Keyword)}";
        /// <summary>
        /// Math.Max makes a visitor with no tracked URLs still report 1 page.
        /// </summary>
        public string ExpandedHistoryText => $"📄 Pages tracked: {Math.Max(1, UrlHistoryCount)} | Email: {ValueOrDash(Email)}";
        public string ExpandedRecentPagesText => $"📋 Recent pages: {ValueOrDash(RecentPagesSummary)}";
        public string ExpandedIdentityText => $"👤 Identity: {ValueOrDash(IdentitySummary)} | Profile: {ValueOrDash(ProfileSummary)}";
        public string ExpandedTechText => $"💻 Resolution: {ValueOrDash(ScreenSize)} | Browser: {ValueOrDash(UserAgent)}";
        public string ExpandedProductText => $"📦 Product: {ValueOrDash(ProductDisplay)} | Agent: {ValueOrDash(Agent)} | Department: {ValueOrDash(Department)}";
        public string ExpandedContextText => $"📝 Context: {ValueOrDash(ContextSummary)} | Custom: {ValueOrDash(CustomSummary)}";

        /// <summary>
        /// Status classes: WAIT and both invite codes form the queue, SERVICE and GOSERVICE mean
        /// chatting.
        /// </summary>
        public bool IsQueueVisitor => StatusCode is "WAIT" or "INVITE" or "SERVERINVITE";
        public bool IsChattingVisitor => StatusCode is "SERVICE" or "GOSERVICE";
        /// <summary>
        /// A VISIT visitor is online only with an away duration from 0 to 300 inclusive; -1 or 301
        /// makes it away.
        /// </summary>
        public bool IsOnlineVisitor => StatusCode == "VISIT" && AwayDuration >= 0 && AwayDuration <= 300;
        public bool IsAwayVisitor => StatusCode == "VISIT" && (AwayDuration < 0 || AwayDuration > 300);
        /// <summary>
        /// NOASK visitors and away visitors are never active.
        /// </summary>
        public bool IsActiveVisitor => IsChattingVisitor || IsQueueVisitor || IsOnlineVisitor;
        public bool IsReturningVisitor => SessionCount > 1;
        /// <summary>
        /// Maps the status code to a glyph character; VISIT statuses and unknown codes share the
        /// same glyph.
        /// </summary>
        public string StatusGlyph => StatusCode switch
        {
            "SERVICE" or "GOSERVICE" => "\uE8BD",
            "WAIT" => "\uE823",
            "INVITE" or "SERVERINVITE" => "\uE8FA",
            "NOASK" => "\uE7BA",
            "VISIT" when AwayDuration < 0 || AwayDuration > 300 => "\uE701",
            _ => "\uE701"
        };

        /// <summary>
        /// Away VISIT visitors get a sleeping emoji; online VISIT visitors and unknown codes get
        /// the green circle.
        /// </summary>
        public string StatusEmoji => StatusCode switch
        {
            "SERVICE" or "GOSERVICE" => "💬",
            "WAIT" => "⏳",
            "INVITE" or "SERVERINVITE" => "📨",
            "NOASK" => "🚫",
            "VISIT" when AwayDuration < 0 || AwayDuration > 300 => "😴",
            _ => "🟢"
        };

        /// <summary>
        /// Resolves a theme resource key from the status, then caches the brush; a missing resource
        /// falls back to gray through GetThemeBrush.
        /// </summary>
        public Brush StatusBrush => _statusBrush ??= GetThemeBrush(StatusCode switch
            {
                "SERVICE" or "GOSERVICE" => "VisitorStatusChattingBrush",
                "WAIT" => "VisitorStatusWaitingBrush",
                "INVITE" or "SERVERINVITE" => "VisitorStatusInviteBrush",
                "NOASK" => "VisitorStatusNoAskBrush",
                "VISIT" when AwayDuration < 0 || AwayDuration > 300 => "VisitorStatusAwayBrush",
                _ => "VisitorStatusDefaultBrush"
            });

        public Brush RowBackgroundBrush => _rowBackgroundBrush ??= GetThemeBrush(StatusCode switch
        {
            "SERVICE" or "GOSERVICE" => "VisitorRowChattingBgBrush",
            "WAIT" => "VisitorRowWaitingBgBrush",
            "INVITE" or "SERVERINVITE" => "VisitorRowInviteBgBrush",
            "NOASK" => "VisitorRowNoAskBgBrush",
            "VISIT" when AwayDuration < 0 || AwayDuration > 300 => "VisitorRowAwayBgBrush",
            _ => "VisitorRowDefaultBgBrush"
        });

        public Brush RowBorderBrush => _rowBorderBrush ??= GetThemeBrush(StatusCode switch
        {
            "SERVICE" or "GOSERVICE" => "VisitorRowChattingBorderBrush",
            "WAIT" => "VisitorRowWaitingBorderBrush",
            "INVITE" or "SERVERINVITE" => "VisitorRowInviteBorderBrush",
            "NOASK" => "VisitorRowNoAskBorderBrush",
            "VISIT" when AwayDuration < 0 || AwayDuration > 300 => "VisitorRowAwayBorderBrush",
            _ => "VisitorRowDefaultBorderBrush"
        });

        /// <summary>
        /// Builds a row from one customer record. The status is trimmed and uppercased, so " wait "
        /// becomes "WAIT". A cached hostname is applied after construction.
        /// </summary>
        public static VisitorItem FromCustomer(ChatCustomer customer)
        {
            // A blank status is treated as a plain visit.
            var statusCode = string.IsNullOrWhiteSpace(customer.Status)
                ? "VISIT"
                : customer.Status.Trim().ToUpperInvariant();

            var item = new VisitorItem
            {
                Name = customer.DisplayName ?? "",
                UserId = customer.UserId ?? "",
                UserName = customer.UserName ?? "",
                StatusCode = statusCode,
                Status = ToStatusLabel(customer),
                CurrentPage = customer.Url ?? "",
                CurrentPageHost = customer.CalcHostname() ?? "",
                CurrentPageTitle = customer.PageTitle ?? "",
                IP = customer.IPAddress ?? "",
                Email = customer.Email ?? "",
                Department = customer.Department ?? "",
                Agent = customer.AgentUserName ?? "",
                Browser = customer.Browser ?? "",
                Platform = customer.Platform ?? "",
                Culture = customer.Culture ?? "",
                Question = customer.Question ?? "",
                Product = !string.IsNullOrWhiteSpace(customer.ProductName) ? customer.ProductName : customer.ProductKey ?? "",
                ProductKey = customer.ProductKey ?? "",
                Referrer = customer.Referrer ?? "",
                ReferrerHost = customer.CalcReferrerHostname() ?? "",
                Keyword = customer.CalcQueryKeyword() ?? "",
                Location = BuildLocation(customer),
                Country = customer.IPData?.CountryName ?? "",
                CountryCode = customer.IPData?.CountryCode ?? "",
                SessionId = customer.SessionId ?? "",
                RoutingAgentId = customer.RoutingAgentId ?? "",
                ScreenSize = customer.ScreenSize ?? "",
                UserAgent = customer.UserAgent ?? "",
                CustomData = customer.CustomData ?? "",
                ContextData = customer.ContextData ?? "",
                OAuthWebsite = customer.OAuthWebsite ?? "",
                OAuthDisplayName = customer.OAuthDisplayName ?? "",
                OAuthEmail = customer.OAuthEmail ?? "",
                OAuthHomePage = customer.OAuthHomePage ?? "",
                IsAnonymous = customer.IsAnonymous,
                IsIgnored = RalmeMex.Views.Windows.IgnoreWindow.IsIgnored(customer),
                SessionCount = customer.SessionCount,
                AwayDuration = customer.AwayDuration,
                StartTime = customer.BeginTime,
                ActiveTime = customer.ActiveTime,
                StartTimeDisplay = FormatClock(customer.BeginTime),
                ActiveTimeDisplay = FormatClock(customer.ActiveTime),
                UrlHistoryCount = customer.Urls?.Length ?? 0,
                UrlHistory = BuildUrlHistory(customer),
                RecentPagesSummary = BuildRecentPagesSummary(customer.Urls)
            };

            // Only an already cached lookup is used here; going through the Hostname setter also
            // resets the network and search caches.
            if (HostnameLookupService.TryGetCached(item.IP, out var hostname))
                item.Hostname = hostname;

            return item;
        }

        /// <summary>
        /// Joins the non-blank city, region and country with ", ", e.g. "Lyon, Auvergne, France";
        /// empty when IPData is null.
        /// </summary>
        private static string BuildLocation(ChatCustomer customer)
        {
            var city = customer.IPData?.City ?? "";
            var region = customer.IPData?.RegionName ?? "";
            var country = customer.IPData?.CountryName ?? "";

            return string.Join(", ", new[] { city, region, country }
                .Where(value => !string.IsNullOrWhiteSpace(value)));
        }

        private static string ToStatusLabel(ChatCustomer customer)
        {
            // Repeats FromCustomer's normalization so labels match StatusCode. An unknown status
            // returns the customer's own untrimmed text, and "Visitor" only when that text is
            // null.
            return (string.IsNullOrWhiteSpace(customer.Status) ? "VISIT" : customer.Status.Trim().ToUpperInvariant()) switch
            {
                "SERVERINVITE" => "Trigger",
                "INVITE" => "Inviting",
                "SERVICE" or "GOSERVICE" => "Chatting",
                "NOASK" => "No Ask",
                "WAIT" => "Waiting",
                "VISIT" when customer.AwayDuration < 0 || customer.AwayDuration > 300 => "Away",
                "VISIT" => "Online",
                _ => customer.Status ?? "Visitor"
            };
        }

        private static string FormatClock(DateTime value)
        {
            // Near-minimum dates mean unset and show as an empty clock.
            if (value <= DateTime.MinValue.AddYears(1))
            {
                return "";
            }

            // Converts to local time and shows a 24-hour clock, e.g. 14:03:09.
            return value.ToLocalTime().ToString("HH:mm:ss");
        }

        /// <summary>
        /// Walks the URLs from newest (last) to oldest, skipping blanks and case-insensitive
        /// repeats, and keeps at most 3 shortened entries. Example: [a, b, A, c] gives "c | A | b",
        /// because the repeat is seen before the earlier a.
        /// </summary>
        private static string BuildRecentPagesSummary(string[]? urls)
        {
            if (urls == null || urls.Length == 0)
            {
                return "";
            }

            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var recent = new List<string>(3);

            for (var index = urls.Length - 1; index >= 0 && recent.Count < 3; index--)
            {
                // seen.Add returns false for a URL already met, so only its most recent occurrence
                // is used.
                if (string.IsNullOrWhiteSpace(urls[index]) || !seen.Add(urls[index]))
                {
                    continue;
                }

                var shortened = ShortenUrl(urls[index]);
                if (!string.IsNullOrWhiteSpace(shortened))
                {
                    recent.Add(shortened);
                }
            }

            return recent.Count == 0 ? "" : string.Join(" | ", recent);
        }

        /// <summary>
        /// Puts the current URL first, then the tracked URLs in their own order; Distinct keeps the
        /// first case-insensitive occurrence. Example: Url "x", Urls [y, X] gives [x, y].
        /// </summary>
        private static string[] BuildUrlHistory(ChatCustomer customer)
        {
            var urls = new List<string>();

            if (!string.IsNullOrWhiteSpace(customer.Url))
            {
                urls.Add(customer.Url);
            }

            if (customer.Urls != null)
            {
                urls.AddRange(customer.Urls.Where(url => !string.IsNullOrWhiteSpace(url)));
            }

            return urls
                .Where(url => !string.IsNullOrWhiteSpace(url))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        /// <summary>
        /// Shows at most the first three parsed entries as "Label: Value" joined with " | "; empty
        /// when nothing parses.
        /// </summary>
        private static string BuildFieldSummary(string raw, string prefix)
        {
            var values = ParseKeyValueText(raw, prefix)
                .Take(3)
                .Select(item => $"{item.Label}: {item.Value}")
                .ToArray();

            return values.Length == 0 ? "" : string.Join(" | ", values);
        }

        private static IEnumerable<SummaryField> ParseKeyValueText(string raw, string prefix)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                yield break;
            }

            var parts = raw.Split(new[] { '\r', '\n', '|' }, StringSplitOptions.RemoveEmptyEntries);
            // Counter for unlabeled entries only; it advances just when a generated label is used.
            var index = 1;

            foreach (var part in parts)
            {
                var text = part.Trim();
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }

                var separatorIndex = text.IndexOf('=');
                if (separatorIndex < 0)
                {
                    separatorIndex = text.IndexOf(':');
                }

                // A separator at index 0 (no label) falls through to the numbered form.
                if (separatorIndex > 0)
                {
                    var label = text[..separatorIndex].Trim();
                    var value = text[(separatorIndex + 1)..].Trim();
                    if (!string.IsNullOrWhiteSpace(label) && !string.IsNullOrWhiteSpace(value))
                    {
                        yield return new SummaryField { Label = label, Value = value };
                        continue;
                    }
                }

                // Pieces without a usable label or value are kept whole, e.g. "a=1|note" yields
                // "a: 1" and "Custom 1: note".
                yield return new SummaryField
                {
                    Label = $"{prefix} {index++}",
                    Value = text
                };
            }
        }

        /// <summary>
        /// Returns the key alone when there is no name, and the name alone when it equals the key
        /// ignoring case. Example: "Pro" and "P1" give "Pro (P1)"; "Pro" and "pro" give "Pro".
        /// </summary>
        private static string BuildProductDisplay(string product, string productKey)
        {
            var name = string.IsNullOrWhiteSpace(product) ? "" : product.Trim();
            var key = string.IsNullOrWhiteSpace(productKey) ? "" : productKey.Trim();

            if (string.IsNullOrWhiteSpace(name)) return key;
            if (string.IsNullOrWhiteSpace(key) || string.Equals(name, key, StringComparison.OrdinalIgnoreCase)) return name;
            return $"{name} ({key})";
        }

        private static string BuildProductPageUrl(string productKey)
        {
            if (string.IsNullOrWhiteSpace(productKey)) return "";

            // AppState.Settings must contain a non-blank ProductKeyPageFormat; "{0}" in it is
            // replaced by the trimmed key.
            if (!AppState.Settings.TryGetValue("ProductKeyPageFormat", out var format) || string.IsNullOrWhiteSpace(format))
            {
                return "";
            }

            return format.Replace("{0}", productKey.Trim(), StringComparison.Ordinal);
        }

        /// <summary>
        /// An OAuth home page wins outright. Otherwise a "Guest:@" user id is fitted into the
        /// UserKeyInfoPageFormat setting.
        /// </summary>
        private static string BuildUserProfileUrl(string userId, string oauthHomePage)
        {
            if (!string.IsNullOrWhiteSpace(oauthHomePage))
            {
                return oauthHomePage.Trim();
            }

            if (string.IsNullOrWhiteSpace(userId) ||
                !userId.StartsWith("Guest:@", StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }

            if (!AppState.Settings.TryGetValue("UserKeyInfoPageFormat", out var format) || string.IsNullOrWhiteSpace(format))
            {
                return "";
            }

            // Drops the 7-character "Guest:@" prefix and escapes the rest, e.g. "Guest:@ab c"
            // gives "ab%20c".
            var encodedUserId = Uri.EscapeDataString(userId[7..].Trim());
            return format.Replace("{0}", encodedUserId, StringComparison.Ordinal);
        }

        private static string ShortenUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return "";
            }

            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                var path = string.IsNullOrWhiteSpace(uri.PathAndQuery) ? "/" : uri.PathAndQuery;
                return uri.Host + path;
            }

            // Text that is not an absolute URI is flattened and capped at 60 characters.
            return CompactText(url, 60);
        }

        /// <summary>
        /// Blank values show as "-" so each expanded detail line always has text after every label.
        /// </summary>
        private static string ValueOrDash(string value) =>
            string.IsNullOrWhiteSpace(value) ? "-" : value.Trim();

        private static string CompactText(string value, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "";
            }

            // Line breaks become spaces before trimming. Text longer than maxLength keeps its
            // first maxLength characters plus "...", so 75 characters become 60 plus "...".
            var normalized = value.Replace("\r", " ").Replace("\n", " ").Trim();
            return normalized.Length <= maxLength ? normalized : normalized[..maxLength] + "...";
        }

        public bool ShowInlineDetails
        {
            get => _showInlineDetails;
            set => SetProperty(ref _showInlineDetails, value);
        }

        /// <summary>
        /// Asked of PinnedVisitorsHelper on every read, keyed by UserId.
        /// </summary>
        public bool IsPinned => PinnedVisitorsHelper.IsPinned(UserId);
        /// <summary>
        /// Queue visitors and GOSERVICE visitors can be accepted; SERVICE visitors cannot.
        /// </summary>
        public bool CanAcceptAction => IsQueueVisitor || StatusCode == "GOSERVICE";
        /// <summary>
        /// Invites are offered for every VISIT status, away ones included.
        /// </summary>
        public bool CanInviteAction => StatusCode == "VISIT";

        /// <summary>
        /// Needs Application.Current with loaded resources. A missing key, or a resource that is
        /// not a Brush, yields a new opaque gray SolidColorBrush.
        /// </summary>
        private static Brush GetThemeBrush(string resourceKey)
        {
            if (Microsoft.UI.Xaml.Application.Current.Resources.TryGetValue(resourceKey, out var resource) && resource is Brush brush)
            {
                return brush;
            }

            return new Microsoft.UI.Xaml.Media.SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
        }

        /// <summary>
        /// Every non-blank searchable field joined with " | ", including Hostname, CustomData and
        /// ContextData. It is cached until the Hostname setter clears it.
        /// </summary>
        public string SearchText => 
            _cachedSearchText ??= string.Join(" | ", new[]
            {
                Name,
                UserName,
                Email,
                OAuthDisplayName,
                OAuthEmail,
                OAuthWebsite,
                OAuthHomePage,
                IP,
                Department,
                Agent,
                Hostname,
                CurrentPage,
                CurrentPageHost,
                CurrentPageTitle,
                Referrer,
                ReferrerHost,
                Keyword,
                Location,
                Browser,
                Platform,
                Culture,
                Status,
                Question,
                Product,
                ProductKey,
                UserAgent,
                ScreenSize,
                CustomData,
                ContextData
            }.Where(value => !string.IsNullOrWhiteSpace(value)));

        // INotifyPropertyChanged
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Compares with object.Equals. It stores the value and raises PropertyChanged under the
        /// caller's property name only on change, and returns whether a change happened.
        /// </summary>
        private bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // Raised with no listeners is a no-op thanks to the null-conditional invoke.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Label and value pair produced by ParseKeyValueText and formatted by BuildFieldSummary.
        /// </summary>
        private sealed class SummaryField
        {
            public string Label { get; init; } = "";
            public string Value { get; init; } = "";
        }
    }
}
