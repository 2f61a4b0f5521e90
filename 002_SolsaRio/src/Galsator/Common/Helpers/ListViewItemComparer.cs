using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace Galsator.Common.Helpers
{
    /// <summary>
    /// Orders list rows by the text of one column: as dates or numbers (e.g. "12 KB") when both
    /// cells read as such, otherwise as text ignoring case. sortDirection is a SortOrder value.
    /// </summary>
    public class ListViewItemComparer : IComparer
    {
        private int column;
        private int sortDirection;

        public ListViewItemComparer(int column, int sortDirection)
        {
            this.column = column;
            this.sortDirection = sortDirection;
        }

        public int Compare(object x, object y)
        {
            string a = ((ListViewItem)x).SubItems[column].Text;
            string b = ((ListViewItem)y).SubItems[column].Text;
            DateTime dateA, dateB;
            double numberA, numberB;
            int result;
            if (DateTime.TryParse(a, out dateA) && DateTime.TryParse(b, out dateB))
                result = dateA.CompareTo(dateB);
            else if (double.TryParse(a.Replace(" KB", ""), NumberStyles.Number, CultureInfo.CurrentCulture, out numberA) && double.TryParse(b.Replace(" KB", ""), NumberStyles.Number, CultureInfo.CurrentCulture, out numberB))
                result = numberA.CompareTo(numberB);
            else
                result = String.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
            return sortDirection == (int)SortOrder.Descending ? -result : result;
        }
    }
}
