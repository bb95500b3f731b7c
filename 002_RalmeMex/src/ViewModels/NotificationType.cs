/*
 * Categories a notification can belong to, from connection to whisper.
 */
namespace RalmeMex.ViewModels;

public enum NotificationType
{
    Connection,
    NewVisitor,
    AgentStatus,
    Transfer,
    System,
    Whisper
}
