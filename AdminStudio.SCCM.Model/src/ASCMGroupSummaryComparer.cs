using System.Collections.Generic;

using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
    /// <summary>
    /// Compares this ASCMGroupSummary against another ASCMGroupSummary, 
    /// returns them in alphabetical order.
    /// </summary>
    public class ASCMGroupSummaryComparer : IComparer<XPBaseObject>
    {
        #region Internal Methods
        /// <summary>
        /// Compares two ASCMGroupSummary's.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(XPBaseObject x, XPBaseObject y)
        {
            // Both items must be groups; a package summary here throws InvalidCastException.
            ASCMGroupSummary groupX = (ASCMGroupSummary)x;
            ASCMGroupSummary groupY = (ASCMGroupSummary)y;

            // Case-insensitive ordinal-free compare by the culture, with nulls sorting first.
            return  string.Compare(groupX.AppName, groupY.AppName, true);
        }
        #endregion Internal Methods
    }
}
