/*
 * COM-visible interface with a fixed Guid and dispatch ids. Each method returns success and passes
 * its text result back by ref.
 */
using System.Runtime.InteropServices;

namespace AdminStudio.Utilities
{
    [Guid("23153A91-8416-42B4-B45F-A08AB67FAA00")]
    [ComVisible(true)]
    public interface IWebAppHelper
    {
        [DispId(1)]
        bool GetWebAppIcon(string URL, ref string iconPath);

        [DispId(2)]
        bool AuthenticateURL(string URL, string UserName, string Password, ref string error);
    }
}
