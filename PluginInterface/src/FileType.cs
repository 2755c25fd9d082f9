namespace PluginInterface
{
    /// <summary>
    /// The FileType class is used to store information about filetypes defined by a plugin.
    /// </summary>
    public class FileType
    {
        // NewName: This is the file name of the object created when the user selects "New"
        private string newName;

        // plugin: a ref to the plugin that contains this FileType.
        private IPlugin plugin;

        // newFileExtension: extension of the object created when the user selects "New". Example: 'xml' without the '.' 
        private string newFileExtension;

        // saveFilter/openFilter: Fitler declaring which extentions to see in a SaveFileDialog and a OpenFileDialog
        // Examples: "XML Files (*.xml)|*.xml", "XML Files (*.xml;*.xmb)|*.xml;*.xmb|XML Text files (*.xml)|*.xml|XML Binary files (*.xmb)|*.xmb"
        private string saveFilter, openFilter;

        /// <summary>
        /// Only this flag is mutable after construction; every other field is fixed by the
        /// constructor.
        /// </summary>
        private bool canMakeNew;

        /// <summary> Gets the New name. </summary>
        public string NewName
        {
            get { return newName; }
        }

        /// <summary> Gets the reference of the plugin that created this object </summary>
        public IPlugin Plugin
        {
            get { return plugin; }
        }

        /// <summary> Gets If we need a temp file, this is the temp file extension</summary>
        public string NewFileExtension
        {
            get { return newFileExtension; }
        }

        /// <summary> Gets The filter applied when the user uses the SaveFileDialog</summary>
        public string SaveFilter
        {
            get { return saveFilter; }
        }

        /// <summary> Gets The filter applied when the user uses the OpenFileDialog</summary>
        public string OpenFilter
        {
            get { return openFilter; }
        }

        /// <summary> Gets a bool that is set when the user created a new file</summary>
        public bool CanCreateNew
        {
            get { return canMakeNew; }
            // Writable, unlike the other properties, so the flag can change after the FileType has
            // been handed to the host.
            set { canMakeNew = value; }
        }

        /// <summary> Constructor </summary>
        public FileType(string newName, string newFileExtension, string saveFilter, string openFilter, IPlugin plugin)
        {
            // Arguments are stored as given with no validation, so null or empty values pass
            // straight through to the properties.
            this.newName = newName;
            this.saveFilter = saveFilter;
            this.openFilter = openFilter;
            this.newFileExtension = newFileExtension;
            this.plugin = plugin;
        }

        public override string ToString()
        {
            // The extension is stored without a dot, so "Song" with "xml" displays as
            // "Song(*.xml)"; a leading dot would show as "(*..xml)".
            return newName + "(*." + newFileExtension + ")";
        }
    }
}
