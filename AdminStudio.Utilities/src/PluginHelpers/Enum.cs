/*
 * Defines app store kinds, message levels and plugin change kinds; PluginChangeType sits in the
 * outer AdminStudio.Utilities namespace, not in PluginHelpers.
 */
using System.ComponentModel;

namespace AdminStudio.Utilities.PluginHelpers
{
    public enum AppStoreType
    {
        [Description("Apple iOS App Store")]
        AppleIOSStore,
        [Description("Apple Mac App Store")]
        AppleMacStore,
        [Description("Google Play Store")]
        GooglePlayStore,
        [Description("Windows Store")]
        WindowsAppStore
    }

    public enum MessageType
    {
        Info,
        Warning,
        Error
    }
}

namespace AdminStudio.Utilities
{
    public enum PluginChangeType
    {
        /// <summary>
        /// Nothing is 0, so default(PluginChangeType) means no change.
        /// </summary>
        [Description("No change")]
        Nothing,
        [Description("Newly Registered")]
        New, 
        [Description("Updated")]
        Update,
    }

}
