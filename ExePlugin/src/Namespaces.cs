// ExePlugin.cs imports the plug-in contract under the names below. In this build the contract
// types are all in the namespace PluginInfo (AdminStudio.csproj), which is imported here for the whole project;
// the other names hold no types and are declared so that their using directives resolve.
global using PluginInfo;

namespace AdminStudio.PluginInfo.AdminStudio.UD.Data { }
namespace AdminStudio.PluginInfo.Collections { }
namespace AdminStudio.PluginInfo.Storages { }
namespace AdminStudio.ApplicationFramework.Shared.Commands { }
