using System;
using System.Collections.Generic;

namespace AdminStudio.Utilities
{
    public class ReturnCodeHelper
    {
        public ReturnCodeHelper()
        {
            Name = string.Empty;
            Description = string.Empty;
        }

        #region Properties

        public int Id { get; set; }
        public int Value { get; set; }
        public ReturnCodeTypes CodeType { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }

        #endregion
    }

    /// <summary>
    /// Orders the least severe first: Unknown, Information, Warning, then Error.
    /// </summary>
    public class SeverityComparer : IComparer<Severity>
    {
        public int Compare(Severity x, Severity y)
        {
            if (x == y)
                return 0;

            if (x == Severity.Info && y == Severity.Warning)
                return -1;

            if (x == Severity.Warning && y == Severity.Info)
                return 1;

            return y.CompareTo(x);
        }
    }
}
