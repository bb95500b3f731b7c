/*
 * Shows a dialog for editing a working copy of the active conversation's session notes. Changes go
 * back to the view model only when the primary button is pressed. The constructor copies the
 * stored notes into _draftNotes, builds a list pane and an editor pane, and calls
 * RefreshNotesList. Text edits change the selected draft item in place, while the new and delete
 * buttons change the collection and rebuild the list. The _refreshing flag silences the selection
 * and text handlers while the code itself sets selection or box text, so those updates are not
 * treated as user edits.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using RalmeMex.WinUI3.Models;
using RalmeMex.WinUI3.ViewModels;
using Windows.UI;

namespace RalmeMex.WinUI3;

public sealed class CustomerNotesDialog : ContentDialog
{
    private readonly AgentWorkspaceViewModel _viewModel;
    private readonly ObservableCollection<SessionNoteItem> _draftNotes;
    private readonly ListView _notesList;
    private readonly TextBox _titleBox;
    private readonly TextBox _contentBox;
    private readonly TextBlock _updatedLabel;
    private readonly Button _deleteNoteButton;
    private SessionNoteItem? _selectedNote;
    /// <summary>
    /// Set by LoadSelectedNote and RefreshNotesList around their own control updates; every event
    /// handler returns early while it is true.
    /// </summary>
    private bool _refreshing;

    public CustomerNotesDialog(AgentWorkspaceViewModel viewModel)
    {
        _viewModel = viewModel;
        // Each note is copied into a new item, so edits apply to these copies and not to the items
        // the view model returned.
        _draftNotes = new ObservableCollection<SessionNoteItem>(
            _viewModel.GetSessionNotesForSelectedConversation().Select(note => new SessionNoteItem
            {
                Title = note.Title,
                Content = note.Content,
                UpdatedLabel = note.UpdatedLabel
            }));

        // The draft text seeds a single "Desk note" only when the conversation has no stored notes
        // and that text has non-whitespace content.
        if (_draftNotes.Count == 0 && !string.IsNullOrWhiteSpace(_viewModel.SessionNoteDraft))
        {
            _draftNotes.Add(new SessionNoteItem
            {
                Title = "Desk note",
                Content = _viewModel.SessionNoteDraft,
                UpdatedLabel = $"Updated {DateTime.Now:g}"
            });
        }

        // This is the initial focus; the RefreshNotesList call at the end falls back to the first
        // item if it is null.
        _selectedNote = _draftNotes.FirstOrDefault();

        Title = UiDecor.CreateDialogTitle(Symbol.Page, "Tags && Notes", "Keep the classic customer-notes workflow for the active session.");
        PrimaryButtonText = "Save notes";
        CloseButtonText = "Cancel";
        DefaultButton = ContentDialogButton.Primary;
        PrimaryButtonClick += ContentDialog_PrimaryButtonClick;

        _notesList = new ListView
        {
            SelectionMode = ListViewSelectionMode.Single,
            Height = 360
        };
        _notesList.SelectionChanged += NotesList_SelectionChanged;

        _titleBox = new TextBox { Header = "Title" };
        _titleBox.TextChanged += TitleBox_TextChanged;

        _contentBox = new TextBox
        {
            Header = "Note content",
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 220
        };
        _contentBox.TextChanged += ContentBox_TextChanged;

        _updatedLabel = new TextBlock
        {
            TextWrapping = TextWrapping.WrapWholeWords
        };

        var newNoteButton = new Button
        {
            Content = UiDecor.CreateButtonContent(Symbol.Add, "New note", 8d),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        UiDecor.ApplyAccentButton(newNoteButton, "New note", false);
        newNoteButton.Click += NewNoteButton_Click;

        _deleteNoteButton = new Button
        {
            Content = UiDecor.CreateButtonContent(Symbol.Delete, "Delete note", 8d),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        UiDecor.ApplyAccentButton(_deleteNoteButton, "Delete note", false);
        _deleteNoteButton.Click += DeleteNoteButton_Click;

        var noteButtons = new Grid { ColumnSpacing = 8 };
        noteButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        noteButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        noteButtons.Children.Add(newNoteButton);
        Grid.SetColumn(_deleteNoteButton, 1);
        noteButtons.Children.Add(_deleteNoteButton);

        var leftPane = new StackPanel { Spacing = 10 };
        leftPane.Children.Add(UiDecor.CreateHeaderContent(Symbol.Page, "Saved notes", 13d, 51, 51, 51, 6d));
        leftPane.Children.Add(_notesList);
        leftPane.Children.Add(noteButtons);

        var rightPane = new StackPanel { Spacing = 10 };
        rightPane.Children.Add(new TextBlock
        {
            Text = "Use this window like the old customer notes form to keep multiple note items for the active chat record.",
            TextWrapping = TextWrapping.WrapWholeWords
        });
        rightPane.Children.Add(_titleBox);
        rightPane.Children.Add(_contentBox);
        rightPane.Children.Add(_updatedLabel);

        var layout = new Grid
        {
            Width = 760,
            ColumnSpacing = 14
        };
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(240) });
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        layout.Children.Add(leftPane);
        Grid.SetColumn(rightPane, 1);
        layout.Children.Add(rightPane);

        Content = UiDecor.CreateDialogSurface(layout, new Thickness(14, 12, 14, 14), null, 255, 255, 255, 215, 222, 232);

        // This must run after every control is created, because LoadSelectedNote writes to the
        // text boxes, label and delete button.
        RefreshNotesList(_selectedNote);
    }

    private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // The draft collection itself is passed, including inserted and removed notes and in-place
        // edits.
        _viewModel.ReplaceSessionNotesForSelectedConversation(_draftNotes);
    }

    private void NotesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_refreshing)
        {
            return;
        }

        // Each ListViewItem's Tag holds its SessionNoteItem. A cleared selection passes null,
        // which empties the editor and disables delete.
        LoadSelectedNote((_notesList.SelectedItem as ListViewItem)?.Tag as SessionNoteItem);
    }

    private void TitleBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Skips events where the box already matches the note, for example when a reload assigns
        // the same title.
        if (_refreshing || _selectedNote is null || _titleBox.Text == _selectedNote.Title)
        {
            return;
        }

        _selectedNote.Title = _titleBox.Text;
        _selectedNote.UpdatedLabel = $"Updated {DateTime.Now:g}";
        // The list is rebuilt so the row header shows the new title, and passing _selectedNote
        // keeps that row selected.
        RefreshNotesList(_selectedNote);
    }

    private void ContentBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_refreshing || _selectedNote is null || _contentBox.Text == _selectedNote.Content)
        {
            return;
        }

        _selectedNote.Content = _contentBox.Text;
        _selectedNote.UpdatedLabel = $"Updated {DateTime.Now:g}";
        // Content edits do not rebuild the list; only the editor's label is refreshed.
        _updatedLabel.Text = _selectedNote.UpdatedLabel;
    }

    private void NewNoteButton_Click(object sender, RoutedEventArgs e)
    {
        var note = new SessionNoteItem
        {
            Title = $"Note {_draftNotes.Count + 1}",
            Content = string.Empty,
            UpdatedLabel = $"Updated {DateTime.Now:g}"
        };

        // Inserting at index 0 puts the newest note at the top of the list and selects it.
        _draftNotes.Insert(0, note);
        RefreshNotesList(note);
    }

    private void DeleteNoteButton_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedNote is null)
        {
            return;
        }

        _draftNotes.Remove(_selectedNote);
        // Selection moves to the first remaining note, or to null when the list is now empty.
        RefreshNotesList(_draftNotes.FirstOrDefault());
    }

    private void LoadSelectedNote(SessionNoteItem? note)
    {
        // Without this flag, assigning the box text would fire the TextChanged handlers and stamp
        // a new updated time.
        _refreshing = true;
        _selectedNote = note;
        _titleBox.Text = note?.Title ?? string.Empty;
        _contentBox.Text = note?.Content ?? string.Empty;
        _updatedLabel.Text = note is null ? "No note selected." : note.UpdatedLabel;
        _deleteNoteButton.IsEnabled = note is not null;
        _refreshing = false;
    }

    private void RefreshNotesList(SessionNoteItem? focusNote)
    {
        _refreshing = true;
        // Every row is rebuilt from _draftNotes in collection order.
        _notesList.Items.Clear();

        foreach (var note in _draftNotes)
        {
            var itemContent = new StackPanel { Spacing = 2 };
            itemContent.Children.Add(new TextBlock { Text = string.IsNullOrWhiteSpace(note.Title) ? "Untitled note" : note.Title, FontWeight = FontWeights.SemiBold });
            itemContent.Children.Add(new TextBlock { Text = note.UpdatedLabel, TextWrapping = TextWrapping.WrapWholeWords });
            _notesList.Items.Add(new ListViewItem { Content = itemContent, Tag = note });
        }

        // The note is matched by reference. If focusNote is null or was removed, the first row is
        // selected, and an empty list leaves the selection null.
        var focusItem = _notesList.Items.OfType<ListViewItem>().FirstOrDefault(item => ReferenceEquals(item.Tag, focusNote));
        _notesList.SelectedItem = focusItem ?? _notesList.Items.OfType<ListViewItem>().FirstOrDefault();
        // SelectionChanged was suppressed during the rebuild, so the editor is loaded explicitly
        // from whatever row ended up selected.
        _refreshing = false;

        LoadSelectedNote((_notesList.SelectedItem as ListViewItem)?.Tag as SessionNoteItem);
    }
}
