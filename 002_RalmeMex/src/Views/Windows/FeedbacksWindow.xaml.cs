/*
 * Lists offline support messages held by AppState.AppClient, with a detail pane, a read/unread
 * filter, mark-read, delete and CSV export. _allFeedbacks is the master list: it is seeded from
 * the client's current Feedbacks, grows as FEEDBACKHISTORY events report new items, and shrinks on
 * delete. Each change goes through ApplyFilter, which rebuilds a sorted, filtered copy for the
 * ListView and updates the count text. Read status is never stored as a flag; it is derived from
 * whether a feedback's Comment is empty. Export writes every stored feedback, not just the
 * filtered view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace RalmeMex.Views.Windows
{
    public sealed partial class FeedbacksWindow : Window
    {
        /// <summary>
        /// Master copy of the feedbacks; the ListView only ever gets a filtered copy built from it,
        /// so changes must be made here and followed by ApplyFilter.
        /// </summary>
        private List<SupportFeedback> _allFeedbacks = new List<SupportFeedback>();

        public FeedbacksWindow()
        {
            this.InitializeComponent();

            this.Title = "Offline Messages";
            this.ExtendsContentIntoTitleBar = false;
            this.SystemBackdrop = new MicaBackdrop();

            LoadFeedbacks();
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            LoadFeedbacks();
        }

        private void MarkReadButton_Click(object sender, RoutedEventArgs e)
        {
            if (FeedbackListView.SelectedItem is SupportFeedback selected)
            {
                // Marking read means giving the feedback a non-empty comment, because every
                // read/unread check in this window tests only whether Comment is empty.
                AppState.AppClient?.SetFeedbackComment(selected.FeedbackId, "Read");
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (FeedbackListView.SelectedItem is SupportFeedback selected)
            {
                AppState.AppClient?.DeleteFeedback(selected.FeedbackId);
                // Removed locally as well, so the list and count update at once without reloading
                // from the client.
                _allFeedbacks.Remove(selected);
                ApplyFilter();
            }
        }

        private async void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var picker = new global::Windows.Storage.Pickers.FileSavePicker
                {
                    SuggestedStartLocation = global::Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary
                };
                picker.FileTypeChoices.Add("CSV Files", new List<string>() { ".csv" });
                picker.SuggestedFileName = "feedbacks";

                // In a desktop WinUI app the picker must be given an owner window handle before it
                // is shown, or showing it fails.
                var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(this);
                WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);

                var file = await picker.PickSaveFileAsync();
                // The file is null when the user cancels the dialog, and then nothing is written.
                if (file != null)
                {
                    var sb = new System.Text.StringBuilder();
                    sb.AppendLine("\"Name\",\"Email\",\"Subject\",\"Date\",\"Content\",\"Status\"");
                    // Exports everything in the master list, newest first, whatever the status
                    // filter currently shows.
                    foreach (var f in _allFeedbacks.OrderByDescending(f => f.FbTime))
                    {
                        var name = CsvEscape(f.DisplayName ?? f.Name ?? "");
                        var email = CsvEscape(f.Email ?? "");
                        var title = CsvEscape(f.Title ?? "");
                        // The fixed date format contains no quote or comma, so it is wrapped in
                        // quotes directly instead of going through CsvEscape.
                        var date = f.FbTime.ToString("yyyy-MM-dd HH:mm");
                        var content = CsvEscape(f.Content ?? "");
                        var status = string.IsNullOrEmpty(f.Comment) ? "Unread" : "Read";
                        sb.AppendLine($"{name},{email},{title},\"{date}\",{content},\"{status}\"");
                    }
                    await global::Windows.Storage.FileIO.WriteTextAsync(file, sb.ToString());
                }
            }
            catch { }
        }

        /// <summary>
        /// Every value comes back quoted; embedded quotes are doubled, so Hi, "Bob" becomes "Hi,
        /// ""Bob""". Callers replace null with an empty string first, because Contains would fail
        /// on null.
        /// </summary>
        private static string CsvEscape(string value)
        {
            if (value.Contains('"') || value.Contains(',') || value.Contains('\n'))
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            return "\"" + value + "\"";
        }

        private void StatusFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyFilter();
        }

        private void FeedbackListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selection is cleared, for example after a delete or a refilter replaces
            // ItemsSource, the pane switches back to its empty state.
            if (FeedbackListView.SelectedItem is SupportFeedback feedback)
            {
                DetailScrollViewer.Visibility = Visibility.Visible;
                DetailEmptyState.Visibility = Visibility.Collapsed;

                DetailSubject.Text = feedback.Title ?? "(No subject)";
                DetailSender.Text = feedback.DisplayName ?? feedback.Name ?? "Unknown";
                DetailEmail.Text = feedback.Email ?? "--";
                DetailDate.Text = feedback.FbTime.ToString("g");
                DetailBody.Text = feedback.Content ?? "";
            }
            else
            {
                DetailScrollViewer.Visibility = Visibility.Collapsed;
                DetailEmptyState.Visibility = Visibility.Visible;
            }
        }

        private void LoadFeedbacks()
        {
            _allFeedbacks.Clear();
            // The pattern only matches a non-null array; otherwise the list starts empty and is
            // filled only by history events.
            if (AppState.AppClient?.Feedbacks is SupportFeedback[] initialFeedbacks)
            {
                _allFeedbacks.AddRange(initialFeedbacks);
            }

            AppState.AppClient?.LoadFeedbackHistory();
            // The history request is answered through this event, so items arrive later in
            // OnFeedbackHistoryEvent rather than from the call above.
            AppState.AppClient?.AttachChatEvent("FEEDBACKHISTORY", OnFeedbackHistoryEvent);

            ApplyFilter();
        }

        private void OnFeedbackHistoryEvent(string name, string type, object info1, object info2, object info3)
        {
            // The client event may be raised off the UI thread, so updates to the list and the
            // controls are queued onto this window's dispatcher.
            DispatcherQueue.TryEnqueue(() =>
            {
                if (type == "NEW" && info1 is SupportFeedback fb)
                {
                    // Items seeded from Feedbacks can arrive again in the history, so duplicates
                    // are skipped by FeedbackId.
                    if (!_allFeedbacks.Any(f => f.FeedbackId == fb.FeedbackId))
                    {
                        _allFeedbacks.Add(fb);
                        ApplyFilter();
                    }
                }
                else if (type == "END")
                {
                    // END signals that the history is finished; the filter is applied once more so
                    // the view reflects the final list.
                    ApplyFilter();
                }
            });
        }

        private void ApplyFilter()
        {
            List<SupportFeedback> filtered = _allFeedbacks.OrderByDescending(f => f.FbTime).ToList();

            // Index 0 shows all, 1 unread only, 2 read only. If the ComboBox is null, the
            // comparison is false and nothing is filtered out.
            if (StatusFilterComboBox?.SelectedIndex == 1)
            {
                filtered = filtered.Where(f => string.IsNullOrEmpty(f.Comment)).ToList();
            }
            else if (StatusFilterComboBox?.SelectedIndex == 2)
            {
                filtered = filtered.Where(f => !string.IsNullOrEmpty(f.Comment)).ToList();
            }

            // A new list object is assigned each time so the ListView rebuilds; this also clears
            // the current selection.
            FeedbackListView.ItemsSource = filtered;
            UpdateCountText(filtered.Count);
        }

        private void UpdateCountText(int count)
        {
            // Only a count of exactly one uses the singular, so 0 gives "0 messages".
            CountText.Text = count == 1 ? "1 message" : $"{count} messages";
        }
    }
}
