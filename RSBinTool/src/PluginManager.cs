/*
 * Acts as the host that plugins talk to. It finds plugin classes in DLL files, creates them, loads
 * them and keeps each in an AvailablePlugin entry that records whether it is loaded. Plugins whose
 * file names appear in the DoNotLoadPlugins setting are still created but not loaded, and
 * SaveSettings writes that list back from the current loaded state. Stream requests from plugins
 * are forwarded to Global.FileManager, so plugins and the program share one set of index handles,
 * while language strings and version come from Global.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using PluginInterface;

namespace RSBinTool
{
    #region Plugin Manager
    public class PluginManager : IPluginHost
    {
        #region Functions
        private PluginManagerForm form;
        private List<AvailablePlugin> plugins;
        #endregion

        #region Events
        public event EventHandler RefreshControls;
        /// <summary>
        /// Reports the IsLoaded flag of the entry holding this same plugin object; an unknown
        /// plugin counts as not loaded.
        /// </summary>
        public bool IsPluginLoaded(IPlugin plugin)
        {
            foreach (AvailablePlugin p in plugins)
            {
                if (p.Plugin == plugin)
                {
                    return p.IsLoaded;
                }
            }
            return false;
        }
        /// <summary>
        /// Raises RefreshControls with this manager as sender; nothing happens when no handler is
        /// attached.
        /// </summary>
        public void RefreshCommands()
        {
            if (RefreshControls != null)
                RefreshControls(this, new EventArgs());
        }
        /// <summary>
        /// Keeps the file names of the plugins that are not loaded for loadPlugin at the next start.
        /// </summary>
        public void SaveSettings()
        {
            // Example: with A.dll loaded and B.dll and C.dll not loaded, the setting becomes
            // "B.dll|C.dll"; with all loaded it is empty. loadPlugin splits on the same character.
            List<string> doNotLoadPlugins = new List<string>();
            foreach (AvailablePlugin p in plugins)
            {
                if (!p.IsLoaded)
                    doNotLoadPlugins.Add(Path.GetFileName(p.Path));
            }
            Properties.Settings.Default.DoNotLoadPlugins = String.Join("|", doNotLoadPlugins.ToArray());
            Properties.Settings.Default.Save();
        }
        #endregion

        #region Properties
        public List<AvailablePlugin> AvailablePlugins { get { return plugins; } }
        /// <summary>
        /// Each lookup overload compares by reference against the stored plugin objects and returns
        /// the first match, or null when no entry owns it.
        /// </summary>
        public AvailablePlugin GetOwnerAvailablePlugin(FileType ft)
        {
            foreach (AvailablePlugin p in plugins)
            {
                if (p.Plugin == ft.Plugin)
                    return p;
            }
            return null;
        }
        public AvailablePlugin GetOwnerAvailablePlugin(IPlugin plugin)
        {
            foreach (AvailablePlugin p in plugins)
            {
                if (p.Plugin == plugin)
                    return p;
            }
            return null;
        }
        public AvailablePlugin GetOwnerAvailablePlugin(ChildForm cf)
        {
            foreach (AvailablePlugin p in plugins)
            {
                if (p.Plugin == cf.Plugin)
                    return p;
            }
            return null;
        }
        #endregion

        #region Constructor
        public PluginManager()
        {
            plugins = new List<AvailablePlugin>();
        }
        #endregion

        #region Functions
        /// <summary>
        /// Reuses the manager window if it is still visible; otherwise a new one is created, which
        /// also covers a window that was closed.
        /// </summary>
        public void Show(Form parent)
        {
            if (form != null && form.Visible)
            {
                form.BringToFront();
                return;
            }

            form = new PluginManagerForm();
            form.StartPosition = FormStartPosition.CenterParent;
            form.Show(parent);
        }
        /// <summary>
        /// Always creates a new window and blocks until it is closed.
        /// </summary>
        public void ShowDialog(Form parent)
        {
            form = new PluginManagerForm();
            form.StartPosition = FormStartPosition.CenterParent;
            form.ShowDialog(parent);
        }
        /// <summary>
        /// Creates every public, non-abstract type in the DLL that implements
        /// PluginInterface.IPlugin, matching the interface name without regard to case, and loads
        /// it unless the file name is on the do-not-load list. When a DLL holds several such types,
        /// each is created and loaded but only the last is returned; null means none was found.
        /// </summary>
        private AvailablePlugin loadPlugin(string fileName)
        {
            // RemoveEmptyEntries makes an empty setting yield no names, so every plugin loads.
            string[] doNotLoadPluginsArr = Properties.Settings.Default.DoNotLoadPlugins.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            AvailablePlugin availablePlugin = null;

            Assembly dll = Assembly.LoadFrom(fileName);
            foreach (Type pluginType in dll.GetTypes())
            {
                if (pluginType.IsPublic)
                {
                    if (!pluginType.IsAbstract)
                    {
                        Type interfaceType = pluginType.GetInterface("PluginInterface.IPlugin", true);
                        if (interfaceType != null)
                        {
                            // CreateInstance needs a public parameterless constructor; an
                            // exception from here or from LoadFrom propagates out through
                            // LoadPluginsFromFolder.
                            IPlugin plugin = (IPlugin)Activator.CreateInstance(dll.GetType(pluginType.ToString()));
                            // The match uses the file name alone, compared case-sensitively, so a
                            // file of the same name in another folder is treated the same way.
                            availablePlugin = new AvailablePlugin(plugin, Array.IndexOf(doNotLoadPluginsArr,Path.GetFileName(fileName)) == -1);
                            plugin = null;
                            availablePlugin.Path = fileName;
                            if (Array.IndexOf(doNotLoadPluginsArr, Path.GetFileName(fileName)) == -1)
                            {
                                // Load receives this manager as the plugin's host.
                                availablePlugin.Plugin.Load(this);
                            }
                        }
                        interfaceType = null;
                    }
                }
            }
            dll = null;
            return availablePlugin;
        }
        /// <summary>
        /// Loads each file with a .dll extension in any letter case and records the ones that
        /// contain a plugin. Global.InitializeSettings must have run first, because plugin file
        /// types are appended to Global.FileTypes.
        /// </summary>
        public void LoadPluginsFromFolder(string directory)
        {
            List<string> fileNames = new List<string>(Directory.GetFiles(directory));
            foreach (string st in fileNames)
            {
                FileInfo fi = new FileInfo(st);

                // Add only dll files.
                if (fi.Extension.ToLower().Equals(".dll"))
                {
                    AvailablePlugin plugin = loadPlugin(st);
                    if(plugin != null)
                    {
                        plugins.Add(plugin);
                        // File types are added even for a plugin that was created but not loaded.
                        if (plugin.Plugin.FileTypes != null && plugin.Plugin.FileTypes.Length > 0)
                            Global.FileTypes.AddRange(plugin.Plugin.FileTypes);
                    }
                }
            }
        }
        #endregion

        #region IProgramStreams Members

        /// <summary>
        /// These members hand the FileManager's own lists and methods to plugins, so an index
        /// returned here is the same handle the program uses.
        /// </summary>
        public List<SerzTools.SerzStream.SerzData> SerzDataStreams { get { return Global.FileManager.SerzFiles; } }
        public List<FileStream> FileStreams { get { return Global.FileManager.BaseFiles; } }
        public int OpenFileStream(string fileName, FileMode fileMode, FileAccess fileAccess)
        { return Global.FileManager.OpenFile(fileName, fileMode, fileAccess); }
        public int OpenSerzDataStream(string fileName, FileMode fileMode, FileAccess fileAccess)
        { return Global.FileManager.OpenSerzFile(fileName, fileMode, fileAccess); }
        public void CloseSerzDataStream(int index)
        { Global.FileManager.CloseSerzFile(index); }
        public void CloseFileStream(int index)
        { Global.FileManager.CloseFile(index); }

        #endregion

        #region IProgramInfo Members

        public Dictionary<int, string> LanguageStrings { get { return Global.LanguageStrings; } }
        public Version GetProgramVersion()
        {
            return Global.Version;
        }
        #endregion

        #region IActivePluginControl Members

        private Control activePluginControl;
        public Control ActivePluginControl { get { return activePluginControl; } set { activePluginControl = value; } }
        /// <summary>
        /// Returns true only when the plugin is in the list and its CurrentComponents is empty. A
        /// plugin that still has components, or one that is not found, returns false.
        /// </summary>
        public bool IsPluginSafeToUnload(IPlugin plugin)
        {
            for (int i = 0; i < plugins.Count; i++)
            {
                if (plugins[i].Plugin == plugin)
                {
                    if (plugins[i].CurrentComponents.Count == 0)
                        return true;
                    else
                        break;
                }
            }
            return false;
        }

        #endregion
    }
    #endregion
}
