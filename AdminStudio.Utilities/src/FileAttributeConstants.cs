/*
 * Display names for file attributes, held as static readonly strings. The public constructor is
 * empty and instances carry no state, so the values are read through the class name.
 */
namespace AdminStudio.Utilities
{
    public class FileAttributeConstants
    {
        public FileAttributeConstants()
        {
        }
        public static readonly string ARCHIVE      = "Archived";
        public static readonly string COMPRESSED   = "Compressed";
        public static readonly string ENCRYPTED    = "Encrypted";
        public static readonly string HIDDEN       = "Hidden";
        public static readonly string READONLY     = "ReadOnly";
        public static readonly string SYSTEM       = "System";
    }
}
