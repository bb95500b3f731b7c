/*
 * Shows the server's status report as an HTML page in a web view. The constructor subscribes to
 * the shared client's events, sends one status request, and starts a 15-second refresh timer if
 * the auto-refresh box is checked. Each request goes through the client. The data comes back only
 * as a "SERVERSTATUS" event, which is queued onto the UI thread, turned from XML into HTML and
 * shown in the web view. Closing the window stops the timer and unsubscribes from the client.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Dispatching;

namespace RalmeMex.Views.Windows;

public sealed partial class ServerStatusWindow : Window
{
    /// <summary>
    /// Null when AppState has no client; then every request does nothing and no status ever
    /// arrives.
    /// </summary>
    private readonly ChatClient? _client;
    private readonly DispatcherTimer _autoRefreshTimer;

    public ServerStatusWindow()
    {
        InitializeComponent();

        Title = "Server Status";
        ExtendsContentIntoTitleBar = false;
        SystemBackdrop = new MicaBackdrop();
        Closed += OnClosed;

        _client = AppState.AppClient;
        if (_client != null)
            _client.AllEvent += OnChatEvent;

        // Each tick sends a new request. The timer runs only while the auto-refresh box is
        // checked.
        _autoRefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(15) };
        _autoRefreshTimer.Tick += (s, e) => RequestStatus();

        // Initial load
        RequestStatus();
        // Uses the checkbox's initial state, so its default decides whether auto-refresh starts
        // with the window.
        if (AutoRefreshCheck.IsChecked == true)
            _autoRefreshTimer.Start();
    }

    private void OnClosed(object sender, WindowEventArgs args)
    {
        _autoRefreshTimer.Stop();
        if (_client != null)
            _client.AllEvent -= OnChatEvent;
    }

    /// <summary>
    /// All other event types are ignored. The payload is queued onto the window's dispatcher queue
    /// before any control is touched. A null or non-string payload becomes an empty string and
    /// renders as "No data received".
    /// </summary>
    private void OnChatEvent(string type, string subtype, object? data1, object? data2, object? data3)
    {
        if (type == "SERVERSTATUS")
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                var xmlData = data1 as string ?? "";
                RenderStatus(xmlData);
            });
        }
    }

    private void RequestStatus()
    {
        _client?.LoadServerStatus();
    }

    /// <summary>
    /// Because this is async void, every exception from creating the web view or navigating is
    /// swallowed here. The loading indicator is hidden only after navigation succeeds, so after a
    /// failure it stays visible.
    /// </summary>
    private async void RenderStatus(string xmlData)
    {
        var html = BuildStatusHtml(xmlData);
        try
        {
            await StatusWebView.EnsureCoreWebView2Async();
            StatusWebView.NavigateToString(html);
            LoadingState.Visibility = Visibility.Collapsed;
        }
        catch { }
    }

    /// <summary>
    /// Each element child of the root becomes one card. For example, &lt;status&gt;&lt;db
    /// state="ok"/&gt;&lt;uptime&gt;5&lt;/uptime&gt;&lt;/status&gt; gives a "db" card with the
    /// field "state: ok" (its empty text is skipped) and an "uptime" card showing just "5".
    /// </summary>
    private static string BuildStatusHtml(string xmlData)
    {
        var sb = new StringBuilder();
        sb.Append(@"<!DOCTYPE html>
<html><head><style>
body { font-family: 'Segoe UI Variable', 'Segoe UI', sans-serif; padding: 20px; margin: 0; background: transparent; color: #333; }
h2 { margin: 0 0 16px 0; font-size: 18px; }
.card { background: #f8f9fa; border-radius: 8px; padding: 16px; margin-bottom: 12px; border: 1px solid #e0e0e0; }
.card h3 { margin: 0 0 8px 0; font-size: 14px; color: #0078D4; }
.field { margin: 4px 0; font-size: 13px; }
.label { font-weight: 600; display: inline-block; min-width: 160px; }
.value { color: #555; }
.ok { color: #16c60c; font-weight: 600; }
.warn { color: #f7630c; font-weight: 600; }
.raw { background: #f0f0f0; padding: 12px; border-radius: 4px; font-family: Consolas, monospace; font-size: 12px; white-space: pre-wrap; word-break: break-all; }
</style></head><body>");

        if (string.IsNullOrWhiteSpace(xmlData))
        {
            sb.Append("<p>No data received from server.</p>");
        }
        else
        {
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xmlData);
                var root = doc.DocumentElement;
                if (root != null)
                {
                    sb.Append("<h2>Server Status</h2>");
                    foreach (XmlNode child in root.ChildNodes)
                    {
                        if (child.NodeType == XmlNodeType.Element)
                        {
                            sb.Append($"<div class='card'><h3>{E(child.Name)}</h3>");
                            // Only the first child node is checked. In mixed content where text
                            // comes before the elements, the card falls to a later branch and
                            // shows the combined text.
                            if (child.HasChildNodes && child.FirstChild?.NodeType == XmlNodeType.Element)
                            {
                                foreach (XmlNode field in child.ChildNodes)
                                {
                                    if (field.NodeType == XmlNodeType.Element)
                                    {
                                        sb.Append($"<div class='field'><span class='label'>{E(field.Name)}:</span> <span class='value'>{E(field.InnerText)}</span></div>");
                                    }
                                }
                            }
                            else if (child.Attributes != null && child.Attributes.Count > 0)
                            {
                                foreach (XmlAttribute attr in child.Attributes)
                                {
                                    sb.Append($"<div class='field'><span class='label'>{E(attr.Name)}:</span> <span class='value'>{E(attr.Value)}</span></div>");
                                }
                                if (!string.IsNullOrWhiteSpace(child.InnerText))
                                    sb.Append($"<div class='field'><span class='value'>{E(child.InnerText)}</span></div>");
                            }
                            else
                            {
                                sb.Append($"<div class='field'><span class='value'>{E(child.InnerText)}</span></div>");
                            }
                            sb.Append("</div>");
                        }
                    }
                }
            }
            catch
            {
                sb.Append("<div class='card'><h3>Raw Data</h3><div class='raw'>");
                sb.Append(WebUtility.HtmlEncode(xmlData));
                sb.Append("</div></div>");
            }
        }

        sb.Append("</body></html>");
        return sb.ToString();
    }

    /// <summary>
    /// All names and text taken from the server pass through this before they go into the page.
    /// </summary>
    internal static string E(string s) => WebUtility.HtmlEncode(s);

    private void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
        // The indicator is hidden again after the next successful render.
        LoadingState.Visibility = Visibility.Visible;
        RequestStatus();
    }

    private void AutoRefreshCheck_Changed(object sender, RoutedEventArgs e)
    {
        // Starting or stopping only changes future ticks; a request already sent still renders
        // when its reply arrives.
        if (AutoRefreshCheck.IsChecked == true)
            _autoRefreshTimer.Start();
        else
            _autoRefreshTimer.Stop();
    }
}
