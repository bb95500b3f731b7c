using RalmeMex.ViewModels;

namespace RalmeMex.Helpers;

/// <summary>
/// Links from a visitor's tracked pages.
/// </summary>
public static class ReplayTimelineHelper
{
    /// <summary>The product page of the visitor's product key, or "" when it has none.</summary>
    public static string GetProductUrl(VisitorItem visitor) => visitor?.ProductPageUrl ?? "";
}
