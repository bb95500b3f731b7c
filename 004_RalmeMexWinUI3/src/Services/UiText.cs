/*
 * Holds the UI translation table for one language, read from Assets/lang/<code>.json beside the
 * app, and stores the chosen code in local application data. Initialize applies the saved code
 * without rewriting it. SetLanguage loads, saves and then raises LanguageChanged. T looks up keys
 * under Gate and falls back to the English text it is given. Each table is swapped in whole under
 * the lock, so readers see either the old table or the new one.
 */
using System.Text.Json;

namespace RalmeMex.WinUI3.Services;

public static class UiText
{
    private static readonly object Gate = new();
    /// <summary>
    /// Always replaced, never changed in place, which is what lets T read it with only a short
    /// lock.
    /// </summary>
    private static Dictionary<string, string> _strings = new(StringComparer.Ordinal);
    private static string _current = "en";

    public static readonly IReadOnlyList<(string Code, string Label)> Languages = new[]
    {
        ("en","English"),("es","Español"),("fr","Français"),("de","Deutsch"),("pt","Português"),
        ("it","Italiano"),("nl","Nederlands"),("ru","Русский"),("pl","Polski"),("tr","Türkçe"),
        ("ja","日本語"),("ko","한국어"),("zh-cn","简体中文"),("zh-tw","繁體中文"),("ar","العربية")
    };

    private static string PrefPath =>
        System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "RalmeMex.WinUI3", "language.txt");

    public static string CurrentCode
    {
        get { lock (Gate) return _current; }
    }

    public static event Action? LanguageChanged;

    public static void Initialize()
    {
        var saved = "en";
        try
        {
            if (System.IO.File.Exists(PrefPath))
                saved = System.IO.File.ReadAllText(PrefPath).Trim();
        }
        catch { }
        LoadLanguage(saved, persist: false);
    }

    public static void SetLanguage(string code)
    {
        LoadLanguage(code, persist: true);
        LanguageChanged?.Invoke();
    }

    private static void LoadLanguage(string code, bool persist)
    {
        var dict = ReadLangFile(code);
        lock (Gate)
        {
            _strings = dict;
            // An unlisted code sets the current code to "en" while the table still comes from that
            // code's file. "xx" has no file, so T returns every fallback.
            _current = Languages.Any(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase)) ? code : "en";
        }
        if (persist)
        {
            try
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(PrefPath)!);
                System.IO.File.WriteAllText(PrefPath, _current);
            }
            catch { }
        }
    }

    private static Dictionary<string, string> ReadLangFile(string code)
    {
        var dict = new Dictionary<string, string>(StringComparer.Ordinal);
        try
        {
            // The file name is lowercased, so "zh-CN" reads zh-cn.json.
            var path = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "lang", code.ToLowerInvariant() + ".json");
            if (!System.IO.File.Exists(path)) return dict;
            using var stream = System.IO.File.OpenRead(path);
            using var doc = JsonDocument.Parse(stream);
            foreach (var prop in doc.RootElement.EnumerateObject())
                dict[prop.Name] = prop.Value.GetString() ?? prop.Name;
        }
        catch { }
        return dict;
    }

    /// <summary>Translated text for a key; falls back to the English string passed in.</summary>
    public static string T(string key, string englishFallback)
    {
        lock (Gate)
        {
            // An empty translation also falls back to the English text.
            return _strings.TryGetValue(key, out var s) && !string.IsNullOrEmpty(s) ? s : englishFallback;
        }
    }
}
