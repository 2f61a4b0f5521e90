using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Galsator.Common.Helpers;
using Galsator.Common.Rest.Model;

namespace Galsator.Common.UI
{
    /// <summary>
    /// Document list behaviour shared by the panes: the row under the mouse is highlighted, a cell
    /// whose text does not fit shows it in a tooltip, a column click sorts (and is remembered in
    /// UserSettings), and a drag of exactly one new file may be dropped on a row.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public abstract class AbstractDocumentList : ListView
    {
        protected ListViewItem previousHoveredItem;
        protected ListViewItem.ListViewSubItem previousHoveredSubItem;
        protected ToolTip listViewTip = new ToolTip();
        protected string ext;

        private static readonly Color hoverColor = Color.LightBlue;

        public abstract void loadDocuments(List<FileObject> versions);

        /// <summary>
        /// Files dragged in from outside.
        /// </summary>
        protected abstract int countNewDraggedFiles(IDataObject data);

        /// <summary>
        /// The row at a screen point (as given by drag events), or null.
        /// </summary>
        protected ListViewItem screenPointToItem(int x, int y)
        {
            return HitTest(PointToClient(new Point(x, y))).Item;
        }

        protected void sort(int column, bool ascending)
        {
            ListViewItemSorter = new ListViewItemComparer(column, (int)(ascending ? SortOrder.Ascending : SortOrder.Descending));
        }

        /// <summary>
        /// A click on the sorted column reverses it; another column sorts ascending.
        /// </summary>
        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            UserSettings settings = UserSettings.getInstance();
            bool ascending = e.Column != settings.SortDocColumn || settings.SortDocDirection != (int)SortOrder.Ascending;
            settings.SortDocColumn = e.Column;
            settings.SortDocDirection = (int)(ascending ? SortOrder.Ascending : SortOrder.Descending);
            sort(e.Column, ascending);
        }

        /// <summary>
        /// The rows selected when the button went down. Mono narrows a selection to the pressed row
        /// on the press, so a drag that starts on one of them selects them all again.
        /// </summary>
        private List<ListViewItem> pressedSelection = new List<ListViewItem>();

        protected override void OnMouseDown(MouseEventArgs e)
        {
            pressedSelection = SelectedItems.Cast<ListViewItem>().ToList();
            base.OnMouseDown(e);
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            if (pressedSelection.Contains(e.Item))
            {
                pressedSelection.ForEach(item => item.Selected = true);
            }
            base.OnItemDrag(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Under a mouse capture the point may lie outside the list, where Mono's HitTest throws.
            ListViewHitTestInfo hit = ClientRectangle.Contains(e.Location) ? HitTest(e.Location) : new ListViewHitTestInfo(null, null, ListViewHitTestLocations.None);
            if (hit.Item != previousHoveredItem)
            {
                if (previousHoveredItem != null)
                {
                    previousHoveredItem.BackColor = Color.Empty;
                }
                if (hit.Item != null)
                {
                    hit.Item.BackColor = hoverColor;
                }
                previousHoveredItem = hit.Item;
            }
            if (hit.SubItem != previousHoveredSubItem)
            {
                previousHoveredSubItem = hit.SubItem;
                // The first sub-item's bounds span the whole row, so the column width is compared.
                if (hit.SubItem != null && TextRenderer.MeasureText(hit.SubItem.Text, Font).Width > Columns[hit.Item.SubItems.IndexOf(hit.SubItem)].Width)
                {
                    listViewTip.Show(hit.SubItem.Text, this, e.X, e.Y + 20);
                }
                else
                {
                    listViewTip.Hide(this);
                }
            }
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            e.Effect = dropEffect(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effect = dropEffect(e);
        }

        private DragDropEffects dropEffect(DragEventArgs e)
        {
            return screenPointToItem(e.X, e.Y) != null && countNewDraggedFiles(e.Data) == 1 ? DragDropEffects.Copy : DragDropEffects.None;
        }
    }
}
