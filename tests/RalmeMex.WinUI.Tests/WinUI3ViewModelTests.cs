using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using RalmeMex.WinUI3.Models;
using Xunit;
using VM = RalmeMex.WinUI3.ViewModels.AgentWorkspaceViewModel;

namespace RalmeMex.WinUI.Tests;

/// <summary>
/// 004's view model jobs whose logic needs no WinUI, on an instance made without its constructor
/// (which makes WinUI brushes). Its members are reached with UnsafeAccessor, not reflection: a
/// reflected field access runs the type's static initializer, which makes brushes as well.
/// </summary>
public class WinUI3ViewModelTests
{
    [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<ReplyPresets>k__BackingField")] private static extern ref ObservableCollection<SavedReply> Presets(VM vm);
    [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_selectedConversation")] private static extern ref ConversationPreview Conversation(VM vm);
    [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_currentAgentName")] private static extern ref string AgentName(VM vm);
    [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "ExpandLegacyShortcut")] private static extern string Expand(VM vm, string reply, out bool usedShortcut);
    [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_sessionNotes")] private static extern ref Dictionary<string, string> Notes(VM vm);
    [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_sessionNoteItems")] private static extern ref Dictionary<string, ObservableCollection<SessionNoteItem>> NoteItems(VM vm);
    [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_sessionNoteDraft")] private static extern ref string NoteDraft(VM vm);
    [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "SyncQuickNoteIntoSessionNoteItems")] private static extern void SyncQuickNote(VM vm, string key);

    private static VM Bare() => (VM)RuntimeHelpers.GetUninitializedObject(typeof(VM));

    /// <summary>What SendReply sends: the reply after its shortcut and tokens are expanded.</summary>
    [Fact]
    public void ReplyShortcut_ExpandsToTheCannedText_WithTheVisitorsName()
    {
        var vm = Bare();
        Presets(vm) = [new SavedReply { Name = "Greeting", Shortcut = "/hi", Text = "Hello %%USER%%, I am %%OPERATOR%%." }];
        AgentName(vm) = "Alice";
        Conversation(vm) = new ConversationPreview { CustomerName = "Vera" };
        Assert.Equal(("Hello Vera, I am Alice.", true), (Expand(vm, "/hi", out var used), used));
        Conversation(vm).CustomerName = "Guest 42";
        Assert.Equal("Hello , I am Alice.", Expand(vm, "/Greeting", out _));
        Assert.Equal(("/bye", false), (Expand(vm, "/bye", out used), used));
    }

    /// <summary>What SaveSessionMetadata keeps of the notes when the quick note still shows their summary.</summary>
    [Fact]
    public void SavingTheQuickNote_KeepsTheNotes_WhileItShowsTheirSummary()
    {
        var vm = Bare();
        NoteItems(vm) = new() { ["v1"] = [new SessionNoteItem { Title = "Desk note", Content = "Call back Monday" }, new SessionNoteItem { Title = "Order", Content = "A-17" }] };
        Notes(vm) = new();
        NoteDraft(vm) = "2 notes saved | Latest: Desk note";
        SyncQuickNote(vm, "v1");
        Assert.Equal(["Call back Monday", "A-17"], NoteItems(vm)["v1"].Select(note => note.Content));
    }
}
