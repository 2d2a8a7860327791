/*
 * Reads and writes settings under HKEY_CURRENT_USER\SOFTWARE\ plus the key name, falling back to a
 * built-in default table when a value is not stored. Each get or set opens the key afresh and
 * creates it if absent, and every value comes back as text via ToString.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace SurferBuddy
{
    public class RegSettings
    {
        /// <summary>
        /// Every instance gets the same default table; only the key name differs.
        /// </summary>
        public static RegSettings SurferBuddy = new RegSettings("SurferBuddy");

        private Dictionary<string, object> DefaultSettings;
        private string MainKey;

        public RegSettings(string key)
        {
            MainKey = key;
            DefaultSettings = new Dictionary<string, object>();
            InitializeDefaultSettings();
        }

        /// <summary>
        /// Reads go through the one-argument GetValue, so a name with no built-in default reads as
        /// an empty string. Writes store the string as a registry string value.
        /// </summary>
        public string this[string key]
        {
            get => GetValue(key);
            set => SetValue(key, value);
        }

        /// <summary>
        /// A stored value wins; otherwise the built-in default is returned as text, so
        /// defaultLandscape reads "False" and DefaultBCFontSize reads "16". A name missing from the
        /// default table throws KeyNotFoundException inside the try, before the registry is read,
        /// so it returns an empty string even if a value is stored.
        /// </summary>
        public string GetValue(string name)
        {
            using RegistryKey subKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\" + MainKey);
            try
            {
                return subKey.GetValue(name, DefaultSettings[name]).ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// The caller's defaultValue is used only for names with no built-in default; for a known
        /// name the built-in default takes precedence. This overload has no try, so any error
        /// reaches the caller.
        /// </summary>
        public string GetValue(string name, string defaultValue)
        {
            using RegistryKey subKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\" + MainKey);
            return (!DefaultSettings.ContainsKey(name)
                      ? subKey.GetValue(name, defaultValue)
                      : subKey.GetValue(name, DefaultSettings[name]))
                       .ToString();
        }

        /// <summary>
        /// The registry value kind follows the object's type, so an int is stored as a DWORD and a
        /// string as a string value.
        /// </summary>
        public void SetValue(string name, object value)
        {
            using RegistryKey subKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\" + MainKey);
            subKey.SetValue(name, value);
        }

        /// <summary>
        /// Defaults mix strings, ints and bools; GetValue returns each one in its ToString text
        /// form.
        /// </summary>
        private void InitializeDefaultSettings()
        {
            DefaultSettings["defaultPrinter"] = "";
            DefaultSettings["DefaultPaperSize"] = "";
            DefaultSettings["DefaultBCFontSize"] = 16;
            DefaultSettings["defaultLandscape"] = false;
            DefaultSettings["TestDatabaseConnectionString"] = false;
            DefaultSettings["MasterRootDirectory"] = "Y:\\Master Components";
            DefaultSettings["MasterProjectsDirectory"] = "C:\\ResearchProjects";
            DefaultSettings["LastPartViewed"] = "000001";
            DefaultSettings["FileWatcherPath"] = "C:\\";
            DefaultSettings["CurrentProjectDirectory"] = "C:\\ResearchProjects\\Jordan";
            DefaultSettings["CurrentProjectName"] = "jordan";
            DefaultSettings["MyEmailAddress"] = "";
            DefaultSettings["SMTPAddress"] = "smtp.gmail.com";
            DefaultSettings["MyEmailPassword"] = "";
            DefaultSettings["DefaultProjectDirectoryName"] = "C:\\ResearchProjects";
            DefaultSettings["ComponentFolder"] = "C:\\Master Components";
            DefaultSettings["PCBFolder"] = "Y:\\Circuit Boards";
            DefaultSettings["LastProjectType"] = "PCB";
            DefaultSettings["SWVersion"] = "1.07";
            DefaultSettings["LastFilenameSetting"] = "";
            DefaultSettings["CarMinPrice"] = 0;
            DefaultSettings["CarMaxPrice"] = 100000;
            DefaultSettings["PartsListCsvFileName"] = "Y:\\Master Components\\PartsList.csv";
            DefaultSettings["SurfMode"] = 0;
            DefaultSettings["textBoxDefaultResearchDirectory"] = "C:\\researchProjects";
            DefaultSettings["ServerComponentFolderPath"] = "Y:\\Master Components";
            DefaultSettings["SecondServerComponentFolderPath"] = "Z:\\Master Components";
            DefaultSettings["AutoLoadPics"] = false;
            DefaultSettings["PartsOrderFileName"] = "C:\\Master Components\\Parts2Order.csv";
            DefaultSettings["defaultLabelBarcodeformat"] = "Code39";
            DefaultSettings["TextLanguage"] = "English";
            DefaultSettings["ToolTipLanguage"] = "English";
            DefaultSettings["SecondFilterFileExtensions"] = "Y:\\Master Components\\SecondFilterFileExtensions.txt";
            DefaultSettings["AutoStartPhoneSocket"] = false;
            DefaultSettings["CustomerInfomationDirectory"] = "";
            DefaultSettings["NUDTaobaoPartNum"] = 66;
            DefaultSettings["NUDEbayPartNum"] = 67;
            DefaultSettings["NUDOtherPartNum"] = 68;
            DefaultSettings["NUDMaxColumnWidth"] = 200;
            DefaultSettings["TaskBuddyProjectList"] = "";
            DefaultSettings["NUDDownloadFilterSize"] = 10;
            DefaultSettings["NUDPartHistorySize"] = 10;
        }
    }
}
