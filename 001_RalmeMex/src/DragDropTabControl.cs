/*
 * Lets the user reorder tab pages by dragging their headers. A press on a tab records it, and a
 * horizontal move of at least five pixels over that same tab starts a drag carrying the page. Each
 * drag-over on another header moves the page to that tab's index at once, so the order changes
 * while dragging rather than on drop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RalmeMex
{
    /// <summary>
    /// Create a Tab control supports tab move, use same as System.Windows.Forms.TabControl in Design Time, to add TabPages.
    /// </summary>
    [ToolboxBitmap(typeof(DragDropTabControl))]
    public class DragDropTabControl : TabControl
    {
        public DragDropTabControl()
            : base()
        {
            // Off-screen painting matters because one drag may move pages many times; AllowDrop is
            // needed for OnDragOver to be raised at all.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.AllowDrop = true;
        }

        /// <summary>
        /// Runtime type of the dragged page, used as the data format to look up; until the first
        /// drag it is null and every drag is refused.
        /// </summary>
        private Type _dragingtype = null;

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            if (_dragingtype == null || !e.Data.GetDataPresent(_dragingtype))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            TabPage tp = (TabPage)e.Data.GetData(_dragingtype);
            // Only pages of this control are accepted, so a page dragged from another tab control
            // is refused.
            if (tp == null || !this.TabPages.Contains(tp))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            Point pt = this.PointToClient(new Point(e.X, e.Y));
            TabPage tptobe = GetTabPageByTab(pt);
            if (tptobe == null)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            e.Effect = DragDropEffects.Move;
            if (tp == tptobe)
                return;

            int from = this.TabPages.IndexOf(tp);
            int to = this.TabPages.IndexOf(tptobe);

            // With tabs A B C D, dragging A over C gives from 0, to 2: removing A leaves B C D,
            // and inserting at 2 gives B C A D. Dragging D over B gives A D B C.
            if (from > to)
            {
                this.TabPages.Remove(tp);
                this.TabPages.Insert(to, tp);
                this.SelectedTab = tp;
            }

            if (from < to)
            {
                this.TabPages.Remove(tp);
                this.TabPages.Insert(to, tp);
                this.SelectedTab = tp;
            }
        }

        TabPage _downtp = null;
        bool _dragstarted = false;
        /// <summary>
        /// _downtp is the tab under the press, or null off the headers, which blocks any drag for
        /// that press.
        /// </summary>
        Point downpt = new Point();

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            downpt = new Point(e.X, e.Y);
            _downtp = GetTabPageByTab(downpt);
            _dragstarted = false;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _downtp = null;
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (_downtp == null)
                return;
            if (_dragstarted)
                return;

            Point curpt = new Point(e.X, e.Y);
            // Only horizontal distance counts: after a press at x 40, nothing starts until x
            // reaches 45 or 35.
            if (Math.Abs(curpt.X - downpt.X) < 5)
                return;

            TabPage tp = GetTabPageByTab(curpt);
            if (tp != _downtp)
                return;

            _dragingtype = tp.GetType();
            // DoDragDrop blocks until drop or cancel while OnDragOver runs; setting _dragstarted
            // afterwards keeps further moves from starting another drag before the next press.
            this.DoDragDrop(tp, DragDropEffects.All);
            _dragstarted = true;
        }

        TabPage GetTabPageByTab(Point pt)
        {
            for (int i = 0; i < TabPages.Count; i++)
            {
                if (GetTabRect(i).Contains(pt))
                {
                    return TabPages[i];
                }
            }
            return null;
        }
    }
}
