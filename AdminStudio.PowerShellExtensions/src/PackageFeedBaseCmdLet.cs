/*
 * Base for package feed cmdlets, adding a package feed license check after the shared checks in
 * BeginProcessing.
 */
using System.Management.Automation;
using AdminStudio.Utilities;

namespace AdminStudio.PowerShellExtensions
{
    public class PackageFeedBaseCmdLet : BaseCmdLet
    {
        protected override string GetScriptDisplayName()
        {
            return string.Empty;
        }

        protected override bool EnsureMinimumParametersPassed()
        {
            // Unless a subclass overrides this, the base BeginProcessing stops with a terminating
            // error before the package feed license check runs.
            return false;
        }

        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            if (!AdminStudioLicense.HasPackageFeedModule())
            {
                RaiseErrorAndStop("Using AdminStudio Platform PowerShell extensions is not licensed.", "PackageFeed_License_Missing", ErrorCategory.PermissionDenied);
            }
        }
    }
}
