/*
 * Holds the program-wide state as static members: the file manager, the plugin manager, the
 * version, the list of openable file types and the current language's string table.
 * InitializeSettings must run before the rest is used, since it fills these fields. Until then the
 * getters return null, and RetreiveLangageItem would fail on the null table. Language files are
 * XML files in the Languages folder beside the executable. Each names its language in the first
 * attribute of a language element and holds string elements keyed by their first attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using PluginInterface;

namespace RSBinTool
{
    public static class Global
    {
        #region Declarations
        private static FileManager fileManager;
        private static PluginManager pluginManager;
        private static Version version;
        private static List<FileType> fileTypes;
        private static Dictionary<int, string> langStrings;
        private static List<string> availableLanguages;
        public static List<string> AvailableLanguages { get { return availableLanguages; } }
        public static Dictionary<int, string> LanguageStrings { get { return langStrings; } set { langStrings = value; } }

        /// <summary>
        /// Raised after every LoadLanguage call, with a null sender, whether or not the language
        /// was found.
        /// </summary>
        public static event EventHandler LanguageChanged;

        /// <summary>
        /// Returns the translation for key from the loaded table, or defaultStr when the key is
        /// absent, so callers get usable text even for untranslated items.
        /// </summary>
        public static string RetreiveLangageItem(int key, string defaultStr)
        {
            string val = "";
            if (!langStrings.TryGetValue(key, out val))
                val = defaultStr;
            return val;
        }

        /// <summary>
        /// Replaces the string table, then scans every XML file in the Languages folder. Returns
        /// true only if some file's language element named the requested language; otherwise
        /// lookups fall back to their default texts.
        /// </summary>
        public static bool LoadLanguage(string language)
        {
            langStrings = new Dictionary<int, string>();
            bool success = false;
            foreach (string file in Directory.GetFiles(Application.StartupPath + "\\Languages"))
            {
                if (Path.GetExtension(file).ToLower() == ".xml")
                {
                    XmlTextReader xtr = new XmlTextReader(new FileStream(file, FileMode.Open, FileAccess.Read));
                    // No external resources are fetched while parsing.
                    xtr.XmlResolver = null;
                    while (xtr.Read())
                    {
                        switch (xtr.Name.ToLower())
                        {
                            case "string":
                                // The key is the element's first attribute. A non-numeric value
                                // throws here, and a key seen twice makes Add throw.
                                int key = Convert.ToInt32(xtr.GetAttribute(0));
                                xtr.MoveToContent();

                                // ReadString stops on the end tag, so the next Read cannot skip a
                                // string element that follows straight after.
                                langStrings.Add(key, xtr.ReadString());

                                break;
                        }
                        if (xtr.Name.ToLower() == "language")
                            if (xtr.IsStartElement())
                            {
                                // A file for another language is abandoned: this break leaves the
                                // while loop, so none of that file's later string elements are
                                // read.
                                if (language != xtr.GetAttribute(0))
                                {
                                    break;
                                }
                                else
                                    success = true;
                            }
                    }
                    xtr.Close();
                }
            }
            // The SerzTools library gets the same dictionary object, so both share one table.
            SerzTools.Global.LanguageStrings = langStrings;

            if (LanguageChanged != null)
            {
                LanguageChanged(null, new EventArgs());
            }
            return success;
        }
        private static MainFormNew mainForm;
        public static MainFormNew MainForm { get { return mainForm; } }
        #endregion

        #region Properties
        public static List<FileType> FileTypes { get { return fileTypes; } }
        public static PluginManager PluginManager { get { return pluginManager; } }
        public static FileManager FileManager { get { return fileManager; } }
        #endregion

        #region Functions
        public static void InitializeSettings()
        {
            availableLanguages = new List<string>();
            // Collects the first attribute of the first language element in each XML file; files
            // without one add nothing.
            foreach (string file in Directory.GetFiles(Application.StartupPath + "\\Languages"))
            {
                string language = null;
                if (Path.GetExtension(file).ToLower() == ".xml")
                {
                    XmlTextReader xtr = new XmlTextReader(new FileStream(file, FileMode.Open, FileAccess.Read));
                    xtr.XmlResolver = null;
                    while (xtr.Read())
                    {
                        if (xtr.Name.ToLower() == "language")
                        {
                            language = xtr.GetAttribute(0);
                            break;
                        }                    
                    }
                    xtr.Close();
                }
                if (language != null)
                {
                    availableLanguages.Add(language);
                }
            }
            // Loaded before the file types below so that their labels, items 64 and 65, come out
            // translated.
            LoadLanguage(Properties.Settings.Default.Language);

            fileManager = new FileManager();
            pluginManager = new PluginManager();

            version = new Version(Application.ProductVersion);

            // Created here so that plugins loaded later can append their own types after this XML
            // entry.
            fileTypes = new List<FileType>();
            FileType xmlFileType = new FileType(RetreiveLangageItem(64, "Serz Compatible XML File"), "xml",
                RetreiveLangageItem(65, "XML File") + " (*.xml)|*.xml", RetreiveLangageItem(65, "XML File") + " (*.xml)|*.xml", null);
            xmlFileType.CanCreateNew = true;
            fileTypes.Add(xmlFileType);
        }
        public static Version Version { get { return version; } }
        /// <summary>
        /// Stores the main form for the MainForm getter; it stays null until this is called.
        /// </summary>
        internal static void SetForm(MainFormNew mainForm)
        {
            Global.mainForm = mainForm;
        }
        #endregion
    }
}
