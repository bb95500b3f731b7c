using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace RalmeMex.WinUI3.Models;

/// <summary>
/// A row of the departments/agents tree: a department heading, or an agent under it with a
/// presence dot.
/// </summary>
public sealed class AgentTreeEntry
{
    public bool IsDepartment { get; init; }
    public string DepartmentName { get; init; } = string.Empty;
    /// <summary>Empty for a department row.</summary>
    public string UserId { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Detail { get; init; } = string.Empty;
    public Brush DotBrush { get; init; }

    /// <summary>Agents are indented under their department.</summary>
    public Thickness RowMargin => new(IsDepartment ? 0 : 16, 0, 0, 0);
    public Visibility DotVisibility => IsDepartment ? Visibility.Collapsed : Visibility.Visible;
    public Windows.UI.Text.FontWeight TitleWeight => new() { Weight = (ushort)(IsDepartment ? 600 : 400) };
}
