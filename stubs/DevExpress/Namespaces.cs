// Stand-in for DevExpress namespaces that the project imports but takes nothing from (DevExpress.Data.Linq,
// DevExpress.Utils.Serializing.Helpers, DevExpress.Utils.Win, DevExpress.Xpo.Exceptions, DevExpress.Xpo.Logger):
// each holds one internal marker so that the using directives resolve.
namespace DevExpress.Data.Linq
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Utils.Serializing.Helpers
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Utils.Win
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpo.Exceptions
{
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpo.Logger
{
    internal static class NamespaceMarker
    {
    }
}
