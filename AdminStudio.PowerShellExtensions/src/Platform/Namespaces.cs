// Namespaces that cmdlet files import although they use no type from them
// (AdminStudio.PowerShellExtensions.Core, .ProxyLibrary, AdminStudio.PackageEditor,
// AdminStudio.Platform.Properties). Declaring them lets those using directives compile;
// they hold no types.
namespace AdminStudio.PowerShellExtensions.Core { }
namespace AdminStudio.PowerShellExtensions.ProxyLibrary { }
namespace AdminStudio.PackageEditor { }
namespace AdminStudio.Platform.Properties { }
