using System.Drawing;
using System.Windows.Forms;

namespace PluginInterface
{
    /// <summary>
    /// Describes one menu or toolbar command; the host builds a ToolStripItem from it and stores
    /// that back in ToolStripItem.
    /// </summary>
    public class RSBinToolControl
    {
        private IPlugin plugin;
        private Image icon;
        private string text;
        private string itemPath;
        private bool isSeparator;
        private bool isLabel;
        private bool isComboBox;
        /// <summary>
        /// Filled in by the host when the command is built, so it stays null until then; plugins
        /// use it to change the live item.
        /// </summary>
        private ToolStripItem tsi;

        /// <summary> Gets the plugin this command is created from </summary>
        public IPlugin Plugin
        {
            // Fixed at construction, so OnCommand can be routed back to the plugin that created
            // the command.
            get { return plugin; }
        }

        /// <summary> Gets/Sets an icon for the command (not supported for sub commands) </summary>
        public Image Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        /// <summary> Gets/Sets the text for the command </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary> Gets/Sets in wich position this command will be placed, the command that owns that string will be parent of the sub menu item </summary>
        public string ItemPath
        {
            get { return itemPath; }
            // Names the parent command by its string; commands with matching paths are nested
            // beneath it as a sub menu.
            set { itemPath = value; }
        }

        /// <summary> Gets/Sets if this is a seperator. Null will be returned for certain RSBinTool versions or a disabled seperator move </summary>
        public bool IsSeparator
        {
            get { return isSeparator; }
            // The three kind flags are independent booleans, so nothing here stops more than one
            // being set at once.
            set { isSeparator = value; }
        }

        /// <summary> Gets/Sets if this is a lable. Null will be returned for certain RSBinTool versions or a disabled seperator move </summary>
        public bool IsLabel
        {
            get { return isLabel; }
            set { isLabel = value; }
        }

        /// <summary> Gets/Sets if this is a combobox. Null will be returned for certain RSBinTool versions or a disabled seperator move </summary>
        public bool IsComboBox
        {
            // A combobox command can raise SelectedIndexChanged and TextModified through OnCommand
            // rather than only Pressed.
            get { return isComboBox; }
            set { isComboBox = value; }
        }

        /// <summary> Gets/Sets an internal reference to the menu item, used for changing icons, for example. This is done automaticaly when initializing.</summary>
        public ToolStripItem ToolStripItem
        {
            get { return tsi; }
            set { tsi = value; }
        }

        /// <summary>
        /// Every command must be tied to a plugin; there is no parameterless constructor.
        /// </summary>
        public RSBinToolControl(IPlugin plugin)
        {
            this.plugin = plugin;
        }
    }
}
