/*
 * Compares two objects as OCCItem values by SortIndex, smaller first, for non-generic sorts; if
 * either one is null or not an OCCItem, the pair counts as equal.
 */
using System.Collections.Generic;
using System.Collections;

namespace OneClickCareBL
{
    public class SortIndexComparer : IComparer
    {
        #region IComparer Members

        public int Compare(object x, object y)
        {
            OneClickCareAPI.OCCItem itemL = x as OneClickCareAPI.OCCItem;
            OneClickCareAPI.OCCItem itemR = y as OneClickCareAPI.OCCItem;

            if (itemL == null || itemR == null)
                return 0;

            if (itemL.SortIndex < itemR.SortIndex)
                return -1;
            else if (itemL.SortIndex > itemR.SortIndex)
                return 1;
            else
                return 0;
        }

        #endregion
    }
}
