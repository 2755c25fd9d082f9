using System;
using System.Windows.Forms;

using System.IO;
using System.Collections.Generic;
using SerzTools.SerzStream;

namespace PluginInterface
{
    /// <summary>
    /// Used to give the plugins the required functionality to create their own file-controls and RSBinTool-controls. So far we have only basic file io.
    /// </summary>
    public interface IPluginHost 
    {
        /// <summary>
        /// This operation gives access to the list of the SerzData streams that are currently 'owned' by RSBinTool
        /// This is more efficient then using the SerzData.Open() command.
        /// </summary>
        List<SerzData> SerzDataStreams { get; }

        /// <summary>
        /// This operation gives access to the list of the FileStream streams that are currently 'owned' by RSBinTool
        /// This is more efficient then using the FileStream.Open() command.
        /// </summary>
        List<FileStream> FileStreams { get; }

        /// <summary>
        /// Open access to a file for your plugin.
        /// WARNING: You and all other plugins share the same stream-lists, so pay attention to the index
        /// </summary>
        /// <param name="fileName">The file you want to open</param>
        /// <param name="fileMode">How should the stream open the file, as in: open, create, append, etc..</param>
        /// <param name="fileAccess">How can other programs/threads access the file.</param>
        /// <returns>An index that matchs the position of your Stream in the background stream lists. 
        /// Store this in a control or so to handle closing that stream. Use -1 to indicate a failure while opening the file.</returns>
        int OpenFileStream(string fileName, FileMode fileMode, FileAccess fileAccess);

        /// <summary>
        /// Open access to a file for your plugin and for other plugins. This file can contain serialised data streams like XML or XMB.
        /// The data can be read/written to with binaryformatters like NetDataContractSerializer and BinaryFormatter.
        /// WARNING: This file has caching problems for the moment! Be sure to write your file BEFORE other plugins use it.
        /// WARNING: You and all other plugins share the same stream-lists, so pay attention to the index! So far its NOT Threadsafe!
        /// </summary>
        /// <param name="fileName">The file you want to open</param>
        /// <param name="fileMode">How should the stream open the file, as in: open, create, append, etc..</param>
        /// <param name="fileAccess">How can other programs/threads access the file.</param>
        /// <returns>An index that matchs the position of your Stream in the background stream lists. Use -1 to indicate a failure while opening the file.</returns>
        int OpenSerzDataStream(string fileName, FileMode fileMode, FileAccess fileAccess);

        /// <summary>
        /// Closes a serzStream defined by it's index returned by the 'OpenSerzDataStream' function. After a call to this function the stream is not accesable
        /// anymore by other plugins. Please use this carefully!
        /// </summary>
        /// <param name="index">The index returned by 'OpenSerzDataStream'</param>
        void CloseSerzDataStream(int index);

        /// <summary>
        /// Closes a stream defined by it's index returned by the 'OpenFileStream' function. After a call to this function the stream is not accesable
        /// anymore by other plugins. Please use this carefully!
        /// </summary>
        /// <param name="index">The index returned by 'OpenFileStream'</param>
        void CloseFileStream(int index);

        /// <summary>
        /// Use this function to rebuild the command list of the RSBinTool. RSBinTool only builds a new command list at plugin load
        /// or plugin unload. For the rest it relies on this function. a list in a plugin can however used to change a drop down command list,
        /// or at the pressing of the export button, for example.
        /// </summary>
        void RefreshCommands();

        /// <summary>
        /// This allows you to check what version of RSBinTool you are running.
        /// </summary>
        /// <returns>The Version Object conatining the version number of RSBinTool currently running</returns>
        Version GetProgramVersion();

        /// <summary>
        /// Gets the control that is currently active in RSBinTool, use this to find out of the specific control of the plugin is the one activated in RSBinTool
        /// </summary>
        Control ActivePluginControl {
            // Read-only for plugins; compare it with your own control by reference to tell whether
            // your editor is the active one.
            get;
        }

        /// <summary>
        /// Checks if it is safe to unload the plugin. This is normally NOT needed or recommended to invoke
        /// </summary>
        /// <param name="plugin">A reference of the plugin object you would like to check</param>
        /// <returns>True if its safe to unload the plugin, false if not.</returns>
        bool IsPluginSafeToUnload(IPlugin plugin);

        /// <summary>
        /// Returns a reference to the dictionary of language strings for the RSBinTool
        /// </summary>
        Dictionary<int, string> LanguageStrings { get; }
    }
}
