/*
 * Shows a grid of emoji from a fixed static table grouped into five categories, and reports which
 * emoji a user clicks. The constructor or a category button loads one category's list into
 * EmojiRepeater. Typing in SearchBox replaces that list with name matches drawn from every
 * category. Clearing the search restores the category remembered in _currentCategory. Clicking an
 * emoji button raises EmojiSelected with the button's string content, and category switching
 * relies on the buttons' Tags matching the table's keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace RalmeMex.Views.Controls;

public sealed partial class EmojiPicker : UserControl
{
    /// <summary>
    /// Raised with the clicked emoji's text. It is null until something subscribes, which is why
    /// the handler below invokes it with the null-conditional operator.
    /// </summary>
    public event Action<string>? EmojiSelected;
    /// <summary>
    /// The category that is restored when the search box becomes empty. It starts as the same key
    /// the constructor loads, so the first cleared search shows the smileys again.
    /// </summary>
    private string _currentCategory = "smileys";

    public EmojiPicker()
    {
        // Must run before LoadCategory, because it creates the SearchBox and EmojiRepeater
        // elements that the loader and handlers write to.
        this.InitializeComponent();
        LoadCategory("smileys");
    }

    private void CategoryButton_Click(object sender, RoutedEventArgs e)
    {
        // A Tag that is not a string is ignored. A string that is not a table key still updates
        // _currentCategory and clears the search, but LoadCategory then leaves the grid as it was.
        if (sender is Button btn && btn.Tag is string category)
        {
            // Stored before the search box is cleared. If clearing raises TextChanged, that
            // handler's empty-query branch reloads _currentCategory, which by then already names
            // the new category.
            _currentCategory = category;
            SearchBox.Text = "";
            LoadCategory(category);
        }
    }

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Trimming makes whitespace-only input count as empty, and "  wave " searches for "wave".
        var query = SearchBox.Text?.Trim().ToLowerInvariant();
        if (string.IsNullOrEmpty(query))
        {
            // An empty query falls back to the remembered category rather than listing every emoji
            // from all categories.
            LoadCategory(_currentCategory);
            return;
        }

        // Search across all categories
        var results = AllEmojis.Values.SelectMany(x => x)
            .Where(em => em.Name.Contains(query, StringComparison.OrdinalIgnoreCase))
            .ToList();

        // Matching is a case-insensitive substring test on Name. For example, "heart" finds "heart
        // eyes" and "kissing heart" among the smileys as well as the entries under hearts. When
        // nothing matches, the repeater receives an empty list and shows no emoji.
        EmojiRepeater.ItemsSource = results;
    }

    private void LoadCategory(string category)
    {
        // Keys use the dictionary's default case-sensitive comparer, so "Hands" does not find
        // "hands". An unknown key leaves the current ItemsSource in place rather than clearing it.
        if (AllEmojis.TryGetValue(category, out var emojis))
        {
            // The repeater is bound directly to the static list, so every picker instance shares
            // the same list objects for a category.
            EmojiRepeater.ItemsSource = emojis;
        }
    }

    private void EmojiButton_Click(object sender, RoutedEventArgs e)
    {
        // Only a button whose Content is a string raises the event; a click on a button with any
        // other content does nothing.
        if (sender is Button btn && btn.Content is string emoji)
        {
            EmojiSelected?.Invoke(emoji);
        }
    }

    /// <summary>
    /// Static and built once for the type, so it already exists when a constructor calls
    /// LoadCategory. Its keys are the category names that the button Tags and _currentCategory must
    /// use; search flattens all the lists together.
    /// </summary>
    private static readonly Dictionary<string, List<EmojiItem>> AllEmojis = new()
    {
        ["smileys"] = new()
        {
            new() { Emoji = "😀", Name = "grinning" }, new() { Emoji = "😃", Name = "smiley" }, new() { Emoji = "😄", Name = "smile" }, new() { Emoji = "😁", Name = "grin" },
            new() { Emoji = "😆", Name = "laughing" }, new() { Emoji = "😅", Name = "sweat smile" }, new() { Emoji = "😂", Name = "joy" }, new() { Emoji = "🤣", Name = "rofl" },
            new() { Emoji = "😊", Name = "blush" }, new() { Emoji = "😇", Name = "innocent" }, new() { Emoji = "🙂", Name = "slightly smiling" }, new() { Emoji = "🙃", Name = "upside down" },
            new() { Emoji = "😉", Name = "wink" }, new() { Emoji = "😌", Name = "relieved" }, new() { Emoji = "😍", Name = "heart eyes" }, new() { Emoji = "😘", Name = "kissing heart" },
            new() { Emoji = "😜", Name = "stuck out tongue winking" }, new() { Emoji = "😝", Name = "stuck out tongue closed eyes" },
            new() { Emoji = "🤔", Name = "thinking" }, new() { Emoji = "🤨", Name = "raised eyebrow" }, new() { Emoji = "😐", Name = "neutral" }, new() { Emoji = "😑", Name = "expressionless" },
            new() { Emoji = "😶", Name = "no mouth" }, new() { Emoji = "🙄", Name = "rolling eyes" }, new() { Emoji = "😬", Name = "grimacing" }, new() { Emoji = "🤥", Name = "lying" },
            new() { Emoji = "😏", Name = "smirk" }, new() { Emoji = "😒", Name = "unamused" }, new() { Emoji = "😞", Name = "disappointed" }, new() { Emoji = "😟", Name = "worried" },
            new() { Emoji = "😠", Name = "angry" }, new() { Emoji = "😡", Name = "rage" }, new() { Emoji = "😢", Name = "cry" }, new() { Emoji = "😭", Name = "sob" }, new() { Emoji = "😱", Name = "scream" },
            new() { Emoji = "😳", Name = "flushed" }, new() { Emoji = "😴", Name = "sleeping" }, new() { Emoji = "😷", Name = "mask" }, new() { Emoji = "🤮", Name = "nauseated" },
            new() { Emoji = "🤓", Name = "nerd" }, new() { Emoji = "😎", Name = "sunglasses" }, new() { Emoji = "🤩", Name = "star struck" }, new() { Emoji = "🥳", Name = "partying" },
            new() { Emoji = "🥺", Name = "pleading" }, new() { Emoji = "😶", Name = "silent" },
        },
        ["hands"] = new()
        {
            new() { Emoji = "👍", Name = "thumbs up" }, new() { Emoji = "👎", Name = "thumbs down" }, new() { Emoji = "👋", Name = "wave" }, new() { Emoji = "👏", Name = "clap" },
            new() { Emoji = "🙏", Name = "pray" }, new() { Emoji = "🤝", Name = "handshake" }, new() { Emoji = "✌\uFE0F", Name = "victory" }, new() { Emoji = "👌", Name = "ok hand" },
            new() { Emoji = "👈", Name = "point left" }, new() { Emoji = "👉", Name = "point right" }, new() { Emoji = "👆", Name = "point up" }, new() { Emoji = "👇", Name = "point down" },
            new() { Emoji = "☝\uFE0F", Name = "index up" }, new() { Emoji = "💪", Name = "muscle" }, new() { Emoji = "🤞", Name = "crossed fingers" }, new() { Emoji = "🤘", Name = "rock on" },
            new() { Emoji = "🤙", Name = "call me" }, new() { Emoji = "✋", Name = "raised hand" }, new() { Emoji = "🖐\uFE0F", Name = "hand splayed" }, new() { Emoji = "🤚", Name = "back of hand" },
        },
        ["hearts"] = new()
        {
            new() { Emoji = "❤\uFE0F", Name = "red heart" }, new() { Emoji = "🧡", Name = "orange heart" }, new() { Emoji = "💛", Name = "yellow heart" },
            new() { Emoji = "💚", Name = "green heart" }, new() { Emoji = "💙", Name = "blue heart" }, new() { Emoji = "💜", Name = "purple heart" },
            new() { Emoji = "🖤", Name = "black heart" }, new() { Emoji = "🤍", Name = "white heart" }, new() { Emoji = "🤎", Name = "brown heart" },
            new() { Emoji = "💘", Name = "cupid" }, new() { Emoji = "💝", Name = "gift heart" }, new() { Emoji = "💖", Name = "sparkling heart" },
            new() { Emoji = "💗", Name = "heartpulse" }, new() { Emoji = "💓", Name = "heartbeat" }, new() { Emoji = "💞", Name = "revolving hearts" },
            new() { Emoji = "💕", Name = "two hearts" }, new() { Emoji = "💋", Name = "kiss mark" }, new() { Emoji = "💌", Name = "love letter" },
        },
        ["objects"] = new()
        {
            new() { Emoji = "💻", Name = "laptop" }, new() { Emoji = "📱", Name = "phone" }, new() { Emoji = "📧", Name = "email" }, new() { Emoji = "📞", Name = "telephone" },
            new() { Emoji = "📄", Name = "document" }, new() { Emoji = "📎", Name = "paperclip" }, new() { Emoji = "📋", Name = "clipboard" }, new() { Emoji = "📝", Name = "memo" },
            new() { Emoji = "📅", Name = "calendar" }, new() { Emoji = "📊", Name = "chart" }, new() { Emoji = "🔒", Name = "lock" }, new() { Emoji = "🔓", Name = "unlock" },
            new() { Emoji = "🔔", Name = "bell" }, new() { Emoji = "🔕", Name = "bell off" }, new() { Emoji = "🔍", Name = "search" }, new() { Emoji = "🔗", Name = "link" },
            new() { Emoji = "📦", Name = "package" }, new() { Emoji = "💰", Name = "money bag" }, new() { Emoji = "🏠", Name = "house" }, new() { Emoji = "⚙\uFE0F", Name = "gear" },
        },
        ["symbols"] = new()
        {
            new() { Emoji = "✅", Name = "check mark" }, new() { Emoji = "❌", Name = "cross mark" }, new() { Emoji = "❗", Name = "exclamation" }, new() { Emoji = "❓", Name = "question" },
            new() { Emoji = "⚠\uFE0F", Name = "warning" }, new() { Emoji = "⭐", Name = "star" }, new() { Emoji = "🌟", Name = "glowing star" }, new() { Emoji = "🔥", Name = "fire" },
            new() { Emoji = "💡", Name = "light bulb" }, new() { Emoji = "🎉", Name = "party popper" }, new() { Emoji = "🎊", Name = "confetti" }, new() { Emoji = "🎁", Name = "gift" },
            new() { Emoji = "🏆", Name = "trophy" }, new() { Emoji = "💯", Name = "100" }, new() { Emoji = "👊", Name = "fist bump" }, new() { Emoji = "🚀", Name = "rocket" },
            new() { Emoji = "⏰", Name = "alarm clock" }, new() { Emoji = "📌", Name = "pushpin" }, new() { Emoji = "🚨", Name = "alert" }, new() { Emoji = "💬", Name = "speech bubble" },
        },
    };

    /// <summary>
    /// One table entry: Emoji holds the character text and Name holds the words the search matches
    /// against. Both default to empty strings, so the Contains test in the search never sees a null
    /// Name.
    /// </summary>
    public class EmojiItem
    {
        public string Emoji { get; set; } = "";
        public string Name { get; set; } = "";
        public EmojiItem() { }
    }
}
