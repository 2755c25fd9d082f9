using System.Collections.Generic;
using PluginInterface;

namespace RSBinTool
{
    /// <summary>
    /// A plugin found in the plugin folder, whether it is loaded, where its file is, and the child
    /// windows it has open.
    /// </summary>
    public class AvailablePlugin
    {
        #region Declarations
        private IPlugin plugin;
        private bool isLoaded;
        private string path;
        private List<ChildForm> currentComponents;
        #endregion

        #region Properties
        public IPlugin Plugin { get { return plugin; } }
        public bool IsLoaded { get { return isLoaded; } set { isLoaded = value; } }
        public string Path { get { return path; } set { path = value; } }
        public List<ChildForm> CurrentComponents { get { return currentComponents; } }
        #endregion

        public AvailablePlugin(IPlugin plugin, bool isLoaded)
        {
            this.plugin = plugin;
            this.isLoaded = isLoaded;
            currentComponents = new List<ChildForm>();
        }
    }
}
