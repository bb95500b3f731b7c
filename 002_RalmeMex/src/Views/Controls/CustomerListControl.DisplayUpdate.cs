/*
 * Merges a freshly computed page of visitor rows into the shared _displayItems collection, fully
 * replacing it on first load, on an empty page, or when the row counts differ by more than half,
 * and otherwise patching changed rows in place before trimming or appending the tail.
 */
using RalmeMex.Helpers;
using RalmeMex.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.Generic;

namespace RalmeMex.Views.Controls
{
    public sealed partial class CustomerListControl : UserControl
    {
        /// <summary>
        /// 智慧更新 displayItems — 差異化更新而非全清
        /// 如果列數不同或初始為空，才用 ReplaceRange
        /// </summary>
        private void SmartUpdateDisplayItems(List<VisitorItem> pageItems)
        {
            // 初始載入或列數差異大 → 全量替換
            if (_displayItems.Count == 0 || pageItems.Count == 0 || 
                Math.Abs(_displayItems.Count - pageItems.Count) > _displayItems.Count / 2)
            {
                // Integer halving sets the threshold: 10 current rows versus 4 new gives a
                // difference of 6, which is over 5, so the list is replaced; 10 versus 6 gives 4,
                // so it is patched.
                _displayItems.ReplaceRange(pageItems);
                return;
            }

            // 列數接近 → 逐項更新（避免全清閃爍）
            int minCount = Math.Min(_displayItems.Count, pageItems.Count);
            for (int i = 0; i < minCount; i++)
            {
                // Only these three fields are compared, so a row that differs in any other
                // property keeps the old item.
                if (!string.Equals(_displayItems[i].UserId, pageItems[i].UserId, StringComparison.Ordinal) ||
                    !string.Equals(_displayItems[i].Status, pageItems[i].Status, StringComparison.Ordinal) ||
                    !string.Equals(_displayItems[i].ActiveTimeDisplay, pageItems[i].ActiveTimeDisplay, StringComparison.Ordinal))
                {
                    _displayItems[i] = pageItems[i];
                }
            }
            // 處理尾端差異
            while (_displayItems.Count > pageItems.Count)
                _displayItems.RemoveAt(_displayItems.Count - 1);
            // Rows beyond the old count are appended in page order once any surplus has been
            // removed.
            for (int i = minCount; i < pageItems.Count; i++)
                _displayItems.Add(pageItems[i]);
        }
    }
}
