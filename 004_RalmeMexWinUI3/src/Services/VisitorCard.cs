using System.Text;
using RalmeMex.WinUI3.Models;

namespace RalmeMex.WinUI3.Services;

/// <summary>The visitor card as plain text, for "Copy details".</summary>
public static class VisitorCard
{
    /// <summary>One "Label: value" line per known detail (blank ones left out), then the visited pages.</summary>
    public static string BuildPlainText(VisitorSummary visitor)
    {
        var sb = new StringBuilder();
        void Line(string label, string value)
        {
            if (!string.IsNullOrWhiteSpace(value)) sb.Append(label).Append(": ").AppendLine(value);
        }

        Line("Name", visitor.DisplayName);
        Line("Email", visitor.Email);
        Line("Status", visitor.Status);
        Line("Department", visitor.Department);
        Line("Location", visitor.Location);
        Line("IP", visitor.SafeIpAddress);
        Line("Host", visitor.DnsName);
        Line("Platform", visitor.PlatformSummary);
        Line("Page", visitor.BrowseUrl);
        Line("Referrer", visitor.Referrer);
        Line("Visits", visitor.SessionCountLabel);
        if (visitor.PageHistory.Length > 0)
        {
            sb.AppendLine("Visited pages:");
            foreach (var page in visitor.PageHistory) sb.Append("  ").AppendLine(page);
        }

        return sb.ToString().TrimEnd();
    }
}
