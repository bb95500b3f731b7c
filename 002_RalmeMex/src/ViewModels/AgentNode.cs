/*
 * Holds one node of an agent tree whose children sit in an observable collection; its display
 * text, also returned by ToString, depends on the node type.
 */
using System.Collections.ObjectModel;

namespace RalmeMex.ViewModels;

public class AgentNode
{
    public AgentNodeType Type { get; set; }
    public bool IsAgent => Type == AgentNodeType.Agent;

    public string Name { get; set; } = "";
    public string Id { get; set; } = "";
    public string Status { get; set; } = "Offline";
    public ObservableCollection<AgentNode> Children { get; } = new();

    public string DisplayText
    {
        get
        {
            // A department with three children reads "Name (3)", since the count is taken on each
            // read.
            return Type switch
            {
                AgentNodeType.Department => $"{Name} ({Children.Count})",
                AgentNodeType.Customer => $"› {Name}",
                _ => Name
            };
        }
    }

    public override string ToString() => DisplayText;
}
