/*
 * Holds the program's title and version, read at start-up from an embedded revisionHistory.h
 * resource when present. It can also fetch a version text file from the download site and compare
 * a version with the current one.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace SurferBuddy
{
    public class RevisionHistory
    {
        public static string RevisionHeader;
        public static string MajorStep;
        public static string MinorStep;
        public static string RevisionDate;
        public static string SiteUrl;
        public static string DownloadWebSiteUrl;

        /// <summary>
        /// Hard-coded values are set first and remain whenever the resource is missing or a define
        /// does not match. APP_REVISION must look like V plus digits, a dot, then digits: "V1.042"
        /// gives MajorStep V1 and MinorStep 042. RevisionDate is the assembly file's last write
        /// time.
        /// </summary>
        static RevisionHistory()
        {
            RevisionHeader = "Surfer Buddy Pro ";
            MajorStep = "V1";
            MinorStep = "000";
            RevisionDate = File.GetLastWriteTime(typeof(RevisionHistory).Assembly.Location).ToString("MM/dd/yyyy");
            SiteUrl = "http://downloads.example/";
            DownloadWebSiteUrl = SiteUrl + "/InstallerDownload/Surferbuddy/";

            using (Stream stream = typeof(RevisionHistory).Assembly.GetManifestResourceStream("revisionHistory.h"))
            {
                if (stream == null)
                    return;

                string content = new StreamReader(stream).ReadToEnd();

                Match titleMatch = Regex.Match(content, @"#define\s+APP_TITLE\s+""([^""]+)""");
                Match revisionMatch = Regex.Match(content, @"#define\s+APP_REVISION\s+""(V\d+)\.(\d+)""");

                if (titleMatch.Success)
                {
                    RevisionHeader = titleMatch.Groups[1].Value + " ";
                }

                if (revisionMatch.Success)
                {
                    MajorStep = revisionMatch.Groups[1].Value;
                    MinorStep = revisionMatch.Groups[2].Value;
                }
            }
        }

        public static string GetCurrentFullVersion()
        {
            return MajorStep + "." + MinorStep;
        }

        public static string GetCurrentMajorVersion()
        {
            return MajorStep;
        }

        /// <summary>
        /// Returns true when currentVersion sorts at or after lastestVersion. This uses
        /// culture-aware string comparison, not numeric comparison, so "V1.10" sorts before "V1.9"
        /// because '1' is below '9'.
        /// </summary>
        public static bool CheckForUpdates(string currentVersion, string lastestVersion)
        {
            return (string.Compare(currentVersion, lastestVersion) >= 0);
        }

        /// <summary>
        /// Downloads suferbuddy.txt from the download folder and returns its whole text, untrimmed.
        /// Any request or read error returns an empty string.
        /// </summary>
        public static string GetLatestVersion()
        {
            string line = string.Empty;
            string versionFileUrl = DownloadWebSiteUrl + "suferbuddy.txt";

            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(versionFileUrl);
                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip;

                using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    line = reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return "";
            }

            return line;
        }
    }
}
