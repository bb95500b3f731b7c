using System.IO;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace RalmeMex.WinUI3.Models;

/// <summary>A waiting, chatting or browsing visitor, with session and contextual visitor data.</summary>
public sealed class VisitorSummary : ObservableObject
{
    /// <summary>Connect time for this visitor.</summary>
    public DateTime BeginTime;

    private string _name = string.Empty;
    private string _status = string.Empty;
    private string _location = string.Empty;
    private string _page = string.Empty;
    private string _browseUrl = string.Empty;
    private string _duration = string.Empty;
    private string _referrer = string.Empty;
    private string _department = string.Empty;
    private string _intent = string.Empty;
    private string _email = string.Empty;
    private string _ipAddress = string.Empty;
    private string _culture = string.Empty;
    private string _browser = string.Empty;
    private string _platform = string.Empty;
    private string _pageTitle = string.Empty;
    private string _screenSize = string.Empty;
    private string _agentName = string.Empty;
    private string _keyword = string.Empty;
    /// <summary>
    /// A zero count and a false flag mean SessionCountLabel reads "1st visit" until real data is
    /// set.
    /// </summary>
    private int _sessionCount;
    private bool _isNewVisitor;
    /// <summary>
    /// Empty array, not null, so PageHistory can be enumerated before it is ever assigned.
    /// </summary>
    private string[] _pageHistory = [];
    private string _userAgent = string.Empty;
    private string _customData = string.Empty;
    private string _contextData = string.Empty;
    private string _product = string.Empty;
    private string _countryCode = string.Empty;
    private string _dnsName = string.Empty;
    private Brush _statusBrush;
    private string _avatarUrl = string.Empty;
    private string _oauthProvider = string.Empty;
    private string _oauthHomePage = string.Empty;
    private string _rowInfoLabel = string.Empty;
    private string _rowPageLabel = string.Empty;

    /// <summary>Opaque visitor identity handle.</summary>
    public string UserId { get; init; } = string.Empty;

    /// <summary>Visitor display name.</summary>
    public string Name { get => _name; set => SetProperty(ref _name, value); }

    /// <summary>Current work state — e.g. "Chatting", "Waiting".</summary>
    public string Status
    {
        get => _status;
        set
        {
            // Dependent notifications fire only when SetProperty reports a change, so reassigning
            // the same status does not refresh the row's action.
            if (SetProperty(ref _status, value))
            {
                // ActionLabel and ActionVisibility are both derived from _status. Matching is
                // exact and case-sensitive: "waiting" or any unlisted status gives an empty label
                // and a collapsed button.
                RaisePropertyChanged(nameof(ActionLabel));
                RaisePropertyChanged(nameof(ActionVisibility));
            }
        }
    }

    /// <summary>The row's action button caption for the current status, or empty when no action applies.</summary>
    public string ActionLabel => _status switch
    {
        "Waiting" or "Queued" => "Accept",
        "Chatting" => "Join",
        "AI handling" => "Take Over",
        "Browsing" or "Inviting" or "Away" or "Trigger invited" => "Invite",
        _ => string.Empty,
    };

    /// <summary>Visibility.Visible when there is an action label, else Visibility.Collapsed.</summary>
    public Visibility ActionVisibility =>
        !string.IsNullOrEmpty(ActionLabel) ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>The name to show; "Visitor" while none is known.</summary>
    public string DisplayName => string.IsNullOrWhiteSpace(_name) ? "Visitor" : _name;

    /// <summary>The department (group) the visitor came in through.</summary>
    public string Group => _department;

    /// <summary>The IP address, or "Not captured" when the server sent none.</summary>
    public string SafeIpAddress => string.IsNullOrWhiteSpace(_ipAddress) ? "Not captured" : _ipAddress;

    /// <summary>The visitor's location text.</summary>
    public string Location
    {
        get => _location;
        set => SetProperty(ref _location, value);
    }

    /// <summary>DNS name resolved for the visitor's IP.</summary>
    public string DnsName
    {
        get => _dnsName;
        set => SetProperty(ref _dnsName, value);
    }

    /// <summary>The status color brush.</summary>
    public Brush StatusBrush
    {
        get => _statusBrush;
        // StatusBrush is assigned from outside; nothing in this class maps Status to a color.
        set => SetProperty(ref _statusBrush, value);
    }

    /// <summary>The visitor's current page.</summary>
    public string Page
    {
        get => _page;
        set => SetProperty(ref _page, value);
    }

    /// <summary>URL the visitor is browsing.</summary>
    public string BrowseUrl
    {
        get => _browseUrl;
        set => SetProperty(ref _browseUrl, value);
    }

    /// <summary>Session duration text (e.g. "2 s", "5 m", "3 h").</summary>
    public string Duration
    {
        get => _duration;
        set => SetProperty(ref _duration, value);
    }

    /// <summary>Referring URL.</summary>
    public string Referrer
    {
        get => _referrer;
        set => SetProperty(ref _referrer, value);
    }

    /// <summary>Selected department display name.</summary>
    public string Department
    {
        get => _department;
        set => SetProperty(ref _department, value);
    }

    /// <summary>Assigned queue/intent; empty when none.</summary>
    public string Intent
    {
        get => _intent;
        set => SetProperty(ref _intent, value);
    }

    /// <summary>Visitor email.</summary>
    public string Email
    {
        get => _email;
        set => SetProperty(ref _email, value);
    }

    /// <summary>Client IP address.</summary>
    public string IpAddress
    {
        get => _ipAddress;
        set => SetProperty(ref _ipAddress, value);
    }

    /// <summary>Browser locale/culture.</summary>
    public string Culture
    {
        get => _culture;
        set => SetProperty(ref _culture, value);
    }

    /// <summary>Browser family/version.</summary>
    public string Browser
    {
        get => _browser;
        set => SetProperty(ref _browser, value);
    }

    /// <summary>Operating system family/architecture.</summary>
    public string Platform
    {
        get => _platform;
        set => SetProperty(ref _platform, value);
    }

    /// <summary>Visitor page title.</summary>
    public string PageTitle
    {
        get => _pageTitle;
        set => SetProperty(ref _pageTitle, value);
    }

    /// <summary>Visitor screen size (e.g. "1920 x 1080").</summary>
    public string ScreenSize
    {
        get => _screenSize;
        set => SetProperty(ref _screenSize, value);
    }

    /// <summary>Agent currently bound to this visitor's chat; empty until one is assigned.</summary>
    public string AgentName
    {
        get => _agentName;
        set => SetProperty(ref _agentName, value);
    }

    /// <summary>Search keyword; empty when none.</summary>
    public string Keyword
    {
        get => _keyword;
        set => SetProperty(ref _keyword, value);
    }

    /// <summary>Total visit count for this visitor; zero when not yet known.</summary>
    public int SessionCount
    {
        get => _sessionCount;
        set
        {
            if (SetProperty(ref _sessionCount, value))
            {
                // SessionCountLabel reads both SessionCount and IsNewVisitor, so each setter
                // raises it.
                RaisePropertyChanged(nameof(SessionCountLabel));
            }
        }
    }

    /// <summary>True when this is the visitor's first visit; drives the "NEW" label.</summary>
    public bool IsNewVisitor
    {
        get => _isNewVisitor;
        set
        {
            if (SetProperty(ref _isNewVisitor, value))
            {
                // Examples: a new visitor with count 0 or 1 gives "NEW"; a new visitor with count
                // 3 gives "3 visits", since a count above 1 wins over the flag; not new with count
                // 0 gives "1st visit".
                RaisePropertyChanged(nameof(SessionCountLabel));
            }
        }
    }

    /// <summary>Friendly "Session count" label: "NEW" for a first-time visitor, "N visits" once more history exists, else "1st visit".</summary>
    public string SessionCountLabel => IsNewVisitor && SessionCount <= 1
        ? "NEW"
        : SessionCount > 1
            ? $"{SessionCount} visits"
            : "1st visit";

    /// <summary>Page path history.</summary>
    public string[] PageHistory
    {
        get => _pageHistory;
        set => SetProperty(ref _pageHistory, value);
    }

    /// <summary>Full visitor User-Agent string.</summary>
    public string UserAgent
    {
        get => _userAgent;
        set => SetProperty(ref _userAgent, value);
    }

    /// <summary>Optional custom visitor data; empty unless the server supplies some.</summary>
    public string CustomData
    {
        get => _customData;
        set => SetProperty(ref _customData, value);
    }

    /// <summary>Product associated with the visitor's session.</summary>
    public string Product
    {
        get => _product;
        set => SetProperty(ref _product, value);
    }

    /// <summary>Info text shown on the visitor's row.</summary>
    public string RowInfoLabel
    {
        get => _rowInfoLabel;
        set => SetProperty(ref _rowInfoLabel, value);
    }

    /// <summary>Page text shown on the visitor's row.</summary>
    public string RowPageLabel
    {
        get => _rowPageLabel;
        set => SetProperty(ref _rowPageLabel, value);
    }

    /// <summary>Raw context data for this visitor; empty string when there is none.</summary>
    public string ContextData
    {
        get => _contextData;
        set => SetProperty(ref _contextData, value);
    }

    /// <summary>Two-letter country code, mapped to a flag for display.</summary>
    public string CountryCode
    {
        get => _countryCode;
        set
        {
            if (SetProperty(ref _countryCode, value))
            {
                // All three flag properties are computed from _countryCode on every read, so each
                // needs its own notification.
                RaisePropertyChanged(nameof(CountryFlag));
                RaisePropertyChanged(nameof(CountryFlagImage));
                RaisePropertyChanged(nameof(FlagVisibility));
            }
        }
    }

    /// <summary>The country flag PNG, or null when there's no matching asset.</summary>
    public BitmapImage? CountryFlagImage
    {
        get
        {
            var path = FlagFilePath;
            // Each read builds a new BitmapImage; nothing is cached between reads.
            return path is null ? null : new BitmapImage(new Uri(path));
        }
    }

    /// <summary>Visibility.Visible when CountryFlagImage resolved, else Visibility.Collapsed.</summary>
    public Visibility FlagVisibility => FlagFilePath is not null ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>File URI of Assets/flags/{cc}.png, or null if the code isn't two ASCII letters or the asset doesn't exist.</summary>
    private string? FlagFilePath
    {
        get
        {
            // Length is checked before indexing, so short codes return null instead of throwing.
            // Only two ASCII letters pass, so the file name is always two letters plus ".png".
            if (_countryCode.Length != 2 ||
                !char.IsAsciiLetter(_countryCode[0]) || !char.IsAsciiLetter(_countryCode[1]))
            {
                return null;
            }

            // The code is lower-cased, so "US" and "us" both resolve to us.png.
            var path = Path.Combine(
                AppContext.BaseDirectory,
                "Assets",
                "flags",
                _countryCode.ToLowerInvariant() + ".png");
            return File.Exists(path) ? new Uri(path).AbsoluteUri : null;
        }
    }

    /// <summary>Unicode flag emoji for CountryCode, or empty when it isn't two ASCII letters.</summary>
    public string CountryFlag
    {
        get
        {
            // Same test as FlagFilePath. Restricting to ASCII letters keeps each offset below
            // within 0–25.
            if (_countryCode.Length != 2 ||
                !char.IsAsciiLetter(_countryCode[0]) || !char.IsAsciiLetter(_countryCode[1]))
            {
                return string.Empty;
            }

            // Unicode regional indicator symbols A–Z start at U+1F1E6, and a pair of them renders
            // as a flag. Example "us": 'U'-'A' = 20 gives U+1F1FA, 'S'-'A' = 18 gives U+1F1F8.
            const int regionalIndicatorA = 0x1F1E6;
            var first = regionalIndicatorA + (char.ToUpperInvariant(_countryCode[0]) - 'A');
            var second = regionalIndicatorA + (char.ToUpperInvariant(_countryCode[1]) - 'A');
            // Both code points lie above U+FFFF, so each ConvertFromUtf32 yields a surrogate pair
            // and the result is four UTF-16 chars.
            return char.ConvertFromUtf32(first) + char.ConvertFromUtf32(second);
        }
    }

    /// <summary>Avatar URL, empty when the visitor has no avatar.</summary>
    public string AvatarUrl
    {
        get => _avatarUrl;
        set
        {
            if (SetProperty(ref _avatarUrl, value))
            {
                // AvatarImage, HasAvatar and InitialsVisibility all derive from _avatarUrl, so one
                // change must refresh all three.
                RaisePropertyChanged(nameof(AvatarImage));
                RaisePropertyChanged(nameof(HasAvatar));
                RaisePropertyChanged(nameof(InitialsVisibility));
            }
        }
    }

    /// <summary>Sign-in provider the visitor connected with; empty for a plain browser chat.</summary>
    public string OAuthProvider
    {
        get => _oauthProvider;
        set
        {
            if (SetProperty(ref _oauthProvider, value))
            {
                // The icon image and its visibility both derive from _oauthProvider.
                RaisePropertyChanged(nameof(OAuthIconImage));
                RaisePropertyChanged(nameof(OAuthIconVisibility));
            }
        }
    }

    /// <summary>The visitor's sign-in profile page URL; empty for a plain browser chat.</summary>
    public string OAuthHomePage
    {
        get => _oauthHomePage;
        set => SetProperty(ref _oauthHomePage, value);
    }

    /// <summary>The sign-in provider's icon, or null when there is no provider or no matching asset.</summary>
    public BitmapImage? OAuthIconImage
    {
        get
        {
            var path = OAuthIconPath;
            return path is null ? null : new BitmapImage(new Uri(path));
        }
    }

    /// <summary>Visibility.Visible when OAuthIconImage resolved, else Visibility.Collapsed.</summary>
    public Visibility OAuthIconVisibility =>
        OAuthIconPath is not null ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>File URI of Assets/oauth/icon_{provider}.png (provider lower-cased), or null when OAuthProvider is blank or the asset doesn't exist.</summary>
    private string? OAuthIconPath
    {
        get
        {
            // A blank or whitespace provider means a plain browser chat; return before touching
            // the disk.
            if (string.IsNullOrWhiteSpace(_oauthProvider))
            {
                return null;
            }

            // The provider is lower-cased for the file name, so "Abc" looks up icon_abc.png.
            var path = Path.Combine(
                AppContext.BaseDirectory,
                "Assets",
                "oauth",
                "icon_" + _oauthProvider.ToLowerInvariant() + ".png");
            return File.Exists(path) ? new Uri(path).AbsoluteUri : null;
        }
    }

    /// <summary>True when AvatarUrl is a valid absolute URI.</summary>
    public bool HasAvatar => Uri.TryCreate(_avatarUrl, UriKind.Absolute, out _);

    /// <summary>The avatar image, or null when there is no valid avatar URL.</summary>
    public BitmapImage? AvatarImage => HasAvatar ? new BitmapImage(new Uri(_avatarUrl)) : null;

    /// <summary>Visibility for the Initials placeholder, inverse of the avatar's.</summary>
    public Visibility InitialsVisibility => HasAvatar ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>One-letter initial from Name, for the avatar placeholder.</summary>
    public string Initial => string.IsNullOrWhiteSpace(_name) ? "?" : _name.Trim()[..1].ToUpperInvariant();

    /// <summary>"Browser/Culture/Platform" display string — empty parts are skipped.</summary>
    public string PlatformSummary => string.Join("/", new[] { Browser, Culture, Platform }
        .Where(p => !string.IsNullOrWhiteSpace(p)));

    /// <summary>Hostname of BrowseUrl, or empty when there's no absolute URL.</summary>
    public string Domain => TryGetHost(BrowseUrl);

    /// <summary>Hostname of Referrer, or empty when there's no absolute URL.</summary>
    public string ReferrerDomain => TryGetHost(Referrer);

    /// <summary>Parses url as an absolute URI and returns just its hostname, or empty string on failure.</summary>
    private static string TryGetHost(string? url)
    {
        // Null, empty or any text that isn't an absolute URI returns empty rather than throwing;
        // for a valid URI the scheme, port, path and query are dropped.
        return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : string.Empty;
    }
}
