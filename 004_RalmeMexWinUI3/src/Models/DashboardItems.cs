using Microsoft.UI.Xaml.Media;

namespace RalmeMex.WinUI3.Models;

// The dashboard's rows, built by AgentWorkspaceViewModel: metric tiles, alerts, the activity
// feed and the department summaries.

public sealed class DashboardMetric : ObservableObject
{
    private string _value = string.Empty;
    private string _detail = string.Empty;

    public string Title { get; init; } = string.Empty;
    public string Value { get => _value; set => SetProperty(ref _value, value); }
    public string Detail { get => _detail; set => SetProperty(ref _detail, value); }
    public string Description { get; init; } = string.Empty;
    public string IconGlyph { get; init; } = string.Empty;
    public Brush AccentBrush { get; init; }
}

public sealed class OperationsAlert
{
    public string Title { get; init; } = string.Empty;
    public string Detail { get; init; } = string.Empty;
    public string SeverityLabel { get; init; } = string.Empty;
    public Brush AccentBrush { get; init; }
    public Brush BackgroundBrush { get; init; }
}

public sealed class ActivityFeedItem
{
    public string TimeLabel { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string Detail { get; init; } = string.Empty;
}

public sealed class DepartmentSummary
{
    public string Name { get; init; } = string.Empty;
    public string Coverage { get; init; } = string.Empty;
    public string QueueState { get; init; } = string.Empty;
    public string ServiceWindow { get; init; } = string.Empty;
}

/// <summary>The view model keeps a list of these, but nothing fills it or reads a member.</summary>
public sealed class MigrationHotspot
{
}
