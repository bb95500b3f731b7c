/*
 * Filters, sorts and pages the view model's visitors into the visitor list, then refreshes the
 * counters, paging buttons and status text around it. UpdateVisitorDisplay chains the combo box,
 * check box and search conditions, sorts with pinned visitors first, clamps _currentPage and hands
 * one page to SmartUpdateDisplayItems for the list bound to _displayItems. The selected visitor is
 * kept across refreshes by matching its UserId, and _contextVisitor always ends up pointing at the
 * row the context actions use. Filter and search handlers reset to page 1 and go through
 * ScheduleDisplayRefresh, while list events only update _contextVisitor and call
 * UpdateContextActions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;
using WinRT.Interop;
using RalmeMex.Helpers;
using RalmeMex.ViewModels;

namespace RalmeMex.Views.Controls
{
    public sealed partial class CustomerListControl : UserControl
    {
        /// <summary>
        /// Each filter below adds another lazy Where, so all conditions are AND-ed and nothing runs
        /// until ApplySort materializes the sequence.
        /// </summary>
        private void UpdateVisitorDisplay()
        {
            // Without a view model the controls are left exactly as they were.
            if (_viewModel == null)
            {
                return;
            }

            // Captured before anything changes, so the same visitor can be reselected if it is
            // still on the resulting page.
            string? selectedUserId = _contextVisitor?.UserId;
            IEnumerable<VisitorItem> visitors = _viewModel.Visitors;

            // A null selection falls back to the all-visitors text, which the default arm passes
            // through unfiltered; any other unlisted mode also keeps everyone.
            string showVisitorsMode = ShowVisitorsFilter.SelectedItem as string ?? "Tracking all visitors";
            visitors = showVisitorsMode switch
            {
                "Active visitors" => visitors.Where(visitor => visitor.IsActiveVisitor),
                "Waiting and queued" => visitors.Where(visitor => visitor.IsQueueVisitor),
                _ => visitors
            };

            // The "All status" sentinel skips the filter; the match ignores case.
            string status = StatusFilter.SelectedItem as string ?? "All status";
            if (!string.Equals(status, "All status", StringComparison.OrdinalIgnoreCase))
            {
                visitors = visitors.Where(visitor => string.Equals(visitor.Status, status, StringComparison.OrdinalIgnoreCase));
            }

            string country = CountryFilter.SelectedItem as string ?? "All countries";
            if (!string.Equals(country, "All countries", StringComparison.OrdinalIgnoreCase))
            {
                visitors = visitors.Where(visitor => string.Equals(visitor.Country, country, StringComparison.OrdinalIgnoreCase));
            }

            // This can overlap the "Active visitors" mode; applying both just repeats the same
            // condition.
            if (ActiveOnlyCheck.IsChecked == true)
            {
                visitors = visitors.Where(visitor => visitor.IsActiveVisitor);
            }

            // Only away visitors are dropped here, so queued and chatting visitors stay.
            if (OnlineOnlyCheck.IsChecked == true)
            {
                visitors = visitors.Where(visitor => !visitor.IsAwayVisitor);
            }

            if (HideAnonymousCheck.IsChecked == true)
            {
                visitors = visitors.Where(visitor => !visitor.IsAnonymous);
            }

            if (HideIgnoredCheck.IsChecked == true)
            {
                visitors = visitors.Where(visitor => !visitor.IsIgnored);
            }

            // The trimmed text is matched as a case-insensitive substring, so "  bob " matches a
            // SearchText containing "Bobby".
            string search = SearchBox.Text?.Trim() ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(search))
            {
                visitors = visitors.Where(visitor => visitor.SearchText.Contains(search, StringComparison.OrdinalIgnoreCase));
            }

            // filteredVisitors holds every match, not just one page, so the total, badge and
            // status counts cover all pages.
            List<VisitorItem> filteredVisitors = ApplySort(visitors).ToList();
            int total = filteredVisitors.Count;
            int pageSize = GetPageSize();
            // At least one page even when nothing matches: 45 visitors at 20 per page gives
            // ceil(2.25) = 3 pages, and 0 visitors still gives 1.
            _totalPages = Math.Max(1, (int)Math.Ceiling(total / (double)pageSize));
            // Clamps into 1.._totalPages so narrowing a filter never leaves an empty page; being
            // on page 5 when only 3 remain lands on page 3.
            _currentPage = Math.Max(1, Math.Min(_currentPage, _totalPages));

            // Page 3 at size 20 skips 40 and takes up to 20, which is 5 items out of 45.
            List<VisitorItem> pageItems = filteredVisitors
                .Skip((_currentPage - 1) * pageSize)
                .Take(pageSize)
                .ToList();
            // The row-details check box overrides any per-row expansion made by clicking, on each
            // refresh.
            bool showInlineDetails = ShowRowDetailsCheck.IsChecked == true;
            foreach (VisitorItem visitorItem in pageItems)
            {
                visitorItem.ShowInlineDetails = showInlineDetails;
            }
            SmartUpdateDisplayItems(pageItems);

            // Always ensure ListView is bound to _displayItems
            if (VisitorListView.ItemsSource != _displayItems)
            {
                VisitorListView.ItemsSource = _displayItems;
            }

            // Prefers the previously selected visitor if it is on this page, else the first row;
            // an empty page gives null, clearing both the selection and _contextVisitor.
            VisitorItem? selectedVisitor = pageItems.FirstOrDefault(visitor =>
                !string.IsNullOrWhiteSpace(selectedUserId) &&
                string.Equals(visitor.UserId, selectedUserId, StringComparison.OrdinalIgnoreCase));
            selectedVisitor ??= pageItems.FirstOrDefault();
            VisitorListView.SelectedItem = selectedVisitor;
            _contextVisitor = selectedVisitor;

            // The badge shows the filtered total, not the page size or the tracked count.
            VisitorCountBadge.Value = total;

            // Each visitor lands in at most one bucket, checked as chatting, queued, online, then
            // away; a visitor matching none is not counted, so the four numbers can add up to less
            // than the total.
            int chattingCount = 0, waitingCount = 0, onlineCount = 0, awayCount = 0;
            foreach (VisitorItem visitor in filteredVisitors)
            {
                if (visitor.IsChattingVisitor) chattingCount++;
                else if (visitor.IsQueueVisitor) waitingCount++;
                else if (visitor.IsOnlineVisitor) onlineCount++;
                else if (visitor.IsAwayVisitor) awayCount++;
            }

            ChattingCountText.Text = $"{chattingCount} chatting";
            WaitingCountText.Text = $"{waitingCount} waiting";
            OnlineCountText.Text = $"{onlineCount} online";
            AwayCountText.Text = $"{awayCount} away";

            // Passing the filtered total lets the status text choose between "Showing all" and
            // "Filtered from".
            UpdateFilterStatus(total);
            PaginationInfo.Text = total == 0
                ? "No visitors matched the current filters"
                : $"{total} visitor{(total == 1 ? string.Empty : "s")} | {DescribeFilters()}";
            PageInfoText.Text = $"{_currentPage} / {_totalPages}";
            // At the first and last page the matching button is disabled; with one page both are.
            PrevPageButton.IsEnabled = _currentPage > 1;
            NextPageButton.IsEnabled = _currentPage < _totalPages;
            EmptyState.Visibility = total == 0 ? Visibility.Visible : Visibility.Collapsed;

            // Hide ListView while collapsed or when nothing matches
            VisitorListView.Visibility = _isCollapsed || total == 0 ? Visibility.Collapsed : Visibility.Visible;

            // Show the column header bar only when collapsed
            ColumnHeaderBar.Visibility = _isCollapsed ? Visibility.Visible : Visibility.Collapsed;

            // The preview needs an expanded list, a context visitor and row details turned on.
            SelectedVisitorPreview.Visibility = !_isCollapsed && _contextVisitor != null && ShowRowDetailsCheck.IsChecked == true
                ? Visibility.Visible
                : Visibility.Collapsed;
            UpdateContextActions();
        }

        /// <summary>
        /// Pinning is applied last as a stable sort, so pinned visitors (true sorts above false)
        /// move to the top while each group keeps the chosen order; ToList evaluates IsPinned once
        /// per visitor.
        /// </summary>
        private IEnumerable<VisitorItem> ApplySort(IEnumerable<VisitorItem> visitors)
        {
            // A null selection defaults to "Latest start", which no arm names and so takes the
            // default newest-StartTime-first order.
            string sort = SortFilter.SelectedItem as string ?? "Latest start";
            IEnumerable<VisitorItem> sorted = ApplySortCore(visitors, sort);
            return sorted.OrderByDescending(v => PinnedVisitorsHelper.IsPinned(v.UserId)).ToList();
        }

        private IEnumerable<VisitorItem> ApplySortCore(IEnumerable<VisitorItem> visitors, string sort)
        {
            // Most arms break ties by name, but Name, IP, Platform, Domain and Keyword have no
            // tie-breaker and keep input order for equal keys; Sessions sorts highest count first.
            return sort switch
            {
                "Attention" => visitors.OrderBy(visitor => GetAttentionRank(visitor)).ThenBy(visitor => visitor.StartTime).ThenBy(visitor => visitor.Name, StringComparer.OrdinalIgnoreCase),
                "Name" => visitors.OrderBy(visitor => visitor.Name, StringComparer.OrdinalIgnoreCase),
                "Status" => visitors.OrderBy(visitor => GetStatusRank(visitor)).ThenBy(visitor => visitor.Name, StringComparer.OrdinalIgnoreCase),
                "Agent" => visitors.OrderBy(visitor => visitor.Agent, StringComparer.OrdinalIgnoreCase).ThenBy(visitor => visitor.Name, StringComparer.OrdinalIgnoreCase),
                "Sessions" => visitors.OrderByDescending(visitor => visitor.SessionCount).ThenBy(visitor => visitor.Name, StringComparer.OrdinalIgnoreCase),
                "DNS" => visitors.OrderBy(visitor => visitor.Hostname, StringComparer.OrdinalIgnoreCase).ThenBy(visitor => visitor.IP, StringComparer.OrdinalIgnoreCase),
                "IP" => visitors.OrderBy(visitor => visitor.IP, StringComparer.OrdinalIgnoreCase),
                "Platform" => visitors.OrderBy(visitor => visitor.PlatformSummary, StringComparer.OrdinalIgnoreCase),
                "Browser" => visitors.OrderBy(visitor => visitor.Browser, StringComparer.OrdinalIgnoreCase).ThenBy(visitor => visitor.Name, StringComparer.OrdinalIgnoreCase),
                "Culture" => visitors.OrderBy(visitor => visitor.Culture, StringComparer.OrdinalIgnoreCase).ThenBy(visitor => visitor.Name, StringComparer.OrdinalIgnoreCase),
                "Country" => visitors.OrderBy(visitor => visitor.Country, StringComparer.OrdinalIgnoreCase).ThenBy(visitor => visitor.Location, StringComparer.OrdinalIgnoreCase),
                "Domain" => visitors.OrderBy(visitor => visitor.CurrentPageHost, StringComparer.OrdinalIgnoreCase),
                "Keyword" => visitors.OrderBy(visitor => visitor.Keyword, StringComparer.OrdinalIgnoreCase),
                _ => visitors.OrderByDescending(visitor => visitor.StartTime).ThenBy(visitor => visitor.Name, StringComparer.OrdinalIgnoreCase)
            };
        }

        /// <summary>
        /// A null count only reports how many are tracked, e.g. 1 gives "Tracking 1 visitor"; a
        /// count equal to the tracked number reads "Showing all tracked visitors" even when filters
        /// are set but exclude no one.
        /// </summary>
        private void UpdateFilterStatus(int? totalCount)
        {
            if (_viewModel == null)
            {
                return;
            }

            string trackingStatus = TrackVisitorsToggle.IsOn ? string.Empty : " | visitor tracking paused";

            // While frozen, the suffix also says whether updates are waiting, as flagged by
            // _hasPendingVisitorRefresh.
            string freezeStatus = _isFrozen
                ? (_hasPendingVisitorRefresh ? " | freeze on | pending updates" : " | freeze on")
                : string.Empty;

            FilterResultText.Text = (totalCount == null
                ? $"Tracking {_viewModel.Visitors.Count} visitor{(_viewModel.Visitors.Count == 1 ? string.Empty : "s")}"
                : totalCount == _viewModel.Visitors.Count
                    ? "Showing all tracked visitors"
                    : $"Filtered from {_viewModel.Visitors.Count} tracked") + trackingStatus + freezeStatus;
        }

        /// <summary>
        /// Used by the Status sort; the first matching flag wins, so a visitor both chatting and
        /// queued ranks 0.
        /// </summary>
        private static int GetStatusRank(VisitorItem visitor)
        {
            if (visitor.IsChattingVisitor) return 0;
            if (visitor.IsQueueVisitor) return 1;
            if (visitor.IsOnlineVisitor) return 2;
            if (visitor.IsAwayVisitor) return 3;
            return 4;
        }

        /// <summary>
        /// Queued visitors rank first here, and with the StartTime ascending tie-break the
        /// longest-waiting one comes to the top.
        /// </summary>
        private static int GetAttentionRank(VisitorItem visitor)
        {
            if (visitor.IsQueueVisitor) return 0;
            if (visitor.IsChattingVisitor) return 1;
            if (visitor.IsOnlineVisitor) return 2;
            if (visitor.IsAwayVisitor) return 3;
            return 4;
        }

        /// <summary>
        /// Anything that is not a positive integer string falls back to DefaultPageSize, which
        /// keeps the page-count division above from using zero.
        /// </summary>
        private int GetPageSize()
        {
            if (PageSizeFilter.SelectedItem is string selectedSize &&
                int.TryParse(selectedSize, out int parsedSize) &&
                parsedSize > 0)
            {
                return parsedSize;
            }

            return DefaultPageSize;
        }

        /// <summary>
        /// Mirrors the filter checks in UpdateVisitorDisplay for the summary text, so a new filter
        /// needs adding in both places; sort order and page size are not described.
        /// </summary>
        private string DescribeFilters()
        {
            List<string> activeFilters = [];
            if (ShowVisitorsFilter.SelectedItem is string showVisitorsFilter &&
                !string.Equals(showVisitorsFilter, "Tracking all visitors", StringComparison.OrdinalIgnoreCase))
            {
                activeFilters.Add(showVisitorsFilter);
            }

            if (StatusFilter.SelectedItem is string statusFilter && !string.Equals(statusFilter, "All status", StringComparison.OrdinalIgnoreCase))
            {
                activeFilters.Add(statusFilter);
            }

            if (CountryFilter.SelectedItem is string countryFilter && !string.Equals(countryFilter, "All countries", StringComparison.OrdinalIgnoreCase))
            {
                activeFilters.Add(countryFilter);
            }

            if (ActiveOnlyCheck.IsChecked == true)
            {
                activeFilters.Add("active only");
            }

            if (OnlineOnlyCheck.IsChecked == true)
            {
                activeFilters.Add("online only");
            }

            if (HideAnonymousCheck.IsChecked == true)
            {
                activeFilters.Add("hide anonymous");
            }

            if (HideIgnoredCheck.IsChecked == true)
            {
                activeFilters.Add("hide ignored");
            }

            // The untrimmed whitespace check matches the search test in UpdateVisitorDisplay,
            // while the quoted text is trimmed.
            if (!string.IsNullOrWhiteSpace(SearchBox.Text))
            {
                activeFilters.Add($"search \"{SearchBox.Text.Trim()}\"");
            }

            return activeFilters.Count == 0 ? "all visitors" : string.Join(" | ", activeFilters);
        }

        /// <summary>
        /// Shared handler for the filter controls; only the show-visitors combo box also switches
        /// tracking.
        /// </summary>
        private void Filter_Changed(object sender, RoutedEventArgs e)
        {
            if (sender == ShowVisitorsFilter && !_isUpdatingShowVisitorsFilter)
            {
                string mode = ShowVisitorsFilter.SelectedItem as string ?? "Tracking all visitors";
                // Choosing "Stop tracking visitors" turns tracking off; the filter already shows it,
                // so it is not set again. Any other mode turns it back on. The
                // _isUpdatingShowVisitorsFilter guard skips this when the selection was set from code.
                SetTrackingEnabled(!string.Equals(mode, "Stop tracking visitors", StringComparison.OrdinalIgnoreCase), syncFilter: false);
            }

            // Any filter change goes back to the first page, because the old page number may no
            // longer exist.
            _currentPage = 1;
            ScheduleDisplayRefresh();
        }

        private void SearchBox_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            _currentPage = 1;
            ScheduleDisplayRefresh();
        }

        /// <summary>
        /// Selection changes only move the context target; row expansion is left alone.
        /// </summary>
        private void VisitorListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _contextVisitor = VisitorListView.SelectedItem as VisitorItem;
            UpdateContextActions();
        }

        private void VisitorListView_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.ClickedItem is VisitorItem visitor)
            {
                // The new state is read before other rows are touched, so it reflects this row's
                // own expansion.
                bool newState = !visitor.ShowInlineDetails;
                // Collapse all other rows first
                if (_viewModel != null)
                {
                    // Walks all tracked visitors rather than the page, so rows on other pages are
                    // collapsed too.
                    foreach (var v in _viewModel.Visitors)
                    {
                        if (v != visitor && v.ShowInlineDetails)
                            v.ShowInlineDetails = false;
                    }
                }
                visitor.ShowInlineDetails = newState;
                _contextVisitor = visitor;
                VisitorListView.SelectedItem = visitor;
                UpdateContextActions();
            }
        }

        /// <summary>
        /// Targets the visitor under the pointer even if it was not selected; a right tap on empty
        /// space falls back to the current selection.
        /// </summary>
        private void VisitorListView_RightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            if (FindVisitorFromEventSource(e.OriginalSource) is VisitorItem visitor)
            {
                _contextVisitor = visitor;
                VisitorListView.SelectedItem = visitor;
            }
            else
            {
                _contextVisitor = VisitorListView.SelectedItem as VisitorItem;
            }

            UpdateContextActions();
        }

        /// <summary>
        /// Walks up the visual tree from the tapped element until a DataContext or ListViewItem
        /// content holds a visitor; reaching the root returns null.
        /// </summary>
        private static VisitorItem? FindVisitorFromEventSource(object source)
        {
            DependencyObject? current = source as DependencyObject;
            while (current != null)
            {
                if (current is FrameworkElement element && element.DataContext is VisitorItem visitorFromData)
                {
                    return visitorFromData;
                }

                if (current is ListViewItem listViewItem && listViewItem.Content is VisitorItem visitorFromItem)
                {
                    return visitorFromItem;
                }

                current = VisualTreeHelper.GetParent(current);
            }

            return null;
        }
    }
}
