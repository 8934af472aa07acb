using System;
using System.Collections;
using System.Windows.Forms;

namespace TalteTo
{
    /// <summary>
    /// Sorts the host list by one column (hosts_listView_ColumnClick sets SortColumn and Order).
    /// Texts that are both numbers compare as numbers, others by text ignoring case.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        public int SortColumn;
        public SortOrder Order = SortOrder.None;

        public int Compare(object x, object y)
        {
            string a = ((ListViewItem)x).SubItems[SortColumn].Text;
            string b = ((ListViewItem)y).SubItems[SortColumn].Text;
            double na, nb;
            int result;
            if (double.TryParse(a, out na) && double.TryParse(b, out nb))
                result = na.CompareTo(nb);
            else
                result = String.Compare(a, b, true);
            if (Order == SortOrder.Ascending)
                return result;
            if (Order == SortOrder.Descending)
                return -result;
            return 0;
        }
    }
}
