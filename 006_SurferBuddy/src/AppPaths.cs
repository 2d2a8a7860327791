using System;
using System.IO;
using Microsoft.Web.WebView2.WinForms;

namespace SurferBuddy
{
    /// <summary>Folders the program writes to.</summary>
    public static class AppPaths
    {
        /// <summary>
        /// WebView2 keeps its profile beside the program unless told otherwise, where the user may
        /// not write: the view keeps it in the user's local application data. Called before
        /// EnsureCoreWebView2Async.
        /// </summary>
        public static void UseWritableWebView2Folder(WebView2 webView)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SurferBuddy", "WebView2");
            Directory.CreateDirectory(folder);
            webView.CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = folder };
        }
    }
}
