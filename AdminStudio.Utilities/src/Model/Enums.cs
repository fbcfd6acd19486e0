/*
 * Defines choices for server authentication, logging options and update intervals.
 */
using AdminStudio.Utilities.Enumeration;

namespace AdminStudio.Utilities.Model
{
    public enum ServerAuthenticationType
    {
        Windows, Server
    }

    public enum LoggingOptionType
    {
        /// <summary>
        /// Each value is its own bit, yet the enum has no Flags attribute; LOGGING_VALIDATION |
        /// LOGGING_RESOLUTION gives 3, which names no member.
        /// </summary>
        LOGGING_VALIDATION = 1,
        LOGGING_RESOLUTION = 2,
        LOGGING_PATCHANALYSIS = 4,
        LOGGING_MOVECOPY = 8,
        LOGGING_EA_MODS = 16,
        LOGGING_IMPORT = 32,
        LOGGING_DESCRIPTION = 64,
        LOGGING_CONFLICT = 128
    }

    public enum ASUpdateType
    {
        Never,
        OnceEvery15Days,
        OnceEvery30Days,
        OnceEvery60Days
    }
}
