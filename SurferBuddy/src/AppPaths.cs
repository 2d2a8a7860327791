using System.IO;
using Microsoft.Web.WebView2.WinForms;

namespace SurferBuddy
{
    /// <summary>Folders the program writes to.</summary>
    public static class AppPaths
    {
        /// <summary>
        /// Points a web view's browser data at a folder the user can write (appDataPath/WebView2),
        /// not the program's own folder. Called before EnsureCoreWebView2Async.
        /// </summary>
        public static void UseWritableWebView2Folder(WebView2 view)
        {
            string folder = Path.Combine(frmMain.main.appDataPath, "WebView2");
            Directory.CreateDirectory(folder);
            view.CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = folder };
        }
    }
}
