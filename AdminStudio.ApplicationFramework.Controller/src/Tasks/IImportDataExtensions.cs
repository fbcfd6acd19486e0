/*
 * Flattens the nested App-V groups of import packages into single sequences of deployment-type
 * helpers, using deferred LINQ that is evaluated on each enumeration.
 */
using System.Collections.Generic;
using PluginInfo;
using System.Linq;
using AdminStudio.Utilities;

namespace AdminStudio.ApplicationFramework.Controller.Tasks
{
    static class IImportDataExtensions
    {
        /// <summary>
        /// Walks three levels: each package's environments, their sub-environments, and their
        /// deployment types.
        /// </summary>
        public static IEnumerable<AppVEnvGroupObjectHelper> EnumerateAppVGroupObjectHelpers(this IEnumerable<IImportData> packageData)
        {
            return packageData.SelectMany(pkg =>
                 pkg.AppvEnvironment.SelectMany(mainGroup =>
                     mainGroup.AppVEnvironment.SelectMany(subGroup =>
                        subGroup.AppVDeploymentTypes)));
        }

        /// <summary>
        /// Walks one level fewer: each package's connection groups, then their deployment types.
        /// </summary>
        public static IEnumerable<AppVConnectioPackageHelper> EnumerateAppVGroupPackagetHelpers(this IEnumerable<IImportData> packageData)
        {
            return packageData.SelectMany(pkg =>pkg.AppVConnectionGroup.SelectMany(subGroup => subGroup.AppVDeploymentTypes)) ;
        }
    }
}
